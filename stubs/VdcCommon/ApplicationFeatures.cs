// Stand-in for the host application's VdcCommon.ApplicationFeatures, which cannot be had here:
// plain values of a host, settable so that a test's own call can change them.
namespace VdcCommon
{
    public class ApplicationFeatures
    {
        public static ApplicationFeatures Instance { get; } = new ApplicationFeatures();

        public string ApplicationManufacturer { get; set; } = "Vdc";

        public bool ForceGarvetraLicensing { get; set; }

        public string version { get; set; } = "2.1.0.0";

        public bool InspectionMode { get; set; }

        public bool IsInInspectionMode()
        {
            return InspectionMode;
        }
    }
}
