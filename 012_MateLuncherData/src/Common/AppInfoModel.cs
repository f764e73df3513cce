/*
 * Holds a version string and two version-time strings as plain settable text.
 */
using System;

namespace MateLuncher.Data.Common
{
    public class AppInfoModel
    {
        public string Version { get; set; }
        public string VersionTime { get; set; }
        public string ReleaseVersionTime { get; set; }
    }
}
