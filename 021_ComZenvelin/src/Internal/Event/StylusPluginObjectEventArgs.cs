/*
 * An empty EventArgs subtype that carries no data beyond the event itself.
 */
using System;

namespace Com.Zenvelin.Internal.Event
{
    public class StylusPluginObjectEventArgs : EventArgs
    {
        public StylusPluginObjectEventArgs()
        {
            
        }
    }
}
