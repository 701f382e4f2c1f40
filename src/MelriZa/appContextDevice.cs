using System.Windows.Forms;
using NommoV2ProCustomerFWUpdater;
using NommoV2ProCustomerFWUpdater.Localization;

namespace MelriZa
{
    /// <summary>
    /// The wizard: loads the firmware package, opens the first page and, each time a page closes,
    /// opens the one Common.NextPage names.
    /// </summary>
    public class appContextDevice : ApplicationContext
    {
        public appContextDevice()
        {
            Common.updateInfo = new UpdateInfo();
            Open(new Form_Update());
        }

        private void Open(Form page)
        {
            page.FormClosed += Page_FormClosed;
            page.Show();
        }

        private void Page_FormClosed(object sender, FormClosedEventArgs e)
        {
            switch (Common.NextPage)
            {
                case PageIndex.FormRCUpdate:
                    Open(new Form_RC_Update());
                    break;
                case PageIndex.FormRetry:
                    Open(new Form_Update());
                    break;
                case PageIndex.FormCongratulation:
                    MessageBox.Show(ResourceStr.Done, string.Format(ResourceStr.Title, Common.updateInfo.product_name.ToUpper()),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ExitThread();
                    break;
                default:
                    ExitThread();
                    break;
            }
        }
    }
}
