using System;
using System.Collections.Specialized;

namespace RobHttpLib.DRAVEVIO.Robotics.Client
{
    /// <summary>
    /// The base interface for all HttpClients.
    /// </summary>    
    public interface IHttpClient : IDisposable
    {
        /// <summary>
        /// Perform HTTP get.
        /// </summary>        
        /// <param name="url">The URL.</param>
        /// <returns>The response</returns>
        /// <exception cref="HttpClientException">Thrown when an exception occured during request or response.</exception>
        IResponse DoGet(string url);
        
        /// <summary>
        /// Perform HTTP put.
        /// </summary>                    
        /// <param name="request">The request.</param>
        /// <returns>The response</returns>        
        /// <exception cref="HttpClientException">Thrown when an exception occured during request or response.</exception>
        IResponse DoPut(IRequest request);

        /// <summary>
        /// Perform HTTP post.
        /// </summary>                
        /// <param name="request">The request.</param>
        /// <returns>The response</returns>
        /// <exception cref="HttpClientException">Thrown when an exception occured during request or response.</exception>
        IResponse DoPost(IRequest request);

        /// <summary>
        /// Perform HTTP dlete.
        /// </summary>        
        /// <param name="url">The URL.</param>
        /// <returns>The response</returns>
        /// <exception cref="HttpClientException">Thrown when an exception occured during request or response.</exception>
        IResponse DoDelete(string url);
        
        /// <summary>
        /// Perform HTTP head
        /// </summary>        
        /// <param name="url">The URL.</param>
        /// <returns>The response</returns>
        /// <exception cref="HttpClientException">Thrown when an exception occured during request or response.</exception>
        IResponse DoHead(string url);

        /// <summary>
        /// Perform HTTP options
        /// </summary>        
        /// <param name="url">The URL.</param>
        /// <returns>The response</returns>
        /// <exception cref="HttpClientException">Thrown when an exception occured during request or response.</exception>
        IResponse DoOptions(string url);

        
        /// <summary>
        /// Create DefaultRequest object with URL
        /// </summary>
        /// <param name="url">The URL</param>
        /// <returns>The DefaultRequest object</returns>
        IRequest CreateRequest(string url);
        
        /// <summary>
        /// Create DefaultRequest object with URL and request body (entity)
        /// </summary>
        /// <param name="url">The URL</param>
        /// <param name="entity">The request body</param>
        /// <returns>The DefaultRequest object</returns>
        IRequest CreateRequest(string url, object entity);
        
        /// <summary>
        /// Create a DefaultResponse object
        /// </summary>
        /// <returns></returns>
        IResponse CreateResponse();
        
        /// <summary>
        /// Get the host for this client
        /// </summary>
        /// <returns>The host name</returns>
        string GetHost();
        
        /// <summary>
        /// Get the username used by this client to perform authentication
        /// </summary>
        /// <returns>The username</returns>
        string GetUserName();
        
        /// <summary>
        /// Get the password used by this client to perform authentication
        /// </summary>
        /// <returns>The password</returns>
        string GetPassword();
        
        /// <summary>
        /// Get the port for this client
        /// </summary>
        /// <returns>The port</returns>        
        int GetPort();

        /// <summary>
        /// Marshall key/val collection to POST/PUT encoded data
        /// </summary>
        /// <param name="nvc">A key/val NameValueCollection</param>
        /// <returns>Form data encoded string</returns>
        string ToFormData(NameValueCollection nvc);
    }
}
