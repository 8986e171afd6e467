// Stand-in for the host application's WPF licence dialog (VdcUi.WpfLicenseInformation), which does
// not run here: it shows nothing and gives the answer set in Answer, false unless a test sets it.
namespace VdcUi
{
    public static class WpfLicenseInformation
    {
        public static bool Answer { get; set; }

        public static bool ShowAsDialog(int moduleId)
        {
            return Answer;
        }
    }
}
