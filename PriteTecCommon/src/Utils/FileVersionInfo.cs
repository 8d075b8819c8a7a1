/*
 * Reads a file's version resource and returns FileDescription, CompanyName and ProductVersion as
 * Item1 to Item3. The class shares its name with System.Diagnostics.FileVersionInfo, which is why
 * that type is fully qualified inside.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PriteTec.Common.Utils
{
    public class FileVersionInfo
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static HashSet<string> definedAppNameSet = new HashSet<string>();


        public static Tuple<string, string, string> GetAppNameAndVersion(string fullPath)
        {
            try
            {
                var appVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullPath);
                var appName = appVersionInfo.FileDescription;
                var company = appVersionInfo.CompanyName;
                var version = appVersionInfo.ProductVersion;

                return new Tuple<string, string, string>(
                    appName,
                    company,
                    version);
            }catch(Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
                // Errors such as a missing file are logged, then rethrown to the caller.
                throw e;
            }
        }


    }
}
