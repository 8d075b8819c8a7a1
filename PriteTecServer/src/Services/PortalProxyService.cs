/*
 * Uploads queued monitor values and single alerts to the portal over HTTPS. Each send checks its
 * input and the network, fetches a token from GpLicenseProxyService, posts through
 * PortalClientFactory and inspects the reply. For monitor uploads, a success reply also carries
 * reporting intervals. The agent interval goes to AgentConfigDataService. A changed server
 * interval is stored in ReportConfigManager and restarts ScheduledReportTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using Grapevine.Client;
using Grapevine.Interfaces.Client;
using Grapevine.Shared;
using Newtonsoft.Json.Linq;
using PriteTec.Common;
using PriteTec.Server.Services.Data;
using System.Net.NetworkInformation;
using System.Security;

namespace PriteTec.Server.Services
{
    public class PortalProxyService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static PortalProxyService NewInstance()
        {
            return new PortalProxyService();
        }

        /// <summary>
        /// Static, so it outlives each NewInstance object. An invalid-token reply in
        /// SendMonitorValues sets it, SendAlert clears it, and it becomes the renew argument for
        /// the next monitor token.
        /// </summary>
        private static bool renewToken = false;

        private bool CanSend(List<string> values)
        {
            if (values == null || values.Count == 0)
            {
                return false;
            }

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                RalneRo.Warn(logger, "Network is offlined");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins the values into a JSON array by plain concatenation, so each entry must already be
        /// valid JSON text. For example, {"a":1} and {"b":2} become [{"a":1},{"b":2}].
        /// </summary>
        private string jsonString(List<string> values)
        {
            if (values == null || values.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder strBuilder = new StringBuilder(8192);
            strBuilder.Append("[");
            for (int i = 0; i < values.Count; i++)
            {
                strBuilder.Append(values[i]);
                if (i < values.Count - 1)
                {
                    strBuilder.Append(",");
                }
            }
            strBuilder.Append("]");

            return strBuilder.ToString();
        }

        private bool CanSendAlert(string value)
        {
            if (string.IsNullOrEmpty(value)) {
                return false;
            }

            if (!CanSend(new List<string>() { value })) {
                return false;
            }

            return true;
        }

        public bool SendAlert(string value)
        {
            if (!CanSendAlert(value)) {
                RalneRo.Debug(logger, "Can not send alert message !!");
                return false;
            }

            // Alerts always request a renewed token. Once a token arrives, the shared flag is
            // cleared, so the next monitor upload asks for an existing token.
            string atoken = GpLicenseProxyService.GetAccessToken(true);

            if (string.IsNullOrEmpty(atoken)) {
                RalneRo.Error(logger, "AccessToken is empty !!");
                return false;
            }

            renewToken = false;

            RestClient client = PortalClientFactory.CreatePortalClient();
            RestRequest request = PortalClientFactory.CreatePostAlertRequest(atoken);
            // The alert value is posted unchanged as the body. Any reply without a transport error
            // counts as success and is only logged.
            request.Payload = value;
            try
            {
                IRestResponse response = client.Execute(request);
                if (response.ReturnedError)
                {
                    RalneRo.Error(logger, response.Error);
                    return false;
                }

                RalneRo.Debug(logger, "ALERT RESULT : " + response.GetContent());
                return true;

            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
            }

            return false;
        }

        public bool SendMonitorValues(List<string> values)
        {
            if (!CanSend(values))
            {
                RalneRo.Debug(logger, "Can not send alert message !!");
                return false;
            }

            string atoken = GpLicenseProxyService.GetAccessToken(renewToken);

            if (string.IsNullOrEmpty(atoken))
            {
                RalneRo.Error(logger, "AccessToken is empty !!");
                return false;
            }

            // Built only once a token is in hand. For example, two stored values become one
            // two-element JSON array sent in a single POST.
            String valueText = jsonString(values);

            RalneRo.Debug(logger, "-------------------------------------------------------------");
            RalneRo.Debug(logger, "REQ VALUE : " + valueText);
            RalneRo.Debug(logger, "-------------------------------------------------------------");

            RestClient client = PortalClientFactory.CreatePortalClient();
            RestRequest request = PortalClientFactory.CreatePostMonitorValuesRequest(atoken);
            request.Payload = valueText;
            try
            {
                IRestResponse response = client.Execute(request);
                if (response.ReturnedError)
                {
                    RalneRo.Error(logger, response.Error);
                    return false;
                }

                string textResult = response.GetContent();
                RalneRo.Debug(logger, "Upload Result : " + textResult);

                try
                {
                    JObject jsonObj = JObject.Parse(textResult);

                    // If the code token is missing, Convert.ToInt32 gives 0. That matches neither
                    // known code, so the reply falls through to the warning below.
                    int resCode = Convert.ToInt32(jsonObj["code"]);

                    // 11005 Invalid Access Token : Renew
                    if (resCode == 11005)
                    {
                        // Only sets the flag. This upload still returns false below, and the
                        // renewed token is fetched on the next SendMonitorValues call.
                        renewToken = true;
                    }
                    // 10000 Success
                    if (resCode == 10000)
                    {
                        // The first two data entries are read by position and matched by key in
                        // either order. Fewer than two entries throws, and the inner catch returns
                        // false. A key that is absent leaves its interval at 300000.
                        string name1 = (string)jsonObj["data"][0]["key"];
                        string name2 = (string)jsonObj["data"][1]["key"];

                        long agentInterval = Configs.ReportConfigManager.FIVE_MINUTES;
                        long serverInterval = Configs.ReportConfigManager.FIVE_MINUTES;

                        if ("agentReportingFrequency" == name1)
                        {
                            // long.Parse throws on a non-numeric value. That ends in the inner
                            // catch with false, before any interval is saved.
                            agentInterval = long.Parse((string)jsonObj["data"][0]["value"]);
                        }
                        else if ("agentReportingFrequency" == name2)
                        {
                            agentInterval = long.Parse((string)jsonObj["data"][1]["value"]);
                        }

                        if ("serverReportingFrequency" == name1)
                        {
                            serverInterval = long.Parse((string)jsonObj["data"][0]["value"]);
                        }
                        else if ("serverReportingFrequency" == name2)
                        {
                            serverInterval = long.Parse((string)jsonObj["data"][1]["value"]);
                        }

                        // The agent interval is written after every success reply. Values at or
                        // below 30000 are refused there, and updResult is only logged.
                        bool updResult =  DataServiceFactory.CreateAgentConfigDataService().UpdateAgentReportInterval(agentInterval);

                        long orgInterval = Configs.ReportConfigManager.GetInstance().GetServerReportInterval();
                        // The report timer restarts only when the interval changes. For example, a
                        // stored 300000 and a reported 600000 store 600000 and rebuild the timer
                        // at that interval.
                        if (orgInterval != serverInterval)
                        {
                            Configs.ReportConfigManager.GetInstance().SetServerReportInterval(serverInterval);

                            // When this is called from ScheduledReportTask.OnTick, the task's
                            // running flag is set. The Stop(false) inside RestartReportTask then
                            // sleeps through all five two-second rounds before the new timer
                            // starts.
                            MonitorServerManager.GetInstance().RestartReportTask();

                        } else
                        {
                            RalneRo.Debug(logger, "------------------------------------------------------");
                            RalneRo.Debug(logger, "No change ");
                        }

                        RalneRo.Debug(logger, "------------------------------------------------------");
                        RalneRo.Debug(logger, "A value and result  : " + agentInterval + " : " + updResult);
                        RalneRo.Debug(logger, "S orignial : " + orgInterval + " , server value : " + serverInterval);
                        RalneRo.Debug(logger, "------------------------------------------------------");
                        return true;
                    }
                    // Any other code, including the invalid-token one, is logged as a warning and
                    // reported as failure. That makes the tick loop stop and keep its records.
                    RalneRo.Warn(logger, "SEND MONITOR VALUE RESULT : " + textResult);
                    return false;
                }
                catch (Exception e)
                {
                    RalneRo.Error(logger, e.StackTrace);
                    return false;
                }
                
            }
            catch (Exception e)
            {
                // Failures from Execute end up here. The records stay queued because false is
                // returned.
                RalneRo.Error(logger, e.StackTrace);
            }
            return false;
        }
    }
}
