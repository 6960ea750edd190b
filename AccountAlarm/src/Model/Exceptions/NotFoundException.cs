using System;

namespace AccountAlarm.Model.Exceptions
{
    /// <summary>
    /// Raised when the breach service answers 404: the address is in no breach.
    /// </summary>
    public class NotFoundException : Exception
    {
    }
}
