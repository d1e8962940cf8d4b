/*
 * Finds an installed program's folder by scanning the Uninstall registry entries under several
 * registry roots. GetSoftWare first collects a map from each entry's DisplayName to its
 * InstallLocation, then returns the location of the first collected name that contains the
 * requested text.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace selleVik
{
    public class RevitInstallPath
    {
        /// <summary>
        /// 获得指定软件的安装路径
        /// </summary>
        /// <param name="SoftWareName">软件名称，如Antenna</param>
        /// <param name="SoftWarePath">返回指定软件的安装路径 如：D:\Program Files (x86)\Antenna House\Antenna House PDF V6\</param>
        /// <returns></returns>
        public static bool GetSoftWare(string SoftWareName, out string SoftWarePath)
        {
            SoftWarePath = null;

            // Roots are scanned in this order, and only the first path seen for a display name is
            // kept, so an earlier root wins when several roots list the same name.
            List<RegistryKey> LstCurrent = new List<RegistryKey>();
            LstCurrent.Add(Registry.ClassesRoot);
            LstCurrent.Add(Registry.CurrentConfig);
            LstCurrent.Add(Registry.CurrentUser);
            LstCurrent.Add(Registry.LocalMachine);
            LstCurrent.Add(Registry.PerformanceData);
            LstCurrent.Add(Registry.Users);

            Dictionary<string, string> DicSoftWarePath = new Dictionary<string, string>();
            string regUninstallPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            foreach (RegistryKey rkCurrent in LstCurrent)
            {
                // Opened read-only; a root without the Uninstall key gives null and is skipped.
                using (RegistryKey rkUninstall = rkCurrent.OpenSubKey(regUninstallPath, false))
                {
                    if(rkUninstall == null) { continue; }
                    if (rkUninstall.GetSubKeyNames() == null) { continue; }

                    foreach (string keyName in rkUninstall.GetSubKeyNames())
                    {
                        using (RegistryKey rkApp = rkUninstall.OpenSubKey(keyName, false))
                        {
                            if (rkApp == null) { continue; }
                            // Missing values default to an empty string, and the check below
                            // ignores entries lacking either value.
                            string displayName = rkApp.GetValue("DisplayName", "").ToString();
                            string AvailablePath = rkApp.GetValue("InstallLocation", "").ToString();

                            if (!string.IsNullOrEmpty(AvailablePath) && !string.IsNullOrEmpty(displayName) && !DicSoftWarePath.ContainsKey(displayName))
                            {
                                DicSoftWarePath.Add(displayName, AvailablePath);
                            }
                        }
                    }
                }
            }

            // SoftWarePath stays null on both false returns: when nothing was collected and when
            // no name matches.
            if (DicSoftWarePath.Count <= 0)
            {
                return false;
            }
            else
            {
                foreach (string str in DicSoftWarePath.Keys)
                {
                    // A case-sensitive substring test: passing "Editor" matches a display name
                    // such as "Text Editor 2". Dictionary enumeration order is unspecified, so
                    // when several names contain the text, which path is returned is not fixed.
                    if (str.Contains(SoftWareName))
                    {
                        SoftWarePath = DicSoftWarePath[str];
                        return true;
                    }
                }
                return false;
            }
        }

    }
}
