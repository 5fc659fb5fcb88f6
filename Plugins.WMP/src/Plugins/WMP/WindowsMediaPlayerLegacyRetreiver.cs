using System;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.WMP
{
    public class WindowsMediaPlayerLegacyRetreiver : IDocumentRetreiver
    {
        private readonly AutomationPath trackTitleNodeFinder;

        public WindowsMediaPlayerLegacyRetreiver()
        {
            // The legacy layout reaches the title through Pane, then Custom, then Edit. The newer
            // layout has Group where this has Custom.
            trackTitleNodeFinder = new AutomationPath(new[] { new AutomationNodeRule(ControlType.Pane), new AutomationNodeRule(ControlType.Custom), new AutomationNodeRule(ControlType.Edit) }, false);
        }

        private static bool IsLegacy(ApplicationInfo application)
        {
            // Matches a player 12 module version (an older player names its own build, such as
            // 12.0.17134.1) with a file version below 12.0.18362. A missing file version never matches.
            return application.Process.MainModuleVersion?.StartsWith("12.0.", StringComparison.Ordinal) == true &&
                   application.Process.FileVersion is Version version && version < new Version(12, 0, 18362);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (!IsLegacy(application))
                return null;
            return GetDocumentFromProcess(application.WindowHandle);
        }

        public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
        {
            TimeSpan timeSpan;
            string trackTitle;

            // Returns null when the path finds no text. Text that parses as a TimeSpan, such as
            // "01:23", is the play time rather than a title, so it is ignored.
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
