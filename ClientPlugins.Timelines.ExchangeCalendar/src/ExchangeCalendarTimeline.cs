using Finkit.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// A timeline of the entries of an Office 365 calendar.
    /// </summary>
    public class ExchangeCalendarTimeline : Timeline
    {
        /// <summary>
        /// The token saved with this timeline; editing the timeline copies it into the shared
        /// credentials.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// The timeline's colour as 0xRRGGBB.
        /// </summary>
        public int Color { get; set; }
    }
}
