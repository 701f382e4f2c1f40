using System.IO;
using MelriZa;
using NommoV2ProCustomerFWUpdater.Localization;
using Xunit;

namespace NommoV2ProCustomerFWUpdater.Tests
{
    public class UsbTests
    {
        [Fact]
        public void DeviceAtTargetsShowsNoUpdatePageWithItsVersions_CloseEnds()
        {
            // These are the target versions, so the page reports that no update is needed and
            // lists each current version.
            using (var wizard = new Wizard(Wizard.Versions("1.3.0.0", "1.2.0.0", "1.1.0.0")))
            {
                var page = wizard.Page<Form_Update>();
                Wizard.Click(page, "buttonNext", ResourceStr.next);

                Wizard.WaitUntil(() => Wizard.Text(page, "buttonNext") == ResourceStr.close);
                Assert.Equal(ResourceStr.noupdaterequired, Wizard.Text(page, "labelPromptMessage"));
                Assert.Equal(ResourceStr.subwooferversion + " 1.2.0.0", Wizard.Text(page, "label_cur_ver1"));
                Assert.Equal(ResourceStr.speakerversion + " 1.3.0.0", Wizard.Text(page, "label_cur_ver2"));
                Assert.Equal(ResourceStr.podversion + " 1.1.0.0", Wizard.Text(page, "label_cur_ver3"));

                Wizard.Click(page, "buttonNext", ResourceStr.close);
                wizard.WaitEnd();
            }
        }

        [Fact]
        public void ServiceInterfaceReadsBluetoothAndStopsOnlyARunningService()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "bluetooth 1 0 1\nservice bthserv\n");
            System.Environment.SetEnvironmentVariable("STANDIN_DEVICE_FILE", file);
            var service = new ServiceInterface();
            // Each flag starts opposite to its expected value, so every assertion proves that
            // haveBT set it: "1 0 1" gives true, false, true.
            bool havebt = false, bton = true, supportble = false;

            service.haveBT(ref havebt, ref bton, ref supportble);

            Assert.True(havebt);
            Assert.False(bton);
            Assert.True(supportble);
            // Only the service named in the file is treated as running and stopped.
            Assert.True(service.StopSvc("bthserv"));
            Assert.False(service.StopSvc("spooler"));
            File.Delete(file);
        }
    }
}
