/*
 * Checks the Common library's helpers in two ways. Some tests compare against what this machine
 * reports about itself: the current process's owner, /proc/uptime (so Linux is needed), Mono's
 * counters, the loopback address and this test assembly's name. The others use fixed inputs with
 * known outputs. Static state is shared only through AppNameManager's map and TestLog. Tests that
 * read TestLog clear it first, and the app-name test asserts only on paths it maps itself.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;
using PriteTec.Common;
using PriteTec.Common.Utils;
using Xunit;

namespace PriteTec.Tests
{
    public class CommonLibraryTests
    {
        [Fact]
        public void ProcessOwnerIsTheAccountInDomainBackslashUserForm()
        {
            int pid = Process.GetCurrentProcess().Id;
            string account = Environment.UserDomainName + "\\" + Environment.UserName;
            Assert.Equal(account, ProcessManager.GetOwnerAccountName(pid));
            // int.MaxValue is above any process id Linux hands out, so no process has it and the
            // helper gives its NO OWNER text.
            Assert.Equal("NO OWNER", ProcessManager.GetOwnerAccountName(int.MaxValue));
            Assert.True(ProcessManager.IsProcessByAccount(account, pid));
            // The owner's name is a prefix of this account text, so a match only on the beginning
            // of the name must still be refused.
            Assert.False(ProcessManager.IsProcessByAccount(account + "x", pid));
        }

        [Fact]
        public void UptimeAgreesWithProcUptime()
        {
            // The first field of /proc/uptime is the seconds since boot, with a fraction written
            // with a dot, hence the invariant culture.
            double seconds = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
            TimeSpan uptime = DateTimeConverter.GetUptime();
            Assert.True(uptime.TotalSeconds > 0);
            // Three seconds either side covers the time between reading the file and the call, and
            // a boot time kept in whole seconds.
            Assert.InRange(uptime.TotalSeconds, seconds - 3, seconds + 3);
        }

        [Fact]
        public void PerformanceCounterHelperReadsMonosCounters()
        {
            Assert.Contains("_Total", PerformanceCounterHelper.GetInstanceNames("Processor"));
            using (var counter = new PerformanceCounter("Mono Memory", "Total Physical Memory"))
            {
                // Total Physical Memory belongs to Mono's own Mono Memory category, and any
                // running machine has more than zero.
                Assert.True(PerformanceCounterHelper.GetNextValue(counter) > 0);
            }
        }

        [Fact]
        public void SystemFactsComeFromThisMachine()
        {
            Assert.True(IPAddress.IsLoopback(IPAddress.Parse(new NetworkUtil().GetHostToIp("localhost"))));
            // The expected text mirrors the helper: the version number, then " (64) " or " (32) "
            // with a space on both sides.
            Assert.Equal(OsInfo.GetVersionNumber() + (Environment.Is64BitOperatingSystem ? " (64) " : " (32) "), OsInfo.GetVersionNumberWithBit());
            Assert.Equal("PriteTec.Tests", Common.Utils.FileVersionInfo.GetAppNameAndVersion(GetType().Assembly.Location).Item1);
            // A path that does not exist must throw rather than give empty names.
            Assert.Throws<FileNotFoundException>(() => Common.Utils.FileVersionInfo.GetAppNameAndVersion("/nonexistent/app.exe"));
        }

        [Fact]
        public void EncryptionRoundTripsAndAWrongPasswordOrCorruptDataGivesNull()
        {
            string secret = EncDecryptor.Encrypt("agent secret", "password");
            Assert.NotEqual("agent secret", secret);
            Assert.Equal("agent secret", EncDecryptor.Decrypt(secret, "password"));
            Assert.Null(EncDecryptor.Decrypt(secret, "wrong"));
            // Bytes that Encrypt did not produce also give null, not an exception.
            Assert.Null(EncDecryptor.Decrypt(new byte[] { 1, 2, 3 }, "password"));

            // The byte overloads must round-trip raw bytes, including 250, which is not valid as a
            // UTF-8 byte.
            byte[] bytes = { 0, 1, 2, 250 };
            Assert.Equal(bytes, EncDecryptor.Decrypt(EncDecryptor.Encrypt(bytes, "password"), "password"));
        }

        [Fact]
        public void UnixTimeTakesSecondsOrMillisecondsAndConvertsBack()
        {
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local);
            // The time has no fraction of a second, so dividing the milliseconds by 1000 loses
            // nothing, and UnixTimeToDateTime must tell seconds from milliseconds by their size.
            // In a UTC zone, for example, the two values are 1577934245000 and 1577934245.
            long millis = DateTimeConverter.DateTimeToUnixTime(time);
            Assert.Equal(time, DateTimeConverter.UnixTimeToDateTime(millis));
            Assert.Equal(time, DateTimeConverter.UnixTimeToDateTime(millis / 1000));
        }

        [Fact]
        public void JsonIsCamelCaseAndEmptyInputGivesEmptyOrDefault()
        {
            Assert.Equal("{\"alertValue\":\"a\"}", JsonUtil.Serialize(new { AlertValue = "a" }));
            // Null serializes to the empty string, not to the JSON text null.
            Assert.Equal(string.Empty, JsonUtil.Serialize(null));
            Assert.Null(JsonUtil.Deserialize<Common.Db.Records.AlertRecord>(string.Empty));
            // Reading maps the camel-case cpuUsage onto the CpuUsage property.
            Assert.Equal(5, JsonUtil.Deserialize<Common.Db.Records.AgentConfigRecord>("{\"cpuUsage\":5}").CpuUsage);
        }

        [Fact]
        public void AppNameIsTheMappedNameOrTheFileName()
        {
            Assert.Equal("tool.exe", AppNameManager.Get("/opt/unmapped/tool.exe"));
            AppNameManager.AddOrUpdate("/opt/mapped/tool.exe", "Tool");
            // A second AddOrUpdate on the same path replaces the first name instead of failing on
            // a duplicate key.
            AppNameManager.AddOrUpdate("/opt/mapped/tool.exe", "Mapped Tool");
            Assert.Equal("Mapped Tool", AppNameManager.Get("/opt/mapped/tool.exe"));
            // Empty input gives empty output, with no exception.
            Assert.Equal(string.Empty, AppNameManager.Get(string.Empty));
        }

        [Fact]
        public void IsNumericTakesInvariantNumbersOnly()
        {
            // With the default style, the invariant comma is a thousands separator, so -1,234.5
            // counts as numeric.
            Assert.True("-1,234.5".IsNumeric());
            Assert.False("12a".IsNumeric());
            Assert.False(" ".IsNumeric());
            // NumberStyles.Float allows no thousands separator and the invariant decimal point is
            // a dot, so 1,5 is refused, although some cultures read it as one and a half.
            Assert.False("1,5".IsNumeric(NumberStyles.Float));
        }

        [Fact]
        public void RalneRoWritesOnlyAtEnabledLevels()
        {
            var target = new MemoryTarget { Layout = "${level} ${message}" };
            var factory = new LogFactory();
            var config = new LoggingConfiguration(factory);
            // Only Warn to Fatal reach the target, so the three lower calls must write nothing.
            config.AddRule(LogLevel.Warn, LogLevel.Fatal, target);
            factory.Configuration = config;
            Logger logger = factory.GetLogger("test");

            RalneRo.Trace(logger, "t");
            RalneRo.Debug(logger, "d");
            RalneRo.Info(logger, "i");
            RalneRo.Warn(logger, "w");
            RalneRo.Error(logger, "e");
            RalneRo.Fatal(logger, "f");
            // MemoryTarget keeps the rendered lines in order, so this also checks that each level
            // wrote once, under its own name.
            Assert.Equal(new[] { "Warn w", "Error e", "Fatal f" }, target.Logs);
        }

        [Fact]
        public void UnhandledExceptionsAreLogged()
        {
            TestLog.Clear();
            PriteTecExceptionHandler.Handle_UnhandledException(this, new UnhandledExceptionEventArgs(new PriteTecException("agent failed"), false));
            // The handler logs the exception's message, which WaitFor looks for.
            Assert.True(TestLog.WaitFor("agent failed", 1));
            // A null event argument must not throw, and the handler still logs its FATAL ERROR
            // text.
            PriteTecExceptionHandler.Handle_UnhandledException(this, null);
            Assert.True(TestLog.WaitFor("FATAL ERROR", 1));
        }
    }
}
