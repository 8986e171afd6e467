/*
 * Stores strings per user in the registry under Software, the application's company name and a
 * subpath, and copies chosen object properties to and from those values by reflection. A form
 * helper builds on this: it restores a saved window position and size when the form loads, if they
 * fit on a screen, and saves them when it closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Linq;

public class RegTool
{
    /// <summary>
    /// The key's directory part becomes the subkey and its last part the value name, so
    /// "Main\Location_X" uses value Location_X under Software\&lt;company&gt;\Main. A read returns
    /// the value argument, empty by default, when nothing is stored, and the subkey is created even
    /// on reads.
    /// </summary>
    public static string RegIO(bool bSet, string key, string value = "")
    {
        string strCompanyName = Application.CompanyName;

        string strRegPath = Path.Combine("Software", strCompanyName, Path.GetDirectoryName(key));
        key = Path.GetFileName(key);

        using (RegistryKey oRegKey = Registry.CurrentUser.CreateSubKey(strRegPath))
        {
            if (bSet)
            {
                oRegKey.SetValue(key, value);
                return value;
            }
            else
            {
                object oResult = oRegKey.GetValue(key);
                if (oResult == null)
                    return value;
                else
                    return oResult.ToString();
            }
        }
    }

    /// <summary>
    /// Each property name is appended to key to form the stored name, and reads skip empty strings
    /// so unset values keep the object's current ones. The object is returned because a struct such
    /// as Point is changed inside its box, not in the caller's variable.
    /// </summary>
    public static object RegIOCopy(bool bSet, object o2sync, string key, params string[] properties)
    {
        Type type = o2sync.GetType();

        if (bSet)
        {
            foreach (string strProperty in properties)
            {
                string val = "";
                object oTemp = type.GetProperty(strProperty).GetValue(o2sync, null);
                if (oTemp != null)
                {
                    val = oTemp.ToString();
                }
                RegIO(true, key + strProperty, val);
            }
        }
        else // get
        {
            foreach (string strProperty in properties)
            {
                PropertyInfo prop = type.GetProperty(strProperty);
                string strValue = RegIO(false, key + strProperty);
                if (strValue != "")
                {
                    object oValue;
                    if (prop.PropertyType.IsEnum)
                    {
                        oValue = Enum.Parse(prop.PropertyType, strValue);
                    }
                    else
                    {
                        oValue = Convert.ChangeType(strValue, prop.PropertyType);
                    }
                    prop.SetValue(o2sync, oValue, null);
                }
            }
        }
        return o2sync;
    }

    /// <summary>
    /// True only when one screen's working area holds the whole rectangle, so a window straddling
    /// two monitors fails.
    /// </summary>
    public static bool IsOnScreen(Rectangle rect)
    {
        foreach (Screen oScreen in Screen.AllScreens)
        {
            if (oScreen.WorkingArea.Contains(rect))
            {
                return true;
            }
        }
        return false;
    }

    public static void PreserveRestoreLocationSize(Form form, string formName)
    {
        form.Load += (sender, evArgs) =>
        {
            Rectangle winPos = new Rectangle();

            Point p = (Point)RegIOCopy(false, form.Location, formName + "\\Location_", "X", "Y");
            winPos.X = p.X;
            winPos.Y = p.Y;

            int intWidth = form.Width;
            int intHeight = form.Height;

            // The saved size goes straight onto the form, so the original width and height
            // captured above are needed to undo it when the check fails.
            RegIOCopy(false, form, formName + "\\Size_", "Width", "Height");

            winPos.Width = form.Width;
            winPos.Height = form.Height;

            if (IsOnScreen(winPos))
            {
                form.Location = new Point(winPos.X, winPos.Y);
            }
            else // Ota default location and default size
            {
                form.Width = intWidth; // Vaihda default takas
                form.Height = intHeight;
            }

        };

        form.FormClosed += (sender, evArgs) => {

            RegIOCopy(true, form.Location, formName + "\\Location_", "X", "Y");
            RegIOCopy(true, form, formName + "\\Size_", "Width", "Height");
        };
    }
}
