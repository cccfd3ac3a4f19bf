// Stand-in for the host service's utility library: the Windows Task Scheduler. It stores the task
// definition where Windows keeps it (<windir>\System32\Tasks\<folder>\<name>, in the Task
// Scheduler's XML form); nothing here runs it.
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Evritra.VantageService.Utilities
{
    /// <summary>
    /// Creates scheduled tasks.
    /// </summary>
    public static class ScheduleTaskHelper
    {
        /// <summary>
        /// Creates (or replaces) a task that starts the program once at the given time.
        /// </summary>
        public static void CreateOneTimeTask(string name, DateTime start, string executablePath, string arguments, string folder)
        {
            XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
            string windowsDir = Environment.GetEnvironmentVariable("windir") ?? Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string taskDir = Path.Combine(windowsDir, "System32", "Tasks", folder.Trim('\\').Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(taskDir);
            string taskFile = Path.Combine(taskDir, name);
            new XElement(ns + "Task",
                new XElement(ns + "Triggers", new XElement(ns + "TimeTrigger",
                    new XElement(ns + "StartBoundary", start.ToString("s", CultureInfo.InvariantCulture)))),
                new XElement(ns + "Actions", new XElement(ns + "Exec",
                    new XElement(ns + "Command", executablePath),
                    new XElement(ns + "Arguments", arguments)))).Save(taskFile);
        }
    }
}
