/*
 * Builds the path of the program's data folder under the machine-wide common application data
 * folder, joining two fixed subfolder names with the platform separator. The folder is not created
 * here.
 */
using System;
using System.Security.Principal;
using System.Security.AccessControl;
using Sony.SDScanUtility.Config;
using System.IO;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
    class CommonPath
    {
        private const string CompanyFolder = "Sony Corporation";
        private const string ApplicationDataFolder = "MediaScanUtility";
        public static string GetApplicationDataFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + CompanyFolder + Path.DirectorySeparatorChar + ApplicationDataFolder;
        }
    }
    

}
