using System;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.WMP
{
    public class WindowsMediaPlayerRetreiver : IDocumentRetreiver
    {
        private readonly AutomationPath trackTitleNodeFinder;

        public WindowsMediaPlayerRetreiver()
        {
            // The newer layout reaches the title through Pane, then Group, then Edit. The legacy
            // layout has Custom in the middle step.
            trackTitleNodeFinder = new AutomationPath(new[] { new AutomationNodeRule(ControlType.Pane), new AutomationNodeRule(ControlType.Group), new AutomationNodeRule(ControlType.Edit) }, false);
        }

        private static bool IsCurrentVersion(ApplicationInfo application)
        {
            // Matches only the exact module version string and a file version of 12.0.18362 or
            // above. A missing file version never matches.
            return string.Equals(application.Process.MainModuleVersion, "12.0.18362.1", StringComparison.Ordinal) && application.Process.FileVersion is {} version && version >= new Version(12, 0, 18362);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (!IsCurrentVersion(application))
                return null;
            return GetDocumentFromProcess(application.WindowHandle);
        }

        public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
        {
            TimeSpan timeSpan;
            string trackTitle;
            // Returns null when no text is found. Returns null when the text parses as a TimeSpan,
            // such as "3:05", because that is the play time shown instead of a title.
            if ((trackTitle = trackTitleNodeFinder.GetText(windowHandle)) != null && !TimeSpan.TryParse(trackTitle, out timeSpan))
                return new DocumentInfo
                {
                    Url = trackTitle,
                    Title = trackTitle,
                    Description = "Windows Media Player"
                };
            return null;
        }
    }
}
