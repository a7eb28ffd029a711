/*
 * Raises PowerEventReceived with the system power event that was received.
 */
using System;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.PowerManagement
{
    public interface IPowerNotificationProvider
    {
        event EventHandler<PowerEventArgs> PowerEventReceived;
    }
}
