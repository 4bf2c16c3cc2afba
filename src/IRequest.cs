namespace RobHttpLib.DRAVEVIO.Robotics.Client
{
    /// <summary>
    /// Defines the HttpClient interface to a request.<br/>
    /// It has methods to set query params, add headers and set body.
    /// </summary>
    public interface IRequest
    {
        /// <summary>
        /// Get the URI for the request 
        /// </summary>
        /// <returns>The URI</returns>
        string GetURI();

        /// <summary>
        /// Set the request body
        /// </summary>
        /// <param name="entity">The body</param>
        void SetEntity(object entity);
        
        /// <summary>
        /// Get the request body
        /// </summary>
        /// <returns>The request body</returns>
        object GetEntity();
        
        /// <summary>
        /// Add a HTTP header
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="value">value</param>
        void AddHeader(string name, string value);                
        
        /// <summary>
        /// Add a query parameter to the request
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="value">value</param>
        void AddParameter(string name, string value);                                  
        
        /// <summary>
        /// The HTTP request method (DELETE, GET, HEAD, OPTIONS, POST, PUT)
        /// </summary>
        string Method { get; set; }
    }
}
