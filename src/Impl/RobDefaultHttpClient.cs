using System;
using System.Collections.Specialized;
using System.Web;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.Impl
{
    /// <summary>
    /// Base class for all HttpClient implementation.This class contains
    /// RSG library specific methods.Any specific implementation of HttpClient
    /// can extend this class to make use of the RSG specific methods
    /// </summary>
    public abstract class RobDefaultHttpClient : IHttpClient, IDisposable
    {
        protected string host;
        protected int port;
        protected string username;
        protected string password;


        protected string hostUrl;

        protected string connectionGroupName;


        #region HTTPClient methods

        /// <summary>
        /// This method needs to be implementd by the specific HttpClient library used
        /// to execute a GET request to the specified URI. Please refer to the specific
        /// HttpClient implementations provided for  an example.
        /// </summary>
        public abstract IResponse DoGet(string url);

        /// <summary>
        /// This method needs to be implementd by the specific HttpClient library used
        /// to execute a PUT request to the specified URI. Please refer to the specific
        /// HttpClient implementations provided for  an example.
        /// </summary>
        public abstract IResponse DoPut(IRequest request);

        /// <summary>
        /// This method needs to be implementd by the specific HttpClient library used
        /// to execute a POST request to the specified URI. Please refer to the specific
        /// HttpClient implementations provided for  an example.
        /// </summary>
        public abstract IResponse DoPost(IRequest request);

        /// <summary>
         /// This method needs to be implementd by the specific HttpClient library used
        /// to execute a DELETE request to the specified URI. Please refer to the specific
        /// HttpClient implementations provided for  an example.
        /// </summary>
        public abstract IResponse DoDelete(string url);

        /// <summary>
        /// This method needs to be implementd by the specific HttpClient library used
        /// to execute a HEAD request to the specified URI. Please refer to the specific
        /// HttpClient implementations provided for  an example.
        /// </summary>
        public abstract IResponse DoHead(string url);

        /// <summary>
        /// This method needs to be implementd by the specific HttpClient library used
        /// to execute a OPTIONS request to the specified URI. Please refer to the specific
        /// HttpClient implementations provided for  an example.
        /// </summary>
        public abstract IResponse DoOptions(string url);

        /// <summary>
        /// This method needs to clean up any resources held by this HttpClient implementation.
        /// </summary>
        public abstract void Dispose();


        #endregion

        #region Other methods



        /// <summary>
        /// Create an HttpClient for the specified host on port 80.
        /// </summary>
        /// <param name="host">name of the host to connect to</param>
        protected RobDefaultHttpClient(String host)
            : this(host, 80)
        {
            // This overrides the group name already set by the chained constructor; the value is
            // just another new Guid.
            this.connectionGroupName = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Create an HttpClient for the specified host and port.
        /// </summary>
        /// <param name="host">name of the host to connect to</param>
        /// <param name="port">port of the host to connect on</param>
        protected RobDefaultHttpClient(String host, int port)
            : this(host, port, null, null)
        {
            this.connectionGroupName = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Create an HttpClient for the specified host, port and the credentials that needed to be used for authentication.
        /// </summary>
        /// <param name="host">name of the host to connect to</param>
        /// <param name="port">port of the host to connect on</param>
        /// <param name="username">name of the user with which the messages will be sent to the host.
        /// HttpClient used basic authentication.</param>
        /// <param name="password">password of the user with which the messages will be sent to the host.
        /// HttpClient used basic authentication.</param>
        protected RobDefaultHttpClient(String host, int port, String username, String password)
        {
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
            this.hostUrl = String.Format("http://{0}:{1}", host, port);
            // Each client gets its own connection group name, so its connections are not shared
            // with other clients.
            this.connectionGroupName = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Helper method to convert relative URIs to an absolute URL
        /// </summary>
        /// <param name="strUrl">Relative URL</param>
        /// <returns>Absolute URL string for the given relative URI</returns>
        protected String GetAbsoluteURL(String strUrl)
        {
            if (strUrl.StartsWith("http"))
            {
                return strUrl;
            }
            return hostUrl + "/" + strUrl;
        }


        /// <summary>
        /// A Factory method to create an instance of a RobDefaultRequest.
        /// </summary>
        /// <param name="url">The URL to used by the Request</param>
        /// <returns>Returns an instance of a RobDefaultRequest for the given URL</returns>
        public IRequest CreateRequest(String url)
        {
            return new RobDefaultRequest(url);
        }

        /// <summary>
        /// A Factory method to create an instance of a RobDefaultRequest.
        /// </summary>
        /// <param name="url">The URL to used by the Request</param>
        /// <param name="entity">Entity that needs to be used for the POST, PUT methods</param>
        /// <returns>Returns an instance of a RobDefaultRequest for the given URL</returns>
        public IRequest CreateRequest(String url, object entity)
        {
            return new RobDefaultRequest(url, entity);
        }


        /// <summary>
        /// Return the host with which this instance of HttpClient is associated.
        /// </summary>
        /// <returns>the host with which this HttpClient is associated</returns>
        public String GetHost()
        {
            return this.host;
        }

        /// <summary>
        /// Return the username with which this HttpClient is associated.
        /// </summary>
        /// <returns>The username with which this HttpClient is associated</returns>
        public String GetUserName()
        {
            return this.username;
        }

        /// <summary>
        /// Return the password with which this HttpClient is associated
        /// </summary>
        /// <returns>the password with which this HttpClient is associated</returns>
        public String GetPassword()
        {
            return this.password;
        }

        /// <summary>
        /// Return the port with which this HttpClient is associated
        /// </summary>
        /// <returns>the port with which this HttpClient is associated</returns>
        public int GetPort()
        {
            return this.port;
        }

        /// <summary>
        /// Converts a given NameValueCollection into a Key=Value&amp;Key=value... for to be 
        /// used in the request body as schema/form-url type mime.
        /// </summary>
        /// <param name="nvc">the name value collection that needs to be transformed into the schema-url type</param>
        /// <returns>a string that contains a key=val pair for each key in the given  NameValueCollection 
        /// seperated by &amp;</returns>
        public string ToFormData(NameValueCollection nvc)
        {
            // Keys and values are URL-encoded. A key with several values is read through nvc[key],
            // which joins them with commas into one pair. A null key is possible.
            return string.Join("&", Array.ConvertAll(nvc.AllKeys, key =>
                string.Format("{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(nvc[key]))
                )
            );
        }
        #endregion


        public abstract IResponse CreateResponse();
    }
}
