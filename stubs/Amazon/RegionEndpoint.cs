// Stand-in for Amazon.RegionEndpoint (AWS SDK for .NET, Unity build): an AWS region by its system name.
using System;
using System.Collections.Generic;

namespace Amazon
{
    public class RegionEndpoint
    {
        static readonly Dictionary<string, RegionEndpoint> regions = new Dictionary<string, RegionEndpoint>();

        RegionEndpoint(string systemName)
        {
            SystemName = systemName;
        }

        public string SystemName { get; }

        public string DisplayName
        {
            // Here DisplayName repeats the system name, whereas the SDK gives the region's
            // readable name.
            get { return SystemName; }
        }

        public static RegionEndpoint GetBySystemName(string systemName)
        {
            if (string.IsNullOrEmpty(systemName))
            {
                throw new ArgumentNullException(nameof(systemName));
            }
            lock (regions)
            {
                if (!regions.TryGetValue(systemName, out var region))
                {
                    region = new RegionEndpoint(systemName);
                    regions.Add(systemName, region);
                }
                return region;
            }
        }

        public override string ToString()
        {
            return SystemName;
        }
    }
}
