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

        /// <summary>
        /// The speaker and subwoofer already match their targets, so Next on the first page leads
        /// straight to the pod page. Update is pressed once the page shows the current version.
        /// </summary>
        private static Form_RC_Update OpenPodPage(Wizard wizard)
        {
            var page = wizard.Page<Form_Update>();
            Wizard.Click(page, "buttonNext", ResourceStr.next);
            var pod = wizard.Page<Form_RC_Update>();
            Wizard.WaitUntil(() => Wizard.Text(pod, "label_cur_ver") == ResourceStr.podversion + " 1.0.0.0");
            Wizard.Click(pod, "buttonNext", ResourceStr.update);
            return pod;
        }

        private static string PodAloneBehind(string name, string option)
        {
            return Wizard.Versions("1.3.0.0", "1.2.0.0", "1.0.0.0") + "dfu " + name + " " + Wizard.Dfu + " " + option;
        }

        /// <summary>
        /// Runs the pod's update to the Done box and checks what the pod stored; returns the page.
        /// </summary>
        private static Form_RC_Update UpdateToDone(string name, string option)
        {
            using (var wizard = new Wizard(PodAloneBehind(name, option)))
            {
                var pod = OpenPodPage(wizard);
                Assert.Contains(ResourceStr.Done, wizard.Answer(DialogResult.OK));
                wizard.WaitEnd();
                AssertPodReceivedPackage(wizard, name);
                // The page is returned after the wizard is disposed. Field reads it by reflection,
                // which needs no window handle.
                return pod;
            }
        }

        [Fact]
        public void PodAloneBehindIsUpdated_AWrongCrcResendsTheObject()
        {
            var pod = UpdateToDone("SAMPLE-POD-B", "badcrc=1");
            // badcrc=1 makes one object fail its CRC check, which must show up as exactly one
            // resend.
            Assert.Equal(1, Wizard.Field<int>(pod, "mRetrySend"));
        }

        [Fact]
        public void PodThatStopsAnsweringFails_RetryReconnectsAndCompletes()
        {
            using (var wizard = new Wizard(PodAloneBehind("SAMPLE-POD-C", "stop=1500")))
            {
                var pod = OpenPodPage(wizard);
                Assert.Contains(ResourceStr.updatefail, wizard.Answer(DialogResult.Retry));

                // Unlike the speaker flow, Retry keeps the same pod page and offers Update again.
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
            UpdateToDone("SAMPLE-POD-D", "lose=100");
        }

        /// <summary>
        /// A refusal arrives on the radio's thread; the failure box must open on the wizard's.
        /// </summary>
        [Fact]
        public void PodThatRefusesTheFirmwareFails_CancelEnds()
        {
            using (var wizard = new Wizard(PodAloneBehind("SAMPLE-POD-F", "refuse=1")))
            {
                OpenPodPage(wizard);
                Assert.Contains(ResourceStr.updatefail, wizard.Answer(DialogResult.Cancel));
                wizard.WaitEnd();
            }
        }

        [Fact]
        public void PodHoldingPartOfAnOlderInitPacketGetsTheWholeNewOne()
        {
            UpdateToDone("SAMPLE-POD-E", "stale=100");
        }
    }
}
