/*
 * Installs default values for the shared settings keys by chaining Update calls onto the current
 * defaults and storing the result. Values such as the device name and the hour format are read
 * from the system when this runs, not when a setting is later read.
 */
using System;
using Finkit.CyveTor.Shared;
using Finkit.CyveTor.Shared.AppSettings;
using Finkit.CyveTor.Shared.Display;
using Finkit.CyveTor.Shared.Screenshots.Settings;
using Finkit.CyveTor.Shared.SystemInformation;

namespace Shared.Storage
{
    public static class SharedAppSettingsDefaults
    {
        /// <summary>
        /// The activityReport.enabled default of true is the switch StorageConfigurationService
        /// checks before registering the ActivityReport database. The garbage collector interval 5
        /// * 60 evaluates to 300.
        /// </summary>
        public static void SetSharedDefaults(this GlobalAppSettings appSettings)
        {
            // Each Update is called on the result of the previous one, starting from the current
            // Defaults, and the final result replaces Defaults. environment.deviceName falls back
            // to Environment.MachineName when SystemInfo.Current or its device name is null.
            appSettings.Defaults = appSettings.Defaults
                // Activity Report
                .Update("activityReport.enabled", true)

                // Database valuesSource
                .Update("database.connectionPool.maxConnectionIdleTime", 60)
                .Update("database.connectionPool.maxConnections", 10)
                .Update("database.connectionPool.minConnections", 1)

                // Display
                .Update("display.dayStartShift", 0)
                .Update("display.hourFormat", DisplayHourFormatHelper.GetSystemHourFormat())
                .Update("display.statisticsTimeSpanFormat", TimeSpanFormat.HourMinute)

                // Environment
                .Update("environment.deviceName", SystemInfo.Current?.DeviceSystemName ?? Environment.MachineName)

                // Export
                .Update("export.dateTimeFormat", Finkit.CyveTor.Shared.DataExport.ExportDateTimeFormat.Local)

                // General
                .Update("general.firstDayOfWeek", DayOfWeek.Monday)

                // Multitenancy
                .Update("multitenancy.enabled", false)

                // Timeline
                .Update("timeline.database.changeCacheSize", 10000)
                .Update("timeline.database.changeLogContentSize", 500)
                .Update("timeline.database.garbageCollectorInterval", 5 * 60)

                // Plugins
                .Update("plugins.cacheEnabled", true)

                // Reporting
                .Update("reporting.enabled", true)

                // Screenshots
                .Update("screenshots.enabled", true)
                .Update("screenshotsStorage.observeFileChanges", true)
                .Update("tracking.screenshots.settings", TrackerScreenshotSettings.Default)

                // Logging
                .Update("logging.logLevel.default", "warning")
                .Update("logging.File.logLevel.oblatix", "information")
                .Update("logging.File.logLevel.cyveTor", "information")
                .Update("logging.File.logLevel.shared", "information")

                // Tracking
                .Update("tracking.trackWin8Apps", true)
                ;
        }
    }
}
