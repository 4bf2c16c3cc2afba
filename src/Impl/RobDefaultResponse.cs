using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RobHttpLib.DRAVEVIO.Robotics.Client.State;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Parser;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.Impl
{
    /// <summary>
    /// Object that represents an http response from the server to an 
    /// http request made by a client.
    /// This interface exposes methods like getStatus, getException,getCause etc
    /// which would help the client to know if the response was received successfully from
    /// the server or the request timed out,the host is unreachable etc.
    /// 
    /// The class also exposes methods to retreive various attributes of the response
    /// from the server i.e. body, Etag, Content-Length, Content-Type, header fields 
    /// </summary>
    public abstract class RobDefaultResponse : IResponse
    {

        /// <summary>
        /// Returns the status of this response.
        /// e.g OK, NOT_FOUND  .....
        /// </summary>
        /// <returns>the status of the response</returns>
        public abstract Status GetStatus();


        /// <summary>
        /// Returns the entity body inside this response as a Stream.
        /// This body can be deserialized from the stream into 
        /// state class(XML Representations parse in states)/App States or any other domain classes
        /// as the client sees fit using the Content-Type (e.g application/xhtml+xml) of the content
        /// </summary>
        /// <returns>A Stream of bytes that represents the entinty-body in the response</returns>
        public abstract Stream GetEntityStream();


        /// <summary>
        /// Reutrn the entity body inside this response as a String
        /// </summary>
        /// <returns>A String representing the entity-body inside the response</returns>
        public abstract String GetEntityString();


        /// <summary>
        /// Returns true if this response is between 200 and 299 
        /// </summary>
        /// <returns>True if the response is a successful response -
        /// between 200 and 299, false otherwise(either client error/server error etc)
        /// </returns>
        public abstract Boolean IsHttpOK();

        /// <summary>
        /// Returns true if this response is an error i.e between 400 and 599
        /// </summary>
        /// <returns>true if this response is an error i.e between 400 and 599,
        /// false otherwise
        /// </returns>
        public abstract Boolean IsError();

        /// <summary>
        /// Returns the value of the given header name in the response
        /// if present in the response
        /// </summary>
        /// <param name="headername">the header field name for which the value is sought</param>
        /// <returns>the value of the given header field name</returns>
        public abstract String GetHeader(String headername);

        public abstract void consume();


        /// <summary>
        /// Checks if the given status code is between 400 and 599.
        /// This simply does the math.In 400-499 the codes are usually caused by flaw in the client.
        /// In 500 - 599 the codes are caused due to server errors.
        /// see RFC2616 http://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html
        /// </summary>
        protected Boolean IsError(int statusCode)
        {
            if (statusCode >= 400 && statusCode <= 599) return true;

            return false;
        }

        /// <summary>
        ///  Checks if the status Code is 200
        /// </summary>
        protected Boolean IsHttpOK(int statusCode)
        {
            // Only exactly 200 counts here, not the 2xx range. A code missing from the Status
            // table throws KeyNotFoundException.
            if (Status.Get(statusCode) != Status.HTTP_OK) return false;

            return true;
        }



        /// <summary>
        /// Creates an application state out of the given stream.
        /// </summary>
        public AppState GetApplicationState()
        {
            // The body is read once, before any checks, because the stream may be readable only
            // once.
            string xhtml = GetEntityString();

            // An error with a body is still parsed, so XHTML error pages can become application
            // state.
            if (IsError() && (xhtml == null))
            {
                throw new HttpClientException(String.Format("Cannot create Application State for HTTP error requests."
                    + "The request failed with status {0}", GetStatus().GetCode()));
            }

            if (GetStatus() == Status.HTTP_NO_CONTENT)
                throw new HttpClientException(String.Format(
                    "Cannot create Application State for HTTP status code 204 NO CONTENT"));


            String responseLength = GetHeader("Content-Length");
            long length = -1;
            // A missing Content-Length header, as in chunked replies, is not checked here; an empty
            // body is refused below.
            if (!String.IsNullOrEmpty(responseLength) && !long.TryParse(responseLength, out length))
            {
                throw new HttpClientException(String.Format("Invalid Content-Length {0} Cannot create Application State. ",
                    responseLength));
            }

            if (length == 0)
            {
                throw new HttpClientException(String.Format("Cannot create Application State when Content-Length is 0"));
            }

            String contentType = GetHeader("Content-Type");

            // The media type must match, ignoring case; a parameter such as "; charset=utf-8" is
            // allowed.
            if (contentType == null || !contentType.Split(';')[0].Trim().Equals("application/xhtml+xml", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new HttpClientException(String.Format(
                    "Invalid Content-Type {0} Cannot create Application State."
                    + "Application state can only be created for 'application/xhtml+xml' contents",
                    contentType));
            }


            if (String.IsNullOrEmpty(xhtml))
            {
                throw new HttpClientException("Cannot create Application State."
                    + "Error reading response stream. Possible errors:\n"
                    + " 1) The server didn't return a response. \n"
                    + " 2) The response has already been read. \n\tNOTE: The response stream can be read only once.");
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                // Trim removes leading whitespace, which LoadXml rejects before an XML
                // declaration.
                doc.LoadXml(xhtml.Trim());
                return XHTMLAppStateParser.ToAppState(doc);
            }
            catch (Exception ex)
            {
                // Any parse failure is wrapped with the full body text to help diagnosis; the
                // original exception is not kept as the inner exception.
                StringBuilder sb = new StringBuilder();
                sb.Append("Error parsing XHTML response: ");
                sb.Append(ex.Message.ToString());
                sb.Append("\n The following XHTML response was received: \n");
                sb.Append(xhtml);
                throw new HttpClientException(sb.ToString());
            }
        }
    }
}
