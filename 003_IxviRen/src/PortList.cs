using System;
using System.Collections.Generic;
using System.IO.Ports;
// ReSharper disable PossibleLossOfFraction

namespace IxviRen
{
    class PortList : LinkedList<COMPort>
    {
        
        // Events that clients can use as notification.
        public delegate void PortRemovedDelegate(object sender, COMPort port);
        public event PortRemovedDelegate PortRemoved;

        public delegate void PortAddedDelegate(object sender, COMPort port);
        public event PortAddedDelegate PortAdded;

        //—————————————————————————Constructors—————————————————————————

        #region Constructors
        public PortList()
            : this(SerialPort.GetPortNames())
        {
           
        }

        public PortList(String[] names)
            : this(names, null)
        {
      
        }

        public PortList(String[] names, IPPort Tunnel)
        {
            foreach (String name in names)
            {
                COMPort comport = new COMPort(name, Tunnel);
                if (Count == 0)
                {
                    AddLast(comport);
                    if (PortAdded != null)
                        PortAdded(this, comport);
                }
                else
                    InsertPort(name, comport);
            }
        }

        #endregion Constructors

        /// <summary>
        /// Keeps the list in ascending PortNumber order; a port goes before any existing port with
        /// an equal number. Returns the index it landed at.
        /// </summary>
        private int InsertPort(String name, COMPort p)
        {
            int index = 0;
            int num = p.PortNumber;
            LinkedListNode<COMPort> node = First;
            // If reading a PortNumber throws, the port is appended at the end rather than lost.
            try
            {
                while (node != null && node.Value.PortNumber < num)
                {
                    node = node.Next;
                    ++index;
                }
            }
            catch(Exception)
            {
                node = null;
            }
            if (node == null)
            {
                AddLast(p);
                index = Count - 1;
            }
            else
                AddBefore(node, p);

            if (PortAdded != null)
                PortAdded(this, p);
            
            return index;

        }

        /// <summary>
        /// Returns the names of ports that are new or have come back. Ports missing from the system
        /// are not flagged here; DeletedPorts does that.
        /// </summary>
        internal String[] RefreshPortList()
        {
            //—————————————————————————Adding New Ports—————————————————————————

            #region Add new ports

            String[] systemComs = SerialPort.GetPortNames();
            var AddedPorts = new List<String>();


            foreach (String name in systemComs)
            {
                if (GetPort(name) == null)
                {
                    /* New Comport */
                    var comport = new COMPort(name, null);
                    InsertPort(name, comport);
                    AddedPorts.Add(name);
                }
                else if (GetPort(name).IsRemoved)
                {
                    /* Port has returned */
                    AddedPorts.Add(name);
                    GetPort(name).IsRemoved = false;
                }
            }


            #endregion Add new ports

            return AddedPorts.ToArray();
        }

        /// <summary>
        /// Помечает как удалённые порты коллекции, которых нет среди заданных
        /// </summary>
        internal String[] DeletedPorts(String[] currentPorts)
        {
            var all = new List<String>(currentPorts);
            var RemovedPorts = new List<String>();
            // Works on a copy so that matched ports can be removed without altering this list.
            // Entries are flagged, never deleted.
            var clonedlst = new LinkedList<COMPort>(this);

            // Names are matched against each port's ToString().
            foreach (String ser in all) if (GetPort(ser) != null) clonedlst.Remove(GetPort(ser));

            // Ports that are already flagged are reported again on every call.
            foreach (COMPort com in clonedlst)
            {
                RemovedPorts.Add(com.ToString());
                com.IsRemoved = true;
            }
            return RemovedPorts.ToArray();
        }

        internal String[] DeletedPorts()
        {
            return DeletedPorts(SerialPort.GetPortNames());
        }

        #region COMPorts

        /// <summary>
        /// Возвращает порт, имя которого задано
        /// </summary>
        internal COMPort GetPort(String name)
        {
            LinkedListNode<COMPort> node = First;

            /* Search the list */
            for (int i = 0; i < Count; i++)
            {
                // Linear search. Returns null if no name matches.
                if (node.Value.ToString() == name) return node.Value;
                node = node.Next;
            }

            return null;
        }

        /// <summary>
        /// Закрытие всех доступных на данный момент портов, содержащихся в листе.
        /// </summary>
        internal void CloseAllPorts()
        {
            LinkedListNode<COMPort> node = First;

            // On an empty list, First is null and nothing is closed.
            do
            {
                if (node != null && ((node.Value != null) && node.Value.IsOpen))
                    node.Value.Close();
                if (node != null)
                    node = node.Next;
            }
            while (node!=null) ;

        }

        #endregion  COMPorts

        ~PortList()
        {
        }
    }

}
