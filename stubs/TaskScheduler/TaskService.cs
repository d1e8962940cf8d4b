// Stand-in for the Windows Task Scheduler (Microsoft.Win32.TaskScheduler), which these machines lack:
// only what Installer.cs calls. Each registered task is one plain text file named after the task in
// the folder Tasks under the common application data folder: description, trigger, then the action's
// path, arguments and working folder, one a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public void Dispose()
        {
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public abstract class Trigger
    {
    }

    public class LogonTrigger : Trigger
    {
    }

    public abstract class Action
    {
    }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; }
        public string Arguments { get; }
        public string WorkingDirectory { get; }
    }

    public class TaskFolder
    {
        private static string TaskFile(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tasks", name);
        }

        /// <summary>Registers the task; a task of the same name is replaced.</summary>
        public void RegisterTaskDefinition(string name, TaskDefinition definition)
        {
            List<string> lines = new List<string> { definition.RegistrationInfo.Description };
            foreach (Trigger trigger in definition.Triggers) lines.Add(trigger.GetType().Name);
            foreach (ExecAction action in definition.Actions)
            {
                lines.AddRange(new[] { action.Path, action.Arguments, action.WorkingDirectory });
            }
            string file = TaskFile(name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
        }

        /// <summary>With exceptionOnNotExists true, a missing task throws; with false it is quiet.</summary>
        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            string file = TaskFile(name);
            if (!File.Exists(file))
            {
                if (exceptionOnNotExists) throw new FileNotFoundException("The task does not exist.", name);
                return;
            }
            File.Delete(file);
        }
    }
}
