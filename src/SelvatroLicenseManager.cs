/*
 * Wraps a licensing plugin that is loaded by reflection and called through `dynamic`, and decides
 * whether this application holds a valid license. The product name and module id come from an
 * optional application-features object and from whether MAGNETOffice.exe sits next to the
 * assembly. `IsValid` goes through `HasValidLicense`, which registers a module id and runs a quick
 * check of the `.tclic` files in a folder. A background task may then recheck those files every
 * one or two minutes. When the chosen file changes, the task raises `LicenseStateUpdated` on the
 * captured UI context. The static forwarding methods call `Instance`, so `HasLicenseManager` must
 * have loaded the plugin first, or the dynamic call fails on a null reference.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace VdcDorvavia
{
	public class SelvatroLicenseManager : LicenseManagerBaseClass
	{
        /// <summary>
        /// Module ids handed to the plugin as plain ints; `getThisApplicationModuleId` picks one of
        /// them.
        /// </summary>
        public enum SelvatroSerialNumberModuleId
        {
            explorerModuleId = 11,
            modelerModuleId = 12,
            inspectModuleId = 1,
        }

		/// <summary>
		/// The static flag makes a nested call, for example one made from a `LicenseStateUpdated`
		/// handler, return the cached value instead of starting another check. The event fires only
		/// when the result differs from the cached one.
		/// </summary>
		public override bool IsValid()
        {
            if (!bLicenseStateUpdateInProgress)
            {
                bLicenseStateUpdateInProgress = true;
                bool _bHasValidLicense = HasValidLicense(0);
                if (bHasValidLicense != _bHasValidLicense)
                {
                    bHasValidLicense = _bHasValidLicense;
                    LicenseStateUpdated();
                }
                bLicenseStateUpdateInProgress = false;
            }
			return bHasValidLicense;
		}
        /// <summary>
        /// Cached result of the last check, compared against each new result to detect a change.
        /// </summary>
        public bool bHasValidLicense = false;
        /// <summary>
        /// Static, so it guards against re-entry across every instance, not just this one.
        /// </summary>
        public static bool bLicenseStateUpdateInProgress = false;
        /// <summary>
        /// Product names passed to the plugin; `getMainProduct` chooses among them.
        /// </summary>
        private const string product_MAGNET_OFFICE = "MAGNET_OFFICE";
        private const string product_MAGNET_VDC = "MAGNET_VDC";
        private const string product_MAGNET_INSPECTION = "MAGNET_INSPECTION";

        /// <summary>
        /// The feature is ignored, so every feature gets the same overall answer.
        /// </summary>
        public override bool IsValid(Features feature)
		{
			return IsValid();
		}

        /// <summary>
        /// Captures the constructing thread's context for later notifications and becomes the
        /// static target of those notifications; a later construction replaces both.
        /// </summary>
        public SelvatroLicenseManager()
        {
            ui = SynchronizationContext.Current;
            instance = this;
        }

        /// <summary>
        /// Time of the last failed load for each assembly name. The entry is written before a load
        /// and removed only on success. Example: a load fails at t=0; a call at t=4 s returns null
        /// at once, and a call at t=12 s tries again.
        /// </summary>
        private static Dictionary<string, DateTime> lastLoadAsmTime = new Dictionary<string, DateTime>();

        // return type "object" because otherwise the automatic framework version
        // checker tool may complain about missing assembly references
        // http://referencesource.microsoft.com/#mscorlib/system/reflection/assembly.cs,b647d4d1c1c898d6
        public static object getObjectFromAssembly(string pluginName, string className, bool bCreateInstance = true)
        {
            // Matches already loaded assemblies by simple name only, ignoring version and culture.
            var asm = AppDomain.CurrentDomain.GetAssemblies().Where(x => {
                return x.GetName().Name == pluginName;
            }).FirstOrDefault();
            if (asm == null)
            {
                if (lastLoadAsmTime.ContainsKey(pluginName))
                {
                    if ((DateTime.Now - lastLoadAsmTime[pluginName]).TotalSeconds < 10)
                        return null;
                }
                lastLoadAsmTime[pluginName] = DateTime.Now;
                try
                {
                    // Any load failure yields null and leaves the timestamp in place, which
                    // throttles the next attempts.
                    asm = Assembly.Load(pluginName + ", Culture=neutral");
                }
                catch (Exception)
                {
                    return null;
                }
                lastLoadAsmTime.Remove(pluginName);
            }
            // An unknown class name gives null rather than an exception.
            var t = asm.GetType(className);
            if (t == null)
                return null;
            // Callers that pass false cast the result with `as Type`.
            if (!bCreateInstance)
                return t;
            return Activator.CreateInstance(t);
        }

        /// <summary>
        /// Stays null while the plugin is missing, so `HasLicenseManager` retries on each call,
        /// subject to the ten-second throttle.
        /// </summary>
        private static object licenseManager = null;
        private static Type licenseManagerUI = null;
        public static bool HasLicenseManager()
        {
            if (licenseManager == null)
            {
                licenseManager = getObjectFromAssembly("meSync", "LicenseManagerM", true);
            }
            if (licenseManager == null)
                return false;
            // ForceGarvetraLicensing turns this manager off even when the plugin has loaded.
            if (HasApplicationFeatures() && ApplicationFeatures.ForceGarvetraLicensing)
                return false;
            return true;
        }

        /// <summary>
        /// The WPF type must expose a public static `ShowAsDialog` that accepts the module id and
        /// returns bool, since the result is unboxed.
        /// </summary>
        public static bool showLicenseDialog(int moduleId)
        {
            if (licenseManagerUI == null)
            {
                licenseManagerUI = getObjectFromAssembly("VdcUi", "VdcUi.WpfLicenseInformation", false) as Type;
            }
            if (licenseManagerUI == null)
                return false;
            return (bool)licenseManagerUI.GetMethod("ShowAsDialog", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { moduleId });
        }

        /// <summary>
        /// The manager notified by the background checker on the UI thread.
        /// </summary>
        private static SelvatroLicenseManager instance = null;
        /// <summary>
        ///  Returns reference to DLL instance
        /// </summary>
        public static dynamic Instance { get { return licenseManager; } }

        /// <summary>
        /// Resolved at run time against the plugin object; `lastError` receives the plugin's
        /// message through the ref argument.
        /// </summary>
        public static bool login(string login, string password, ref string lastError)
        {
            return Instance.login(login, password, ref lastError);
        }

        public static List<string> getDeviceIds()
        {
            return Instance.getDeviceIds();
        }

        public static List<int> getModules()
        {
            return Instance.getModules();
        }

        public static bool checkModule(int moduleId)
        {
            return Instance.checkModule(moduleId);
        }

        /// <summary>
        /// Zero stands for this application's own module, as chosen by
        /// `getThisApplicationModuleId`.
        /// </summary>
        public static string getModuleExpirationDate(int moduleId = 0)
        {
            if (moduleId == 0)
                moduleId = getThisApplicationModuleId();
            return Instance.getModuleExpirationDate(moduleId);
        }

        public static void setLicensePath(string path)
        {
            Instance.setLicensePath(path);
        }

        /// <summary>
        /// The plugin expects the error argument first, unlike this wrapper's signature.
        /// </summary>
        public static bool activateNetwork(string server, ushort port, bool secure, List<int> requiredModules, List<int> optionalModules, ref string error)
        {
            return Instance.activateNetwork(ref error, server, port, secure, requiredModules, optionalModules);
        }

        /// <summary>
        /// Only the text before the first space is sent, so "AB12 x" becomes "AB12". `_deviceId`
        /// must not be null, because `IndexOf` is called on it.
        /// </summary>
        public static bool activateOnline(string productName, string version, string SerialNumber, string _deviceId, ref string error)
        {
            string deviceId = _deviceId;
            {
                int i = deviceId.IndexOf(' ');
                if (i != -1)
                    deviceId = deviceId.Substring(0, i);
            }
            return Instance.activateOnline(productName, version, SerialNumber, deviceId, ref error);
        }

        public static bool deactivateOnline(string SerialNumber, ref string error)
        {
            return Instance.deactivateOnline(SerialNumber, ref error);
        }

        public static string getLicenseSerialNumber()
        {
            return Instance.getLicenseSerialNumber();
        }

        public static void logout()
        {
            Instance.logout();
        }

        /// <summary>
        ///  Returns Garvetra ApplicationFeatures plugin if available, otherwise it returns null
        /// </summary>
        public static dynamic ApplicationFeatures = null;

        /// <summary>
        /// Reads the static public `Instance` property of the features type. While the type is
        /// missing, every call retries the load, subject to the throttle.
        /// </summary>
        public static bool HasApplicationFeatures()
        {
            if (ApplicationFeatures == null)
            {
                var t = getObjectFromAssembly("VdcCommon", "VdcCommon.ApplicationFeatures", false) as Type;
                if (t != null)
                    ApplicationFeatures = t.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null, null);
            }
            if (ApplicationFeatures == null)
                return false;
            return true;
        }

        public static string getVersion()
        {
            if (!HasApplicationFeatures())
                return "1.0";
            string v = ApplicationFeatures.version;
            return string.Join(".", v.Split(new char[] { '.' }).Take(2));
        }

        /// <summary>
        /// Inspection mode takes precedence; otherwise the product is VDC when no MAGNETOffice.exe
        /// is present, and office when it is.
        /// </summary>
        public static string getMainProduct()
        {
            if (HasApplicationFeatures() && ApplicationFeatures.IsInInspectionMode())
                return product_MAGNET_INSPECTION;
            if (canActivateLicense())
                return product_MAGNET_VDC;
            return product_MAGNET_OFFICE;
        }

        /// <summary>
        /// For example "MAGNET_VDC/3.2".
        /// </summary>
        public static string getLicenseProductNameAndVersion()
        {
            return getMainProduct() + "/" + getVersion();
        }

        /// <summary>
        /// Acts on whichever file `setLicensePath` selected last, so the path must be set before
        /// this call.
        /// </summary>
        public static bool checkOutLicense(ref string error)
        {
            return Instance.checkOutLicense(getMainProduct(), getVersion(), ref error);
        }

        /// <summary>
        /// The office case is tested first, so an office installation gets the modeler id (12) even
        /// in inspection mode. Otherwise inspection gives 1 and everything else gives 11.
        /// </summary>
        public static int getThisApplicationModuleId()
        {
            SelvatroSerialNumberModuleId moduleId = SelvatroSerialNumberModuleId.explorerModuleId;
            if (!canActivateLicense())
            {
                //modeler
                moduleId = SelvatroSerialNumberModuleId.modelerModuleId;
            }
            else
            {
                if (getMainProduct() == product_MAGNET_INSPECTION)
                    moduleId = SelvatroSerialNumberModuleId.inspectModuleId;
            }
            return (int)moduleId;              
        }

        #region license checker

        /// <summary>
        /// Module ids registered by `HasValidLicense`; the code only ever adds to this list. A file
        /// qualifies only if every listed module is present and passes `checkModule`.
        /// </summary>
        private static List<int> modulesToCheck = new List<int>();
        /// <summary>
        /// A non-null value means the loop should keep running. Clearing the field is the stop
        /// signal the loop polls.
        /// </summary>
        private static Task taskLicenseChecker = null;
        /// <summary>
        /// Path of the accepted license file, or null if none is accepted; `HasValidLicense`
        /// reports validity from this field.
        /// </summary>
        public static string selectedLicense = null;

        private static SynchronizationContext ui = null; // ui thread

        /// <summary>
        /// Unless forced, starting is refused when no UI context was captured. Stopping clears the
        /// field first, so the loop sees the signal within one 250 ms sleep, and then `Wait` blocks
        /// the caller until the loop ends.
        /// </summary>
        public static void startStopLicenseChecker(bool bStart, bool bForce)
        {
            if (bStart)
            {
                if (taskLicenseChecker != null)
                    return; // already started
                if (ui == null)
                {
                    if (!bForce)
                        return;
                }
                ui = SynchronizationContext.Current; // remember ui thread
                // Removing the handler before adding it keeps exactly one subscription after
                // repeated starts.
                System.AppDomain.CurrentDomain.DomainUnload -= CurrentDomain_DomainUnload;
                System.AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;
                // The task state is false, so the task runs the full loop rather than a quick
                // check.
                taskLicenseChecker = new Task(licenseChecker_, false);
                taskLicenseChecker.Start();
            }
            else
            {
                var t = taskLicenseChecker;
                taskLicenseChecker = null;
                if (t != null)
                    t.Wait();
                // A forced stop also forgets the UI context, so a later start without force is
                // refused.
                if (bForce)
                    ui = null;
            }
        }

        /// <summary>
        /// Adapts the task's object state to the bool parameter.
        /// </summary>
        public static void licenseChecker_(object obQuickCheck)
        {
            licenseChecker((bool)obQuickCheck);
        }

        /// <summary>
        /// Computed once and kept for the life of the process.
        /// </summary>
        private static bool? _canActivateLicense = null;

        public static bool canActivateLicense()
        {
            if (!_canActivateLicense.HasValue)
            {
                // `Location` is empty for an assembly loaded from bytes, hence the fallback to the
                // application base directory.
                string EXEpath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                if (string.IsNullOrEmpty(EXEpath))
                {
                    EXEpath = System.AppDomain.CurrentDomain.BaseDirectory;
                }
                else
                {
                    EXEpath = Path.GetDirectoryName(EXEpath) + "\\";
                }
                var path = EXEpath + "MAGNETOffice.exe";
                _canActivateLicense = !File.Exists(path);
            }
            return _canActivateLicense.Value;
        }

        /// <summary>
        /// Returns true only when a quick check meets a server or network license, telling
        /// `HasValidLicense` to start the background task; all other results come back through
        /// `selectedLicense`.
        /// </summary>
        public static bool licenseChecker(bool bQuickCheck)
        {
            // Office branch: it runs once with no loop, and asks the plugin for the license file
            // instead of scanning the folder.
            if (!canActivateLicense())
            {
                string error = "";
                // check subscription server first
                bool r = Instance.loadLicenseFile(product_MAGNET_OFFICE, "", ref error);
                if (r)
                {
                    if ((bool)Instance.isServerLicense() && bQuickCheck)
                        return true;
                }
                if (r)
                {
                    r = Instance.isLicensed(product_MAGNET_OFFICE, "", ref error);
                }
                if (r)
                {
                    r = checkModule(getThisApplicationModuleId());
                }
                // Cleared before the result is stored, so a failed check removes any earlier
                // selection.
                selectedLicense = null;
                if (r)
                    selectedLicense = Instance.getLicenseFile();
                return false;
            }

            // In quick mode the body runs once, because every quick path returns inside it.
            while (taskLicenseChecker != null || bQuickCheck)
            {
                // check folder licenses
                string selectedFile = null;
                string[] licFiles = Directory.GetFiles(AvaaHakas.GetFolder(), "*.tclic");
                // Pass 0 tries folder files and pass 1 tries files whose name contains "_Network".
                // The `break` further down leaves only the inner loop, so pass 1 still runs and
                // can replace `selectedFile`.
                for (int f = 0; f < 2; f++)
                {
                    foreach (var fileLic in licFiles)
                    {
                        bool bFileLicNetwork = Path.GetFileName(fileLic).Contains("_Network");
                        if (
                            (f == 0 && bFileLicNetwork) || // folder licenses first
                            (f == 1 && !bFileLicNetwork) // server licenses last
                            )
                            continue;
                        if (bQuickCheck && bFileLicNetwork)
                            return true;
                        // While a file is selected, only that file is checked again. If it fails,
                        // the selection becomes null and the next round tries every file.
                        if (
                            selectedLicense == null ||
                            selectedLicense == fileLic // only recheck selected license
                            )
                        {
                            // The path must be set before check-out, because the plugin acts on
                            // the last path set.
                            setLicensePath(fileLic);
                            string error = "";
                            if (checkOutLicense(ref error))
                            {
                                bool allModulesFound = true;
                                // With no registered modules, any file that checks out qualifies.
                                foreach (int moduleId in modulesToCheck)
                                {
                                    allModulesFound = getModules().Contains(moduleId);
                                    if (!allModulesFound)
                                        break;
                                    allModulesFound = checkModule(moduleId);
                                    if (!allModulesFound)
                                        break;
                                }
                                if (allModulesFound)
                                {
                                    selectedFile = fileLic;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Quick mode only records the result; returning false keeps `HasValidLicense` from
                // starting the task.
                if (bQuickCheck)
                {
                    if (selectedLicense != selectedFile)
                        selectedLicense = selectedFile;
                    return false;
                }

                if (taskLicenseChecker != null)
                {
                    if (selectedLicense != selectedFile)
                    {
                        selectedLicense = selectedFile;
                        var _ui = ui;
                        // `Send` is synchronous, so the loop waits until the handler has finished
                        // on the UI thread.
                        if (_ui != null)
                            _ui.Send((object o) =>
                        {
                            if (instance != null)
                                instance.LicenseStateUpdated();
                        }, null);
                    }
                }

                {
                    int timeout = 2000; // next update after 2 minutes
                    if (selectedLicense == null)
                        timeout = 1000; // check again sooner, after 1 minute

                    int resolution = 250; // ms, short sleeps so that the task stops soon after it is cleared
                    // The count is timeout × 60 / 250: 2000 gives 480 sleeps (120 s), and 1000
                    // gives 240 sleeps (60 s).
                    for (int i = 0; i < (timeout * 60 / resolution); i++)
                    {
                        Thread.Sleep(resolution);
                        if (taskLicenseChecker == null)
                            break;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// After the background task has been created, this reads only its last result. Until then,
        /// each call repeats the quick check. When that check returns true, the task starts, but
        /// its first pass runs asynchronously, so `selectedLicense` may still be null here. Without
        /// a captured UI context the start is refused, and later calls keep running the quick
        /// check.
        /// </summary>
        public static bool HasValidLicense(int moduleId)
        {
            if (moduleId == 0)
                moduleId = getThisApplicationModuleId();
            if (!modulesToCheck.Contains(moduleId))
                modulesToCheck.Add(moduleId);
            if (taskLicenseChecker == null)
            {
                if (!licenseChecker(true))
                    return selectedLicense != null;
                startStopLicenseChecker(true, false);
            }
            return selectedLicense != null;
        }

        /// <summary>
        /// Signals the loop to stop without waiting for it, and drops the UI context.
        /// </summary>
        private static void CurrentDomain_DomainUnload(object sender, EventArgs e)
        {
            ui = null;
            taskLicenseChecker = null;
        }

        /// <summary>
        /// Uses the same device-id trimming as `activateOnline`; the plugin again takes the error
        /// argument first.
        /// </summary>
        public static bool activateOffline(ref string error, string productName, string version, string serialNumber, string _deviceId, string licenseKey)
        {
            string deviceId = _deviceId;
            {
                int i = deviceId.IndexOf(' ');
                if (i != -1)
                    deviceId = deviceId.Substring(0, i);
            }
            return Instance.activateOffline(ref error, productName, version, serialNumber, deviceId, licenseKey);
        }
        #endregion
    }
}
