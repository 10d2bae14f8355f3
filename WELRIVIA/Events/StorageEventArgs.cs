/*
 * Event data that carries one StorageData object from an event's raiser to its handlers.
 */
using System;

namespace WELRIVIA.Events
{
    public class StorageEventArgs : EventArgs
    {
        public StorageData StorageData { get; set; }
    }
}
