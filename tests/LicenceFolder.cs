using System;
using System.IO;
using System.Security.Cryptography;
using VdcDorvavia;
using Xunit;

// Tests share static state, the working folder and the user's registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VdcDorvavia.Tests
{
    /// <summary>
    /// A temporary working folder whose ../vdc-explorer is the licence folder that
    /// AvaaHakas.GetFolder picks; removed with the previous working folder restored.
    /// </summary>
    public sealed class LicenceFolder : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "vdc-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string previous = Environment.CurrentDirectory;

        public LicenceFolder()
        {
            Directory.CreateDirectory(Path.Combine(root, "work"));
            Directory.CreateDirectory(Path.Combine(root, "vdc-explorer"));
            Environment.CurrentDirectory = Path.Combine(root, "work");
        }

        public string PathOf(string fileName)
        {
            return Path.Combine(root, "vdc-explorer", fileName);
        }

        /// <summary>
        /// A licence entry for this machine, signed with a key of the test's own.
        /// </summary>
        public static KakeInformation SignedEntry(string kakeName)
        {
            KakeInformation info = new KakeInformation
            {
                CustomerName = "Customer",
                ContactEmail = "customer@example.com",
                CustomerAddress = "Street 1",
                MachineName = Environment.MachineName,
                HostID = AvaaHakas.GetHostID(),
                SerialNumber = "SN-1",
                KakeName = kakeName,
                MaxVersion = new[] { 9, 0 },
                NumberOfKakes = 1,
            };
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                info.Signature = RSACrypting.SignData(KakeManager.GetKakeTextToSign(info), rsa);
            }
            return info;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(root, true);
        }
    }
}
