/*
 * Exception for a fetched page whose state is not a resource state; it carries a message and an
 * optional inner exception.
 */
using System;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml
{
    public class InvalidResourceException: Exception
    {
         public InvalidResourceException(string message)
             : base(message)
        {
        }

        public InvalidResourceException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
