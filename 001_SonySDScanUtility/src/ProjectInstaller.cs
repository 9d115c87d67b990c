/*
 * Installer hook: InitializeComponent registers the service as auto-start under the LocalSystem
 * account.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Sony.SDScanUtility
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
