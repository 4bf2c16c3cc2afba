using System;
using System.Text;
using System.Text;

using RobHttpLib.DRAVEVIO.Robotics.Client.Impl.Net;
using RobHttpLib.DRAVEVIO.Robotics.Client.Impl.Mock;
using RobHttpLib.DRAVEVIO.Robotics.Client.Impl;

namespace RobHttpLib.DRAVEVIO.Robotics.Client
{
    /// <summary>
    /// Abstract Factory for HTTP Client Handlers
    /// </summary>
    public abstract class HttpClientFactory
    {
        /// <summary>
        ///  Create HttpClient with the specified Host, post and credential that can be used to access the Robot API.
        /// </summary>
        /// <param name="host">Host to which the request messages shall be sent</param>
        /// <param name="port">Port to connect the host on</param>
        /// <param name="username">The username to be used for Authentication.This shall be Base64 encoded</param>
        /// <param name="password">The password to be used for Authentication.This shall be Base64 encoded</param>
        /// <returns>An HttpClient instance for the given host, port, username and password</returns>
        public abstract IHttpClient CreateHttpClient(String host, int port, String username, String password);
        
        
        /// <summary>
        /// Creates a client with no credentials.
        /// </summary>
        public abstract IHttpClient CreateHttpClient(String host, int port);

        
    }

    /// <summary>
    /// A Factory for Net Http Client implementations
    /// </summary>
    public class NetHttpClientFactory : HttpClientFactory
    {
        /// <summary>
        /// The username and password arrive Base64-encoded and are decoded as UTF-8 here; plain
        /// text throws FormatException.
        /// </summary>
        public override IHttpClient CreateHttpClient(String host, int port, String username, String password)
        {
            return new NetHttpClient(host, port, Encoding.UTF8.GetString(Convert.FromBase64String(username)), 
                                                Encoding.UTF8.GetString(Convert.FromBase64String(password)));
        }

        public override IHttpClient CreateHttpClient(string host, int port)
        {
            return new NetHttpClient(host, port);
        }

    }

    public class MockHttpClientFactory : HttpClientFactory
    {

        /// <summary>
        /// Decodes the credentials the same way as the network factory, so both factories take the
        /// same input.
        /// </summary>
        public override IHttpClient CreateHttpClient(String host, int port, String username, String password)
        {
            return new MockHttpClient(host, port, Encoding.UTF8.GetString(Convert.FromBase64String(username)), 
                                                Encoding.UTF8.GetString(Convert.FromBase64String(password)));
        }

        public override IHttpClient CreateHttpClient(string host, int port)
        {
            return new MockHttpClient(host, port);
        }
    }

}
