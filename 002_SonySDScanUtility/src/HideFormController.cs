using System;
using System.Collections.Generic;
using System.Linq;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Hide form controller.
    /// </summary>
    internal class HideFormController
    {
        /// <summary>
        /// Singleton variable.
        /// </summary>
        private static HideFormController _Instance = new HideFormController();

        /// <summary>
        /// private constructor.
        /// </summary>
        private HideFormController()
        {
        }

        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static HideFormController Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Set instance of Hide form.
        /// </summary>
        /// <param name="instance">Form instance.</param>
        public void SetHideFormInstance(HideForm instance)
        {
            HideFormInstance = instance;
        }

        /// <summary>
        /// Instance of Hide form.
        /// </summary>
        public HideForm HideFormInstance { get; private set; }

        /// <summary>
        /// Update Task-try icon.
        /// </summary>
        /// <param name="driveList">Drive information.</param>
        public void UpdateTaskTrayIcon(System.Collections.Generic.Dictionary<char, MediaInformationResource> driveList)
        {
            // Updates are dropped silently until SetHideFormInstance has supplied a form.
            if (HideFormInstance != null)
            {
                if (driveList != null && 0 < driveList.Count)
                {
                    // Picks the lowest LifeStatus value across all drives, so the tray shows
                    // whichever card has the lowest status value; the order of LifeSpanStatus
                    // members decides which that is.
                    var min = driveList.Min(pair => pair.Value.LifeStatus);
                    // When several drives share the lowest status, the first one in the
                    // dictionary's enumeration order is shown.
                    var target = driveList.FirstOrDefault(pair => pair.Value.LifeStatus <= min);
                    HideFormInstance.UpdateTaskTrayIcon(target.Value, target.Key);
                }
                else
                {
                    // With no drives, or a null list, the tray falls back to the NotInserted
                    // resource and passes '\0' as the drive letter.
                    MediaInformationResource resource = MediaInformationUtil.Instance.GetMediaInformationResource(LifeSpanStatus.NotInserted);
                    HideFormInstance.UpdateTaskTrayIcon(resource, '\0');
                }
            }
        }
    }
}
