using System;
using System.Collections.Generic;

namespace DiscoveryTool.DataAccess
{
    /// <summary>
    /// The firmware facts that the driver reports.
    /// </summary>
    public class MeData
    {
        public class Versions
        {
            public Version OperationalFwVersion { get; set; }
            /// <summary>
            /// Null where the device gives none; SPS gives one.
            /// </summary>
            public Version RecoveryFwVersion { get; set; }

            public IEnumerable<Version> GetAllVersions()
            {
                if (OperationalFwVersion != null)
                {
                    yield return OperationalFwVersion;
                }
                if (RecoveryFwVersion != null)
                {
                    yield return RecoveryFwVersion;
                }
            }
        }

        public class FwuInfo
        {
            /// <summary>
            /// Unknown stands for any firmware that the device does not report as Full.
            /// </summary>
            public enum PlatformType
            {
                Unknown,
                Full,
            }
        }
    }
}
