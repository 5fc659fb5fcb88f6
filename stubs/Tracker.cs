// Stand-in for the activity tracker, the host program that loads the document-retriever plug-ins
// (not in the first commit): the types the plug-ins use, and the host-side service registry and
// plug-in loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.CyveTor.Shared.Plugins;

namespace CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public class DocumentInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string FullPath { get; set; }
        public string FileName { get; set; }
        public string FileLocation { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public string DocumentType { get; set; }
        public string Document { get; set; }
        public string Source { get; set; }
    }

    public class ApplicationInfo
    {
        public string ExecutablePath { get; set; }
        public string ExeName => ExecutablePath == null ? null : System.IO.Path.GetFileName(ExecutablePath);
        public string Title { get; set; }
        public IntPtr WindowHandle { get; set; }
        public ProcessInfo ProcInfo { get; set; }
        public ProcessInfo Process => ProcInfo;
    }

    public class ProcessInfo
    {
        public int? ProcessId { get; set; }
        public string CommandLine { get; set; }
        public string MainModuleVersion { get; set; }
        public Version FileVersion { get; set; }
    }
}

namespace CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    public enum DocumentCacheOption
    {
        Default,
        One,
        Global,
        KeepForeverUntilCyvetorExit,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
    }

    /// <summary>
    /// Asks the retriever whether the application is its own, and only then for its document.
    /// </summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);

        public DocumentInfo GetDocument(ApplicationInfo application)
            => CheckForProcess(application) ? GetDocumentInfo(application) : null;
    }
}

namespace CyveTor.Client.Tracker
{
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly List<object> _instances = new List<object>();

        public void RegisterInstance<T>(T instance) => _instances.Add(instance);

        public IEnumerable<T> GetAll<T>() => _instances.OfType<T>();
    }
}

namespace CyveTor.Client.Tracker.Plugins
{
    public static class PluginLoader
    {
        /// <summary>
        /// Loads every plug-in assembly (Plugins.*.dll) of the folder and constructs each [Plugin]
        /// class with the registry.
        /// </summary>
        public static void LoadPlugins(string folder, IServiceRegistry serviceRegistry)
        {
            foreach (var file in Directory.GetFiles(folder, "Plugins.*.dll"))
                foreach (var type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsDefined(typeof(PluginAttribute), false)))
                    Activator.CreateInstance(type, serviceRegistry);
        }
    }
}
