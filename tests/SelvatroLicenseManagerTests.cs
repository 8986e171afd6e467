/*
 * Drives the static facade over the meSync licence plug-in and the host's feature values. The
 * tests expect the plug-in to be present unless ForceGarvetraLicensing is set, and expect every
 * account, activation and check-out call to fail with the server's refusal text. They also expect
 * that neither a folder licence file nor a network one makes the product valid. The edition,
 * product name and module ID follow ApplicationFeatures, and the dialog answer comes from
 * WpfLicenseInformation. Tests change shared static values and then set them back, which relies on
 * parallel running being turned off for the assembly.
 */
using System.Collections.Generic;
using System.IO;
using VdcCommon;
using VdcUi;
using Xunit;
using ModuleId = VdcDorvavia.SelvatroLicenseManager.SelvatroSerialNumberModuleId;

namespace VdcDorvavia.Tests
{
    public class SelvatroLicenseManagerTests
    {
        [Fact]
        public void FolderLicenceIsRefusedByThePlugIn()
        {
            Assert.True(SelvatroLicenseManager.HasLicenseManager());
            // Forcing the other licensing hides the plug-in; the flag is cleared at once so that
            // later tests see the plug-in again.
            ApplicationFeatures.Instance.ForceGarvetraLicensing = true;
            Assert.False(SelvatroLicenseManager.HasLicenseManager());
            ApplicationFeatures.Instance.ForceGarvetraLicensing = false;

            using (LicenceFolder folder = new LicenceFolder())
            {
                // An empty .tclic file in the licence folder is not selected and does not make
                // module 0 licensed.
                File.WriteAllText(folder.PathOf("local.tclic"), "");
                Assert.False(new SelvatroLicenseManager().IsValid());
                Assert.False(SelvatroLicenseManager.HasValidLicense(0));
                Assert.Null(SelvatroLicenseManager.selectedLicense);
            }
        }

        [Fact]
        public void NetworkLicenceIsLeftToTheBackgroundChecker()
        {
            using (LicenceFolder folder = new LicenceFolder())
            {
                // The "_Network" ending names a network licence. licenseChecker(true) is expected
                // to return true for it, while HasValidLicense stays false after the checker
                // starts.
                File.WriteAllText(folder.PathOf("server_Network.tclic"), "");
                Assert.True(SelvatroLicenseManager.licenseChecker(true));

                SelvatroLicenseManager.startStopLicenseChecker(true, true);
                Assert.False(SelvatroLicenseManager.HasValidLicense(0));
                // The checker is stopped before the folder is deleted.
                SelvatroLicenseManager.startStopLicenseChecker(false, true);
            }
        }

        [Fact]
        public void AccountAndActivationCallsAreRefused()
        {
            Assert.True(SelvatroLicenseManager.HasLicenseManager());
            // This needs at least one adapter with a non-empty physical address, or indexing the
            // list throws.
            string deviceId = SelvatroLicenseManager.getDeviceIds()[0];
            // Each call starts from an empty error, so each must set the stand-in's text itself.
            string error = "";
            Assert.False(SelvatroLicenseManager.login("user", "password", ref error));
            Assert.Contains("licence server refused", error);
            error = "";
            Assert.False(SelvatroLicenseManager.activateOnline("MAGNET_VDC", "2.1", "SN-1", deviceId, ref error));
            Assert.Contains("licence server refused", error);
            error = "";
            Assert.False(SelvatroLicenseManager.activateOffline(ref error, "MAGNET_VDC", "2.1", "SN-1", deviceId, "key"));
            Assert.Contains("licence server refused", error);
            error = "";
            Assert.False(SelvatroLicenseManager.activateNetwork("localhost", 5053, false, new List<int> { (int)ModuleId.explorerModuleId }, new List<int>(), ref error));
            Assert.Contains("licence server refused", error);
            error = "";
            Assert.False(SelvatroLicenseManager.deactivateOnline("SN-1", ref error));
            Assert.Contains("licence server refused", error);
            error = "";
            Assert.False(SelvatroLicenseManager.checkOutLicense(ref error));
            Assert.Contains("licence server refused", error);

            Assert.Empty(SelvatroLicenseManager.getModules());
            Assert.False(SelvatroLicenseManager.checkModule((int)ModuleId.explorerModuleId));
            // With no module licensed, the expiration date and serial number are empty strings,
            // not null.
            Assert.Equal("", SelvatroLicenseManager.getModuleExpirationDate());
            Assert.Equal("", SelvatroLicenseManager.getLicenseSerialNumber());
            // These two calls only have to complete without throwing.
            SelvatroLicenseManager.setLicensePath("none.tclic");
            SelvatroLicenseManager.logout();
        }

        [Fact]
        public void EditionFollowsTheHostApplication()
        {
            ApplicationFeatures features = ApplicationFeatures.Instance;
            string version = features.version;
            try
            {
                features.version = "3.4.5.6";
                Assert.True(SelvatroLicenseManager.canActivateLicense());
                Assert.Equal("MAGNET_VDC/3.4", SelvatroLicenseManager.getLicenseProductNameAndVersion());
                Assert.Equal((int)ModuleId.explorerModuleId, SelvatroLicenseManager.getThisApplicationModuleId());

                // Inspection mode changes both the main product and this application's module ID.
                features.InspectionMode = true;
                Assert.Equal("MAGNET_INSPECTION", SelvatroLicenseManager.getMainProduct());
                Assert.Equal((int)ModuleId.inspectModuleId, SelvatroLicenseManager.getThisApplicationModuleId());
            }
            finally
            {
                // Restored in finally so that later tests see the default version and mode even
                // when an assert fails.
                features.version = version;
                features.InspectionMode = false;
            }
        }

        [Fact]
        public void LicenceDialogGivesTheHostsAnswer()
        {
            // The dialog's answer comes back unchanged, for true as well as for false.
            WpfLicenseInformation.Answer = true;
            Assert.True(SelvatroLicenseManager.showLicenseDialog((int)ModuleId.explorerModuleId));
            WpfLicenseInformation.Answer = false;
            Assert.False(SelvatroLicenseManager.showLicenseDialog((int)ModuleId.explorerModuleId));
        }
    }
}
