using System.Globalization;
using System.Threading;

namespace MelriZa
{
    /// <summary>
    /// The UI culture of the wizard: English in the English version, else the one it started with.
    /// </summary>
    public class CLocalize
    {
        private static readonly CLocalize instance = new CLocalize();
        private readonly CultureInfo culture;

        private CLocalize()
        {
            culture = Common.englishver ? new CultureInfo("en-US") : Thread.CurrentThread.CurrentUICulture;
        }

        public static CLocalize getInstance()
        {
            return instance;
        }

        public CultureInfo getCulture()
        {
            return culture;
        }
    }
}
