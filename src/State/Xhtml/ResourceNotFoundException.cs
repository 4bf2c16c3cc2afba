/*
 * Exception raised when a named resource cannot be found or fetching its page fails, with an
 * optional inner exception.
 */
using System;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml
{
    public class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException(string message)
            : base(message)
        {
        }

        public ResourceNotFoundException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
