using System.Windows;
using Finkit.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	/// <summary>
	/// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
	/// </summary>
	public partial class AddExchangeCalendarSourceTimelineView : ViewControl
	{
		/// <summary>
		/// Code-behind only loads the XAML; all page behaviour lives in the view model.
		/// </summary>
		public AddExchangeCalendarSourceTimelineView()
		{
			InitializeComponent();
		}
	}
}
