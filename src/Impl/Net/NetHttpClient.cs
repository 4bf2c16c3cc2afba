/*
 * Sends HTTP requests through HttpWebRequest. Each Do* method builds a request with GetWebRequest
 * for the absolute URL; PUT and POST also copy the request headers and write an entity body. The
 * reply, including a non-2xx one, is then wrapped in NetHttpResponse. All requests of one client
 * share its cookie container, the credentials given at construction and the connection group name,
 * which lets Dispose close that group's pooled connections. Framework failures are rethrown as
 * HttpClientException that carries only the original message.
 */
using System;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.Impl.Net
{
    public class NetHttpClient : RobDefaultHttpClient
    {
        /// <summary>
        /// Stays null unless the four-argument constructor ran, so clients built without a user
        /// name send requests with no credentials.
        /// </summary>
        NetworkCredential networkCreds = null;
        /// <summary>
        /// One container per client, so cookies a server sets on one response go out with later
        /// requests from the same client.
        /// </summary>
        private CookieContainer cookies = new CookieContainer();

        public NetHttpClient(String host) : base(host, 80)
        {
        }

        /// <summary>
        /// Only this client's connection group on the host's service point is closed; other groups
        /// to the same host stay open.
        /// </summary>
        public override void Dispose()
        {
            //Closed down the current connection group.
            ServicePoint serviceHost = ServicePointManager.FindServicePoint(new Uri(hostUrl));
            serviceHost.CloseConnectionGroup(connectionGroupName);            
        }

        public NetHttpClient(String host, Int32 port) : base(host, port, null, null)
        {            
        }
        
        public NetHttpClient(String host, Int32 port, String username, String password) : base(host, port, username, password)
        {
            // Built once and handed to every request; with PreAuthenticate set below, the
            // credentials accompany later requests after the first authentication.
            networkCreds = new NetworkCredential(username, password);
        }
        
        private HttpWebRequest GetWebRequest(String url, String method)
        {            
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            // A process-wide setting that each request sets again; it caps how many service points
            // ServicePointManager keeps, one per host.
            ServicePointManager.MaxServicePoints = 1000;
            // A null proxy sends the request straight to the host without proxy detection.
            request.Proxy = null;

            Uri uri = new Uri(url);

            request.Credentials = networkCreds;
            // Redirects come back to the caller as 3xx responses and are not followed.
            request.AllowAutoRedirect = false;
            request.PreAuthenticate = true;//needed for persistent login
            request.CookieContainer = cookies;
            request.KeepAlive = true;
            request.Method = method;
            // The timeout is in milliseconds: 1000 * 60 * 30 = 1,800,000.
            request.Timeout = 1000 * 60 * 30;//30 min
            request.Proxy = null;
            // Tags the connection with the group that Dispose closes.
            request.ConnectionGroupName = connectionGroupName;
            
            return request;
        }  

        /// <summary>
        /// The default GetResponse will raise an exception for every non-2xx
        /// response, which we don't always want to, and this method works around
        /// that.
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        private HttpWebResponse GetResponseWithExceptionAsStatus(HttpWebRequest req)
        {
            try {                
                return (HttpWebResponse)req.GetResponse();
            }
            catch (WebException e) {
                // A WebException for a 4xx or 5xx status still carries the server's reply, so it
                // is returned and the caller reads its status like any other response.
                var response = e.Response as HttpWebResponse;
                // No reply means the request failed before the server answered, for example a
                // refused connection or a timeout, so the exception is rethrown and the calling
                // Do* method wraps it.
                if (response == null)
                    throw;
                return response;
            }
        }

        /// <summary>
        /// Puts the request's headers on the web request: Content-Type through its property, which
        /// the framework refuses as a plain header, every other one through Headers.
        /// </summary>
        private void AddHeaders(HttpWebRequest webRequest, IRequest req)
        {
            RobDefaultRequest defaultRequest = req as RobDefaultRequest;
            // Headers are read only from RobDefaultRequest; any other IRequest implementation is
            // sent without its headers.
            if (defaultRequest == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> header in defaultRequest.GetHeaders())
            {
                // The match ignores case, so "content-type" also goes to the property.
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    webRequest.ContentType = header.Value;
                }
                else
                {
                    // The indexer replaces an earlier value with the same name. Restricted headers
                    // such as Content-Length or Host make it throw ArgumentException, which the
                    // calling Do* method wraps in HttpClientException.
                    webRequest.Headers[header.Key] = header.Value;
                }
            }
        }

        /// <summary>
        /// Copies a stream entity into the request body in 1024-byte chunks and then closes both
        /// streams, so the caller's stream cannot be read again afterwards.
        /// </summary>
        private void WriteStream(HttpWebRequest webRequest, Stream requestStream)
        {
            Stream output = webRequest.GetRequestStream();
            byte[] buffer = new byte[1024];
            int totalBytesRead = 0, bytesRead = 0;
            // Read returns 0 only at the end of the source stream.
            while ((bytesRead = requestStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                output.Write(buffer, 0, bytesRead);
                totalBytesRead += bytesRead;
            }
            // Closing the request stream completes the body before the response is requested.
            output.Close();
            requestStream.Close();
        }

        public override IResponse DoGet(String strUrl)
        {
            try
            {
                HttpWebRequest webRequest = GetWebRequest(GetAbsoluteURL(strUrl), "GET");

                HttpWebResponse webResponse = GetResponseWithExceptionAsStatus(webRequest);
                return new NetHttpResponse(webResponse);
            }
            catch (WebException webException)
            {                
                // The new exception keeps only the message text, not the WebException or its
                // status.
                throw new HttpClientException(webException.Message);
            }
            catch (Exception ex)
            {
                // Other failures, such as UriFormatException from a malformed URL, are wrapped the
                // same way.
                throw new HttpClientException(ex.Message);
            }                         
        }

        public override IResponse DoPut(IRequest req)
        {
            try
            {
                HttpWebRequest webRequest = GetWebRequest(GetAbsoluteURL(req.GetURI()), "PUT");
                AddHeaders(webRequest, req);

                /**** POST BODY ****/
                Encoding encoding = Encoding.UTF8;
                
                // The entity's runtime type picks the body: form collection, string or stream. Any
                // other entity, including null, sends no body.
                if (req.GetEntity() is NameValueCollection)
                {
                    String postData = ToFormData(req.GetEntity() as NameValueCollection);
                    // A collection that yields no form data sends no body at all.
                    if (postData != null && postData.Length > 0)
                    {
                        byte[] buffer = encoding.GetBytes(postData);
                        // ContentLength must be set before GetRequestStream opens the body. It is
                        // the UTF-8 byte count, not the character count: "ä=1" is 3 characters but
                        // 4 bytes.
                        webRequest.ContentLength = buffer.Length;
                        // This replaces any Content-Type that AddHeaders copied from the request
                        // headers.
                        webRequest.ContentType = "application/x-www-form-urlencoded";
                        Stream postStream = webRequest.GetRequestStream();
                        postStream.Write(buffer, 0, buffer.Length);
                        postStream.Close();
                    }
                }
                else if (req.GetEntity() is String)
                {                    
                    String s = (String)req.GetEntity();
                    // Only an empty string gets here, since a null entity fails the type test. The
                    // exception thrown passes through the catch clauses below, which throw a new
                    // HttpClientException with the same message.
                    if (String.IsNullOrEmpty(s))
                    {
                        throw new HttpClientException("Cannot PUT with empty body");
                    }
                    byte[] buffer = encoding.GetBytes(s);
                    webRequest.ContentLength = buffer.Length;
                    // String bodies are labelled as form data as well, again replacing any
                    // Content-Type from the headers.
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    Stream postStream = webRequest.GetRequestStream();
                    postStream.Write(buffer, 0, buffer.Length);
                    postStream.Close();
                }
                else if (req.GetEntity() is Stream)
                {
                    // A stream body gets no Content-Type or ContentLength here, only whatever
                    // AddHeaders set.
                    WriteStream(webRequest, (Stream)req.GetEntity());
                }
                HttpWebResponse webResponse = GetResponseWithExceptionAsStatus(webRequest);
                return new NetHttpResponse(webResponse);
            }
            catch (WebException webException)
            {
                throw new HttpClientException(webException.Message);
            }
            catch (Exception ex)
            {
                throw new HttpClientException(ex.Message);
            }
        }

        public override IResponse DoPost(IRequest req)
        {
            try
            {                
                HttpWebRequest webRequest = GetWebRequest(GetAbsoluteURL(req.GetURI()), "POST");                
                AddHeaders(webRequest, req);

                /**** POST BODY ****/
                Encoding encoding = Encoding.UTF8;
                // POST takes form collections, strings and streams. An empty string is sent with no
                // body.
                if (req.GetEntity() is NameValueCollection)
                {
                    String postData = ToFormData(req.GetEntity() as NameValueCollection);
                    if (postData != null && postData.Length > 0)
                    {
                        byte[] buffer = encoding.GetBytes(postData);
                        webRequest.ContentLength = buffer.Length;
                        webRequest.ContentType = "application/x-www-form-urlencoded";
                        Stream postStream = webRequest.GetRequestStream();
                        postStream.Write(buffer, 0, buffer.Length);
                        postStream.Close();
                    }
                }
                else if (req.GetEntity() is String)
                {
                    String postData = (String)req.GetEntity();
                    if (postData != null && postData.Length > 0)
                    {
                        byte[] buffer = encoding.GetBytes(postData);
                        webRequest.ContentLength = buffer.Length;
                        webRequest.ContentType = "application/x-www-form-urlencoded";
                        Stream postStream = webRequest.GetRequestStream();
                        postStream.Write(buffer, 0, buffer.Length);
                        postStream.Close();
                    }
                }
                else if (req.GetEntity() is Stream)
                {
                    WriteStream(webRequest, (Stream)req.GetEntity());
                }

                // The response is requested even when no body was written.
                HttpWebResponse webResponse = GetResponseWithExceptionAsStatus(webRequest);
                return new NetHttpResponse(webResponse);
            }
            catch (WebException webException)
            {
                throw new HttpClientException(webException.Message);
            }
            catch (Exception ex)
            {
                throw new HttpClientException(ex.Message);
            }
        }

        public override IResponse DoDelete(String strUrl)
        {
            try
            {
                HttpWebRequest webRequest = GetWebRequest(GetAbsoluteURL(strUrl), "DELETE");

                HttpWebResponse webResponse = GetResponseWithExceptionAsStatus(webRequest);
                return new NetHttpResponse(webResponse);
            }
            catch (WebException webException)
            {                
                throw new HttpClientException(webException.Message);
            }
            catch (Exception ex)
            {                
                throw new HttpClientException(ex.Message);
            }
        }

        public override IResponse DoHead(String strUrl)
        {
            try
            {
                // The status and headers are wrapped the same way as for GET.
                HttpWebRequest webRequest = GetWebRequest(GetAbsoluteURL(strUrl), "HEAD");

                HttpWebResponse webResponse = GetResponseWithExceptionAsStatus(webRequest);
                return new NetHttpResponse(webResponse);
            }
            catch (WebException webException)
            {                
                throw new HttpClientException(webException.Message);
            }
            catch (Exception ex)
            {
                throw new HttpClientException(ex.Message);
            }
        }

        public override IResponse DoOptions(String strUrl)
        {
            try
            {
                HttpWebRequest webRequest = GetWebRequest(GetAbsoluteURL(strUrl), "OPTIONS");

                HttpWebResponse webResponse = GetResponseWithExceptionAsStatus(webRequest);
                return new NetHttpResponse(webResponse);
            }
            catch (WebException webException)
            {                
                throw new HttpClientException(webException.Message);
            }
            catch (Exception ex)
            {                
                throw new HttpClientException(ex.Message);
            }
        }

        /// <summary>
        /// No web response is wrapped, so the NetHttpResponse overrides, which all read it, cannot
        /// be called on this object.
        /// </summary>
        public override IResponse CreateResponse()
        {
            return new NetHttpResponse(null);
        }
    }
}
