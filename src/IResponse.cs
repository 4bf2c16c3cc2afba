using System.IO;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml;

namespace RobHttpLib.DRAVEVIO.Robotics.Client
{
    /// <summary>
    /// A response from the controller; consume must be called before the client that made the
    /// request is used again.
    /// </summary>
    public interface IResponse
    {
        /// <summary>
        /// Retrieve the status code and associated string for the HTTP response.
        /// </summary>
        /// <returns>The status</returns>
        Status GetStatus();
        
        /// <summary>
        /// Return the bytestream for the HTTP response.
        /// </summary>
        /// <returns>The response bytestream</returns>
        Stream GetEntityStream();
        
        /// <summary>
        /// Return the response wrapperd in a string.
        /// </summary>
        /// <returns>The response as a string</returns>
        string GetEntityString();
        
        /// <summary>
        /// Checks the HTTP status for OK (200) code.
        /// </summary>
        /// <returns>True if HTTP status code is OK</returns>
        bool IsHttpOK();
        
        /// <summary>
        /// Checks the HTTP status for the span of errors [400; 600].
        /// </summary>
        /// <returns>True if HTTP status is in the range of HTTP errors</returns>
        bool IsError();

        /// <summary>
        /// Retrieves the specified header from the response if it exists.
        /// </summary>
        /// <param name="headername">The header name</param>
        /// <returns>The comma separated list of response headers</returns>
        string GetHeader(string headername);
       
        /// <summary>
        /// Get the application state embedded in the response.
        /// </summary>
        /// <returns>The application state or null if it's not available</returns>
        AppState GetApplicationState();

        /// <summary>
        /// Consume the response in order to be able to reuse the client executing the request
        /// </summary>
        void consume();
    }
}
