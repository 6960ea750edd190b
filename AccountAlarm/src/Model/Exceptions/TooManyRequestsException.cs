using System;

namespace AccountAlarm.Model.Exceptions
{
    /// <summary>
    /// Raised when the breach service answers 429: requests came too close together.
    /// </summary>
    public class TooManyRequestsException : Exception
    {
        public TooManyRequestsException(string message)
            : base(message)
        {
        }
    }
}
