using System;
using System.Threading;

namespace PRIDENO.Log.Example
{
    /// <summary>
    /// Creates the store, subscribes to Logging, logs each argument plus a warning and a caught
    /// exception, then prints what Query reads back from the file for the last hour.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Logger logger = Logger.Instance;
            logger.EnsureCreateLogDb("clientLog.db");
            logger.Logging += entry => Console.WriteLine($"logged: {entry.Level} {entry.Message}");

            foreach (string message in args)
            {
                logger.Info(message, new LogDiagnoseInfo(nameof(Program), nameof(Main), 20));
            }
            logger.Warn("example warning");
            try
            {
                throw new InvalidOperationException("example failure");
            }
            catch (Exception e)
            {
                logger.Exp(e, "example");
            }

            // Subscribers run on the background loop: give it time before reading back.
            Thread.Sleep(500);
            logger.LoadLogDb("clientLog.db");
            foreach (LogInfo entry in logger.Query(null, DateTime.Now.AddHours(-1), DateTime.Now).Result)
            {
                Console.WriteLine($"stored: {entry.LogTime:yyyy-MM-dd HH:mm:ss} {entry.Level} {entry.Message}");
            }
        }
    }
}
