using System;

namespace RobHttpLib.DRAVEVIO.Robotics.Client
{
    /// <summary>
    /// Base for all the exceptions that HttpClient can throw.
    /// </summary>
    public class HttpClientException : Exception
    {
        /// <summary>
        /// Create HttpClientException with the specified error message
        /// </summary>
        /// <param name="message">error message associated with the exception</param>
        public HttpClientException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Create HttpClientException with the specified error message and the inner exception
        /// </summary>
        /// <param name="message">error message associated with the exception</param>
        /// <param name="inner">exception that caused this exception.This will keep track of the StackTraces</param>
        public HttpClientException(String message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
