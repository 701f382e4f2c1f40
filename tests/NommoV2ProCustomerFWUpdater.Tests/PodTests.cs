using System.IO;
using System.Windows.Forms;
using MelriZa;
using NommoV2ProCustomerFWUpdater.Localization;
using Xunit;

namespace NommoV2ProCustomerFWUpdater.Tests
{
    public class PodTests
    {
        private static void AssertPodReceivedPackage(Wizard wizard, string name)
        {
            var info = new UpdateInfo();
            Assert.Equal(info.initial_data, File.ReadAllBytes(Path.Combine(wizard.Folder, name + ".dat")));
            Assert.Equal(info.fw_file_data, File.ReadAllBytes(Path.Combine(wizard.Folder, name + ".bin")));
        }

        private static Form_RC_Update OpenPodPage(Wizard wizard)
        {
            var page = wizard.Page<Form_Update>();
            Wizard.Click(page, "buttonNext", ResourceStr.next);
            var pod = wizard.Page<Form_RC_Update>();
            Wizard.WaitUntil(() => Wizard.Text(pod, "label_cur_ver") == ResourceStr.podversion + " 1.0.0.0");
            Wizard.Click(pod, "buttonNext", ResourceStr.update);
            return pod;
        }

        [Fact]
        public void PodAloneBehindIsUpdated_AWrongCrcResendsTheObject()
        {
            using (var wizard = new Wizard(Wizard.Versions("1.3.0.0", "1.2.0.0", "1.0.0.0") + "dfu SAMPLE-POD-B " + Wizard.Dfu + " badcrc=1"))
            {
                var pod = OpenPodPage(wizard);
                Assert.Contains(ResourceStr.Done, wizard.Answer(DialogResult.OK));
                wizard.WaitEnd();

                Assert.Equal(1, Wizard.Field<int>(pod, "mRetrySend"));
                AssertPodReceivedPackage(wizard, "SAMPLE-POD-B");
            }
        }

        [Fact]
        public void PodThatStopsAnsweringFails_RetryReconnectsAndCompletes()
        {
            using (var wizard = new Wizard(Wizard.Versions("1.3.0.0", "1.2.0.0", "1.0.0.0") + "dfu SAMPLE-POD-C " + Wizard.Dfu + " stop=1500"))
            {
                var pod = OpenPodPage(wizard);
                Assert.Contains(ResourceStr.updatefail, wizard.Answer(DialogResult.Retry));

                Wizard.Click(pod, "buttonNext", ResourceStr.update);
                Assert.Contains(ResourceStr.Done, wizard.Answer(DialogResult.OK));
                wizard.WaitEnd();
                AssertPodReceivedPackage(wizard, "SAMPLE-POD-C");
            }
        }

        /// <summary>
        /// The CRC answer for the init packet is lost: the watchdog selects the init packet again.
        /// </summary>
        [Fact]
        public void PodThatLosesAnAnswerInTheInitPhaseIsAskedAgainAndUpdated()
        {
            using (var wizard = new Wizard(Wizard.Versions("1.3.0.0", "1.2.0.0", "1.0.0.0") + "dfu SAMPLE-POD-D " + Wizard.Dfu + " lose=100"))
            {
                OpenPodPage(wizard);
                Assert.Contains(ResourceStr.Done, wizard.Answer(DialogResult.OK));
                wizard.WaitEnd();
                AssertPodReceivedPackage(wizard, "SAMPLE-POD-D");
            }
        }

        /// <summary>
        /// A refusal arrives on the radio's thread; the failure box must open on the wizard's.
        /// </summary>
        [Fact]
        public void PodThatRefusesTheFirmwareFails_CancelEnds()
        {
            using (var wizard = new Wizard(Wizard.Versions("1.3.0.0", "1.2.0.0", "1.0.0.0") + "dfu SAMPLE-POD-F " + Wizard.Dfu + " refuse=1"))
            {
                OpenPodPage(wizard);
                Assert.Contains(ResourceStr.updatefail, wizard.Answer(DialogResult.Cancel));
                wizard.WaitEnd();
            }
        }

        [Fact]
        public void PodHoldingPartOfAnOlderInitPacketGetsTheWholeNewOne()
        {
            using (var wizard = new Wizard(Wizard.Versions("1.3.0.0", "1.2.0.0", "1.0.0.0") + "dfu SAMPLE-POD-E " + Wizard.Dfu + " stale=100"))
            {
                OpenPodPage(wizard);
                Assert.Contains(ResourceStr.Done, wizard.Answer(DialogResult.OK));
                wizard.WaitEnd();
                AssertPodReceivedPackage(wizard, "SAMPLE-POD-E");
            }
        }
    }
}
