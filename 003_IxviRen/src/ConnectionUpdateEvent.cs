/*
 * Describes a connection change, either lost or established, with an optional untyped parameter
 * that the one-argument constructor leaves null; values are set only by the constructors.
 */
using System;

namespace IxviRen
{
    public class ConnectionUpdateEvent
    {
        public enum ChangeEnum : byte { connectionLost = 1, connectionEstablished = 2}

        ChangeEnum _change;
        Object     _param;

        public ConnectionUpdateEvent.ChangeEnum Change { get { return _change; } }
        public Object Parameter { get { return _param; } }

        public ConnectionUpdateEvent(ChangeEnum c) { _change = c; _param = null; }
        public ConnectionUpdateEvent(ChangeEnum c, Object p) { _change = c; _param = p;} 
        
    }
}
