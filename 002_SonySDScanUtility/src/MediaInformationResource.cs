using Microsoft.Win32;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Runtime.Remoting;

namespace Sony.SDScanUtility
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Controled resource data.
    /// </summary>
    public struct MediaInformationResource
    {
        /// <summary>
        /// Model name.
        /// </summary>
        public string ModelName;

        /// <summary>
        /// Display message.
        /// </summary>
        public string StatusMessage;

        /// <summary>
        /// Image displayed.
        /// </summary>
        public Image StatusImage;

        /// <summary>
        /// Image displayed Task tray.
        /// </summary>
        public Icon StatusIcon;

        /// <summary>
        /// State of SD-slot.
        /// </summary>
        public LifeSpanStatus LifeStatus;

        /// <summary>
        /// Controled resource data constructor.
        /// </summary>
        /// <param name="modelName">Model name.</param>
        /// <param name="statusMessage">Display message.</param>
        /// <param name="statusImage">Image displayed.</param>
        /// <param name="statusIcon">Image displayed Task tray.</param>
        /// <param name="status">State of SD-slot</param>
        public MediaInformationResource(string modelName, string statusMessage, Image statusImage, Icon statusIcon, LifeSpanStatus status)
        {
            this.ModelName = modelName;
            this.StatusMessage = statusMessage;
            this.StatusImage = statusImage;
            this.StatusIcon = statusIcon;
            this.LifeStatus = status;
        }
    }
}
