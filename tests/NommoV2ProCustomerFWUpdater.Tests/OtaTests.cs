using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MelriZa;
using NommoV2ProCustomerFWUpdater.Localization;
using Xunit;

namespace NommoV2ProCustomerFWUpdater.Tests
{
    public class OtaTests
    {
        /// <summary>
        /// Builds the expected image the way the updater does: ParseFWFile writes the subwoofer or
        /// speaker firmware into a temporary file, which is read back and deleted. A false return
        /// fails the test at once.
        /// </summary>
        internal static byte[] PackageImage(bool subwoofer)
        {
            var info = new UpdateInfo();
            string path = Path.GetTempFileName();
            Assert.True(subwoofer ? info.ParseFWFile(path, info.SUB_FILE_SIZE, info.SUB_FW_SECTOR)
                                  : info.ParseFWFile(path, info.SPK_FILE_SIZE, info.SPK_FW_SECTOR));
            byte[] image = File.ReadAllBytes(path);
            File.Delete(path);
            return image;
        }

        internal static void WaitForUpdatePage(Form page, string latest)
        {
            Wizard.WaitUntil(() => Wizard.Text(page, "label_target_ver1") == ResourceStr.latestversion + " " + latest);
            Wizard.Click(page, "buttonNext", ResourceStr.update);
        }

        /// <summary>
        /// The subwoofer takes frames with a CRC, the speakers plain ones; then the pod's page.
        /// </summary>
        [Fact]
        public void SubwooferThenSpeakersThenPodAreUpdated()
        {
            string devices = Wizard.Versions("1.0.0.0", "1.0.0.0", "1.0.0.0") +
                "ota SAMPLE-SUB-A " + Wizard.Ota + " crc=1\nota SAMPLE-SPK-A " + Wizard.Ota + " crc=0\ndfu SAMPLE-POD-A " + Wizard.Dfu;
            using (var wizard = new Wizard(devices))
            {
                var page = wizard.Page<Form_Update>();
                Wizard.Click(page, "buttonNext", ResourceStr.next);
                WaitForUpdatePage(page, "1.2.0.0");
                WaitForUpdatePage(page, "1.3.0.0");

                var pod = wizard.Page<Form_RC_Update>();
                Wizard.WaitUntil(() => Wizard.Text(pod, "label_cur_ver") == ResourceStr.podversion + " 1.0.0.0");
                Wizard.Click(pod, "buttonNext", ResourceStr.update);
                Assert.Contains(ResourceStr.Done, wizard.Answer(DialogResult.OK));
                wizard.WaitEnd();

                var info = new UpdateInfo();
                Assert.Equal(PackageImage(true), File.ReadAllBytes(Path.Combine(wizard.Folder, "SAMPLE-SUB-A.bin")));
                Assert.Equal(PackageImage(false), File.ReadAllBytes(Path.Combine(wizard.Folder, "SAMPLE-SPK-A.bin")));
                Assert.Equal(info.initial_data, File.ReadAllBytes(Path.Combine(wizard.Folder, "SAMPLE-POD-A.dat")));
                Assert.Equal(info.fw_file_data, File.ReadAllBytes(Path.Combine(wizard.Folder, "SAMPLE-POD-A.bin")));
            }
        }

        [Fact]
        public void OnlySpeakersBehindAskForTheirStepsThenUpdate()
        {
            using (var wizard = new Wizard(Wizard.Versions("1.0.0.0", "1.2.0.0", "1.1.0.0") + "ota SAMPLE-SPK-B " + Wizard.Ota + " crc=1"))
            {
                var page = wizard.Page<Form_Update>();
                Wizard.Click(page, "buttonNext", ResourceStr.next);
                // Only the speakers are behind, so just their update page appears, after the
                // pod-battery and battery-cover instructions.
                Wizard.WaitUntil(() => Wizard.Text(page, "labelStep1") == ResourceStr.insertpodbattery);
                Wizard.Click(page, "buttonNext", ResourceStr.next);
                Assert.Equal(ResourceStr.openbatterycover, Wizard.Text(page, "labelStep1"));
                WaitForUpdatePage(page, "1.3.0.0");

                Wizard.WaitUntil(() => Wizard.Text(page, "labelStep1") == ResourceStr.reinsertbattery);
                Wizard.Click(page, "buttonNext", ResourceStr.next);
                Assert.Contains(ResourceStr.Done, wizard.Answer(DialogResult.OK));
                wizard.WaitEnd();
                Assert.Equal(PackageImage(false), File.ReadAllBytes(Path.Combine(wizard.Folder, "SAMPLE-SPK-B.bin")));
            }
        }

