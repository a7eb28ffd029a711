/*
 * Carries the unit's new ImageStatus to handlers of a status change; the value is fixed by the
 * constructor and read-only afterwards.
 */
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models;
using System;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts
{
    /// <summary>
    /// The unit's new ImageStatus.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(ImageStatus imageStatus)
        {
            ImageStatus = imageStatus;
        }

        public ImageStatus ImageStatus { get; }
    }
}
