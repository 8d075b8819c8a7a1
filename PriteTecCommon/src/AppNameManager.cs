/*
 * Keeps a process-wide map from full file paths to display names, and resolves a path to a name.
 * When no name is stored it falls back to the file name. The map is static and never cleared, and
 * no lock is taken around it.
 */
using System.Collections.Generic;
using System.IO;

namespace PriteTec.Common
{
    public class AppNameManager
    {
        private static Dictionary<string, string> AppNameMap = new Dictionary<string, string>();
        public static bool Exist(string fullPath)
        {
            return AppNameMap.ContainsKey(fullPath);
        }

        public static void AddOrUpdate(string fullPath, string appName)
        {
            if (AppNameMap.ContainsKey(fullPath))
            {
                AppNameMap[fullPath] = appName;
            }
            else
            {
                AppNameMap.Add(fullPath, appName);
            }
        }

        public static string Get(string fullPath)
        {
            if(string.IsNullOrEmpty(fullPath))
            {
                return fullPath;
            }
            string appName = null;
            AppNameMap.TryGetValue(fullPath, out appName);
            if(!string.IsNullOrEmpty(appName))
            {
                return appName;
            }
            // An unmapped path such as C:\apps\tool.exe yields "tool.exe".
            return Path.GetFileName(fullPath);
        }

    }
}
