/*
 * Adds custom steps to a Windows setup run. After install, it runs an Install.bat from a fixed
 * folder under the common application data folder, hidden and with an elevation request, then
 * deletes a logon task named SelfClear if SelfClear.bat lies beside this assembly. On uninstall,
 * it runs the matching Uninstall.bat before the base uninstall, then shows a notice and registers
 * the SelfClear task to run SelfClear.bat at logon. The uninstall registration and the
 * install-time removal match only through the task name "SelfClear" and the assembly folder, so
 * both must keep using them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace InstallCompenent
{
    /// <summary>
    /// RunInstaller(true) lets setup tools that scan the assembly for installers create and call
    /// this class.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        #region Define Variables
        /// <summary>
        /// Current folder
        /// </summary>
        private string currentFolder = Path.GetDirectoryName(typeof(Installer).Assembly.Location);
        #endregion Define Variables

        #region Override Methods

        /// <summary>
        /// Override Installer Commit
        /// </summary>
        /// <param name="savedState">The state of the computer before the installation was performed.</param>
        public override void Commit(System.Collections.IDictionary savedState)
        {
            // Commit, Install, OnBeforeInstall and Rollback only delegate, so the framework's
            // default state handling and events are unchanged.
            base.Commit(savedState);
        }

        /// <summary>
        /// Override Installer Install
        /// </summary>
        /// <param name="stateSaver">An System.Collections.IDictionary used to save information</param>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // The base Install raises OnBeforeInstall, installs child installers, then raises
            // OnAfterInstall, so the batch work below runs inside this call.
            base.Install(stateSaver);
        }

        /// <summary>
        /// Override Installer OnBeforeInstall
        /// </summary>
        /// <param name="savedState">An System.Collections.IDictionary used to save information needed to conduct the installation</param>
        protected override void OnBeforeInstall(System.Collections.IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        /// <summary>
        /// Override Installer OnAfterInstall
        /// </summary>
        /// <param name="savedState">An System.Collections.IDictionary used to save information needed to conduct the installation</param>
        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            try
            {
                // The folder is fixed under common application data, not taken from the install
                // target, so Install.bat must already exist there when this step runs.
                string InstallFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Autodesk\\solraLorWindowMenu\\Install.bat";

                if (File.Exists(InstallFilePath))
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = InstallFilePath;
                        process.StartInfo.WorkingDirectory = Path.GetDirectoryName(InstallFilePath);
                        // The runas verb asks the shell to start the batch file with elevation,
                        // and the hidden window style keeps its console out of view.
                        process.StartInfo.Verb = "runas";  
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;  
                        process.Start();

                        // Waiting in one-second slices until exit blocks setup until Install.bat
                        // finishes, the same as an unbounded wait.
                        while (!process.HasExited)
                        {
                            process.WaitForExit(1000);
                        }
                    }
                }

                try
                {
                    // SelfClear.bat beside the assembly is taken as a sign that an earlier
                    // uninstall scheduled cleanup, so that task is removed before it can delete
                    // files of this new install.
                    if (File.Exists(Path.Combine(currentFolder, "SelfClear.bat")))
                    {
                        OsUtils.RemoveTaskSchedule();
                    }
                }
                catch
                {

                }

            }
            catch
            {

            }

            // Both try blocks swallow every exception, so a missing or failing batch file or task
            // service never stops the base after-install step from running.
            base.OnAfterInstall(savedState);
        }

        /// <summary>
        /// Override Installer Uninstall
        /// </summary>
        /// <param name="savedState">An System.Collections.IDictionary object that contains the state of the computer before the installation took place.</param>
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            string UninstallFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Autodesk\\solraLorWindowMenu\\Uninstall.bat";
            try
            {
                // If Uninstall.bat is absent, nothing is run and uninstall goes on directly.
                if (File.Exists(UninstallFilePath))
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = UninstallFilePath;
                        process.StartInfo.WorkingDirectory = Path.GetDirectoryName(UninstallFilePath);
                        process.StartInfo.Verb = "runas";
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        process.Start();

                        while (!process.HasExited)
                        {
                            process.WaitForExit(1000);
                        }
                    }
                }
            }
            catch
            {

            }
            // Reached even when the batch file fails, because the catch above ignores all errors.
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Override Installer OnAfterUninstall
        /// </summary>
        /// <param name="savedState">An System.Collections.IDictionary used to provide information needed to complete the uninstall operation</param>
        protected override void OnAfterUninstall(System.Collections.IDictionary savedState)
        {
            // The base step runs first, so the notice and the task come after all uninstall work
            // has finished.
            base.OnAfterUninstall(savedState);
            // The message box blocks until the user clicks OK, telling them that some files are
            // removed after a restart.
            MessageBox.Show("部分文件将在重启之后自动删除。", "示例公司", MessageBoxButtons.OK);
            // Registers SelfClear.bat from the assembly folder to run at the next logon; the
            // returned error text is not used.
            OsUtils.AddTaskSchedule(Path.Combine(currentFolder, "SelfClear.bat"));
        }

        /// <summary>
        /// Override Installer Rollback
        /// </summary>
        /// <param name="savedState">An System.Collections.IDictionary object that contains the state of the computer before the installation was attempted.</param>
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }
        #endregion Override Methods
    }

    public static class OsUtils
    {
        /// <summary>
        /// 重启操作系统
        /// </summary>
        /// <param name="errorDesc">错误信息</param>
        public static void RestartOS(out string errorDesc)
        {
            try
            {
                errorDesc = string.Empty;

                //重启操作系统
                var exeFileName = "shutdown.exe";
                // -f also closes running applications by force, so unsaved work in them is lost.
                string args = "-r -t 0 -f";         // 这个参数的意思：重新启动主机/指定倒计时0秒/不进行超时检查
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo(exeFileName, args);
                // Without the shell, shutdown.exe is started directly and no verb or window style
                // applies.
                startInfo.UseShellExecute = false;

                process.StartInfo = startInfo;
                process.Start();
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }
        }

        /// <summary>
        /// 添加开机自动启动
        /// </summary>
        /// <param name="exePath">注册执行程序的路径</param>
        /// <param name="errorDesc">错误信息</param>
        public static void AddRegisterRun(string exePath, out string errorDesc)
        {
            try
            {
                errorDesc = string.Empty;

                // OpenSubKey returns null if the Run key cannot be opened, and the next call then
                // throws, which ends up in errorDesc.
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                // Values under this Run key start at the current user's logon; setting the same
                // value name again overwrites the old path.
                rk.SetValue("SelfClear.exe", exePath);
                rk.Close();
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }
        }


        /// <summary>
        /// 删除开机自动启动
        /// </summary>
        /// <param name="errorDesc">错误信息</param>
        public static void DeleteRegisterRun(out string errorDesc)
        {
            try
            {
                errorDesc = string.Empty;

                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                // This overload throws if the value does not exist, so a second delete reports an
                // error message rather than an empty string.
                rk.DeleteValue("SelfClear.exe");
                rk.Close();
            }
            catch (Exception ex)
            {
                errorDesc = ex.Message;
            }
        }

        public static string AddTaskSchedule(string path)
        {
            try
            {
                using (Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService())
                {
                    var task = ts.NewTask();
                    task.RegistrationInfo.Description = "执行删除文件";
                    // A logon trigger with no user set fires when any user logs on.
                    task.Triggers.Add(new Microsoft.Win32.TaskScheduler.LogonTrigger());
                    // The file name is passed as the argument and its folder as the working
                    // directory, e.g. C:\App\SelfClear.bat runs as SelfClear.bat with the argument
                    // "SelfClear.bat" from C:\App.
                    task.Actions.Add(new Microsoft.Win32.TaskScheduler.ExecAction(path, Path.GetFileName(path), Path.GetDirectoryName(path)));
                    // Registering under the fixed name "SelfClear" in the root folder is what lets
                    // RemoveTaskSchedule find and delete the task later.
                    ts.RootFolder.RegisterTaskDefinition("SelfClear", task);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static string RemoveTaskSchedule()
        {
            try
            {
                // An empty string means success; any failure to reach the task service is returned
                // as its message, not thrown.
                using (Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService())
                {
                    // The second argument set to false means a missing task causes no exception.
                    ts.RootFolder.DeleteTask("SelfClear", false);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

    }
}
