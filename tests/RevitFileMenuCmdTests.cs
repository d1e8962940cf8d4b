/*
 * Checks the context menu built for a selection of Revit files: a single item whose text names
 * each distinct version once, in ascending order, with unreadable files adding an unknown-version
 * label after them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using selleVik;
using Xunit;

namespace Tests
{
    public class RevitFileMenuCmdTests : IDisposable
    {
        /// <summary>
        /// xUnit creates and disposes an instance per test, so each test's files are removed after
        /// it.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(RevitVersionTests.Folder, true);
        }

        [Fact]
        public void MenuNamesTheSortedVersionsAndUnknownWithTheIcon()
        {
            ContextMenuStrip menu = new RevitFileMenuCmd().QueryMenu(new[]
            {
                RevitVersionTests.Family("chair.rfa", "2021"),
                RevitVersionTests.CompoundFile("unknown.rft", null, null),
                RevitVersionTests.Project("office.rvt", "2019"),
            });

            ToolStripItem item = (ToolStripItem)Assert.Single(menu.Items);
            // 2019 precedes 2021 although passed later, and the file with no header stream adds
            // the unknown label last.
            Assert.Equal("Revit 2019,2021,未知版本  [Identified by 示例科技]", item.Text);
            Assert.Equal(16, item.Image.Width);
        }

        [Fact]
        public void FilesOfOneVersionNameItOnce()
        {
            ContextMenuStrip menu = new RevitFileMenuCmd().QueryMenu(new[]
            {
                RevitVersionTests.Project("a.rvt", "2019"),
                RevitVersionTests.Family("b.rfa", "2019"),
            });

            Assert.Equal("Revit 2019版本  [Identified by 示例科技]", ((ToolStripItem)Assert.Single(menu.Items)).Text);
        }
    }
}
