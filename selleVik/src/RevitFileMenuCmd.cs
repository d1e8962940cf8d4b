/*
 * Adds one shell context-menu entry for files with the .rfa, .rvt, .rft and .rte extensions,
 * labelled with the Revit versions found in the selected files. CreateMenu reads each selected
 * path through RevitVersion.GetVersion, merges duplicate results, sorts them and joins them into a
 * single item with an image.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;

using SharpShell.Attributes;
using SharpShell.SharpContextMenu;


namespace selleVik
{
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.ClassOfExtension, new String[] { ".rfa", ".rvt", ".rft", ".rte" })]
    public class RevitFileMenuCmd : SharpContextMenu
    {

        // Always returns true, so the menu appears for every file the extension association
        // matches.
        protected override bool CanShowMenu()
        {
            return true;
        }

        protected override ContextMenuStrip CreateMenu()
        {
            var menu = new ContextMenuStrip();

            List<string> versionList = new List<string>();
            foreach (var item in SelectedItemPaths)
            {
                string revitVersion = RevitVersion.GetVersion(item);
                // Files whose version cannot be read get the placeholder label, and after Distinct
                // they add a single entry however many there are.
                if (String.IsNullOrEmpty(revitVersion))
                    revitVersion = "未知版本";
                versionList.Add(revitVersion);
            }
            versionList = versionList.Distinct().ToList();

            // Versions are sorted as strings and comma-joined: selecting two 2019 files and one
            // 2016 file gives "2016,2019".
            string menuName = String.Join(",", versionList.OrderBy(x => x).ToArray());
            // When the placeholder is among the versions, the trailing version suffix is left off
            // the label.
            if (versionList.Contains("未知版本")) { menuName = "Revit " + menuName; }
            else
            {
                menuName = "Revit " + menuName + "版本";
            }
            ToolStripMenuItem menuItem = new ToolStripMenuItem(menuName + "  [Identified by 示例科技]");
            menuItem.Image = Properties.Resources.solraLor;
            menuItem.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;

            menu.Items.Add(menuItem);
            return menu;
        }


        void Item_Click(object sender, EventArgs e)
        {
            foreach (var item in SelectedItemPaths)
            {
                
            }
        }
    }
}
