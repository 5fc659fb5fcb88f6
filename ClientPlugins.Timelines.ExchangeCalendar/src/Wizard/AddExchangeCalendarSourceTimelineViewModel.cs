using ClientPlugins.Timelines.ExchangeCalendar.Wizard.Models;
using Finkit.CyveTor.Client.Main.Views;
using Finkit.CyveTor.Client.Views;
using Finkit.CyveTor.Common.Core;
using Finkit.CyveTor.Common.Localization;
using Finkit.CyveTor.Common.Servers.Repositories;
using Finkit.CyveTor.Plugins.Timelines;
using Finkit.CyveTor.Shared.AppSettings;
using Finkit.CyveTor.Shared.Helpers;
using Finkit.CyveTor.Shared.Logging;
using System;
using System.Threading.Tasks;
using System.Windows;
using Finkit.CyveTor.Shared;
using Finkit.CyveTor.Plugins;
using Finkit.CyveTor.Common;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory mTimelineFactory;
		private readonly ITimelineEntityFactory mTimelineEntityFactory;
		private readonly Office365Authentication authentication;
		private readonly Office365Credentials credentials;
		private readonly Office365CalendarService calendarService;
		private readonly IPE repository;
		private readonly GlobalAppSettings appSettings;
		private DelegateCommand testConnectionCommand;
		private string updateInterval;
		private string title;
		private bool connectionStatusVisible;
		private bool authSuccess;
		private Exception error;

        public DelegateCommand TestConnectionCommand
        {
			get { return testConnectionCommand; }
			set { testConnectionCommand = value; }
        }

        public string UpdateInterval
		{
			get { return updateInterval; }
			set
			{
				if (updateInterval == value)
				{
					return;
				}

				updateInterval = value;
				OnPropertyChanged("UpdateInterval");
			}
		}

		public string Title
		{
			get { return title; }
			set
			{
				if (title == value)
				{
					return;
				}

				title = value;
				OnPropertyChanged("Title");
			}
		}

		public bool ConnectionStatusVisible
		{
			get { return connectionStatusVisible; }
			set
			{
				if (connectionStatusVisible == value)
				{
					return;
				}

				connectionStatusVisible = value;
				OnPropertyChanged("ConnectionStatusVisible");
			}
		}

		public bool IsAuthSuccess
		{
			get { return authSuccess; }
			set
			{
				if (authSuccess == value)
				{
					return;
				}

				authSuccess = value;
				OnPropertyChanged("IsAuthSuccess");
			}
		}

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value)
                {
                    return;
                }

                error = value;
                OnPropertyChanged("Error");
			}
        }

		/// <summary>
		/// Sets defaults for a new timeline; OnViewLoaded replaces them when one is edited.
		/// </summary>
		public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalenderService, IPE repository, GlobalAppSettings globalAppSettings)
		{
			mTimelineFactory = timelineFactory;
			mTimelineEntityFactory = timelineEntityFactory;
			this.credentials = credentials;
			this.authentication = authentication;
			this.calendarService = office365CalenderService;
            this.repository = repository;
			this.appSettings = globalAppSettings;
			Name = Translation.Current["Import_Office365_calendar"];
			Title = Translation.Current["Import_Office365_calendar"];
			// Interval is held as text in seconds for the text box; "60" is the fallback also used
			// when validation finds bad input.
			UpdateInterval = "60";
			HelpTopic = WebTopics.HelpAddExchangeTimeline;
			IsAuthSuccess = false;
			TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };

			// Only test at construction when a token already exists, so a fresh page shows no
			// error before sign-in.
			if (credentials.AccessToken != null)
			{
				// Not awaited: the constructor returns before the test completes, and its result
				// arrives through property changes.
				TestConnection();
			}
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			// Editing an existing timeline: prefill from it instead of the defaults set in the
			// constructor.
			if (State.EditedTimeline != null)
			{
				Title = !String.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? State.EditedTimeline.DisplayName : Translation.Current["Import_Office365_calendar"];
				// Seconds as text, e.g. a 2 minute interval shows as "120".
				UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
				// Cast throws if the edited timeline is not an ExchangeCalendarTimeline.
				var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
				// A timeline without a token leaves the current shared token unchanged.
				if (timeline.AccessToken != null)
				{
					credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
				}
			}
		}
		#region Test credentials

		/// <summary>
		/// async void so the command can call it; every exception must be caught here or it escapes
		/// to the dispatcher.
		/// </summary>
		private async void TestConnection()
		{
			try
			{
				// Cleared first so a failure below always shows its own error.
				Error = null;
				// Hide the status before the attempt so an old error is not shown while retrying.
				ConnectionStatusVisible = false;

				// ConfigureAwait(false) means the following lines, including property change
				// notifications, may run off the UI thread.
				await this.authentication.RefreshTokenSilentlyAsync().ConfigureAwait(false);
				// Fetching today's items proves the token works end to end, not just that it
				// refreshed.
				await this.calendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
				// Reached only when both the refresh and the calendar read succeeded.
				IsAuthSuccess = true;
			}
			catch (Exception ex)
			{
				// Error is set before the status is shown, so the view never shows a stale error.
				Error = ex;
				ConnectionStatusVisible = true;
				IsAuthSuccess = false;
				ApplicationLog.WriteError(ex);
			}
		}

		/// <summary>
		/// The connection is valid once a connection test has succeeded.
		/// </summary>
		private bool IsConnectionValid()
		{
			// Stays true from a past success until a later test fails.
			return IsAuthSuccess;
		}

		#endregion

		#region Moving through wizard and creating new timeline

		public override async Task<bool> CanMoveToNextPage()
		{
			// Property setters raise change notifications, so validation runs on the UI dispatcher
			// even though the wizard awaits a task.
			return await Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
			{
				// Empty or non-numeric input is silently reset to "60" rather than blocking the
				// page; only the connection check can block.
				if (string.IsNullOrEmpty(UpdateInterval))
				{
					UpdateInterval = "60";
				}
				else
				{
					int updateInterval;
					// Negative or zero values parse successfully and are kept as entered.
					var parsingSuccess = int.TryParse(UpdateInterval, out updateInterval);
					if (!parsingSuccess)
					{
						UpdateInterval = "60";
					}
				}

				// Runs after the interval is normalised, so a blocked page keeps the corrected
				// text.
				if (!IsConnectionValid())
				{
					// Show why the page cannot advance.
					ConnectionStatusVisible = true;
					return false;
				}

				return true;
			}));
		}

        /// <summary>
        /// The cast throws if the edited timeline is of another type.
        /// </summary>
        private int GetSelectedColor()
        {
            // Keep an edited timeline's colour; new timelines get a fixed default.
            return this.State.EditedTimeline != null
                    ? ((ExchangeCalendarTimeline)this.State.EditedTimeline).Color
                    : ColorHelper.RgbValuesToColor(202, 164, 255);
        }


        /// <summary>
        /// Single-page wizard: there is never a next page.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		/// <summary>
		/// Matches GetNextPage returning null.
		/// </summary>
		public override bool IsLastPage => true;

		/// <summary>
		/// Called by the wizard on the last page: sets up the new timeline, or the edited one, with
		/// the chosen values and hands it to the wizard's state.
		/// </summary>
		public override void Finish()
		{
			var timeline = State.EditedTimeline != null
				? (ExchangeCalendarTimeline)State.EditedTimeline
				: mTimelineFactory.CreateTimeline<ExchangeCalendarTimeline>();
			timeline.DisplayName = Title;
			// Relies on CanMoveToNextPage having made the text numeric; e.g. "90" gives 1.5
			// minutes, and text that is not an int throws FormatException.
			timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
			timeline.Color = GetSelectedColor();
			// Stores whichever token the shared credentials hold now, the last one refreshed or
			// loaded.
			timeline.AccessToken = credentials.AccessToken;
			// Handed over through State.Timeline for both new and edited timelines.
			State.Timeline = timeline;
		}

		#endregion
	}
}
