using System;
using System.Drawing;
using System.IO;

namespace MelriZa
{
    /// <summary>
    /// The page appContextDevice opens when the current one closes.
    /// </summary>
    public enum PageIndex
    {
        Close,
        FormRCUpdate,
        FormCongratulation,
        FormRetry,
    }

    /// <summary>
    /// State and look shared by the wizard's pages.
    /// </summary>
    public static class Common
    {
        // The firmware package, built from Package/FWPackage.resx, beside the program.
        public static string resfile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FWPackage.resources");
        public static bool englishver = true;
        public static bool fordummy = false;
        public static UpdateInfo updateInfo;
        public static PageIndex NextPage = PageIndex.Close;

        public static Color greendarktheme = Color.FromArgb(68, 214, 44);
        public static Color lightgray = Color.LightGray;
        public static Color btnfontcolor = Color.White;

        // Pixels in the 730x676 design: the logo at the header's right, the buttons' bottom margin
        // and the gap between two buttons.
        public static int logowidth = 150;
        public static int hspacebtnbottom = 29;
        public static int wspacebutton = 23;
    }
}
