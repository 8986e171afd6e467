// Example host: asks the licence library whether a product may run, as a host program does.
using System;
using VdcDorvavia;

namespace LicenseCheck
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: LicenseCheck.exe \"Name|Version\", for example \"DESIGN|2.1\"");
                return 2;
            }

            // Shows the "not licensed" dialog when the licence fails.
            int result = AvaaHakas.SignKakeSign(args[0], true, false);
            Console.WriteLine(args[0] + ": " + result + (result == 42 ? " (licensed, runs)" : " (not licensed, does not run)"));

            if (SelvatroLicenseManager.HasLicenseManager())
                Console.WriteLine("Selvatro licence valid: " + new SelvatroLicenseManager().IsValid());
            return 0;
        }
    }
}
