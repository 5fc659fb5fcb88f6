// Stand-in for the client program that hosts the timeline plug-ins' wizard pages (not in the first
// commit): its view and wizard base classes, timeline base and factory, command, localization,
// help topics, clock and colour helper.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Finkit.CyveTor.Plugins;

namespace Finkit.CyveTor.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }
}

namespace Finkit.CyveTor.Client.Views
{
    /// <summary>
    /// One page of a wizard over a shared state. The host moves on while CanMoveToNextPage allows
    /// it, and calls Finish on the last page.
    /// </summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string HelpTopic { get; set; }

        public TState State { get; set; }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        public abstract bool IsLastPage { get; }

        public abstract void Finish();
    }
}

namespace Finkit.CyveTor.Plugins
{
    public class TimelineEditorWizardState
    {
        /// <summary>
        /// The timeline being edited; null when a new one is being set up.
        /// </summary>
        public Plugins.Timelines.Timeline EditedTimeline { get; set; }

        /// <summary>
        /// The timeline the wizard finished with.
        /// </summary>
        public Plugins.Timelines.Timeline Timeline { get; set; }
    }
}

namespace Finkit.CyveTor.Plugins.Timelines
{
    public abstract class Timeline
    {
        public string DisplayName { get; set; }

        public TimeSpan UpdateInterval { get; set; }
    }

    public interface ITimelineFactory
    {
        TTimeline CreateTimeline<TTimeline>() where TTimeline : Timeline, new();
    }

    public interface ITimelineEntityFactory
    {
    }

    /// <summary>
    /// The client's timeline factory.
    /// </summary>
    public class TimelineFactory : ITimelineFactory
    {
        public TTimeline CreateTimeline<TTimeline>() where TTimeline : Timeline, new() => new TTimeline();
    }
}

namespace Finkit.CyveTor.Common.Servers.Repositories
{
    public interface IPE
    {
    }
}

namespace Finkit.CyveTor.Common.Localization
{
    /// <summary>
    /// No translations ship with the stand-in: a text is its key.
    /// </summary>
    public class Translation
    {
        public static Translation Current { get; } = new Translation();

        public string this[string key] => key;
    }
}

namespace Finkit.CyveTor.Common
{
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
    }
}

namespace Finkit.CyveTor.Common.Core
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.CyveTor.Shared
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private bool _canExecute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                _canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter) => _canExecute;

        public void Execute(object parameter) => _execute();
    }
}

namespace Finkit.CyveTor.Shared.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// The colour as 0xRRGGBB.
        /// </summary>
        public static int RgbValuesToColor(byte red, byte green, byte blue) => (red << 16) | (green << 8) | blue;
    }
}
