using System;

namespace AccountAlarm.HaveIBeenPwnedApi.Exceptions
{
    /// <summary>
    /// Raised when the breach service answers 404: the address is in no breach.
    /// </summary>
    public class NotFoundException : Exception
    {
    }
}
