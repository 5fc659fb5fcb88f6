namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard.Models
{
    /// <summary>
    /// The Office 365 credentials the plug-in reads calendars with.
    /// </summary>
    public class Office365Credentials
    {
        /// <summary>
        /// One shared token: refreshes write it, and calendar reads given no token use it.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Takes the credentials stored with a timeline as the global ones.
        /// </summary>
        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            // Copies null too; the wizard calls this only for timelines that have a token.
            AccessToken = timeline.AccessToken;
        }
    }
}
