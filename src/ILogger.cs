/*
 * Declares the logging contract. Level-named methods and Exp describe one record each,
 * HighFrequencyLog drops repeats, and Log takes a ready record. Subscribers of Logging receive
 * records later, off the caller's thread. EnsureCreateLogDb and Query cover the SQLite log store.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRIDENO.Log
{
    public interface ILogger
    {
        /// <summary>
        /// 只保存真实会写入日志的日志到缓存队列 后台线程逐条处理
        /// </summary>
        event Action<LogInfo> Logging;

        void Info(string msg, LogDiagnoseInfo? diagnoseInfo = null);
        void Debug(string msg, LogDiagnoseInfo? diagnoseInfo = null);
        void Warn(string msg, LogDiagnoseInfo? diagnoseInfo = null);
        void Error(string msg, LogDiagnoseInfo? diagnoseInfo = null);
        void Fatal(string msg, LogDiagnoseInfo? diagnoseInfo = null);
        void Exp(Exception exp, string msg = null, LogDiagnoseInfo? diagnoseInfo = null);
        void HighFrequencyLog(LogLevel logLevel ,string msg, LogDiagnoseInfo? diagnoseInfo = null);
        void Log(LogInfo logInfo);
        void EnsureCreateLogDb(string fileFullName);
        Task<IEnumerable<LogInfo>> Query(string keyword, DateTime startTime, DateTime endTime);
    }
}
