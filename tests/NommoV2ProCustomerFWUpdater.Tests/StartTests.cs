/*
 * Checks the program's start without devices, where the first page's instruction steps can be
 * walked forward and back. It also checks the firmware package helpers: the pod data lengths and
 * CRC-32 values, and ParseFWFile, which joins sectors into one image or fails when one is missing.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Force.Crc32;
using MelriZa;
using NommoV2ProCustomerFWUpdater.Localization;
using Xunit;

namespace NommoV2ProCustomerFWUpdater.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOpensFirstPage_WithoutDeviceNextOffersBack_CancelEnds()
        {
            using (var wizard = new Wizard(null))
            {
                var page = wizard.Page<Form_Update>();
                Assert.Equal("Sample Speaker Set", Common.updateInfo.product_name);
                string title = string.Format(ResourceStr.Title, "SAMPLE SPEAKER SET");
                // The title is read through Invoke because the form belongs to the UI thread. The
                // product name appears in it upper-cased.
                Wizard.WaitUntil(() => title == (string)page.Invoke(new Func<string>(() => page.Text)));
                Assert.Equal(ResourceStr.plugintopower, Wizard.Text(page, "labelStep1"));

                Wizard.Click(page, "buttonNext", ResourceStr.next);
                Wizard.WaitUntil(() => Wizard.Text(page, "buttonCancel") == ResourceStr.back);
                Assert.Equal(ResourceStr.insertpodbattery, Wizard.Text(page, "labelStep1"));
                Assert.True(Wizard.Shows(page, "buttonExit"));

                // Back returns to the first step without ending the program; only Exit ends it.
                Wizard.Click(page, "buttonCancel", ResourceStr.back);
                Assert.Equal(ResourceStr.plugintopower, Wizard.Text(page, "labelStep1"));
                Assert.Equal(ResourceStr.next, Wizard.Text(page, "buttonNext"));
                Assert.False(wizard.Ended);

                Wizard.Click(page, "buttonExit", ResourceStr.cancel);
                wizard.WaitEnd();
            }
        }

        [Fact]
        public void PackageGivesPodDataWithItsLengthsAndCrcs()
        {
            var info = new UpdateInfo();

            Assert.Equal(300, info.initial_data_len);
            Assert.Equal(2900, info.fw_data_len);
            // Each CRC must equal the standard CRC-32 of the bytes it covers.
            Assert.Equal(Crc32Algorithm.Compute(info.initial_data), info.initial_data_crc);
            Assert.Equal(Crc32Algorithm.Compute(info.fw_file_data), info.fw_data_crc);
        }

        [Fact]
        public void ParseFWFileJoinsTheSectorsIntoTheImage()
        {
            var info = new UpdateInfo();
            string path = Path.GetTempFileName();

            Assert.True(info.ParseFWFile(path, info.SUB_FILE_SIZE, info.SUB_FW_SECTOR));

            byte[] image = File.ReadAllBytes(path);
            File.Delete(path);
            Assert.Equal(3000, image.Length);
            // The joined image records its own length at offset 8.
            Assert.Equal(3000u, BitConverter.ToUInt32(image, 8));
            Assert.Equal(new byte[] { 1, 2, 0, 0 }, new[] { image[12], image[13], image[14], image[15] });
        }

        [Fact]
        public void ParseFWFileFailsWhenASectorIsMissing()
        {
            var info = new UpdateInfo();
            string package = Path.GetTempFileName();
            using (var writer = new ResourceWriter(package))
            {
                // The size key asks for 2000 bytes, while the package holds only one 1024-byte
                // sector.
                writer.AddResource("Sample File Size", "2000");
                writer.AddResource("Sample FW Sector0", new byte[1024]);
            }
            string saved = Common.resfile;
            // Common.resfile points at the handmade package and is restored in finally, so later
            // tests read the real package even when the assertion fails.
            Common.resfile = package;
            try
            {
                Assert.False(info.ParseFWFile(Path.GetTempFileName(), "Sample File Size", "Sample FW Sector"));
            }
            finally
            {
                Common.resfile = saved;
            }
        }
    }
}
