using System;
using System.Collections.Generic;
using System.IO;
using Finkit.CyveTor.Common.Win32.COM;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Default)]
    public class InventorRetriever : DocumentRetreiverBase
    {
        /// <summary>
        /// Matches only windows whose title ends with this exact suffix, compared ordinally, so any
        /// other Inventor edition or title format is not tracked.
        /// </summary>
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return application.Title.EndsWith("- Autodesk Inventor Professional 2021", StringComparison.Ordinal);
        }

        readonly Dictionary<string, DocumentInfo> _fileToDocumentInfoMapping = new Dictionary<string, DocumentInfo>();

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application) => TryToGetDocumentInfo();

        DocumentInfo TryToGetDocumentInfo()
        {
            dynamic inventor = null;
            try
            {
                // Attaches to the already running Inventor instance through its registered program
                // name; the finally block releases this reference.
                inventor = ReflectionDynamicWrapperExtension.GetActiveObject("Inventor.Application");
                var activeDocument = ReflectionDynamicWrapperExtension.AsDynamic(inventor).Document;
                var fileName = ReflectionDynamicWrapperExtension.AsDynamic(activeDocument).FullFileName;

                // An unsaved document has no path yet, so no document is reported for it.
                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }

                var documentInfo = new DocumentInfo();
                documentInfo.FileLocation = fileName;
                documentInfo.FileName = Path.GetFileName(fileName);
                // Title stays empty, so the file location and name are what identify the document.
                documentInfo.Title = "";

                return documentInfo;
            }
            finally
            {
                if (inventor != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(inventor);
                }
            }
        }
    }
}
