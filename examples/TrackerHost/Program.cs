// Example host: does the activity tracker's part. Loads the plug-ins beside it, builds one
// ApplicationInfo from its arguments and prints what each registered retriever returns.
// Arguments: executable path, window title, process id, process command line, main module
// version, file version, window handle (the trailing ones may be left out), then the paths that
// describe the window's UI Automation tree to its stand-in, such as "Pane/Group/Edit=Song".
using System;
using System.Linq;
using CyveTor.Client.Tracker;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Plugins;

namespace TrackerHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // A missing or empty argument gives null, so an argument can be skipped with "" and
            // the trailing ones can be left out.
            string Arg(int i) => args.Length > i && args[i] != "" ? args[i] : null;
            var registry = new ServiceRegistry();
            PluginLoader.LoadPlugins(AppDomain.CurrentDomain.BaseDirectory, registry);
            // A process id, file version or handle that does not parse throws here, before any
            // retriever runs.
            var application = new ApplicationInfo
            {
                ExecutablePath = Arg(0),
                Title = Arg(1),
                ProcInfo = new ProcessInfo
                {
                    ProcessId = Arg(2) == null ? (int?)null : int.Parse(Arg(2)),
                    CommandLine = Arg(3),
                    MainModuleVersion = Arg(4),
                    FileVersion = Arg(5) == null ? null : Version.Parse(Arg(5)),
                },
                WindowHandle = new IntPtr(Arg(6) == null ? 0 : long.Parse(Arg(6))),
            };
            // Every argument from the eighth on is a tree path.
            UIAComWrapper.AutomationElement.Describe(application.WindowHandle, args.Skip(7));
            foreach (var retriever in registry.GetAll<IDocumentRetreiver>())
            {
                Console.Write(retriever.GetType().Name + ": ");
                // A retriever that throws prints its exception type and message, and the loop goes
                // on to the next retriever.
                try
                {
                    var document = retriever.GetDocument(application);
                    // Only the non-null properties of DocumentInfo are listed, as in "Title=a,
                    // Url=b".
                    Console.WriteLine(document == null
                        ? "no document"
                        : string.Join(", ", typeof(DocumentInfo).GetProperties().Where(p => p.GetValue(document) != null).Select(p => p.Name + "=" + p.GetValue(document))));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetType().Name + ": " + e.Message);
                }
            }
        }
    }
}
