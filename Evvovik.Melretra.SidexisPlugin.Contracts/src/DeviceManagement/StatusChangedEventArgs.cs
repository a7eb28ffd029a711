/*
 * Event data for IDevice.OnImageStatusChanged, carrying the new ImageStatus. The public setter
 * allows replacing it after construction.
 */
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using System;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement
{
    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(ImageStatus status)
        {
            this.Status = status;
        }
        /// <summary>
        /// Description.
        /// </summary>
        public ImageStatus Status { get; set; }
    }
}
