/*
 * Uses the shared server fixture to show that each way to the portal ends where the access token
 * is fetched. The token fetch gives an empty string after a 403, and the proxy refuses to send
 * without a token. The scheduled report task ticks once, fails on the token and keeps the stored
 * monitor record. Results are read from TestLog, which each test clears before the messages it
 * waits for.
 */
using System.Collections.Generic;
using PriteTec.Common.ApiModel;
using PriteTec.Server;
using PriteTec.Server.Configs;
using PriteTec.Server.Services;
using PriteTec.Server.Services.Data;
using PriteTec.Server.Services.Tasks;
using Xunit;
using static PriteTec.Tests.ServerFixture;

namespace PriteTec.Tests
{
    /// <summary>
    /// The licence service stand-in refuses every token, so uploads and forwarding stop there.
    /// </summary>
    [Collection("server")]
    public class PortalUploadTests
    {
        [Fact]
        public void RefusedTokenIsEmpty()
        {
            TestLog.Clear();
            Assert.Equal(string.Empty, GpLicenseProxyService.GetAccessToken(false));
            Assert.True(TestLog.WaitFor("(403)", 1));
        }

        [Fact]
        public void PortalProxyStopsAtTheTokenAndRefusesEmptyInput()
        {
            TestLog.Clear();
            Assert.False(PortalProxyService.NewInstance().SendMonitorValues(new List<string>()));
            Assert.False(PortalProxyService.NewInstance().SendAlert(string.Empty));
            // Empty input is refused before any token is asked for, so the token message must not
            // appear.
            Assert.False(TestLog.WaitFor("AccessToken is empty", 1));

            Assert.False(PortalProxyService.NewInstance().SendMonitorValues(new List<string> { "{\"a\":1}" }));
            Assert.True(TestLog.WaitFor("AccessToken is empty", 1));
            // Cleared so that the next wait can't be satisfied by the message SendMonitorValues
            // just wrote.
            TestLog.Clear();
            Assert.False(PortalProxyService.NewInstance().SendAlert("{\"a\":1}"));
            Assert.True(TestLog.WaitFor("AccessToken is empty", 1));
        }

        [Fact]
        public void ReportTaskTriesStoredRecordsAndKeepsThem()
        {
            string monitor = "{\"eventManifest\":{\"eventType\":\"MONITOR\"},\"mark\":\"" + NewVid() + "\"}";
            Assert.Equal((int)ApiResponseCode.RESP_SUCCESS, (int)Call("POST", "/hm/" + NewVid() + "/events", monitor)["code"]);
            try
            {
                // An interval of just over thirty seconds lets one tick fall within the wait
                // below, and Count then shows that only one timer fired.
                ReportConfigManager.GetInstance().SetServerReportInterval(30001);
                MonitorServerManager.GetInstance().RestartReportTask();
                // A second start replaces the timer rather than adding one.
                ScheduledReportTask.GetInstance().Start();
                TestLog.Clear();
                Assert.True(TestLog.WaitFor("OnTick called", 40));
                Assert.True(TestLog.WaitFor("AccessToken is empty", 10));
                Assert.Equal(1, TestLog.Count("OnTick called"));
                // The record posted above is still stored after the failed upload.
                Assert.Contains(DataServiceFactory.CreateMonitorHistoryDataService().Records(int.MaxValue), r => r.MonitorValue == monitor);
            }
            finally
            {
                // Restores 300000 ms, five minutes, and restarts the task so that later tests see
                // the usual schedule.
                ReportConfigManager.GetInstance().SetServerReportInterval(300000);
                MonitorServerManager.GetInstance().RestartReportTask();
            }
        }
    }
}
