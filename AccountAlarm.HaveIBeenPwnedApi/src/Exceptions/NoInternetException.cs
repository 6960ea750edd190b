using System;

namespace AccountAlarm.HaveIBeenPwnedApi.Exceptions
{
    /// <summary>
    /// Raised when the breach service's host can't be resolved or reached.
    /// </summary>
    public class NoInternetException : Exception
    {
    }
}
