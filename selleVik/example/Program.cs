using System;
using System.Windows.Forms;
using selleVik;

namespace example
{
    /// <summary>
    /// Does Explorer's part: hands the files given as arguments to the context menu, prints its items
    /// and shows the menu until it closes.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ContextMenuStrip menu = new RevitFileMenuCmd().QueryMenu(args);
            if (menu == null) return;
            foreach (ToolStripItem item in menu.Items)
            {
                Console.WriteLine(item.Text);
            }
            menu.Closed += (sender, e) => Application.ExitThread();
            menu.Show(Cursor.Position);
            Application.Run();
        }
    }
}
