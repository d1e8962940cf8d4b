using System.Drawing;

namespace selleVik.Properties
{
    internal class Resources
    {
        /// <summary>
        /// The menu icon, a 16x16 blank placeholder embedded in the assembly.
        /// </summary>
        internal static Bitmap solraLor
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("solraLor.png")); }
        }
    }
}
