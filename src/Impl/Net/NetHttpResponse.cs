using System;
using System.IO;
using System.Text;
using System.Net;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.Impl.Net
{
    /// <summary>
    /// Wrapper class for creating a simple response object when performing client requests.
    /// </summary>
    public class NetHttpResponse : RobDefaultResponse
    {                
        HttpWebResponse response;//Represents the underlying response when performing client requests.
      
        /// <summary> 
        /// Constructor.
        /// </summary>
        public NetHttpResponse(HttpWebResponse response)
        {            
            this.response = response;
        }

        /// <summary> 
        /// Returns the status of the HTTP response
        /// as a Status object.
        /// </summary>
        /// <seealso cref="Status"/>
        public override Status GetStatus()
        {
            // The numeric code is mapped to a Status, e.g. HttpStatusCode.NotFound becomes 404.
            return Status.Get((int)response.StatusCode);//convert from HttpStatusCode
        }

        /// <summary> 
        /// Returns a stream where data of the response can be read,
        /// or null if the response does not contain any data.
        /// </summary>        
        public override Stream GetEntityStream()
        {            
            // The stream is not closed here. It holds the connection until the stream or the
            // response is closed.
            Stream responseStream = response.GetResponseStream();
            return (responseStream != null && responseStream.CanRead) ? responseStream : null;
        }

        /// <summary>
        /// Returns the content of the response as a String.
        /// An IOException is thrown in the event of a failure. 
        /// An HttpClientException is thrown when a Client had problems using its API.
        /// </summary>
        /// <exception cref="System.IO.IOException"></exception> 
        /// <exception cref="RobHttpLib.DRAVEVIO.Robotics.Client.HttpClientException"></exception>        
        /// <returns>The content of the HTTP response as a String</returns>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.net.httpwebresponse.getresponsestream(VS.80).aspx"></seealso>
        public override String GetEntityString()
        {

            StringBuilder sb = new StringBuilder();
            Stream responseStream = response.GetResponseStream();
            if (responseStream != null && responseStream.CanRead)
            {
                // The body is always decoded as UTF-8, whatever charset the Content-Type names.
                // The decoder keeps a character split across two reads until its last bytes come.
                byte[] buffer = new byte[1024];
                Decoder decoder = Encoding.UTF8.GetDecoder();
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                int readBytes = 0;
                while ((readBytes = responseStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    sb.Append(chars, 0, decoder.GetChars(buffer, 0, readBytes, chars, 0));
                }
                responseStream.Close();
            }
            else
            {
                throw new HttpClientException("Error reading response stream. Possible errors:\n 1) The server didn't return a response. \n 2) The response has already been read. \nNOTE: The response stream can be read only once.");
            }
            // Closing releases the kept-alive connection back to its group. Any later read of this
            // response fails.
            response.Close();
            return sb.ToString();
        }

        /// <summary> 
        /// Returns whether the underlying request invoked when this response was retrieved
        /// returned with status HTTP OK. If not, false is returned.
        /// </summary>
        public override bool IsHttpOK()
        {
            return (response.StatusCode == HttpStatusCode.OK);            
        }

        /// <summary> 
        /// Returns whether the underlying request invoked when this response was retrieved
        /// returned with an status indicating an error. False otherwise.
        /// </summary>
        /// <remarks> 
        /// Errors as defined in {@link Status#isError()}
        /// {@inheritDoc}
        /// </remarks>        
        /// <seealso cref="Status.IsError()"/>
        public override bool IsError()
        {                      
            return IsError((int)response.StatusCode);
        }

        /// <summary> 
        /// Returns the value of a specified HTTP header or the Empty
        /// String if no header with the supplied name is found.
        /// NOTE: Assumes one header value per header name.
        /// </summary>
        /// <param name="headername">The name of the header.</param>
        /// <returns></returns>
        public override String GetHeader(String headername)
        {
            // A missing header yields an empty string here, while the mock response returns null.
            return response.GetResponseHeader(headername);
        }
        
        /// <summary>
        /// Drains and closes the body so the kept-alive connection can serve the next request. Use
        /// it on responses whose body is never read.
        /// </summary>
        public override void consume() 
        {            
            //Get the stream that was used to read the body of the response from the server. 
            Stream responseStream = response.GetResponseStream();            
            
            //Read the full response, the connection may now be re-used.
            if (responseStream != null && responseStream.CanRead) 
            { 
                byte[] buffer = new byte[1024]; 
                do { } while (responseStream.Read(buffer, 0, buffer.Length) != 0); 
                responseStream.Close(); 
            }	
            response.Close(); 
        }
    }
}
