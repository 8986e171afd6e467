/*
 * Checks the licence file format and the RSA helpers. A written entry must read back field for
 * field yet stay invalid, and the entries of a file are labelled by index. An emptied file must
 * still give one invalid entry. Signatures and decryption must work only with the matching message
 * and key. Licence files go into a LicenceFolder, which is deleted when each test ends.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using VdcDorvavia;
using Xunit;

namespace VdcDorvavia.Tests
{
    public class KakeManagerTests
    {
        [Fact]
        public void WrittenLicenceIsReadBackAndJudgedInvalid()
        {
            using (LicenceFolder folder = new LicenceFolder())
            {
                KakeInformation written = LicenceFolder.SignedEntry("MODELER");
                // Non-default values are set here so that the round trip covers every field and
                // not just defaults.
                written.KakeType = KakeInformation.KakeTypes.Network;
                written.MaxVersion = KakeManager.GetVersionFromString("2.1.7");
                written.Expiration = KakeInformation.KakeExpiration.TimeLimited;
                written.ExpirationDate = new DateTime(2040, 5, 6, 7, 8, 9);
                written.NumberOfKakes = 3;
                written.IsActive = false;
                string file = folder.PathOf("modeler.lic");
                KakeManager.WriteKakeFile(written, file);

                KakeManager manager = new KakeManager(file);
                KakeInformation read = manager.KakeInfos.Single();
                Assert.Equal(written.CustomerName, read.CustomerName);
                Assert.Equal(written.ContactEmail, read.ContactEmail);
                Assert.Equal(written.CustomerAddress, read.CustomerAddress);
                Assert.Equal(written.MachineName, read.MachineName);
                Assert.Equal(written.HostID, read.HostID);
                Assert.Equal("SN-1", read.SerialNumber);
                Assert.Equal(KakeInformation.KakeTypes.Network, read.KakeType);
                Assert.Equal("MODELER", read.KakeName);
                Assert.Equal("2.1.7", KakeManager.GetStringFromVersion(read.MaxVersion));
                // Exact DateTime equality, so the time of day down to seconds must survive
                // writing.
                Assert.Equal(written.ExpirationDate, read.ExpirationDate);
                Assert.Equal(3, read.NumberOfKakes);
                Assert.False(read.IsActive);
                Assert.Equal(written.Signature, read.Signature);
                Assert.Equal(file, read.KakeFile);
                // The entry was signed with a test key and not with Public_Key, so it is invalid.
                // Because of that, HasKake and GetValidKakeInformation below find nothing.
                Assert.False(read.IsKakeValid);
                Assert.False(manager.HasKake("MODELER"));
                // The overload that takes several names also gives false when none of them has a
                // valid entry.
                Assert.False(manager.HasKake(new[] { "DESIGN", "MODELER" }));
                Assert.Null(manager.GetValidKakeInformation());
            }
        }

        [Fact]
        public void EntriesOfAFileAreNamedByIndexAndAnEmptyFileGivesOneInvalidEntry()
        {
            using (LicenceFolder folder = new LicenceFolder())
            {
                string file = folder.PathOf("two.lic");
                KakeManager.WriteKakeFile(LicenceFolder.SignedEntry("DESIGN"), file);
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                // The root's last child holds the entries; cloning the first one gives the file a
                // second, identical entry.
                XmlNode entries = doc.DocumentElement.LastChild;
                entries.AppendChild(entries.FirstChild.Clone());
                doc.Save(file);

                var infos = KakeManager.ReadKakeFile(file);
                // The first entry keeps the bare path, and later entries get " / Licenses[i]" with
                // i counted from 0. So the second entry is labelled [1].
                Assert.Equal(new[] { file, file + " / Licenses[1]" }, infos.Select(i => i.KakeFile));

                // With every entry removed, ReadKakeFile still returns one entry that carries the
                // file path and is marked invalid, so the file still appears in the results.
                entries.RemoveAll();
                doc.Save(file);
                KakeInformation empty = KakeManager.ReadKakeFile(file).Single();
                Assert.Equal(file, empty.KakeFile);
                Assert.False(empty.IsKakeValid);
            }
        }

        [Fact]
        public void SignatureVerifiesOnlyTheSignedMessage()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                string signature = RSACrypting.SignData("DESIGN licence", rsa);
                Assert.True(RSACrypting.VerifySignature(rsa, "DESIGN licence", signature));
                // Changing a single character of the message makes verification fail.
                Assert.False(RSACrypting.VerifySignature(rsa, "DESIGN licencf", signature));
            }
        }

        [Fact]
        public void EncryptedDataDecryptsOnlyWithItsKey()
        {
            byte[] data = Encoding.UTF8.GetBytes("secret");
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            using (RSACryptoServiceProvider other = new RSACryptoServiceProvider(2048))
            {
                // Only the public parameters are needed to encrypt; decrypting takes the private
                // ones.
                byte[] encrypted = RSACrypting.RSAEncrypt(data, rsa.ExportParameters(false), true);
                Assert.Equal(data, RSACrypting.RSADecrypt(encrypted, rsa.ExportParameters(true), true));
                // A wrong key gives null instead of an exception.
                Assert.Null(RSACrypting.RSADecrypt(encrypted, other.ExportParameters(true), true));
            }
        }
    }
}
