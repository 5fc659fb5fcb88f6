using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseInitialization.Locking
{
    /// <summary>
    /// Hands out a lock value for this process and judges whether the process named by a stored
    /// lock value still runs.
    /// </summary>
    public interface IDatabaseLockProvider
    {
        string CreateLock();

        bool IsLockOwnedByMe(string lockValue);

        Task<bool> IsLockOwnerAliveAsync(string lockValue, CancellationToken cancellationToken);
    }

    /// <summary>
    /// A lock value names this process: machine, process id and start time. An owner is alive while
    /// a process with that id and start time runs; one on another machine cannot be seen, so it
    /// counts as alive.
    /// </summary>
    public class ProcessDatabaseLockProvider : IDatabaseLockProvider
    {
        private readonly string _lockValue;

        public ProcessDatabaseLockProvider()
        {
            // The value is built once, so CreateLock returns the same string for this provider's
            // whole life.
            using (var process = Process.GetCurrentProcess())
                _lockValue = FormatLock(Environment.MachineName, process);
        }

        private static string FormatLock(string machineName, Process process)
            => machineName + "/" + process.Id + "/" + process.StartTime.ToUniversalTime().Ticks;

        public string CreateLock() => _lockValue;

        public bool IsLockOwnedByMe(string lockValue) => lockValue == _lockValue;

        public Task<bool> IsLockOwnerAliveAsync(string lockValue, CancellationToken cancellationToken)
        {
            // A value not of the three-part form, or naming another machine, cannot be checked
            // here, so it counts as alive.
            var parts = lockValue.Split('/');
            if (parts.Length != 3 || parts[0] != Environment.MachineName)
                return Task.FromResult(true);
            try
            {
                // A later process that reuses the id has a different start time, so the rebuilt
                // value does not match.
                using (var process = Process.GetProcessById(int.Parse(parts[1])))
                    return Task.FromResult(FormatLock(parts[0], process) == lockValue);
            }
            catch (ArgumentException)
            {
                // GetProcessById throws ArgumentException when no process has this id, so the
                // owner is gone.
                return Task.FromResult(false);
            }
        }
    }
}
