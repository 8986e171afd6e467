// Stand-in for the meSync licence plug-in (the licence client and the licence server behind it),
// which the host application ships and which cannot be had here. It always refuses: it holds no
// licence, and every licence, login, activation and check-out call fails with its error text.
using System.Collections.Generic;
using System.Net.NetworkInformation;

public class LicenseManagerM
{
    private const string Refused = "The licence server refused the request: no licence is available.";

    private string licensePath;

    public bool login(string login, string password, ref string lastError)
    {
        lastError = Refused;
        return false;
    }

    public void logout()
    {
    }

    /// <summary>
    /// This machine's network adapters as "ID name"
    /// </summary>
    public List<string> getDeviceIds()
    {
        List<string> ids = new List<string>();
        foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            string id = nic.GetPhysicalAddress().ToString();
            if (id != "")
                ids.Add(id + " " + nic.Name);
        }
        return ids;
    }

    public List<int> getModules()
    {
        return new List<int>();
    }

    public bool checkModule(int moduleId)
    {
        return false;
    }

    public string getModuleExpirationDate(int moduleId)
    {
        return "";
    }

    public string getLicenseSerialNumber()
    {
        return "";
    }

    public string getLicenseFile()
    {
        return null;
    }

    public void setLicensePath(string path)
    {
        licensePath = path;
    }

    public bool loadLicenseFile(string productName, string version, ref string error)
    {
        error = Refused;
        return false;
    }

    public bool isServerLicense()
    {
        return false;
    }

    public bool isLicensed(string productName, string version, ref string error)
    {
        error = Refused;
        return false;
    }

    public bool checkOutLicense(string productName, string version, ref string error)
    {
        error = Refused;
        return false;
    }

    public bool activateOnline(string productName, string version, string serialNumber, string deviceId, ref string error)
    {
        error = Refused;
        return false;
    }

    public bool activateOffline(ref string error, string productName, string version, string serialNumber, string deviceId, string licenseKey)
    {
        error = Refused;
        return false;
    }

    public bool activateNetwork(ref string error, string server, ushort port, bool secure, List<int> requiredModules, List<int> optionalModules)
    {
        error = Refused;
        return false;
    }

    public bool deactivateOnline(string serialNumber, ref string error)
    {
        error = Refused;
        return false;
    }
}
