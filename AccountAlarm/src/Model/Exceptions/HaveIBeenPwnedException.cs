/*
 * Defines the exception thrown by the breach-lookup client when a response has an unexpected
 * status, with the three usual Exception constructor forms.
 */
using System;

namespace AccountAlarm.Model.Exceptions
{
    public class HaveIBeenPwnedException : Exception
    {
        public HaveIBeenPwnedException()
        {
        }

        public HaveIBeenPwnedException(string message)
            : base(message)
        {
        }

        public HaveIBeenPwnedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
