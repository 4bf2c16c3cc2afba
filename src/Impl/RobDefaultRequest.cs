using System;
using System.Collections.Generic;
using System.Collections.Specialized;


namespace RobHttpLib.DRAVEVIO.Robotics.Client.Impl
{
    /// <summary>
    /// Default request implementation adding support for name value pair semantics.
    /// This is useful when sending HTTP POST requests with content type: 
    /// application/x-www-form-urlencoded.
    /// </summary>
    public class RobDefaultRequest : IRequest
    {

        /// <summary>
        /// The URL to which this request message will be set
        /// </summary>
        private string url;

        /// <summary>
        /// The entity that needs to be associated with this Request.
        /// This object will be serialized by the underlying HttpClient
        /// and sent as the value of the request body as type of contents specified
        /// in the Content-Type header. Please note that entity can be sent only with POST
        /// and PUT requests only.
        /// </summary>
        private object entity;

        private NameValueCollection nvPairs;

        /// <summary>
        /// The HTTP method of the request
        /// </summary>
        public string Method { get; set; }


        /// <summary>
        /// Creates an instance of the RobDefaultRequest with the specified URL.
        /// </summary>
        /// <param name="url">The URL of the host to which the request shall be sent</param>
        public RobDefaultRequest(String url)
            : this(url, (string)null)
        {
        }

		private Dictionary<string, string> headers = new Dictionary<string, string>();
        /// <summary>
        /// This overload does not set Method.
        /// </summary>
        public RobDefaultRequest(String url, object entity)
        {
            this.url = url;
            this.entity = entity;
        }

        /// <summary>
        /// Creates an instance of the RobDefaultRequest with the specified URL and HTTP method.
        /// </summary>
        /// <param name="url">The URL of the host to which the request shall be sent</param>
        /// <param name="method">HTTP method to be used for this request that shall be sent to the host.
        /// e.g DELETE, PUT, POST...</param>
        public RobDefaultRequest(String url, string method)
        {
            this.url = url;
            this.Method = method;
        }

        /// <summary>
        /// Returns the URI on which the request was initiated
        /// </summary>
        /// <returns>URI for this request</returns>
        public String GetURI()
        {
            return this.url;
        }

        /// <summary>
        /// Sets the entity for this request
        /// </summary>
        /// <param name="entity">An Object (Builder)that represents the contents of a resource</param>
        public void SetEntity(object entity)
        {
            this.entity = entity;
        }

        /// <summary>
        /// Returns the entity been set for this request
        /// </summary>
        /// <returns>An Object(Builder) that represents the contents of a resource</returns>
        public object GetEntity()
        {
            //The name value pairs must always override the direct entity set
            if (this.nvPairs != null)
            {
                return this.nvPairs;
            }
            return this.entity;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the same header name is added twice.
        /// </summary>
        public void AddHeader(String name, String value)
        {
            headers.Add(name, value);
        }

        /// <summary>
        /// Returns the live dictionary; changes made by the caller affect this request.
        /// </summary>
        public Dictionary<string, string> GetHeaders()
        {
            return headers;
        }

        public void AddParameter(String name, String value)
        {
            if (this.nvPairs == null)
            {
                this.nvPairs = new NameValueCollection();
            }

            // NameValueCollection keeps repeated names as several values under one key.
            this.nvPairs.Add(name, value);
        }
    }
}
