/*
 * Maps each database name to the version it had before initialization, filled in by
 * DatabaseInitializer.
 */
using System;
using System.Collections.Generic;

namespace Shared.Storage.DatabaseInitialization
{
    public class DatabaseUpgradeInfo
    {
        public Dictionary<string, Version> UpgradedFrom { get; set; }

        public DatabaseUpgradeInfo()
        {
            UpgradedFrom = new Dictionary<string, Version>();
        }
    }
}
