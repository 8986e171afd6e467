using System;
using System.Xml;
using System.Collections.Generic;
using System.Security.Cryptography;
namespace VdcDorvavia
{
	/// <summary>
	/// Document containing all the licenses applying to a certain machine.
	/// </summary>
	public class KakeManager
	{
        //Store the information about the license key in case it's valid.
		public List<KakeInformation> KakeInfos { get;set; }		
		
		#region Creation
		/// <summary>
		/// Reads and verifies every license in the file at construction. Any load or parse error
		/// from ReadKakeFile propagates out of the constructor.
		/// </summary>
		public KakeManager(string kakefile)
		{
			KakeInfos=ReadKakeFile(kakefile);
		}
		
		/// <summary>
		/// The name match is exact and case-sensitive. An entry that matches but failed any
		/// validity check is ignored.
		/// </summary>
		public bool HasKake(string kakeName)
		{
			foreach (KakeInformation info in KakeInfos)
			{
				if (info.KakeName==kakeName && info.IsKakeValid)
					return true;
			}
			return false;
		}

		/// <summary>
		/// True if any valid entry matches any of the names. An empty name array gives false.
		/// </summary>
		public bool HasKake(string[] kakeNames)
		{
			foreach (KakeInformation info in KakeInfos)
			{
				foreach(string kakname in kakeNames)
				{
					if (info.KakeName==kakname && info.IsKakeValid)
						return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// The a valid kake information if one is found
		/// </summary>
		/// <returns></returns>
		public KakeInformation GetValidKakeInformation()
		{
			// Returns the first valid entry in file order, or null when none passed the checks.
			foreach (KakeInformation info in KakeInfos)
			{
				if (info.IsKakeValid)
					return info;
			}
			return null;
		}
		#endregion
		
		#region Read RT
	    public static string GetKakeText()
        {
            return Reverse("esneciL");
        }
        			    
		
		public static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
		
		/// <summary>
		/// Read the kake xml file and store the information for each kake on the document off
		/// </summary>
		/// <param name="kakefile"></param>
		/// <returns></returns>
		public static List<KakeInformation> ReadKakeFile(string kakefile)
		{
			List<KakeInformation> result=new List<KakeInformation>();
			XmlDocument doc=new XmlDocument();
			// Disables resolution of external DTDs and entities while the file loads.
			doc.XmlResolver=null;
			doc.Load(kakefile);
			
			// These element names must agree with those WriteKakeFile writes. The root, Customer,
			// Host and licenses elements are required, since each is dereferenced without a null
			// check.
			XmlElement licensefileEL=(XmlElement)doc.SelectSingleNode(GetKakeText()+"File");			
			XmlElement customerEL=(XmlElement)licensefileEL.SelectSingleNode("Customer");
			XmlElement nameEL=(XmlElement)customerEL.SelectSingleNode("Name");
			string customername="";
			if (nameEL!=null)
				customername=nameEL.InnerText;
			XmlElement contactEL=(XmlElement)customerEL.SelectSingleNode("ContactEmail");
			string customeremail="";
			if (contactEL!=null)
				customeremail=contactEL.InnerText;
			XmlElement addressEL=(XmlElement)customerEL.SelectSingleNode("Address");
			string customeraddress="";
			if (addressEL!=null)
				customeraddress=addressEL.InnerText;
			
			XmlElement hostEL=(XmlElement)licensefileEL.SelectSingleNode("Host");
			XmlElement hostnameEL=(XmlElement)hostEL.SelectSingleNode("Name");
			string machinename="";
			if (hostnameEL!=null)
				machinename=hostnameEL.InnerText;
			
			XmlElement hostidEL=(XmlElement)hostEL.SelectSingleNode("HostID");			
			string hostid="";
			if (hostidEL!=null)
				hostid=hostidEL.InnerText;
			XmlElement licensesEL=(XmlElement)licensefileEL.SelectSingleNode(GetKakeText()+"s");
			int i=0;
			// Every child of the licenses element must be an element, or the foreach cast fails.
			// Customer and host values are copied into every entry.
			foreach (XmlElement licenseEL in licensesEL.ChildNodes)
			{
				//Create a license for each license specified in the file.
				KakeInformation license=new KakeInformation();
				license.CustomerName=customername;
				license.ContactEmail=customeremail;
				license.CustomerAddress=customeraddress;
				license.MachineName=machinename;
				license.HostID=hostid;
				
				XmlElement serialEL=(XmlElement)licenseEL.SelectSingleNode("Serial");
				if (serialEL!=null)
					license.SerialNumber=serialEL.InnerText;
				// The Type text must name a KakeTypes member exactly, or Enum.Parse throws.
				XmlElement typesEL=(XmlElement)licenseEL.SelectSingleNode("Type");
				if (typesEL!=null)
					license.KakeType=(KakeInformation.KakeTypes)Enum.Parse(typeof(KakeInformation.KakeTypes),typesEL.InnerText);
				XmlElement licenseNameEL=(XmlElement)licenseEL.SelectSingleNode("Name");
				if (licenseNameEL!=null)
					license.KakeName=licenseNameEL.InnerText;
				XmlElement maxVersionEL=(XmlElement)licenseEL.SelectSingleNode("MaxVersion");
				if (maxVersionEL!=null)
					license.MaxVersion=GetVersionFromString(maxVersionEL.InnerText);
				
				XmlElement expiresEL=(XmlElement)licenseEL.SelectSingleNode("Expires");
				if (expiresEL!=null)
				{
					string expires=expiresEL.InnerText;
					// An empty Expires means permanent. DateTime.MaxValue keeps the expiry
					// comparison below from ever failing.
					if  (expires.Trim()=="")
					{
						license.Expiration=KakeInformation.KakeExpiration.Permanent;
					    license.ExpirationDate=DateTime.MaxValue;
					}
					else
					{
						license.Expiration=KakeInformation.KakeExpiration.TimeLimited;
						// Invariant culture matches the format used when writing and signing the
						// date, so the parsed value yields the same text again in
						// GetKakeTextToSign.
						license.ExpirationDate=DateTime.Parse(expires,System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None);
					}
				}
						
				XmlElement numberOfKakesEL=(XmlElement)licenseEL.SelectSingleNode("NumberOf"+GetKakeText()+"s");
				if (numberOfKakesEL!=null)
				{
					// int.Parse throws on empty or non-numeric text.
					license.NumberOfKakes=int.Parse(numberOfKakesEL.InnerText);
				}
				
				XmlElement validationEL=(XmlElement)licenseEL.SelectSingleNode("Validation");
				if (validationEL!=null)
				{				    
				    XmlElement isActiveEL=(XmlElement)validationEL.SelectSingleNode("IsActive");
				    // bool.Parse accepts the "True"/"False" text that WriteKakeFile writes.
				    if (isActiveEL!=null)
				         license.IsActive=bool.Parse(isActiveEL.InnerText);
				    
				    XmlElement signatureEL=(XmlElement)validationEL.SelectSingleNode("Signature");
				    if (signatureEL!=null)
				        license.Signature=signatureEL.InnerText;				    				    				   
				}  		
				
				//Check the license for validity. First is by default assumed to be true.
				//This will be set to false if one of the checks fails.
				bool IsKakeValid=true;
				
				//Check if the kake has expired
				if  (license.Expiration==KakeInformation.KakeExpiration.TimeLimited && license.ExpirationDate<DateTime.Now)
				{
				    IsKakeValid=false;				    
				}
		
                //Activation
                //Check if the licence has been given. If not the license failes
				if  (!license.IsActive)
				{
					IsKakeValid=false;
				}
											
				// The three checks run independently, and a failed one only clears the flag.
				// Expiry is compared against the local clock.
				using (RSACryptoServiceProvider rsacrypto=new RSACryptoServiceProvider())
				{
					try
					{
					    //Cecking signature. This is down using an RSA algorithm with a self generated private key and an emebdded public key.
						//This means that no one should be able to be able to generate valid license files.
						rsacrypto.FromXmlString(Properties.Resources.Public_Key);					
		                // The signed text is rebuilt from the parsed fields, so any change to them
		                // in the file breaks verification. A license without a Signature element
		                // reaches the check with a null signature, and Base64 decoding throws.
		                string datatotest=GetKakeTextToSign(license);
		                
		                //Check wether the signed data matches with the generated verification data.
		                if(!RSACrypting.VerifySignature(rsacrypto,datatotest, license.Signature))
		                    IsKakeValid=false;
		                
					}
					finally
		            {
						//Don't store the key in the csp.
		                rsacrypto.PersistKeyInCsp = false;
		            }
				}
	
	            license.IsKakeValid=IsKakeValid;
	            license.KakeFile=kakefile;
	            // Entries after the first get their index appended. For example, the third entry
	            // gets "<path> / Licenses[2]".
	            if (i!=0)
	            	license.KakeFile=license.KakeFile +" / Licenses["+i+"]";
	            i++;
			    //Add the license to the list						
			    result.Add(license);
			}
			
			//If no license was found add a license with an invalid state.
			if (result.Count==0)
				result.Add(new KakeInformation() { KakeFile=kakefile, IsKakeValid=false});
			
			// The list is never empty. A file without entries yields one invalid placeholder, so
			// GetValidKakeInformation then returns null.
			return result;
		}
		
		/// <summary>
		/// Create a line of data that should be signed by signed to get a valid license key.
		/// For verification the data must match a precalculated line of data.
		/// </summary>
		/// <param name="kakeinformation"></param>
		/// <returns></returns>
		public static string GetKakeTextToSign(KakeInformation kakeinformation)
		{			
			// Only these fields, in this order and without separators, are covered by the
			// signature. Reordering or reformatting them invalidates every issued file.
			string datatotest=kakeinformation.HostID+kakeinformation.SerialNumber+kakeinformation.KakeType.ToString()+kakeinformation.KakeName+kakeinformation.Expiration.ToString();
			// The date is appended only for time-limited licenses, in invariant culture so the
			// text doesn't depend on the machine's locale.
			if (kakeinformation.Expiration==KakeInformation.KakeExpiration.TimeLimited)
				datatotest=datatotest+kakeinformation.ExpirationDate.ToString(System.Globalization.CultureInfo.InvariantCulture);						
			return datatotest;
		}
		
		/// <summary>
		/// Take a string in the format n[.n] and convert it into a valid version that can be checked.
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		public static int[] GetVersionFromString(string version)
		{
			// For example, "2.10" gives {2, 10}. An empty string splits into one empty part, and
			// int.Parse throws.
			string[] version1=version.Split('.');
			int[] result=new int[version1.Length];
			for(int i=0;i<version1.Length;i++)
			{
				result[i]=int.Parse(version1[i]);
			}
			return result;			
		}
		
		/// <summary>
		/// Take a version and convert it into a string so that it can be written to file
		/// </summary>
		/// <param name="intarray"></param>
		/// <returns></returns>
		public static string GetStringFromVersion(int[] intarray)
		{
			string result="";
			// Inverse of GetVersionFromString: {2, 10} gives "2.10". An empty array gives "",
			// which cannot be read back.
			foreach (int value in intarray)
			{
				if (result!="")
					result=result+".";
				result=result+value;
			}
			return result;
		}				
	    #endregion
	    
		#region Create
	    /// <summary>
	    /// Write a kakeinformation object to a valid xml file.
	    /// </summary>
	    /// <param name="kakeinformation"></param>
	    /// <param name="filepath"></param>
		public static void WriteKakeFile(KakeInformation kakeinformation, string filepath)
		{
			XmlDocument doc=new XmlDocument();
			
			XmlDeclaration root=doc.CreateXmlDeclaration("1.0","UTF-8","yes");
			doc.AppendChild(root);
			
			// Writes exactly one license entry. The signature is copied as given, so it must
			// already have been produced with SignData over GetKakeTextToSign.
			XmlElement licensefileEL=doc.CreateElement("LicenseFile");
			doc.AppendChild(licensefileEL);
			XmlElement customerEL=doc.CreateElement("Customer");
			licensefileEL.AppendChild(customerEL);
			XmlElement nameEL=doc.CreateElement("Name");
			nameEL.InnerText=kakeinformation.CustomerName;
			customerEL.AppendChild(nameEL);
			XmlElement contactEL=doc.CreateElement("ContactEmail");
			contactEL.InnerText=kakeinformation.ContactEmail;
			customerEL.AppendChild(contactEL);
			XmlElement addressEL=doc.CreateElement("Address");
			addressEL.InnerText=kakeinformation.CustomerAddress;
			customerEL.AppendChild(addressEL);
			
			XmlElement hostEL=doc.CreateElement("Host");
			licensefileEL.AppendChild(hostEL);
			XmlElement hostnameEL=doc.CreateElement("Name");
			hostnameEL.InnerText=kakeinformation.MachineName;
			hostEL.AppendChild(hostnameEL);
			XmlElement hostidEL=doc.CreateElement("HostID");
			hostidEL.InnerText=kakeinformation.HostID;
			hostEL.AppendChild(hostidEL);
			XmlElement licensesEL=doc.CreateElement(GetKakeText()+"s");
			licensefileEL.AppendChild(licensesEL);
			
			XmlElement licenseEL=doc.CreateElement(GetKakeText());
			licensesEL.AppendChild(licenseEL);
			XmlElement serialEL=doc.CreateElement("Serial");
			serialEL.InnerText=kakeinformation.SerialNumber;
			licenseEL.AppendChild(serialEL);
			XmlElement typesEL=doc.CreateElement("Type");
			typesEL.InnerText=kakeinformation.KakeType.ToString();
			licenseEL.AppendChild(typesEL);
			XmlElement licenseNameEL=doc.CreateElement("Name");
			licenseNameEL.InnerText=kakeinformation.KakeName;
			licenseEL.AppendChild(licenseNameEL);
			XmlElement maxVersionEL=doc.CreateElement("MaxVersion");
			maxVersionEL.InnerText=GetStringFromVersion(kakeinformation.MaxVersion);
			licenseEL.AppendChild(maxVersionEL);
						
			XmlElement expiresEL=doc.CreateElement("Expires");
			// Left empty for permanent licenses, which the reader maps back to Permanent.
			if (kakeinformation.Expiration==KakeInformation.KakeExpiration.TimeLimited)
				expiresEL.InnerText=kakeinformation.ExpirationDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
			licenseEL.AppendChild(expiresEL);
			XmlElement numberOfKakesEL=doc.CreateElement("NumberOf"+GetKakeText()+"s");
			numberOfKakesEL.InnerText=kakeinformation.NumberOfKakes.ToString();
			licenseEL.AppendChild(numberOfKakesEL);
			
			XmlElement validationEL=doc.CreateElement("Validation");
			licenseEL.AppendChild(validationEL);
			XmlElement isActiveEL=doc.CreateElement("IsActive");
			isActiveEL.InnerText=kakeinformation.IsActive.ToString();
			validationEL.AppendChild(isActiveEL);
			// Written empty, and ReadKakeFile does not read it.
			XmlElement licinfID=doc.CreateElement("LicenseState");
			validationEL.AppendChild(licinfID);
			XmlElement signatureEL=doc.CreateElement("Signature");
			signatureEL.InnerText=kakeinformation.Signature;
			validationEL.AppendChild(signatureEL);
			doc.Save(filepath);						
		}
		#endregion
	}
	
	/// <summary>
	/// State of a kake.
	/// </summary>
	public class KakeState
	{
		public KakeState()
		{
		}
	}
}
