/*
 * Reads a URL stored under a fixed HKEY_LOCAL_MACHINE key and returns only its host part.
 * GetPortalHost opens the key through GetRegistryKey, using the registry view that matches the OS
 * bitness.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using PriteTec.Common;
using NLog;

namespace PriteTec.Server.Configs
{
    public class PortalApiServerUrlReader
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static string KEY_PATH = @"SOFTWARE\GarroVia\vSpace Manager Software";

        public static string GetPortalHost()
        {
            try
            {
                using (RegistryKey rk = PortalApiServerUrlReader.GetRegistryKey(KEY_PATH))
                {
                    if (rk != null)
                    {
                        // MPortalURL
                        return new Uri(rk.GetValue("MPortalURL").ToString()).Host;
                    }
                }
                
                // Null means the key is absent. An exception, such as a missing MPortalURL value
                // or a string that is not a valid URI, returns the empty string instead.
                return null;
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
                return string.Empty;
            }
        }

        private static RegistryKey GetRegistryKey(string keyPath)
        {
            RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

            if (!string.IsNullOrEmpty(keyPath))
            {
                // The base hive key is disposed once the subkey is opened. The caller owns only
                // the returned subkey, which is null when the path does not exist.
                using (rk)
                {
                    return rk.OpenSubKey(keyPath);
                }
            }
            return rk;
        }
    }
}
