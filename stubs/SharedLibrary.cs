// Stand-in for the maker's shared library (Finkit.CyveTor.Shared) as the server's storage uses it:
// random numbers, console output, logging, system information, application settings (kept in
// memory), Autofac helpers and start-up services with the host-side piece that runs them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.CyveTor.Shared.SystemInformation;

namespace Finkit.CyveTor.Shared
{
    public class ThreadSafeRandom
    {
        private readonly Random _random = new Random();

        public int Next()
        {
            lock (_random)
                return _random.Next();
        }
    }
}

namespace Finkit.CyveTor.Shared.ConsoleWriting
{
    public enum ConsoleLineEnding
    {
        NewLine,
        LineFeed,
    }

    public static class ConsoleWriter
    {
        public static void Info(string message, ConsoleLineEnding lineEnding = ConsoleLineEnding.NewLine)
            => Console.Out.Write(message + (lineEnding == ConsoleLineEnding.LineFeed ? "\n" : Environment.NewLine));

        public static void Error(string message) => Console.Error.WriteLine(message);

        public static void EmptyLine() => Console.Out.WriteLine();
    }
}

namespace Finkit.CyveTor.Shared.Database
{
    public static class DbCommandTimeout
    {
        /// <summary>
        /// Seconds a database command may take.
        /// </summary>
        public static int Default { get; set; } = 30;
    }
}

namespace Finkit.CyveTor.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Trace.TraceError(exception.ToString());

        public static void WriteInfo(string message) => Trace.TraceInformation(message);

        public static void WriteInfo(string format, params object[] args) => Trace.TraceInformation(format, args);
    }
}

namespace Finkit.CyveTor.Shared.SystemInformation
{
    public class SystemInfo
    {
        public static SystemInfo Current { get; } = new SystemInfo();

        public string DeviceSystemName { get; } = Environment.MachineName;
        public PlatformID Platform { get; } = Environment.OSVersion.Platform;
        public string ApplicationName { get; } = (Assembly.GetEntryAssembly() ?? typeof(SystemInfo).Assembly).GetName().Name;
        public Version ApplicationVersion { get; } = (Assembly.GetEntryAssembly() ?? typeof(SystemInfo).Assembly).GetName().Version;
    }
}

namespace Finkit.CyveTor.Shared.Linux
{
    public static class LinuxSystemInfoHelper
    {
        public static bool IsLinuxOperatingSystem(SystemInfo systemInfo) => systemInfo?.Platform == PlatformID.Unix;
    }
}

namespace Finkit.CyveTor.Shared.Display
{
    public enum DisplayHourFormat
    {
        TwelveHour,
        TwentyFourHour,
    }

    public enum TimeSpanFormat
    {
        HourMinute,
    }

    public static class DisplayHourFormatHelper
    {
        public static DisplayHourFormat GetSystemHourFormat()
            => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H") ? DisplayHourFormat.TwentyFourHour : DisplayHourFormat.TwelveHour;
    }
}

namespace Finkit.CyveTor.Shared.Screenshots.Settings
{
    public class TrackerScreenshotSettings
    {
        public static readonly TrackerScreenshotSettings Default = new TrackerScreenshotSettings();
    }
}

namespace Finkit.CyveTor.Shared.DataExport
{
    public enum ExportDateTimeFormat
    {
        Local,
    }
}

namespace Finkit.CyveTor.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
    }

    /// <summary>
    /// Default values; Update returns a copy with the value set.
    /// </summary>
    public class GlobalAppSettingsDefaults
    {
        internal readonly Dictionary<string, object> Values;

        public GlobalAppSettingsDefaults(Dictionary<string, object> values)
        {
            Values = values;
        }

        public GlobalAppSettingsDefaults Update(string key, object value)
            => new GlobalAppSettingsDefaults(new Dictionary<string, object>(Values) { [key] = value });
    }

    /// <summary>
    /// Settings kept in memory: a committed value is seen by later snapshots; a value never set
    /// falls back to its default.
    /// </summary>
    public class GlobalAppSettings
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public GlobalAppSettingsDefaults Defaults { get; set; } = new GlobalAppSettingsDefaults(new Dictionary<string, object>());

        public IGlobalAppSettingsSnapshot GetSnapshot() => new Snapshot(Defaults.Values, _values);

        public Task<GlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken)
            => Task.FromResult(new GlobalAppSettingsUpdater(this));

        internal void Commit(Dictionary<string, object> changes)
        {
            var values = new Dictionary<string, object>(_values);
            foreach (var change in changes)
                values[change.Key] = change.Value;
            _values = values;
        }

        private class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly Dictionary<string, object> _defaults;
            private readonly Dictionary<string, object> _values;

            public Snapshot(Dictionary<string, object> defaults, Dictionary<string, object> values)
            {
                _defaults = defaults;
                _values = values;
            }

            public T Get<T>(string key)
                => _values.TryGetValue(key, out var value) || _defaults.TryGetValue(key, out value) ? (T)value : default(T);
        }
    }

    public class GlobalAppSettingsUpdater : IDisposable
    {
        private readonly GlobalAppSettings _settings;
        private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

        public GlobalAppSettingsUpdater(GlobalAppSettings settings)
        {
            _settings = settings;
        }

        public void Set(string key, object value) => _changes[key] = value;

        public Task CommitAsync(CancellationToken cancellationToken)
        {
            _settings.Commit(_changes);
            return Task.FromResult(0);
        }

        public void Dispose()
        {
        }
    }

    public static class EnvironmentAppSettingsExtensions
    {
        private const string EnvironmentIdKey = "environment.environmentId";

        public static string GetEnvironmentEnvironmentId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>(EnvironmentIdKey);

        public static void SetEnvironmentEnvironmentId(this GlobalAppSettingsUpdater updater, string environmentId) => updater.Set(EnvironmentIdKey, environmentId);
    }
}

namespace Finkit.CyveTor.Shared.Ioc.Autofac
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Adds the builder's registrations to a container that is already built.
        /// </summary>
        public static void UpdateContainer(this ContainerBuilder builder, IContainer container)
        {
#pragma warning disable 618
            builder.Update(container);
#pragma warning restore 618
        }
    }
}

namespace Finkit.CyveTor.Shared.StartupServices
{
    public enum StartupServiceStartResult
    {
        Success,
        Failure,
    }

    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    public interface IStartupServiceRegistry
    {
        IStartupServiceRegistry Add<T>() where T : IStartupService;
    }

    /// <summary>
    /// Host side: resolves and starts the added services in the order they were added, stopping at
    /// the first that fails, and stops the started ones in reverse order.
    /// </summary>
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> _serviceTypes = new List<Type>();
        private readonly List<IStartupService> _started = new List<IStartupService>();

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            _serviceTypes.Add(typeof(T));
            return this;
        }

        public async Task<bool> StartAsync(IComponentContext context, CancellationToken cancellationToken)
        {
            foreach (var serviceType in _serviceTypes)
            {
                var service = (IStartupService)context.Resolve(serviceType);
                if (await service.StartAsync(cancellationToken).ConfigureAwait(false) != StartupServiceStartResult.Success)
                    return false;
                _started.Add(service);
            }
            return true;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            for (int i = _started.Count - 1; i >= 0; i--)
                await _started[i].StopAsync(cancellationToken).ConfigureAwait(false);
            _started.Clear();
        }
    }
}
