using System.Windows.Forms;

namespace CustomerFirmwareUpdater
{
    /// <summary>
    /// The wizard's flat button.
    /// </summary>
    public class MyButton : Button
    {
        public bool EnabledSet
        {
            get { return Enabled; }
            set { Enabled = value; }
        }
    }
}
