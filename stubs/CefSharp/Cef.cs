// Stand-in for CefSharp, which cannot be had here: it starts no browser engine and renders nothing.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum LogSeverity
    {
        Default = 0,
        Verbose,
        Info,
        Warning,
        Error,
        Fatal,
        Disable = 99
    }

    /// <summary>
    /// Command line switches for the engine; a switch without a value is stored with an empty one.
    /// </summary>
    public class CommandLineArgDictionary : Dictionary<string, string>
    {
        public void Add(string name)
        {
            Add(name, string.Empty);
        }
    }

    public abstract class CefSettingsBase
    {
        public LogSeverity LogSeverity { get; set; }
        public CommandLineArgDictionary CefCommandLineArgs { get; } = new CommandLineArgDictionary();
        public string Locale { get; set; }
        public bool PersistUserPreferences { get; set; }
        public string CachePath { get; set; }
    }

    public static class Cef
    {
        /// <summary>
        /// Runs the tasks that the real engine runs on its UI thread; here they run on the thread pool.
        /// </summary>
        public static TaskFactory UIThreadTaskFactory { get; } = new TaskFactory();

        public static bool Initialize(CefSettingsBase settings)
        {
            return settings != null;
        }

        public static void Shutdown()
        {
        }

        public static void EnableHighDPISupport()
        {
        }
    }
}
