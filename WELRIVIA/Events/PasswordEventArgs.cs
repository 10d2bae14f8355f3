/*
 * Event data that carries a password string from an event's raiser to its handlers.
 */
using System;

namespace WELRIVIA.Events
{
    public class PasswordEventArgs : EventArgs
    {
        public string Password { get; set; }
    }
}
