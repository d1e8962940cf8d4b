/*
 * Drives the installer and its OS helpers against real side effects: script files under the common
 * application data folder, the SelfClear task file, the current user's Run key and PATH. Installer
 * steps are invoked by reflection in install or uninstall order, and each test checks what they
 * leave behind, then deletes it in a finally block. Parallel runs are off because every test
 * touches these shared locations.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using InstallCompenent;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// The folder the installer is expected to run Install.bat and Uninstall.bat from, and also
        /// the working folder they must be started in.
        /// </summary>
        static readonly string ScriptFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "solraLorWindowMenu");
        /// <summary>
        /// The file the task folder writes for a task named SelfClear; whether it exists tells
        /// whether the task is registered.
        /// </summary>
        static readonly string TaskFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tasks", "SelfClear");
        static readonly string AssemblyFolder = Path.GetDirectoryName(typeof(Installer).Assembly.Location);
        static readonly string SelfClear = Path.Combine(AssemblyFolder, "SelfClear.bat");
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>Writes an executable script that records the folder it runs in to the given mark file.</summary>
        static string WriteScript(string name, string mark)
        {
            Directory.CreateDirectory(ScriptFolder);
            string path = Path.Combine(ScriptFolder, name);
            // Shell code behind a .bat name; the mark path is relative, so the mark file lands in,
            // and records, whatever folder the script is started in.
            File.WriteAllText(path, "#!/bin/sh\npwd > " + mark + "\n");
            // Waiting for chmod keeps the installer from trying the script before it is
            // executable.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        /// <summary>Calls the protected OnBefore/OnAfter methods by reflection, as Mono's installutil does.</summary>
        static void Drive(Installer installer, params string[] methods)
        {
            foreach (string method in methods)
            {
                // Each step gets an empty Hashtable as its saved state; a misspelled method name
                // makes GetMethod return null and the call throw.
                typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { new Hashtable() });
            }
        }

        static void Delete(params string[] paths)
        {
            // File.Delete ignores missing paths, so cleanup works however far the test got.
            foreach (string path in paths) File.Delete(path);
        }

        [Fact]
        public void InstallRunsInstallBatAndRemovesTheSelfClearTask()
        {
            string script = WriteScript("Install.bat", "install.mark");
            // A registered SelfClear task is set up first so the install has one to remove.
            File.WriteAllText(SelfClear, "");
            OsUtils.AddTaskSchedule(SelfClear);
            try
            {
                Drive(new Installer(), "OnBeforeInstall", "OnAfterInstall");

                // The mark holding ScriptFolder shows Install.bat ran with that folder as its
                // working folder.
                Assert.Equal(ScriptFolder, File.ReadAllText(Path.Combine(ScriptFolder, "install.mark")).Trim());
                Assert.False(File.Exists(TaskFile));
            }
            finally
            {
                Delete(script, Path.Combine(ScriptFolder, "install.mark"), SelfClear, TaskFile);
            }
        }

        [Fact]
        public void UninstallRunsUninstallBatThenRegistersTheSelfClearTaskAfterTheMessage()
        {
            string script = WriteScript("Uninstall.bat", "uninstall.mark");
            bool answered = false;
            // A Windows Forms timer ticks only while a message loop runs, so its ticks come from
            // the loop of the form the uninstall shows, close that form and let the uninstall go
            // on.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                // OpenForms is copied first because closing a form removes it from that
                // collection.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    answered = true;
                    form.Close();
                }
            };
            try
            {
                Installer installer = new Installer();
                // Uninstall alone must already run Uninstall.bat; the task is checked only after
                // the before and after steps.
                installer.Uninstall(new Hashtable());
                Assert.Equal(ScriptFolder, File.ReadAllText(Path.Combine(ScriptFolder, "uninstall.mark")).Trim());

                timer.Start();
                Drive(installer, "OnBeforeUninstall", "OnAfterUninstall");
                timer.Stop();

                Assert.True(answered);
                // Skip(1) drops the description line; what remains is the trigger type name, then
                // the action's path, arguments and working folder.
                Assert.Equal(new[] { "LogonTrigger", SelfClear, "SelfClear.bat", AssemblyFolder }, File.ReadAllLines(TaskFile).Skip(1));
            }
            finally
            {
                timer.Dispose();
                Delete(script, Path.Combine(ScriptFolder, "uninstall.mark"), TaskFile);
            }
        }

        [Fact]
        public void RestartOSReportsWhetherShutdownCouldBeStarted()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // A folder four levels above the test output; placed first on PATH it lets RestartOS
            // succeed, while the plain PATH must yield an error description.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
            string errorDesc;
            try
            {
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
                OsUtils.RestartOS(out errorDesc);
                Assert.Equal("", errorDesc);

                Environment.SetEnvironmentVariable("PATH", path);
                OsUtils.RestartOS(out errorDesc);
                Assert.NotEqual("", errorDesc);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void RegisterRunAddsAndDeletesTheSelfClearValue()
        {
            // The Run key is created up front because OpenSubKey below returns null for a missing
            // key.
            Registry.CurrentUser.CreateSubKey(RunKey).Close();
            string errorDesc;

            OsUtils.AddRegisterRun(SelfClear, out errorDesc);
            Assert.Equal("", errorDesc);
            Assert.Equal(SelfClear, Registry.CurrentUser.OpenSubKey(RunKey).GetValue("SelfClear.exe"));

            OsUtils.DeleteRegisterRun(out errorDesc);
            Assert.Equal("", errorDesc);
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("SelfClear.exe"));

            // A second delete finds no SelfClear.exe value and must report an error.
            OsUtils.DeleteRegisterRun(out errorDesc);
            Assert.NotEqual("", errorDesc);
        }

        [Fact]
        public void RemoveTaskScheduleWithNoTaskSucceeds()
        {
            // Holds only while no SelfClear task file is left over, which the other tests' cleanup
            // provides.
            Assert.Equal("", OsUtils.RemoveTaskSchedule());
        }
    }
}
