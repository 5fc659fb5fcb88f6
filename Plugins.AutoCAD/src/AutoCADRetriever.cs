using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.CyveTor.Common.Win32.COM;

namespace Plugins.AutoCAD
{
    /// <summary>
    /// Cache option keeps each retrieved document until the application exits, so a drawing is not
    /// re-queried over COM for the same window.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.KeepForeverUntilCyvetorExit)]
    public class AutoCADRetriever : DocumentRetreiverBase
    {
        const uint RpcServerCallRetryLater = 0x8001010A;

        protected override bool CheckForProcess(ApplicationInfo application)
            => application.ExeName.EndsWith("acad.exe", StringComparison.OrdinalIgnoreCase);

        readonly Dictionary<string, DocumentInfo> _cachedDoc = new Dictionary<string, DocumentInfo>();

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application) => GetCurrentDocument();

        DocumentInfo GetCurrentDocument()
        {
            dynamic documentManager = null;
            try
            {
                // Any COM failure here propagates to the caller; the finally block still runs.
                documentManager = "AutoCAD.DocumentManager".GetComObject();
                var currentDocument = ReflectionDynamicWrapperExtension.AsDynamicWrapper(documentManager).MdiActiveDocument;
                var documentName = ReflectionDynamicWrapperExtension.AsDynamicWrapper(currentDocument).Name;
                // An empty or missing name yields null, meaning no document is reported for this
                // window.
                if (string.IsNullOrEmpty(documentName))
                    return null;
                // Path keeps the full name as returned; Name drops folder and extension, so
                // "C:\plans\site.dwg" gives "site".
                var doc = new DocumentInfo {
                    Name = System.IO.Path.GetFileNameWithoutExtension(documentName),
                    Path = documentName
                };
                doc.Source = "EXE";
                return doc;
            }
            finally
            {
                // Release only when the lookup produced an object, so a failed lookup leaves
                // nothing to release.
                if (documentManager != null)
                    Marshal.FinalReleaseComObject(documentManager);
            }
        }
    }
}
