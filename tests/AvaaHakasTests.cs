/*
 * Drives the licence entry point through its public calls. It checks that a licence signed with a
 * key other than the library's is refused, that an unknown product is refused, and that the
 * refusal dialog names the host ID and the product. It also checks that ReadKakes reports a reason
 * for each file, and that the host ID belongs to the best-scored adapter. Tests that write licence
 * files do so inside a LicenceFolder, which restores the working folder afterwards.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VdcDorvavia;
using Xunit;

namespace VdcDorvavia.Tests
{
    public class AvaaHakasTests
    {
        [Fact]
        public void SignKakeSignRefusesInvalidLicenceAndUnknownProduct()
        {
            using (LicenceFolder folder = new LicenceFolder())
            {
                // SignedEntry signs with a freshly made key and not with the Public_Key resource.
                // So this entry's host ID matches, but its signature does not verify.
                KakeManager.WriteKakeFile(LicenceFolder.SignedEntry("DESIGN"), folder.PathOf("design.lic"));

                // 666 is the value these tests expect for a refusal, while Program treats 42 as
                // licensed.
                Assert.Equal(666, AvaaHakas.SignKakeSign("DESIGN|2.1", false, false));
                // A name without a "|Version" part must also be refused, not throw.
                Assert.Equal(666, AvaaHakas.SignKakeSign("NOSUCHPRODUCT", false, false));
            }
        }

        [Fact]
        public void SignKakeSignShowsHostIdWhenNotLicensed()
        {
            // The dialog is modal and blocks the call. The timer's Tick runs on the message loop
            // that the dialog pumps, reads the caption and the text box, then closes every open
            // form so that SignKakeSign can return.
            using (new LicenceFolder())
            using (Timer timer = new Timer { Interval = 200 })
            {
                string caption = null, text = null;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        caption = form.Text;
                        text = form.Controls.OfType<TextBox>().Single().Text;
                        form.Close();
                    }
                };
                timer.Start();

                // The second argument true asks for the not-licensed dialog.
                Assert.Equal(666, AvaaHakas.SignKakeSign("MODELER|3.0", true, false));
                Assert.Equal("Product is not licensed for use", caption);
                Assert.Contains("Host ID: " + AvaaHakas.GetHostID(), text);
                Assert.Contains("MODELER (version: 3.0)", text);
            }
        }

        [Fact]
        public void ReadKakesReportsWhyEachFileFails()
        {
            using (LicenceFolder folder = new LicenceFolder())
            {
                KakeManager.WriteKakeFile(LicenceFolder.SignedEntry("DESIGN"), folder.PathOf("signed.lic"));
                KakeInformation expired = LicenceFolder.SignedEntry("DESIGN");
                expired.Expiration = KakeInformation.KakeExpiration.TimeLimited;
                expired.ExpirationDate = DateTime.Now.AddDays(-1);
                KakeManager.WriteKakeFile(expired, folder.PathOf("expired.lic"));

                AvaaHakas manager = new AvaaHakas("DESIGN", "2.1");
                int updates = 0;
                manager.OnKakeStateUpdated += (sender, e) => updates++;
                string errMsg = "";

                Assert.False(manager.ReadKakes(ref errMsg));
                // The update event fires once per ReadKakes call, not once per file, even though
                // two files are read.
                Assert.Equal(1, updates);
                Assert.Equal(2, manager.GetKakeFiles().Count);
                // Each failure is written as the file name, " : ", a line break, four spaces and
                // the reason.
                Assert.Contains("signed.lic : \r\n    Is not valid license (signature verification error)", errMsg);
                Assert.Contains("expired.lic : \r\n    License expired on", errMsg);
                Assert.False(manager.IsValid());
                Assert.False(manager.IsValid(LicenseManagerBaseClass.Features.Modeler));
                Assert.Null(manager.GetValidKakeInformation(LicenseManagerBaseClass.kMainApplication.DESIGN));
            }
        }

        [Fact]
        public void HostIdIsTheBestScoredAdapterOfThisMachine()
        {
            string hostId = AvaaHakas.GetHostID();
            var adapters = AvaaHakas.GetScoredNics();
            // Several adapters may share the top score, so the host ID only has to match one of
            // them.
            double best = adapters.Max(n => n.Scores);
            Assert.Contains(hostId, adapters.Where(n => n.Scores == best).Select(n => n.Nic.GetPhysicalAddress().ToString()));

            string errMsg = "";
            // A lower-case host ID still passes, so the comparison ignores letter case.
            Assert.True(AvaaHakas.IsPositiveHostID(hostId.ToLower(), ref errMsg, false));
            Assert.Equal("", errMsg);
        }

        [Fact]
        public void OtherHostIdIsRejectedWithTheCurrentOne()
        {
            string errMsg = "";
            Assert.False(AvaaHakas.IsPositiveHostID("0000DEADBEEF", ref errMsg, false));
            Assert.Contains("your current hostID is " + AvaaHakas.GetHostID(), errMsg);
            Assert.DoesNotContain("Full adapter list", errMsg);

            errMsg = "";
            // The last flag adds the full adapter list to the message; without it the list is left
            // out.
            Assert.False(AvaaHakas.IsPositiveHostID("0000DEADBEEF", ref errMsg, true));
            Assert.Contains("Full adapter list", errMsg);
        }
    }
}
