/*
 * Tests the shared Logger singleton: creating the SQLite store, handing entries to Logging
 * subscribers, logging exceptions as Fatal, throttling repeated HighFrequencyLog text, failed
 * queries and failed Log calls. Most tests go through Received, which subscribes a collector, runs
 * the logging calls, waits for the background loop and unsubscribes again. Each test logs a fresh
 * Guid as its text and keeps only entries carrying it, so entries from other tests on the same
 * singleton are ignored. Test parallelization is disabled because every test and StoreTests share
 * this one instance and its store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIDENO.Log.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Logger.Instance is one object for every test, so any store path or subscriber a test
        /// sets stays in place for the tests that follow.
        /// </summary>
        private readonly Logger _logger = Logger.Instance;

        /// <summary>
        /// Runs the action with a Logging subscriber and returns the entries it received that
        /// carry the given text, waiting up to 5 s for the background loop to hand them on.
        /// </summary>
        private List<LogInfo> Received(string text, int count, Action action)
        {
            // The handler runs on the logger's background loop while the test thread reads, hence
            // a concurrent queue.
            var entries = new ConcurrentQueue<LogInfo>();
            Action<LogInfo> handler = entry => entries.Enqueue(entry);
            _logger.Logging += handler;
            try
            {
                action();
                // The null checks skip entries without a Message, such as the bare LogInfo objects
                // StoreTests logs, instead of throwing inside the wait.
                Func<List<LogInfo>> matching = () => entries.Where(e => e?.Message?.Contains(text) == true).ToList();
                // SpinUntil returns false after 5000 ms without throwing, so a missing entry shows
                // up as a failed count assertion.
                SpinWait.SpinUntil(() => matching().Count >= count, 5000);
                // The extra pause lets any surplus entries arrive, so tests that expect an exact
                // count, such as two of four HighFrequencyLog calls, also catch entries that
                // should have been dropped.
                Thread.Sleep(200);
                return matching();
            }
            finally
            {
                // Unsubscribing in finally keeps a failing action from leaving the collector
                // attached to the singleton.
                _logger.Logging -= handler;
            }
        }

        private static string NewPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
        }

        private static object ClientLogTableCount(string path)
        {
            using (var connection = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                connection.Open();
                // ExecuteScalar returns SQLite's count as a long, so callers compare with 1L.
                var command = new SQLiteCommand("select count(*) from sqlite_master where type = 'table' and name = 'clientLog'", connection);
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void EnsureCreateLogDb_CreatesFileAndTable()
        {
            string path = NewPath();

            _logger.EnsureCreateLogDb(path);

            Assert.True(File.Exists(path));
            Assert.Equal(1L, ClientLogTableCount(path));
        }

        [Fact]
        public void Logging_HandsEachEntryWithLevelAndCallSite()
        {
            string text = Guid.NewGuid().ToString();

            // A subscriber that throws on the first entry must not stop the loop for the next one.
            Action<LogInfo> throwing = null;
            // The variable is declared before the lambda so the lambda can remove itself from
            // Logging.
            throwing = entry =>
            {
                _logger.Logging -= throwing;
                throw new InvalidOperationException(entry.Message);
            };

            var entries = Received(text, 2, () =>
            {
                _logger.Logging += throwing;
                _logger.Warn(text, new LogDiagnoseInfo("Window", "Load", 42));
                _logger.Debug(text);
            });

            // Both entries still reach the collector after the throwing subscriber fails. The
            // Debug call passes no LogDiagnoseInfo, so its Class stays null, and the line number
            // 42 comes back as the string "42".
            Assert.Equal(2, entries.Count);
            Assert.Equal(LogLevel.Warn, entries[0].Level);
            Assert.Equal(text, entries[0].Message);
            Assert.Equal("Window", entries[0].Class);
            Assert.Equal("Load", entries[0].Method);
            Assert.Equal("42", entries[0].LineNumber);
            Assert.Equal(LogLevel.Debug, entries[1].Level);
            Assert.Null(entries[1].Class);
        }

        [Fact]
        public void Exp_LogsFatalWithExceptionMessageAndStackTrace()
        {
            string text = Guid.NewGuid().ToString();
            Exception thrown;
            try
            {
                throw new InvalidOperationException(text);
            }
            catch (Exception e)
            {
                thrown = e;
            }

            var entries = Received(text, 2, () =>
            {
                // With a second argument the message becomes that text, a colon and the exception
                // message, e.g. "load:" + text; the ILogger call with only the exception keeps the
                // bare message.
                _logger.Exp(thrown, "load");
                ((ILogger)_logger).Exp(thrown);
            });

            Assert.Equal(new[] { "load:" + text, text }, entries.Select(e => e.Message));
            Assert.All(entries, e => Assert.Equal(LogLevel.Fatal, e.Level));
            Assert.All(entries, e => Assert.Equal(thrown.StackTrace, e.StackTrace));
            // The exception was thrown inside this test method, so the stored stack trace names
            // it.
            Assert.Contains(nameof(Exp_LogsFatalWithExceptionMessageAndStackTrace), entries[0].StackTrace);
        }

        [Fact]
        public void HighFrequencyLog_PassesSameTextOnceWithinTenSeconds()
        {
            string text = Guid.NewGuid().ToString();

            // Of the four calls only two pass: the immediate repeat of text and its later third
            // repeat are dropped, while the different "-other" text goes through.
            var entries = Received(text, 2, () =>
            {
                _logger.HighFrequencyLog(LogLevel.Error, text);
                _logger.HighFrequencyLog(LogLevel.Error, text);
                _logger.HighFrequencyLog(LogLevel.Error, text + "-other");
                _logger.HighFrequencyLog(LogLevel.Error, text);
            });

            Assert.Equal(new[] { text, text + "-other" }, entries.Select(e => e.Message));
        }

        [Fact]
        public void Query_WithoutTable_ReturnsEmptyAndReportsFatal()
        {
            string path = NewPath();
            // A zero-byte file opens as an empty SQLite database with no clientLog table, so the
            // query fails.
            File.WriteAllBytes(path, new byte[0]);
            _logger.LoadLogDb(path);
            IEnumerable<LogInfo> result = null;

            // The failure is caught inside Query, which returns an empty result and logs a Fatal
            // entry starting with the prefix waited for here.
            var entries = Received("日志查询异常:", 1, () => result = _logger.Query(null, DateTime.MinValue, DateTime.MaxValue).Result);

            Assert.Empty(result);
            Assert.Equal(LogLevel.Fatal, Assert.Single(entries).Level);
            Assert.StartsWith("日志查询异常:", entries[0].Message);

            // The failed query left the connection open; creating the store still makes the table.
            _logger.EnsureCreateLogDb(path);
            Assert.Equal(1L, ClientLogTableCount(path));
        }

        [Fact]
        public void Log_ReportsAFailureWithMessageBox()
        {
            TextWriter error = Console.Error;
            var captured = new StringWriter();
            // MessageBox.Show writes its text to standard error here, so redirecting Console.Error
            // captures the report, which names the exception type; finally restores the real
            // writer.
            Console.SetError(captured);
            try
            {
                _logger.Log(null);
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.Contains(nameof(NullReferenceException), captured.ToString());
        }
    }
}
