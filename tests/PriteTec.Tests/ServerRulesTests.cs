/*
 * Checks the server's rules one at a time: the report interval floors, the agent config record's
 * validity and equality checks, the data services' ordering, removal and purging, concurrent store
 * access, the JSON response shape, report value lookup and reading the portal host from the
 * registry. Several tests share stored state, namely the config manager singleton, the database
 * files and a machine registry key. Each test therefore resets or removes what it writes, so later
 * tests start from known values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using PriteTec.Common.ApiModel;
using PriteTec.Common.Db;
using PriteTec.Common.Db.Records;
using PriteTec.Common.Utils;
using PriteTec.Server.Configs;
using PriteTec.Server.Services.Data;
using PriteTec.Server.Services.Data.Impl;
using PriteTec.Server.Services.Model;
using Xunit;

namespace PriteTec.Tests
{
    public class ServerRulesTests
    {
        [Fact]
        public void ReportIntervalsFallBackToFiveMinutesAtOrBelowThirtySeconds()
        {
            // The manager is a shared singleton, so the finally block puts both intervals back to
            // 300000 for whichever test runs next.
            var config = ReportConfigManager.GetInstance();
            try
            {
                // The setter returns the value it kept: 30000 is at the boundary and falls back to
                // 300000, while 30001 is just above it and stays.
                Assert.Equal(300000, config.SetAgentReportInterval(30000));
                Assert.Equal(30001, config.SetAgentReportInterval(30001));
                Assert.Equal(30001, config.GetAgentReportInterval());
                Assert.Equal(300000, config.SetServerReportInterval(30000));
                Assert.Equal(45000, config.SetServerReportInterval(45000));
            }
            finally
            {
                config.SetAgentReportInterval(300000);
                config.SetServerReportInterval(300000);
            }
        }

        [Fact]
        public void AgentConfigRecordRules()
        {
            var record = new AgentConfigRecord { CpuUsage = 1, MemoryUsage = 1, DiskUsage = 1, SessionCount = 1 };
            // The record's own setter has a higher floor than the manager: 60000 falls back to
            // 300000, and 60001 stays.
            record.ReportInterval = 60000;
            Assert.Equal(300000, record.ReportInterval);
            record.ReportInterval = 60001;
            Assert.Equal(60001, record.ReportInterval);

            Assert.True(record.IsConfigValid());
            // Leaving SessionCount unset is enough to make the record invalid.
            Assert.False(new AgentConfigRecord { CpuUsage = 1, MemoryUsage = 1, DiskUsage = 1 }.IsConfigValid());

            // The copy differs in Id, TimeStamp and VSpaceServerId yet still matches, so the
            // comparison leaves those out; MonitorInterval is compared.
            var copy = new AgentConfigRecord { CpuUsage = 1, MemoryUsage = 1, DiskUsage = 1, SessionCount = 1, ReportInterval = 60001, Id = 9, TimeStamp = 1, VSpaceServerId = "other" };
            Assert.True(record.HasSameValues(copy));
            copy.MonitorInterval = 1;
            Assert.False(record.HasSameValues(copy));
            Assert.False(record.HasSameValues(null));
        }

        [Fact]
        public void AgentReportIntervalUpdatesEveryStoredConfigAboveThirtySeconds()
        {
            var service = DataServiceFactory.CreateAgentConfigDataService();
            // A fresh id keeps this row apart from rows earlier runs left in the same store.
            string vid = ServerFixture.NewVid();
            Assert.True(service.Add(new AgentConfigRecord { VSpaceServerId = vid }));
            // A value of 30000 is refused with false, and 90000 is written to the stored records.
            Assert.False(service.UpdateAgentReportInterval(30000));
            Assert.True(service.UpdateAgentReportInterval(90000));
            Assert.Equal(90000, service.Get(vid).ReportInterval);
            Assert.True(service.Delete(vid));
        }

        [Fact]
        public void AlertHistoryGivesNewestFirstRemovesAndPurgesAfterSevenDays()
        {
            var service = DataServiceFactory.CreateAlertHistoryDataService();
            // An empty id is refused.
            Assert.False(service.Add(string.Empty, "x"));
            Assert.True(service.Add("vid", "first"));
            Assert.True(service.Add("vid", "second"));
            // The timestamp is eight days back: 8 * 24 * 3600 * 1000 = 691,200,000 ms before now,
            // which is past the seven-day limit.
            var old = new AlertRecord { AlertValue = "old", TimeStamp = DateTimeConverter.GetCurrentUnixTime() - 8L * 24 * 3600 * 1000 };
            // Written straight to the store so it keeps its old timestamp; the service's
            // GetRecords then leaves it out.
            Assert.True(AlertHistoryDbImpl.NewInstance("pritetec_server_data.db", DataServiceFactory.TABLE_NAME_ALERT_HISTORY).Add(old));

            List<AlertRecord> records = service.GetRecords(int.MaxValue);
            Assert.DoesNotContain(records, r => r.AlertValue == "old");
            Assert.Equal(new[] { "second", "first" }, records.Take(2).Select(r => r.AlertValue));

            Assert.True(service.Remove(records[0]));
            // The record is gone after the first removal, so a second removal gives false.
            Assert.False(service.Remove(records[0]));
            Assert.Equal("first", service.GetRecords(1).Single().AlertValue);
            Assert.True(service.Remove(service.GetRecords(1).Single()));
        }

        [Fact]
        public void MonitorHistoryGivesNewestFirstAndClearKeepsTheBoundary()
        {
            var db = MonitorHistoryDbImpl.NewInstance("pritetec_test.db", "TBL_MONITOR");
            // Clearing with long.MaxValue empties the table so only the three rows below are
            // present.
            db.Clear(long.MaxValue);
            foreach (long time in new long[] { 1000, 2000, 3000 })
            {
                Assert.True(db.Add(new MonitorRecord { MonitorValue = "v" + time, TimeStamp = time }));
            }
            Assert.Equal(new[] { "v3000", "v2000", "v1000" }, db.GetAll().Select(r => r.MonitorValue));
            // Asking for zero records gives none.
            Assert.Empty(db.GetRecords(0));
            // Only the row at 1000 is removed and the count is returned, so a row stamped exactly
            // at the boundary is kept.
            Assert.Equal(1, db.Clear(2000));
            Assert.Equal(new[] { "v3000", "v2000" }, db.GetAll().Select(r => r.MonitorValue));
        }

        [Fact]
        public async Task StoreReadsWaitForWritesThroughTheSameInstance()
        {
            var configs = AgentConfigDbImpl.NewInstance("pritetec_test.db", "TBL_AGENT_CONFIG");
            var licenses = AgentLicenseDbImpl.NewInstance("pritetec_license_test.db", "TBL_AGENT_LICENSE");
            string vid = ServerFixture.NewVid();
            // The main thread keeps reading through the same instances while this task writes;
            // each read must finish without failing on a file that is in use.
            var writer = Task.Run(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    Assert.True(configs.AddOrUpdate(new AgentConfigRecord { VSpaceServerId = vid, CpuUsage = i }));
                    Assert.True(licenses.AddOrUpdate(new AgentLicenseRecord { VSpaceServerId = vid }));
                }
            });
            while (!writer.IsCompleted)
            {
                configs.Get(vid);
                licenses.Get(vid);
            }
            await writer;
            // AddOrUpdate replaces the row each time, so the last write, i = 99, is what remains.
            Assert.Equal(99, configs.Get(vid).CpuUsage);
        }

        [Fact]
        public void ResponsesCarryTheCodeNumberAndLeaveOutMissingData()
        {
            // The enum maps to its numeric code, and the data field is left out when there is no
            // data.
            Assert.Equal("{\"code\":10004}", ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_NODATA_DB));
            Assert.Equal("{\"code\":10006}", ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_PARAM));
            // Only the license flag appears in the output, not VSpaceServerId.
            Assert.Equal("{\"code\":10000,\"data\":{\"license\":false}}",
                ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS, new AgentLicenseRecord { VSpaceServerId = "x" }));
        }

        [Fact]
        public void ReportResultGivesTheFirstMatchingValue()
        {
            // The key "a" appears twice; the first value wins.
            var result = JsonUtil.Deserialize<ReportResult>("{\"code\":10000,\"data\":[{\"key\":\"a\",\"value\":\"1\"},{\"key\":\"a\",\"value\":\"2\"}]}");
            Assert.Equal("1", result.GetValue("a"));
            Assert.Equal(string.Empty, result.GetValue("b"));
            // A missing key, or no data at all, gives an empty string.
            Assert.Equal(string.Empty, new ReportResult().GetValue("a"));
        }

        [Fact]
        public void PortalHostIsReadFromTheRegistry()
        {
            // The key that the reader names.
            string keyPath = (string)typeof(PortalApiServerUrlReader).GetField("KEY_PATH", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // Passing false stops the call from throwing when the key is absent; with no key the
            // reader returns null.
            machine.DeleteSubKeyTree(keyPath, false);
            Assert.Null(PortalApiServerUrlReader.GetPortalHost());
            try
            {
                using (RegistryKey key = machine.CreateSubKey(keyPath))
                {
                    key.SetValue("MPortalURL", "https://portal.example.test:8443/console");
                }
                // Only the host is kept; the scheme, port and path are dropped.
                Assert.Equal("portal.example.test", PortalApiServerUrlReader.GetPortalHost());
            }
            finally
            {
                machine.DeleteSubKeyTree(keyPath, false);
            }
        }
    }
}
