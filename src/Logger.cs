/*
 * Turns each log call into a LogInfo and sends it two ways. Log queues it for a background loop
 * that raises Logging once per record, in queue order, and in the same call writes it through NLog
 * with the diagnostic fields as event properties. The level helpers differ only in the level they
 * set; Exp folds exception text in, and HighFrequencyLog drops a message repeated within ten
 * seconds. Query, CleanDbTable and LoadLogDb work on the SQLite log table through the static
 * Helper, which opens its shared connection on demand and is closed after each use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using PRIDENO.Log.SQLite;

namespace PRIDENO.Log
{
    public class Logger : ILogger
    {
        /// <summary>
        /// Shared instance; because the constructor is public, each further new Logger starts its
        /// own queue and background loop.
        /// </summary>
        public static readonly Logger Instance = new Logger();
        private const string ClientLogTableName = "clientLog";
        private NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Records waiting for Logging subscribers; filled by Log from any thread and drained only
        /// by the loop started in the constructor.
        /// </summary>
        private ConcurrentQueue<LogInfo> _logsOutput = new ConcurrentQueue<LogInfo>();
        /// <summary>
        /// Wakes the loop after Log enqueues. Being auto-reset, a Set that lands while the loop is
        /// not yet waiting stays signalled, so the next WaitOne returns at once and no record is
        /// left behind.
        /// </summary>
        AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

        public Logger()
        {
            // The loop runs for the life of the process, dequeuing until the queue is empty and
            // then blocking instead of spinning.
            Task.Run(() =>
            {
                while (true)
                {
                    if (_logsOutput.TryDequeue(out LogInfo rs))
                    {
                        try
                        {
                            // Subscribers run on this pool thread one record at a time, so a slow
                            // handler delays later records but never the caller of Log.
                            Logging?.Invoke(rs);
                        }
                        catch (Exception e)
                        {
                            // A failing subscriber is shown like a failure in Log and does not end the loop.
                            MessageBox.Show(e.ToString());
                        }
                    }
                    else
                    {
                        _autoResetEvent.WaitOne();
                    }
                }
            });
        }
        public event Action<LogInfo> Logging;

        /// <summary>
        /// 万一很多相同的异常扔出来 导致应用卡顿 卡死
        /// </summary>
        private List<Tuple<string, int, DateTime>> _highFrequencyCache = new List<Tuple<string, int, DateTime>>();

        public void Info(string msg, LogDiagnoseInfo? diagnoseInfo = null)
        {
            var log = new LogInfo { Level = LogLevel.Info, Message = msg };
            // Diagnostic fields are copied only when given, and LineNumber is stored as text: 42
            // becomes "42". The other level helpers follow the same pattern.
            if (diagnoseInfo.HasValue)
            {
                log.Class = diagnoseInfo.Value.Class;
                log.Method = diagnoseInfo.Value.Method;
                log.LineNumber = diagnoseInfo.Value.LineNumber.ToString();
            }

            Log(log);
        }

        public void Debug(string msg, LogDiagnoseInfo? diagnoseInfo = null)
        {
            var log = new LogInfo { Level = LogLevel.Debug, Message = msg };
            if (diagnoseInfo.HasValue)
            {
                log.Class = diagnoseInfo.Value.Class;
                log.Method = diagnoseInfo.Value.Method;
                log.LineNumber = diagnoseInfo.Value.LineNumber.ToString();
            }

            Log(log);
        }

        public void Warn(string msg, LogDiagnoseInfo? diagnoseInfo = null)
        {
            var log = new LogInfo { Level = LogLevel.Warn, Message = msg };
            if (diagnoseInfo.HasValue)
            {
                log.Class = diagnoseInfo.Value.Class;
                log.Method = diagnoseInfo.Value.Method;
                log.LineNumber = diagnoseInfo.Value.LineNumber.ToString();
            }

            Log(log);
        }

        public void Error(string msg, LogDiagnoseInfo? diagnoseInfo = null)
        {
            var log = new LogInfo { Level = LogLevel.Error, Message = msg };
            if (diagnoseInfo.HasValue)
            {
                log.Class = diagnoseInfo.Value.Class;
                log.Method = diagnoseInfo.Value.Method;
                log.LineNumber = diagnoseInfo.Value.LineNumber.ToString();
            }

            Log(log);
        }

        public void Fatal(string msg, LogDiagnoseInfo? diagnoseInfo = null)
        {
            var log = new LogInfo { Level = LogLevel.Fatal, Message = msg };
            if (diagnoseInfo.HasValue)
            {
                log.Class = diagnoseInfo.Value.Class;
                log.Method = diagnoseInfo.Value.Method;
                log.LineNumber = diagnoseInfo.Value.LineNumber.ToString();
            }

            Log(log);
        }

        public void Exp(Exception exp, string msg, LogDiagnoseInfo? diagnoseInfo = null)
        {
            // Always logged as Fatal. With msg "Save" and exception message "x" the text is
            // "Save:x"; with null or empty msg it is just "x".
            var log = new LogInfo { Level = LogLevel.Fatal, Message = (string.IsNullOrEmpty(msg) ? string.Empty : (msg + ":")) + exp.Message, StackTrace = exp.StackTrace };
            if (diagnoseInfo.HasValue)
            {
                log.Class = diagnoseInfo.Value.Class;
                log.Method = diagnoseInfo.Value.Method;
                log.LineNumber = diagnoseInfo.Value.LineNumber.ToString();
            }

            Log(log);
        }

        public void Log(LogInfo log)
        {
            try
            {
                // Enqueue comes before Set so the woken loop is sure to find the record.
                _logsOutput.Enqueue(log);
                _autoResetEvent.Set();

                // The same record also goes to NLog under an empty logger name. Topic, Writer and
                // the diagnostic fields travel as event properties, so NLog layouts can read them
                // by these keys.
                var nLog = new MyLogEventInfo(ToNLogLevel(log.Level), string.Empty, log.Message)
                {
                    TimeStamp = DateTime.Now,
                };
                nLog.Properties["Module"] = log.Module;
                nLog.Properties["Class"] = log.Class;
                nLog.Properties["Method"] = log.Method;
                nLog.Properties["LineNumber"] = log.LineNumber;
                nLog.Properties["StackTrace"] = log.StackTrace;
                nLog.Properties["Topic"] = log.Topic;
                nLog.Properties["Writer"] = log.Writer;

                _logger.Log(ToNLogLevel(log.Level), nLog);
            }
            catch (Exception e)
            {
                // Any failure here, in queueing or in NLog, is shown in a message box instead of
                // reaching the caller.
                MessageBox.Show(e.ToString());
            }
        }

        public void EnsureCreateLogDb(string fileFullName)
        {
            // Leaves Helper pointed at this file with its connection closed, so later queries read
            // this database.
            Helper.CheckLogDbFile(fileFullName);
        }

        private NLog.LogLevel ToNLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                    return NLog.LogLevel.Trace;
                case LogLevel.Debug:
                    return NLog.LogLevel.Debug;
                case LogLevel.Info:
                    return NLog.LogLevel.Info;
                case LogLevel.Warn:
                    return NLog.LogLevel.Warn;
                case LogLevel.Error:
                    return NLog.LogLevel.Error;
                case LogLevel.Fatal:
                    return NLog.LogLevel.Fatal;
                default:
                    // Values outside the defined levels map to Off.
                    return NLog.LogLevel.Off;
            }
        }

        public async Task<IEnumerable<LogInfo>> Query(string keyword, DateTime startTime, DateTime endTime)
        {
            List<LogInfo> listRs = new List<LogInfo>();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            // Both bounds are formatted as local-time text and compared with BETWEEN, so both ends
            // are included.
            string sql = $"select * from {ClientLogTableName} where LogTime between '{startTime.ToString("yyyy-MM-dd HH:mm:ss")}' and '{endTime.ToString("yyyy-MM-dd HH:mm:ss")}'";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword becomes one parameter matched as a substring against five columns;
                // Class, Level and LineNumber are not searched.
                sql += "and (Message like @keyword or Module like @keyword or Method like @keyword or StackTrace like @keyword or Topic like @keyword) ";
                parameters.Add(new SQLiteParameter("@keyword", "%" + keyword + "%"));
            }

            try
            {
                // Helper opens the shared connection on demand; the Close below releases it so the
                // next call reopens.
                SQLiteDataReader data = await Helper.ExecuteSQL(sql, parameters.ToArray());
                while (data.Read())
                {
                    // Level is stored as text and parsed back by name. Writer comes back from the
                    // integer column as a long and is then cast to the enum.
                    listRs.Add(new LogInfo
                    {
                        Level = (LogLevel)Enum.Parse(typeof(LogLevel), data["Level"].ToString()),
                        LogTime = (DateTime)data["LogTime"],
                        Message = data["Message"].ToString(),
                        Class = data["Class"].ToString(),
                        Method = data["Method"].ToString(),
                        LineNumber = data["LineNumber"].ToString(),
                        Module = data["Module"].ToString(),
                        StackTrace = data["StackTrace"].ToString(),
                        Topic = data["Topic"].ToString(),
                        Writer = (LogWriter)(long)data["Writer"]
                    });
                }
                Helper.Close();
            }
            catch (Exception e)
            {
                // A failure is logged through Exp, and rows read before it are still returned.
                Exp(e, "日志查询异常");
            }

            return listRs;
        }

        public async Task CleanDbTable()
        {
            // Removes every row but keeps the table.
            await Helper.ExecuteSQL($"delete from {ClientLogTableName}");
            Helper.Close();
        }

        public void LoadLogDb(string filePath)
        {
            // Only swaps the connection; the file is opened on the next query.
            Helper.SetSqliteCon(filePath);
        }

        /// <summary>
        /// 写入高频率日志 
        /// 万一很多相同的异常扔出来 导致应用卡顿 卡死
        /// 10s内 相同的日志最多写入一条
        /// </summary>
        public void HighFrequencyLog(LogLevel logLevel ,string msg, LogDiagnoseInfo? diagnoseInfo = null)
        {
            try
            {
                // The lock makes pruning, the duplicate check and the append one step, so two
                // threads with the same message cannot both pass.
                lock (_highFrequencyCache)
                {
                    // Entries are appended in the order they were logged, so the first one newer
                    // than ten seconds marks where the stale ones end. Example: entries at 0s, 5s
                    // and 12s with now at 14s give a cutoff of 4s; index 1 is found and one entry
                    // is removed. If none is newer, all are stale and the list is cleared.
                    int removeCount = _highFrequencyCache.FindIndex(item => item.Item3 > DateTime.Now.AddSeconds(-10));
                    if (removeCount != -1)
                    {
                        _highFrequencyCache.RemoveRange(0, removeCount);
                    }
                    else
                    {
                        _highFrequencyCache.Clear();
                    }

                    // Length is compared first as a cheap filter before the full string. Level and
                    // diagnostic info play no part, so the same text at another level is also
                    // dropped.
                    if (_highFrequencyCache.Any(item => item.Item2 == msg.Length && item.Item1 == msg))
                    {
                        return;
                    }

                    var log = new LogInfo { Level = logLevel, Message = msg };
                    if (diagnoseInfo.HasValue)
                    {
                        log.Class = diagnoseInfo.Value.Class;
                        log.Method = diagnoseInfo.Value.Method;
                        log.LineNumber = diagnoseInfo.Value.LineNumber.ToString();
                    }

                    Log(log);

                    // The record's own LogTime starts its ten-second window.
                    _highFrequencyCache.Add(new Tuple<string, int, DateTime>(msg, msg.Length, log.LogTime));
                }
            }
            catch (Exception e)
            {
                // Failures are logged as an ordinary Fatal entry, which is not itself
                // rate-limited.
                Exp(e, "写入高频日志异常");
            }
        }
    }
}
