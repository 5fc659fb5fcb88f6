using Finkit.CyveTor.Common.Win32.COM;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Plugins.Visio
{
	[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Global)]
	public class VisioRetriever : DocumentRetreiverBase
	{
		private readonly Dictionary<string, DocumentInfo> cache = new Dictionary<string, DocumentInfo>();

		const uint rpcServerCallRetryLater = 0x8001000A;

		protected override bool CheckForProcess(ApplicationInfo application)
		{
			return application.ExecutablePath.EndsWith(@"\VISIO.EXE", StringComparison.OrdinalIgnoreCase);
		}

		protected override DocumentInfo GetDocumentInfo(ApplicationInfo application) => GetDocument();

		DocumentInfo GetDocument()
		{
			dynamic visio = null;
			dynamic activeDocument = null;

			try
			{
				visio = Marshal.GetActiveObject("Visio.Application");

				activeDocument = ReflectionDynamicWrapperExtension.AsDynamic(visio).ActiveDocument;

				var fullName = ReflectionDynamicWrapperExtension.AsDynamic(activeDocument).FullName;
				if (string.IsNullOrEmpty(fullName)) return null;

				return new DocumentInfo
				{
					FullPath = fullName,
					Name = Path.GetFileNameWithoutExtension(fullName),
					Document = "VISIO",
				};
			}
			finally
			{
				if (activeDocument != null)
				{
					Marshal.ReleaseComObject(activeDocument);
				}
				if (visio != null)
				{
					Marshal.ReleaseComObject(visio);
				}
			}
		}
	}
}
