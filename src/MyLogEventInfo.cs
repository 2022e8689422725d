/*
 * An NLog event whose ToString yields only its formatted message text.
 */
using NLog;

namespace PRIDENO.Log
{
    class MyLogEventInfo : LogEventInfo
    {
        public MyLogEventInfo(){}

        public MyLogEventInfo(NLog.LogLevel level, string loggerName, string message)
            : base(level, loggerName, message)
        {
        }

        public override string ToString()
        {
            return base.FormattedMessage;
        }
    }
}
