/*
 * Sends entries through the logger into the clientLog.db store and reads them back with Query,
 * checking levels, call sites, the Module, Topic and Writer fields, the keyword columns, the time
 * range and clearing the table. The constructor points the singleton at clientLog.db before each
 * test, and the Query helper searches a window from one minute before to one minute after now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PRIDENO.Log.Tests
{
    /// <summary>
    /// Entries go from the log call through NLog (src/NLog.config) into clientLog.db and back out
    /// of Query.
    /// </summary>
    public class StoreTests
    {
        private readonly Logger _logger = Logger.Instance;

        public StoreTests()
        {
            // xUnit runs the constructor before each test, which points the singleton back at
            // clientLog.db after LoggerTests has loaded temporary files.
            _logger.EnsureCreateLogDb("clientLog.db");
        }

        private async Task<List<LogInfo>> Query(string keyword)
        {
            // A null keyword applies no text filter, so the query returns everything in the
            // window.
            return (await _logger.Query(keyword, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1))).ToList();
        }

        [Fact]
        public async Task EveryLevel_ComesBackWithLevelMessageAndCallSite()
        {
            string text = Guid.NewGuid().ToString();
            var site = new LogDiagnoseInfo("Window", "Load", 7);

            _logger.Info(text + LogLevel.Info, site);
            _logger.Debug(text + LogLevel.Debug, site);
            _logger.Warn(text + LogLevel.Warn, site);
            _logger.Error(text + LogLevel.Error, site);
            _logger.Fatal(text + LogLevel.Fatal, site);

            List<LogInfo> entries = await Query(text);
            // The levels are compared as an ordered array, so the entries must come back in the
            // order they were logged.
            Assert.Equal(new[] { LogLevel.Info, LogLevel.Debug, LogLevel.Warn, LogLevel.Error, LogLevel.Fatal }, entries.Select(e => e.Level).ToArray());
            Assert.All(entries, e => Assert.Equal(text + e.Level, e.Message));
            // The line number 7 is stored and returned as the string "7".
            Assert.All(entries, e => Assert.Equal(("Window", "Load", "7"), (e.Class, e.Method, e.LineNumber)));
        }

        [Fact]
        public async Task LogInfo_ComesBackWithModuleTopicAndWriter()
        {
            string text = Guid.NewGuid().ToString();

            _logger.Log(new LogInfo { Level = LogLevel.Warn, Message = text, Module = "登录", Topic = "界面库", Writer = LogWriter.DecodingLibrary });

            LogInfo entry = Assert.Single(await Query(text));
            Assert.Equal(("登录", "界面库", LogWriter.DecodingLibrary), (entry.Module, entry.Topic, entry.Writer));
        }

        [Fact]
        public async Task Query_MatchesKeywordColumnsAndTimeRange()
        {
            string text = Guid.NewGuid().ToString();
            DateTime before = DateTime.Now.AddSeconds(-2);

            _logger.Log(new LogInfo { Message = "message " + text });
            _logger.Log(new LogInfo { Module = "module " + text });
            _logger.Log(new LogInfo { Method = "method " + text });
            _logger.Log(new LogInfo { StackTrace = "stack " + text });
            _logger.Log(new LogInfo { Topic = "topic " + text });
            _logger.Log(new LogInfo { Class = "class " + text });

            // Six entries are logged but only five match: the one with the text only in Class is
            // not found by the keyword search, yet the null-keyword query below still returns it.
            Assert.Equal(5, (await Query(text)).Count);
            // A range ending two seconds before the logging, and one starting two seconds after
            // it, must both return nothing.
            Assert.Empty(await _logger.Query(text, before.AddHours(-1), before));
            Assert.Empty(await _logger.Query(text, DateTime.Now.AddSeconds(2), DateTime.Now.AddHours(1)));
            Assert.Contains(await Query(null), e => e.Class == "class " + text);
        }

        [Fact]
        public async Task CleanDbTable_LeavesQueryNothing()
        {
            _logger.Info(Guid.NewGuid().ToString());

            // CleanDbTable empties the whole table, so entries from every earlier test are gone as
            // well.
            await _logger.CleanDbTable();

            Assert.Empty(await Query(null));
        }
    }
}
