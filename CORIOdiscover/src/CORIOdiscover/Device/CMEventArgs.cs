/*
 * Carries one received CMEvent to event subscribers, and the event can still be replaced after
 * construction.
 */
using System;
using CORIOdiscover.ViewModels;

namespace CORIOdiscover.Device
{
    public class CMEventArgs : EventArgs
    {
        public CMEvent ReceivedEvent { get; set; }

        public CMEventArgs(CMEvent receivedEvent)
        {
            ReceivedEvent = receivedEvent;
        }
    }
}
