namespace AccountAlarm.Common.Logger
{
    public class AccountAlarmLogger
    {
        private static readonly object _lock = new object();

        private static AccountAlarmLogger _instance;

        public static AccountAlarmLogger Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // A second thread may have created the instance while this one waited for
                        // the lock. Without this check, it would be created twice.
                        if (_instance == null)
                        {
                            _instance = new AccountAlarmLogger();
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
