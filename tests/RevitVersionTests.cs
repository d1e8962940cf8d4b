/*
 * Builds compound files shaped like Revit projects and families in a temp folder and checks the
 * version RevitVersion reads from each, the raw scan used for files that are not compound files,
 * and RevitInstallPath's registry lookup.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using OpenMcdf;
using selleVik;
using Xunit;

namespace Tests
{
    public class RevitVersionTests : IDisposable
    {
        internal static string Folder
        {
            // CreateDirectory also returns an existing folder, so each access recreates the folder
            // if a Dispose deleted it.
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "selleVikTests")).FullName; }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>Writes a compound file holding one stream of that name beside a storage, as Revit files do.</summary>
        internal static string CompoundFile(string name, string streamName, byte[] data)
        {
            string path = Path.Combine(Folder, name);
            using (RootStorage root = RootStorage.Create(path))
            {
                // Every file gets a Global storage, so the header stream sits beside a storage,
                // and a null streamName yields a compound file with no header stream.
                root.CreateStorage("Global");
                if (streamName != null)
                {
                    using (CfbStream stream = root.CreateStream(streamName)) stream.Write(data, 0, data.Length);
                }
            }
            return path;
        }

        internal static string Project(string name, string version)
        {
            // The year sits in UTF-16 text right after the product name and before the build note;
            // only that year must come back.
            return CompoundFile(name, "BasicFileInfo", Encoding.Unicode.GetBytes("Worksharing: Not enabled\r\nUsername: \r\nAutodesk Revit " + version + " (Build: 20180806_1515(x64))"));
        }

        internal static string Family(string name, string version)
        {
            // Families carry the version as UTF-8 XML in the product-version element.
            return CompoundFile(name, "PartAtom", Encoding.UTF8.GetBytes("<entry><A:design-file><A:product>Revit</A:product><A:product-version>" + version + "</A:product-version></A:design-file></entry>"));
        }

        [Fact]
        public void ProjectVersionComesFromBasicFileInfo()
        {
            Assert.Equal("2019", RevitVersion.GetVersion(Project("house.rvt", "2019")));
        }

        [Fact]
        public void FamilyVersionComesFromPartAtom()
        {
            Assert.Equal("2021", RevitVersion.GetVersion(Family("door.rfa", "2021")));
        }

        [Fact]
        public void FileThatIsNoCompoundFileIsScannedRaw()
        {
            string path = Path.Combine(Folder, "plain.rvt");
            // UTF-16 text with 3000 bytes of spaces before the Format line; it is no compound
            // file, so 2018 can only come from scanning the raw bytes.
            File.WriteAllBytes(path, Encoding.Unicode.GetBytes(new string(' ', 1500) + "Format: 2018\r\n"));
            Assert.Equal("2018", RevitVersion.GetVersion(path));
        }

        [Fact]
        public void CompoundFileWithoutHeaderGivesNoVersion()
        {
            Assert.Equal("", RevitVersion.GetVersion(CompoundFile("empty.rte", null, null)));
        }

        [Fact]
        public void GetSoftWareFindsInstallLocationByPartOfDisplayName()
        {
            const string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\selleVikTest";
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(key))
            {
                // GetSoftWare must match on part of DisplayName, here Test Program, and return
                // InstallLocation as stored.
                app.SetValue("DisplayName", "selleVik Test Program 1.0");
                app.SetValue("InstallLocation", "/opt/selleVikTest/");
            }
            try
            {
                string path;
                Assert.True(RevitInstallPath.GetSoftWare("Test Program", out path));
                Assert.Equal("/opt/selleVikTest/", path);
                // A fresh Guid gives a name no installed program has; a miss returns false with a
                // null path.
                Assert.False(RevitInstallPath.GetSoftWare("No Such Program " + Guid.NewGuid(), out path));
                Assert.Null(path);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }
    }
}
