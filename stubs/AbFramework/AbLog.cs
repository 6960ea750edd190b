// Stand-in for the maker's AbLog library, which no registry serves: the members the program calls, no more.
using System;

namespace AbLog.Commons.Interfaces
{
    public interface IAbLog
    {
        void Info(string message);
        void Debug(string message);
        void Error(string message);
        void Error(Exception exception);
        void Error(string message, Exception exception);
    }
}