        [Fact]
        public void DeviceThatStopsAnsweringFailsTheUpdate_RetryStartsOver()
        {
            using (var wizard = new Wizard(Wizard.Versions("1.3.0.0", "1.0.0.0", "1.1.0.0") + "ota SAMPLE-SUB-C " + Wizard.Ota + " crc=1 stop=1000"))
            {
                var page = wizard.Page<Form_Update>();
                Wizard.Click(page, "buttonNext", ResourceStr.next);
                WaitForUpdatePage(page, "1.2.0.0");

                // Retry disposes the failed page and opens a new one at its first instruction. The
                // missing .bin shows that no partial image was stored.
                Assert.Contains(ResourceStr.updatefail, wizard.Answer(DialogResult.Retry));
                Wizard.WaitUntil(() => page.IsDisposed);
                var again = wizard.Page<Form_Update>();
                Assert.Equal(ResourceStr.plugintopower, Wizard.Text(again, "labelStep1"));
                Assert.False(File.Exists(Path.Combine(wizard.Folder, "SAMPLE-SUB-C.bin")));

                Wizard.Click(again, "buttonCancel", ResourceStr.cancel);
                wizard.WaitEnd();
            }
        }

        /// <summary>
        /// The prepare timeout fails the update once: its state leaves PREPARE before the failure box.
        /// </summary>
        [Fact]
        public void DeviceThatNeverAnswersTheStatusCheckFailsOnce_CancelEnds()
        {
            using (var wizard = new Wizard(Wizard.Versions("1.3.0.0", "1.0.0.0", "1.1.0.0") + "ota SAMPLE-SUB-D " + Wizard.Ota + " crc=1 stop=0"))
            {
                var page = wizard.Page<Form_Update>();
                Wizard.Click(page, "buttonNext", ResourceStr.next);
                WaitForUpdatePage(page, "1.2.0.0");

                Wizard.WaitUntil(() => Wizard.MessageBoxOpen);
                // This is read while the failure box is still open, so the page must reach
                // STATE_FAIL before it shows the box.
                Assert.Equal(BLE_Common.eSTATE.STATE_FAIL, Wizard.Field<BLE_Common.eSTATE>(page, "state"));
                Assert.Contains(ResourceStr.updatefail, wizard.Answer(DialogResult.Cancel));
                wizard.WaitEnd();
            }
        }

        [Theory]
        [InlineData(new byte[] { 9, 1, 128, 11, 0, 127, 4, 0, 0, 0, 0, 0, 9, 1, 0, 1 }, true)]
        [InlineData(new byte[] { 9, 1, 128, 11, 0, 126, 4, 0, 0, 0, 0, 0, 9, 1, 0, 1 }, false)]
        [InlineData(new byte[] { 9, 1, 128, 12, 0, 127, 4, 0, 0, 0, 0, 0, 5, 9, 0, 1, 2 }, false)]
        [InlineData(new byte[] { 9, 1, 128, 20, 0, 127, 4, 0, 0, 0, 0, 0, 9, 1, 0, 1 }, false)]
        public void StatusReplyNeedsErrorCodeFirstAndTlvsWithinTheBlock(byte[] reply, bool accepted)
        {
            // Form_Update must be created on the UI thread. OnUiThread rethrows a failed assertion
            // on the test thread.
            Wizard.OnUiThread(() =>
            {
                using (var page = new Form_Update())
                {
                    MethodInfo parse = typeof(Form_Update).GetMethod("ota_cmd_request_upgrade", BindingFlags.Instance | BindingFlags.NonPublic);
                    // The parser returns whether the reply is accepted, and it must set
                    // remoteCRCSupport to match. Only the first row is accepted; each other row
                    // alters its bytes.
                    Assert.Equal(accepted, (bool)parse.Invoke(page, new object[] { reply }));
                    Assert.Equal(accepted, Wizard.Field<bool>(page, "remoteCRCSupport"));
                }
            });
        }
    }
}
