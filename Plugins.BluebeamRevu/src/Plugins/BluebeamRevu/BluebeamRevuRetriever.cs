using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Finkit.CyveTor.Shared;
using Finkit.CyveTor.Shared.Helpers;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.BluebeamRevu
{
    /// <summary>
    /// Only one document is reported at a time, taken from the file named on the process command
    /// line.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.One)]
    public class BluebeamRevuRetriever : DocumentRetreiverBase
    {
        private const string ProcessFolderFormat = "Revu\\{0}";
        private const string RecentFilesFileName = "RecentFiles.dat";
        private const string DocumentTypeName = "File";

        /// <summary>
        /// Matches either executable name by suffix, so the install folder does not matter; a
        /// missing path means not this application.
        /// </summary>
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            var path = application?.ExecutablePath;
            if (path == null)
                return false;
            return path.EndsWith("BluebeamRevu_App.exe") || path.EndsWith("Revu.exe");
        }
    
        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            // The process id keys the per-process cache, so without it nothing can be looked up.
            if ((application?.ProcInfo?.ProcessId) == null)
                return null;
            try
            {
                var filePath = GetApplicationFilePath(application.ProcInfo.CommandLine);
                if (filePath == null)
                    return null;
                // The cache is refreshed before lookup so a newly opened file appears as soon as
                // the cache file is rewritten.
                UpdateRecentFiles(application.ProcInfo.ProcessId.Value);
                var documents = CollectionExtensions.GetValueOrDefault(RecentFilesByProcessId, application.ProcInfo.ProcessId.Value);
                // Lookup uses only the file name after the last backslash, lower-cased, because
                // the cache is keyed by lower-cased title; "C:\Plans\A.PDF" looks up "a.pdf".
                var doc = documents == null
                    ? null
                    : DictionaryExtensions.GetValueOrDefault(documents, filePath.Substring(filePath.LastIndexOf('\\') + 1).ToLowerInvariant());
                if (doc == null)
                {
                    Trace.TraceWarning("Could not find doc for FilePath=\"" + filePath + "\".");
                    return null;
                }
                return GetDocument(doc);
            } catch (Exception e)
            {
                Logger.LogException(e);
                return null;
            }
        }
    
        private string GetApplicationFilePath(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
                return null;
            // The "/a" option wins over "/f" when both are present.
            var result = GetCommandLineOption(commandLine, "/a");
            if (result != null)
                return result;
            return GetCommandLineOption(commandLine, "/f");
        }
    
        private void UpdateRecentFiles(int processId)
        {
            var path = new FileInfo(GetAppDataFilePath(processId));
            if (!path.Exists)
            {
                // A missing cache file is recorded once as an empty map, so the message is traced
                // only once per process.
                if (RecentFilesByProcessId.ContainsKey(processId))
                    return;
                Trace.TraceInformation("\"" + path.FullName + "\" does not exist.");
                RecentFilesByProcessId.Add(processId, ReadOnlyDictionary<string, DocumentRecord>.Empty);
                return;
            }
            // Rereads only when the file's last write time differs from the one stored at the
            // previous read.
            if (CollectionExtensions.GetValueOrDefault(RecentFilesByProcessId, processId) != null && path.LastWriteTime.Equals(CollectionExtensions.GetValueOrDefault(fileChangedTimes, processId)))
                return;
            // Titles that differ only in case collapse to one entry, keeping the most recently
            // modified record.
            RecentFilesByProcessId[processId] = GetRecentFiles(path).Select(x =>
                new
                {
                    Key = x.Title.ToLowerInvariant(),
                    Record = x
                }).GroupBy(x => x.Key).Select(x => x.OrderByDescending(e => e.Record.Modified).First()).ToReadOnlyDictionary(x => x.Key, x => x.Record);
            // Stored after the map so a read that throws leaves the old time and is retried next
            // call.
            fileChangedTimes[processId] = path.LastWriteTime;
        }
    
        private DocumentRecord[] GetRecentFiles(FileInfo path)
        {
            try
            {
                using (var stream = path.OpenRead())
                using (var reader = new BinaryReader(stream, Encoding.UTF8))
                    return CacheFileReader.ReadRecords(reader);
            }
            catch (Exception e)
            {
                Trace.TraceInformation($"Could not retrieve {nameof(DocumentRecord)}s from \"" + path.FullName + "\".", e);
                // An unreadable or truncated file gives an empty list, which the caller caches
                // like any other result.
                return new DocumentRecord[0];
            }
        }

        private DocumentInfo GetDocument(DocumentRecord record)
        {
            var document = new DocumentInfo();
            document.Name = record.Title;
            // The full path joins the record's folder and its title.
            document.Path = Path.Combine(record.FilePath, record.Title);
            document.DocumentType = DocumentTypeName;
            return document;
        }

        private string GetAppDataFilePath(int processId)
        {
            // Each process has its own cache folder under roaming application data, named by
            // process id, e.g. "Revu\1234\RecentFiles.dat".
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(ProcessFolderFormat, processId)), RecentFilesFileName);
        }
    
        private readonly Dictionary<int, DateTime> fileChangedTimes = new Dictionary<int, DateTime>();
        private readonly Dictionary<int, ReadOnlyDictionary<string, DocumentRecord>> RecentFilesByProcessId = new Dictionary<int, ReadOnlyDictionary<string, DocumentRecord>>();
    
        private static string GetCommandLineOption(string commandLine, string pattern)
        {
            Match match;
            try
            {
                // The option is followed by the path, quoted or bare.
                match = Regex.Match(commandLine, pattern + @"\s+(?:""([^""]*)""|(\S+))");
            } catch (Exception e)
            {
                Logger.LogException(e);
                return null;
            }
            // Returns the first captured group, trimmed, or null when no group was captured.
            return (match.Success ? match.Groups.Cast<Group>().Skip(1).Where(x => x.Success).Select(x => x.Value.Trim()).FirstOrDefault() : null);
        }
    }
}
