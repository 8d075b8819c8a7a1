/*
 * Drives the agent-facing REST routes under /hm/{vid}/ through the shared server fixture, and
 * checks both the reply codes and what the data services hold afterwards. Each test takes a fresh
 * vid from NewVid, so one test's stored rows can't meet another's. Tests that change the agent
 * report interval put it back in finally. Replies from Call are read as JSON with a code and, on
 * success, data.
 */
using System.Linq;
using PriteTec.Common.ApiModel;
using PriteTec.Server.Configs;
using PriteTec.Server.Services.Data;
using Xunit;
using static PriteTec.Tests.ServerFixture;

namespace PriteTec.Tests
{
    [Collection("server")]
    public class ServerApiTests
    {
        /// <summary>
        /// Valid thresholds for a POST or PUT of config. Tests derive invalid or changed ones by
        /// replacing text, so the exact spelling, such as "diskUsage":60 and 40000, matters.
        /// </summary>
        private const string Thresholds = "{\"cpuUsage\":80,\"memoryUsage\":70,\"diskUsage\":60,\"sessionCount\":20,\"alertInterval\":6000,\"monitorInterval\":40000}";

        private static int Code(ApiResponseCode code)
        {
            return (int)code;
        }

        [Fact]
        public void ConfigGivesStoredDefaultsThenStoresPostedAndPutThresholdsAndDeletes()
        {
            string path = "/hm/" + NewVid() + "/config";
            // A GET for an unknown vid returns defaults and also stores them, as the data-service
            // check below shows.
            var defaults = Call("GET", path);
            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)defaults["code"]);
            Assert.Equal(75, (int)defaults["data"]["cpuUsage"]);
            Assert.Equal(30, (int)defaults["data"]["sessionCount"]);
            Assert.Equal(300000L, (long)defaults["data"]["reportInterval"]);
            // path.Split('/')[2] is the vid: "/hm/abc/config" splits into "", "hm", "abc" and
            // "config".
            Assert.NotNull(DataServiceFactory.CreateAgentConfigDataService().Get(path.Split('/')[2]));

            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)Call("POST", path, Thresholds)["code"]);
            Assert.Equal(80, (int)Call("GET", path)["data"]["cpuUsage"]);
            // Replace turns cpuUsage 80 into 90; no other value in Thresholds contains 80, so only
            // that field changes.
            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)Call("PUT", path, Thresholds.Replace("80", "90"))["code"]);
            var stored = Call("GET", path)["data"];
            Assert.Equal(90, (int)stored["cpuUsage"]);
            Assert.Equal(40000L, (long)stored["monitorInterval"]);

            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)Call("DELETE", path)["code"]);
            // The stored row is gone after DELETE, so the first GET in the try block creates fresh
            // defaults.
            Assert.Null(DataServiceFactory.CreateAgentConfigDataService().Get(path.Split('/')[2]));

            // New defaults, as returned and then as stored, take the configured agent report interval,
            // as POST does.
            try
            {
                ReportConfigManager.GetInstance().SetAgentReportInterval(90000);
                Assert.Equal(90000L, (long)Call("GET", path)["data"]["reportInterval"]);
                Assert.Equal(90000L, (long)Call("GET", path)["data"]["reportInterval"]);
            }
            finally
            {
                ReportConfigManager.GetInstance().SetAgentReportInterval(300000);
                // Removes the row the GETs stored, so the changed interval does not stay in the
                // database.
                Call("DELETE", path);
            }
        }

        [Fact]
        public void LicenseIsStoredReadAndDeleted()
        {
            string path = "/hm/" + NewVid() + "/license";
            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)Call("POST", path, "{\"license\":true}")["code"]);
            // Compared as compact text, so the reply must carry exactly the code and the stored
            // object, with no other fields.
            Assert.Equal("{\"code\":10000,\"data\":{\"license\":true}}", Call("GET", path).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)Call("DELETE", path)["code"]);
            // A deleted licence reads as no data rather than as an error.
            Assert.Equal(Code(ApiResponseCode.RESP_NODATA_DB), (int)Call("GET", path)["code"]);
        }

        [Fact]
        public void EventsAreStoredAcknowledgedForwardedOrRefusedByType()
        {
            string path = "/hm/" + NewVid() + "/events";
            // The type is lower case here and upper case in PortalUploadTests, and both are
            // stored, so the type match ignores case. The random mark makes this record findable
            // among the others.
            string monitor = "{\"eventManifest\":{\"eventType\":\"monitor\"},\"mark\":\"" + NewVid() + "\"}";
            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)Call("POST", path, monitor)["code"]);
            Assert.Contains(DataServiceFactory.CreateMonitorHistoryDataService().Records(int.MaxValue), r => r.MonitorValue == monitor);

            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)Call("POST", path, "{\"eventManifest\":{\"eventType\":\"INFO\"}}")["code"]);
            Assert.Equal(Code(ApiResponseCode.RESP_FAIL), (int)Call("POST", path, "{\"eventManifest\":{\"eventType\":\"OTHER\"}}")["code"]);

            // The alert is acknowledged at once; its forwarding stops at the refused token.
            TestLog.Clear();
            Assert.Equal(Code(ApiResponseCode.RESP_SUCCESS), (int)Call("POST", path, "{\"eventManifest\":{\"eventType\":\"alert\"}}")["code"]);
            Assert.True(TestLog.WaitFor("(403)", 10));
            Assert.True(TestLog.WaitFor("AccessToken is empty", 10));
        }

        [Fact]
        public void RoutesRefuseWhatTheyCheck()
        {
            string vid = NewVid();
            // An empty vid segment, as in /hm//config, is refused with RESP_ERROR_VID.
            Assert.Equal(Code(ApiResponseCode.RESP_ERROR_VID), (int)Call("GET", "/hm//config")["code"]);
            Assert.Equal(Code(ApiResponseCode.RESP_ERROR_VID), (int)Call("DELETE", "/hm//license")["code"]);
            Assert.Equal(Code(ApiResponseCode.RESP_ERROR_PAYLOAD), (int)Call("POST", "/hm/" + vid + "/license", "")["code"]);
            Assert.Equal(Code(ApiResponseCode.RESP_ERROR_PAYLOAD), (int)Call("POST", "/hm/" + vid + "/config", "")["code"]);
            // diskUsage 0 is refused. The next line keeps every threshold valid but sets
            // monitorInterval to 30000, which is also refused, while 40000 is accepted above.
            Assert.Equal(Code(ApiResponseCode.RESP_ERROR_PARAM), (int)Call("POST", "/hm/" + vid + "/config", Thresholds.Replace("\"diskUsage\":60", "\"diskUsage\":0"))["code"]);
            Assert.Equal(Code(ApiResponseCode.RESP_ERROR_PARAM), (int)Call("POST", "/hm/" + vid + "/config", Thresholds.Replace("40000", "30000"))["code"]);
            // Neither refused POST stored anything for the vid.
            Assert.Null(DataServiceFactory.CreateAgentConfigDataService().Get(vid));
            // An eventManifest with no eventType gives RESP_ERROR_VID here.
            Assert.Equal(Code(ApiResponseCode.RESP_ERROR_VID), (int)Call("POST", "/hm/" + vid + "/events", "{\"eventManifest\":{}}")["code"]);
            // The text null is valid JSON that holds no object, and the route answers it with a
            // server error rather than a payload error.
            Assert.Equal(Code(ApiResponseCode.RESP_SERVER_ERROR), (int)Call("POST", "/hm/" + vid + "/license", "null")["code"]);
        }
    }
}
