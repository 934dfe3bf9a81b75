/*
 * Checks the static error logger. Without a logger it is disabled and its calls do nothing. With a
 * log4net logger attached, it writes only entries at or above the repository's threshold, fills in
 * format arguments and appends exception text. A private log4net repository keeps the default
 * configuration untouched.
 */
extern alias lib;
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using lib::SELVEREN.Common.Logging;
using SELVEREN.GnssNav;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // Job 7: log errors to a file through the product's logger.
    public class ErrorLoggerTests
    {
        [Fact]
        public void WritesErrorsToAFileAboveTheThreshold()
        {
            Assert.False(ErrorLogger.IsErrorEnabled);
            // Logging before any logger is set must not throw.
            ErrorLogger.Error("no logger yet");

            string file = Path.Combine(Path.GetTempPath(), "p005-" + Path.GetRandomFileName() + ".log");
            // The repository is named after the unique file name, so repeated runs never reuse a
            // repository name.
            var repository = (Hierarchy)LogManager.CreateRepository(Path.GetFileName(file));
            var appender = new FileAppender { File = file, AppendToFile = false, Layout = new PatternLayout("%level %message%newline%exception") };
            appender.ActivateOptions();
            repository.Root.AddAppender(appender);
            // Warn is the threshold, so Debug is dropped while Error and Fatal pass.
            repository.Root.Level = Level.Warn;
            repository.Configured = true;
            try
            {
                ErrorLogger.Logger = new Log4NetLogger(LogManager.GetLogger(repository.Name, "p005"));
                ErrorLogger.Debug("hidden");
                ErrorLogger.ErrorFormatted("Track {0} could not be saved", 7);
                ErrorLogger.Fatal("Disk gone", new IOException("no space"));
                // Shutdown closes the file appender, which flushes its output before the file is
                // read.
                repository.Shutdown();

                string log = File.ReadAllText(file);
                Assert.DoesNotContain("hidden", log);
                Assert.Contains("ERROR Track 7 could not be saved", log);
                Assert.Contains("FATAL Disk gone", log);
                Assert.Contains("System.IO.IOException: no space", log);
            }
            finally
            {
                // The logger is static, so it is cleared for the tests that run later.
                ErrorLogger.Logger = null;
                File.Delete(file);
            }
        }
    }
}
