namespace VdcDorvavia
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Collections.Generic;

    /// <summary>
    /// Representation of license information for Vdc Application
    /// </summary>
    public class AvaaHakas : LicenseManagerBaseClass
    {
        /// <summary>
        /// Every license entry read from the files, valid or not, rebuilt on each ReadKakes call
        /// and sorted newest expiration first.
        /// </summary>
        List<KakeInformation> _kakeinfos;
        /// <summary>
        /// Bitwise OR of the flag values of every entry that passed validation; IsValid tests the
        /// requested product against this.
        /// </summary>
        kMainApplication _foundKakes;
        /// <summary>
        /// Stays NONE when the requested name does not parse as a kMainApplication member, and
        /// IsValid then always returns false.
        /// </summary>
        kMainApplication _requestedKake;
        private string _requestedKakeName { get; set; }
        private string _requestedKakeVersion { get; set; }

        #region Constructor and initialization

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requestKakeName">String representation of VDC Feature requested Feature</param>
        /// <param name="requestKakeVersion">Current version of application</param>
        public AvaaHakas(string requestKakeName, string requestKakeVersion)
        {
            _requestedKakeName = requestKakeName;
            _requestedKakeVersion = requestKakeVersion;
            // Any failure here, including an unknown product name or an unreadable license folder,
            // is swallowed so construction still succeeds; the manager then reports not licensed.
            try{
                _requestedKake = (kMainApplication)Enum.Parse(typeof(kMainApplication), requestKakeName);
                this.ReadKakes();
            }catch{
                // Error reading all kakes must not break initializing KakeStore
                // Lets not tell more about feature to clients.
            }
        }
        
        #endregion

        /// <summary>
        /// Legacy dll entry point
        /// </summary>
        /// <param name="songName">VdcName|VdcFeature combination is splited to separate values. If VdcFeature is not specified DESIGN is used</param>
        /// <param name="bAllowUIPrompt">If license is not valid show pop-up about invalid kake with required info</param>
        /// <param name="bAlwaysShowUI">Always show pop-up to show that application is kaked in</param>
        /// <returns>42 when application is licensed to run, 666 if it's not.</returns>
        public static int SignKakeSign(string songName, bool bAllowUIPrompt, bool bAlwaysShowUI)
        {
            // Input is "Name|Version", for example "DESIGN|2.1". With no '|' the whole string is
            // the name and the version defaults to "1.0".
            List<string> names = songName.Split('|').ToList();
            if (names.Count == 0)
                names.Add("DESIGN");
            if (names.Count == 1)
                names.Add("1.0"); // This means all versions are valid.

            AvaaHakas lManager = new AvaaHakas(names[0], names[1]);

            // The dialog is shown when the caller always wants it, or when the license fails and
            // prompting is allowed.
            bool isValid = lManager.IsValid();
            
            if (bAlwaysShowUI || (!isValid && bAllowUIPrompt))
            {
                StringBuilder sbMsg = new StringBuilder();
                string newLine = Environment.NewLine;

                string title;
                string name = names[0] + " (version: " + names[1] + ")";
                if (isValid)
                {
                    sbMsg.Append("This component (" + name + ") is licensed and ready to use.");
                    title = "Product is licensed for use";
                }
                else
                {
                    sbMsg.Append("This component (" + name + ") is not licensed." + newLine + newLine);
                    sbMsg.Append("");
                    sbMsg.Append("To obtain valid license send mail to license@licensing.example with following information: " + newLine + newLine);
                    sbMsg.Append("Computer name: " + Environment.MachineName + newLine);
                    // Reports the host ID of the highest-scoring adapter, which is what a license
                    // must be issued for to pass the exact-match check.
                    sbMsg.Append("Host ID: " + GetHostID() + newLine);
                    sbMsg.Append("Product: " + name + newLine);
                    sbMsg.Append("Name: " + newLine);
                    sbMsg.Append("Company: " + newLine);
                    sbMsg.Append("Email: " + newLine);
                    sbMsg.Append("Phone: " + newLine);
                    sbMsg.Append("Address: " + newLine);
                    title = "Product is not licensed for use";
                }
                InternalMessageBox.FlexibleMessageBox.Show(sbMsg.ToString(), title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // The return codes are the contract with the legacy caller: 42 means run, 666 means do
            // not run.
            if (!lManager.IsValid())
                return 666; // Not Kaka! Not Licensed! Dont Run. MUHAHAHA!

            return 42;
        }

        #region Kake license file reader

        /// <summary>
        /// Read Kake licenses and validate them. Clear existing earlier read Kakes.
        /// </summary>
        public void ReadKakes()
        {
            string errMsg = "";
            ReadKakes(ref errMsg);
        }

        /// <summary>
        /// Read Kake licenses and validate them. Clear existing earlier read Kakes.
        /// </summary>
        /// <param name="errMsg">If validating fails, this is populated with error message containing details about failure </param>
        /// <returns>false is there is no valid licenses</returns>
        public bool ReadKakes(ref string errMsg)
        {
            // Every *.lic file in the folder chosen by GetFolder is read, and each file may hold
            // several entries.
            List<string> lFiles = GetKakeFiles();
            bool retval = false;

            _kakeinfos = new List<KakeInformation>();

            foreach (string strFile in lFiles)
            {
                KakeManager aMgr = new KakeManager(strFile);
                _kakeinfos.AddRange(aMgr.KakeInfos);
            }

            // Reset before the scan, so a later call reflects only the files present now.
            _foundKakes = kMainApplication.NONE;
            foreach (KakeInformation info in _kakeinfos)
            {
                // An entry whose KakeName is not a kMainApplication member makes Enum.Parse throw.
                // It is skipped, and the entries after it are still checked.
                try
                {
                    // errMsg collects one paragraph per entry, passing ones included, so it lists
                    // every file checked.
                    if (this.isKakeValidForThisApplication(info, ref errMsg))
                    {
                        kMainApplication kakeval = (kMainApplication)Enum.Parse(typeof(kMainApplication), info.KakeName);
                        _foundKakes |= kakeval;
                        retval = true;
                    }
                }
                catch{ }
            }

            // Sorted after validation, so GetValidKakeInformation returns the valid entry that
            // expires latest. Permanent entries have ExpirationDate MinValue, so they sort last.
            _kakeinfos.Sort(new KakeInformationComparer());

            // Subscribers are notified after every read, even when nothing changed.
            this.LicenseStateUpdated();

            return retval;
        }

        /// <summary>
        /// Check if kake is valid to requested product
        /// </summary>
        /// <param name="kakeinfo">Kake to validate</param>
        /// <returns></returns>
        private bool isKakeValidForThisApplication(KakeInformation kakeinfo)
        {
            string errMsg = "";
            return this.isKakeValidForThisApplication(kakeinfo, ref errMsg);
        }

        /// <summary>
        /// Check if kake is valid to requested product
        /// </summary>
        /// <param name="kakeinfo">Kake to validate</param>
        /// <param name="errMsg">Validation error messages if any validation checks fail</param>
        /// <returns></returns>
        private bool isKakeValidForThisApplication(KakeInformation kakeinfo, ref string errMsg)
        {
            string kakeErrMsg = kakeinfo.KakeFile + " : \r\n    ";
            string divider = "\r\n\r\n";
            // Signature and expiry are judged when the file is read. An invalid entry is reported
            // as expired only when it is time limited and its date has passed. Any other invalid
            // entry is reported as a signature failure.
            if (kakeinfo.IsKakeValid == false)
            {
                if (kakeinfo.Expiration == KakeInformation.KakeExpiration.TimeLimited && kakeinfo.ExpirationDate < DateTime.Now)
                {
                    errMsg += kakeErrMsg + "License expired on " + kakeinfo.ExpirationDate + divider;
                    return false;
                }
                else
                {
                    errMsg += kakeErrMsg + "Is not valid license (signature verification error)" + divider;
                    return false;
                }
                    
            }
            // Checks the product tier before the machine, so a wrong-tier file never triggers
            // adapter enumeration.
            if (this.isKakeIncludedInKake(_requestedKakeName, kakeinfo.KakeName) == false)
            {
                errMsg += kakeErrMsg + "License was provided for '" + kakeinfo.KakeName + " - but product requests for licensing of '" + _requestedKakeName + "'" + divider;
                return false;
            }

            // Holding Shift+Ctrl while validating adds the full scored adapter list to the error
            // text.
            bool bHardDebug = (Control.ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control);
            string strTemp = "";
            if (AvaaHakas.IsPositiveHostID(kakeinfo.HostID, ref strTemp, bHardDebug) == false)
            {
                errMsg += kakeErrMsg + strTemp + divider;
                return false;
            }
            // A license for a major version accepts any later minor digits. MaxVersion 2.1 accepts
            // current 2.1.7, since only the first two numbers are compared, but rejects 2.2.
            int[] requestedVersion = KakeManager.GetVersionFromString(_requestedKakeVersion);

            if (this.isVersionValid(kakeinfo.MaxVersion, requestedVersion) == false) {
                // The message shows only the compared prefix, and then the full current version in
                // parentheses.
                int compareCount = Math.Min(kakeinfo.MaxVersion.Length, requestedVersion.Length);
                string lic1 = string.Join(".", kakeinfo.MaxVersion.Take(compareCount));
                string lic2 = string.Join(".", requestedVersion.Take(compareCount));
                string lic3 = string.Join(".", requestedVersion);
                errMsg += kakeErrMsg + "Lisence is made for application version " + lic1
                    + " - but current application version is " + lic2 + " (" + lic3 + ")" + divider;
                return false;
            }

            errMsg += kakeErrMsg + "Lisence is valid." + divider;
            return true;
        }

        private Boolean isKakeIncludedInKake(String requestedKakeName, String kakeInfoName)
        {
            // convert requestedKakeName and kakeInfoKakeName from names to kMainApplication -Flag values
            // compare that these values are equifalent: f.ex. DESIGN contains DESIGN pass, but not MODELER

            kMainApplication requestedAppValue = this.getEnumValueWithName(requestedKakeName);  // Kyseltään DESIGN (Kokonaisuus)
            // The license must carry every bit of the requested value. DESIGN (2046) & EXPLORER
            // (2014) == 2014, so a DESIGN license covers EXPLORER. EXPLORER & MODELER (32) == 0,
            // so it does not cover MODELER.
            kMainApplication licensedAppValue = this.getEnumValueWithName(kakeInfoName);        // Kaka on EXPLORER, eli DESIGN perusominaisuudet, JA EXPLORER omat.
                                                                                                // Sisältää sisäänrakennetusti myös DESIGN muut ominaisuudet.
            if (licensedAppValue.HasFlag(requestedAppValue)) // Onko kaka tarpeeksi vaikuttava (EXPLORER = DESIGN + EXPLORER muut ominaisuudet )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive name match. An unknown name gives NONE, and HasFlag(NONE) is true
        /// for any value, so the NONE guard in IsValid is what rejects unknown requested products.
        /// </summary>
        private kMainApplication getEnumValueWithName(String requestedname)
        {
            // Name of kMainApplication mapped to equifalent value to numerical (int) representation.

            String[] names = Enum.GetNames(typeof(LicenseManagerBaseClass.kMainApplication));
            Array values = Enum.GetValues(typeof(LicenseManagerBaseClass.kMainApplication));

            for (int i = 0; i < names.Count(); i++)
            {
                if (names[i] == requestedname)
                {
                    return (kMainApplication)values.GetValue(i);
                }
            }

            return LicenseManagerBaseClass.kMainApplication.NONE;
        }

        private bool isVersionValid(int[] licAppVersion, int[] currentAppVersion)
        {
            int requireVersionsCount = licAppVersion.Length;
            int licensedVersionCount = currentAppVersion.Length;

            // Extra trailing numbers on either side are ignored. An empty array on either side
            // passes.
            int verificationCount = Math.Min(requireVersionsCount, licensedVersionCount);    // Asiakkaan sovelluksen numeroita verrataan lisencin luku-arvoihin.
            for (int i = 0; i < verificationCount; i++)
            {
                // Fails when a licensed number is below the matching current one. A higher
                // licensed number does not end the loop, so later positions are still compared.
                if (licAppVersion[i].CompareTo(currentAppVersion[i]) == -1)
                    return false;
            }

            return true;
        }
        #endregion

        #region Implementation of base class
        /// <summary>
        /// Check if requested Kake is found and valid
        /// </summary>
        /// <returns>true if kake is found and valid</returns>
        public override bool IsValid()
        {
            // Needed because HasFlag(NONE) is true for any value, including an empty _foundKakes.
            if (_requestedKake == kMainApplication.NONE)
                return false;
            return _foundKakes.HasFlag(_requestedKake);
        }
        
        /// <summary>
        /// Check if kake is valid and if it contains wanted feature
        /// </summary>
        /// <param name="feature">Feature</param>
        /// <returns>true if kake is valid and contains wanted feature</returns>
        public override bool IsValid(Features feature)
        {
            int iFeature = (int)feature;
            // Every bit of the feature must be present in the OR of the licensed products. MODELER
            // (32) grants Modeler (32), for example.
            return ((int)_foundKakes & iFeature) == iFeature;
        }
        #endregion

        /// <summary>
        /// Method for getting kake for specific product if one exists
        /// </summary>
        /// <param name="kake">kake enums for different products</param>
        /// <returns>kake information</returns>
        public KakeInformation GetValidKakeInformation(kMainApplication kake)
        {
            // The argument is not used; the first entry valid for the requested product, in sort
            // order, is returned, or null if none is.
            foreach (KakeInformation oInfo in _kakeinfos)
            {
                if (this.isKakeValidForThisApplication(oInfo))
                {
                    return oInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Validate hostid against machine hostid
        /// </summary>
        /// <param name="hostid">HostID to validate against current machine HostID</param>
        /// <param name="errMsg">Information why validation fails</param>
        /// <param name="bDetailedInfo">Print full network adapter list to errMsg message.</param>
        /// <returns>false if validation fails</returns>
        public static bool IsPositiveHostID(string hostid, ref string errMsg, bool bDetailedInfo)
        {
            // Host IDs are compared as uppercase hex without separators, the format
            // PhysicalAddress.ToString gives.
            hostid = hostid.ToUpper();
            string strCurrentHostID = "";
            List<ScoredNic> lstAdapters;
            GetNics(out strCurrentHostID, out lstAdapters);

            // Fast path: the license matches the adapter this machine would report today.
            if (strCurrentHostID == hostid)
                return true;

            string strDetails = "\r\nFull adapter list:\r\n";
            foreach (ScoredNic oNic in lstAdapters)
            {
                strDetails += "'" + oNic.Name + "', id: " + oNic.Nic.GetPhysicalAddress().ToString().ToUpper() + ", score: " + oNic.Scores + "\r\n";
            }

            // A license may also name another adapter present on this machine, provided its score
            // is not below -12. A plain wireless adapter at exactly -12 is accepted, while
            // Bluetooth (-15) or any VMware adapter is rejected.
            foreach (ScoredNic oNic in lstAdapters)
            {
                if (oNic.Nic.GetPhysicalAddress().ToString().ToUpper() == hostid)
                {
                    if (oNic.Scores < -12)
                    {
                        errMsg += "License made for unreliable network adapter (" + hostid + ", score: " + oNic.Scores + ") - please remake it for this hostID: " + strCurrentHostID + "\r\n";
                        if (bDetailedInfo)
                            errMsg += strDetails;
                        return false;
                    }
                    else
                        return true;
                }
            }

            errMsg += "This license is made for different machine - your current hostID is " + strCurrentHostID + ", but license is for hostID " + hostid;

            if (bDetailedInfo)
                errMsg += strDetails;

            return false;
        }

        /// <summary>
        /// Method to get all network adapters with score based on their reliability
        /// </summary>
        /// <returns>All network adapters</returns>
        public static List<ScoredNic> GetScoredNics()
        {
            List<ScoredNic> lstAdapters = new List<ScoredNic>();
            System.Net.NetworkInformation.NetworkInterface[] Nic = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (System.Net.NetworkInformation.NetworkInterface oNic in Nic)
            {
                // Adapters without a hardware address cannot serve as a host ID.
                if (oNic.GetPhysicalAddress().ToString() == "")
                    continue;

                // Only Ethernet and 802.11 adapters are scored; loopback, tunnel and other types
                // are never candidates.
                if (oNic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet
                    || oNic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
                {
                    lstAdapters.Add(new ScoredNic(oNic));
                }
            }

            foreach (ScoredNic oAdapter in lstAdapters)
            {
                // Wireless is not so stable, because adapter can disappear and reappear with different hostID
                string strName = oAdapter.Nic.Name.ToLower();
                string strDesc = oAdapter.Nic.Description.ToLower().ToLower();
                // The four wireless checks are chained with else, so a wireless adapter loses 12
                // once, even when several of them match.
                if (strDesc.Contains("wireless"))
                    oAdapter.Scores -= 12;
                else if (strName.Contains("wireless"))
                    oAdapter.Scores -= 12;
                else if (strDesc.Contains("wi-fi"))
                    oAdapter.Scores -= 12;
                else if (strName.Contains("wi-fi"))
                    oAdapter.Scores -= 12;

                if (strDesc.Contains("bluetooth"))
                    oAdapter.Scores -= 15;
                if (strDesc.Contains("virtual"))
                    oAdapter.Scores -= 10;
                if (strDesc.Contains("isatap"))
                    oAdapter.Scores -= 10;
                if (strDesc.Contains("tunneling"))
                    oAdapter.Scores -= 10;
                // A -100 penalty keeps VMware adapters below any real adapter, whatever bonuses
                // they also match.
                if (strName.Contains("vmware"))
                    oAdapter.Scores -= 100; // Not a good idea to make lic for this
                else if (strDesc.Contains("vmware"))
                    oAdapter.Scores -= 100; // Not a good idea to make lic for this

                if (strDesc.Contains("intel"))
                    oAdapter.Scores += 5; // Intel brand is stable

                // Example: an adapter named "Local Area Connection" with description "Intel(R)
                // Gigabit Ethernet Connection" scores 5+15+5+5+5 = 35.
                if (strName.Contains("local area connection"))
                    oAdapter.Scores += 15; // This is mostly the real LAN hardware in machine
                if (strDesc.Contains("gigabit"))
                    oAdapter.Scores += 5; // Gigabit is better than 100 mbit ...
                if (strDesc.Contains("connection"))
                    oAdapter.Scores += 5;
                if (strDesc.Contains("ethernet"))
                    oAdapter.Scores += 5;
            }

            return lstAdapters;
        }

        /// <summary>
        /// Method to get all network adapters with score based on their reliability
        /// </summary>
        /// <param name="hostID">Current HostID</param>
        /// <param name="lstAdapters">adapters</param>
        public static void GetNics(out string hostID, out List<ScoredNic> lstAdapters)
        {
            lstAdapters = GetScoredNics();

            // Order list by property
            List<SortProperty> lstSort = new List<SortProperty>();
            System.ComponentModel.PropertyDescriptorCollection props = System.ComponentModel.TypeDescriptor.GetProperties(typeof(ScoredNic));
            // Ascending by score, then by name, so the last element has the highest score. Among
            // equal scores it is the one with the greatest name, which keeps the choice stable
            // between runs.
            lstSort.Add(new SortProperty(props["Scores"], SortOrder.ASC));
            lstSort.Add(new SortProperty(props["Name"], SortOrder.ASC));
            MultiPropertyComparer<ScoredNic> oCompare = new MultiPropertyComparer<ScoredNic>(lstSort);
            lstAdapters.Sort(oCompare);

            // Throws when no Ethernet or wireless adapter with an address exists, so callers get
            // an exception, not an empty host ID.
            System.Net.NetworkInformation.NetworkInterface oSelected = lstAdapters[lstAdapters.Count - 1].Nic;
            hostID = oSelected.GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// Return current HostID
        /// </summary>
        /// <returns>Current HostID</returns>
        public static string GetHostID()
        {
            List<ScoredNic> lstAdapters;
            string hostID = "";
            GetNics(out hostID, out lstAdapters);
            return hostID;
        }

        public List<String> GetKakeFiles()
        {
            // GetFolder always returns a path, falling back to the temp folder, so this reads
            // whichever folder it picks.
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(GetFolder());

            System.IO.FileInfo[] licFiles = di.GetFiles("*.lic");
            List<string> licenceFiles = new List<string>();

            foreach (System.IO.FileInfo fi in licFiles)
            {
                licenceFiles.Add(fi.FullName);
            }
            return licenceFiles;
        }

        /// <summary>
        /// Get shared folder that is accessible for all users where to write kakes
        /// </summary>
        /// <returns></returns>
        public static string GetFolder()
        {
            string localDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string myDocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (SelvatroLicenseManager.HasApplicationFeatures())
            {
                myDocumentsFolder = System.IO.Path.Combine(
                    myDocumentsFolder,
                    (string)SelvatroLicenseManager.ApplicationFeatures.ApplicationManufacturer);
            }

            // The order sets priority: the two shared folders next to Public Documents come first,
            // and the per-user Documents\License folder comes last.
            string[] possibleLocations = new string[]{
                System.IO.Path.Combine(localDataFolder, "..", "vdc-explorer"),
                System.IO.Path.Combine(localDataFolder, "..", "Vdc Engine"),
		        System.IO.Path.Combine(myDocumentsFolder, "License") };

            // The first folder that already exists wins, even if it holds no license files.
            foreach (string strLocation in possibleLocations)
            {
                if (System.IO.Directory.Exists(strLocation))
                    return strLocation;
            }

            string strReturn;
            // When none exists, the first folder that can be created is used.
            foreach (string strLocation in possibleLocations)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(strLocation);
                    strReturn = strLocation;
                }
                catch
                {
                    continue;
                }
                return strLocation;
            }
            
            strReturn = "Error: User does not seems to have access to any of following folders:\r\n";
            strReturn += String.Join("\r\n", possibleLocations);
            System.Windows.Forms.MessageBox.Show(strReturn, "Error", 
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            // Last resort: the user has been warned, and reading continues from the temp folder,
            // which normally holds no licenses.
            return System.IO.Path.GetTempPath();                        
        }
    }
}
