/*
 * Makes sure the global settings carry an environment id, taking it from the single environment
 * document in the document database or creating both. The constructor registers how that document
 * is stored, so the configuration is in place before StartAsync reads or inserts it. Settings are
 * touched only when no id is set yet, and the document is inserted before the settings change is
 * committed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.CyveTor.Shared;
using Finkit.CyveTor.Shared.AppSettings;
using Finkit.CyveTor.Shared.StartupServices;
using Shared.Storage.DeviceInformation;
using Shared.Storage.DocumentDb;

namespace Shared.Storage
{
    public class SetEnvironmentIdStartupService : IStartupService
    {
        private readonly DocumentDatabase _documentDatabase;
        private readonly GlobalAppSettings _globalAppSettings;

        public SetEnvironmentIdStartupService(DocumentDatabase documentDatabase, GlobalAppSettings globalAppSettings)
        {
            _documentDatabase = documentDatabase;
            _globalAppSettings = globalAppSettings;

            // Every environment document shares the fixed key "Environment". The timestamp is kept
            // as metadata rather than serialized, and each write derives it from the previous one:
            // "4,17" becomes "5," plus a new random tag, and a null value yields sequence 1.
            _documentDatabase.Configure<EnvironmentDocument>(DocumentConfiguration.Create<EnvironmentDocument>()
                .SetId(d => d.EnvironmentId)
                .SetComputedKey(d => "Environment")
                .SetComputedTimestamp(t => t.Timestamp, t => RandomSequence.Parse(t).Next().Format())
                .DoNotSerialize(t => t.Timestamp)
                .SetUpdateDocumentMetadata((e, dm) =>
                {
                    // Copies the stored id and timestamp back onto the document that is handed to
                    // callers.
                    e.EnvironmentId = dm.Id;
                    e.Timestamp = dm.Timestamp;
                    return e;
                })
                .DisableSequence()
                .SetDocumentType("Environment"));
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            if (_globalAppSettings.GetSnapshot().GetEnvironmentEnvironmentId() == null)
            {
                string environmentId;
                // SingleOrDefault throws if more than one environment document exists and yields
                // null when there is none.
                var environmentDocument =
                    (await _documentDatabase.GetAsync<EnvironmentDocument>(DocumentQuery.All, cancellationToken)
                        .ConfigureAwait(false))
                        .SingleOrDefault();
                // Reuses the database id when present so settings and database agree; otherwise a
                // new GUID becomes the id and is stored as the environment document.
                environmentId = environmentDocument?.EnvironmentId ?? Guid.NewGuid().ToString();
                if (environmentDocument == null)
                    await _documentDatabase.InsertAsync(new EnvironmentDocument { EnvironmentId = environmentId }, cancellationToken).ConfigureAwait(false);

                using (var globalAppAppSettingsUpdater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false))
                {
                    globalAppAppSettingsUpdater.SetEnvironmentEnvironmentId(environmentId);
                    await globalAppAppSettingsUpdater.CommitAsync(cancellationToken);
                }
            }

            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
