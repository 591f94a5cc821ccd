using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Reflection;
using Agilent.Synthetic.DeviceDiscovery;

namespace Agilent.Synthetic.DeviceDiscoveryGUI
{
    /// <summary>
    /// Utility class that provides access to the version information of the DeviceDiscoveryGUI assembly.
    /// </summary>
    public class VersionInfo
    {
        public static string Version
        {
            get
            {
                // Get the assembly info
                System.Reflection.Assembly asb = System.Reflection.Assembly.GetAssembly(typeof(VersionInfo));
                string fullname = asb.FullName; //eg "IOBuilderControls, Version=1.1.0.8, Culture=neutral, PublicKeyToken=set7fa05f2b687840"
                return GetVersionFromFullName(fullname);
            }
        }

        /// <summary>
        /// parses the full name rteturned from the assembly class
        /// </summary>
        /// <returns>version as a string</returns>
        public static string GetVersionFromFullName(string fullname)
        {
            // Figure out the actual version build via the full name
            string[] items = fullname.Split(",".ToCharArray());
            if (items.Length > 2 && items[1].IndexOf("=") != -1)
            {
                string[] versionItems = items[1].Split("=".ToCharArray());
                // Only the text after the first '=' is kept and trimmed of the space left by the
                // comma split.
                string version = versionItems[1].Trim();
                return version;
            }
            else
            {
                return "Unknown";
            }
        }


    }
}
