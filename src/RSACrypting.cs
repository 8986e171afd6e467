using System;
using System.Security.Cryptography;
namespace VdcDorvavia
{
	public class RSACrypting
	{		
		/// <summary>
		/// Signing and verification both map this name to its OID. The hash computed in
		/// VerifySignature must use the same algorithm.
		/// </summary>
		public const string SHAalgorithm="SHA512";
		public RSACrypting()
		{					
		}
					
					
		public static byte[] RSAEncrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
	    {
	        try
	        {
	            //Create a new instance of RSACryptoServiceProvider.
	            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
	            {
				try{
	                //Import the RSA Key information. This only needs
	                //toinclude the public key information.
	                RSA.ImportParameters(RSAKeyInfo);
	
	                //Encrypt the passed byte array and specify OAEP padding.
	                //OAEP padding is only available on Microsoft Windows XP or
	                //later.
	                return RSA.Encrypt(DataToEncrypt, DoOAEPPadding);
				}			                
	            finally
	            {
	                //Dont store the key in the csp.
	                RSA.PersistKeyInCsp = false;
	            }
	            }
	        }
	        //Catch a CryptographicException        
	       catch (CryptographicException)
	       {
	            // Callers get null instead of an exception when the key or data is rejected.
	            return null;
	        }
	    }
		
		public static byte[] RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
	    {
	        try
	        {
	            //Create a new instance of RSACryptoServiceProvider.
	            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
	            {	            
					// Any exception inside is swallowed, so every failure here comes back as null.
					try
					{
		                //Import the RSA Key information. This needs
		                //to include the private key information.
		                RSA.ImportParameters(RSAKeyInfo);
		
		                //Decrypt the passed byte array and specify OAEP padding.
		                //OAEP padding is only available on Microsoft Windows XP or
		                //later.
		                return RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
		                }
					catch
					{ }
		            finally
		            {
		                //Dont store the key in the csp.
		                RSA.PersistKeyInCsp = false;
		            }
		            
		        return null;
		        }
	        }
	        //Catch a CryptographicException        
	       catch (CryptographicException)
	       {	      		
	            return null;
	        }
	    }
	
		public static string SignData(string message, RSACryptoServiceProvider rsa)
	    {		
			byte[] signedBytes;
			var encoder = new System.Text.UTF8Encoding();
			// UTF-8 must match the encoding used in VerifySignature, or valid signatures fail.
			byte[] originalData = encoder.GetBytes(message);
			try
			{
				signedBytes = rsa.SignData(originalData, CryptoConfig.MapNameToOID(SHAalgorithm));
			}
			catch (CryptographicException)
			{
				return null;
			}
			finally 
			{
				// This applies to the caller's provider, so its key is not kept in the CSP key
				// store after this call.
				rsa.PersistKeyInCsp = false;
			}
			return Convert.ToBase64String(signedBytes);
	    }
		
		public static bool VerifySignature(RSACryptoServiceProvider rsa, string signedData, string base64signature)
	    {
	        var sha512 = new SHA512Managed();
	
	        byte[] signedBytes;
	        var encoder = new System.Text.UTF8Encoding();
	        byte[] dataBytes = encoder.GetBytes(signedData);
	        // Throws on null or malformed Base64 rather than returning false.
	        byte[] signature = Convert.FromBase64String(base64signature);
			bool verified=rsa.VerifyData(dataBytes, CryptoConfig.MapNameToOID( SHAalgorithm), signature);

	        // A SHA-512 hash of the same UTF-8 bytes. It must agree with SHAalgorithm for
	        // VerifyHash to accept the signature.
	        signedBytes = sha512.ComputeHash(dataBytes);
	        return rsa.VerifyHash(signedBytes, CryptoConfig.MapNameToOID(SHAalgorithm), signature);
	    }
	}	
}
