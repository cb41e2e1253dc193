using System.Collections.Generic;

namespace IxviRen
{
    /// <summary>
    /// Linked list of detectors, walked by index through the nodes because a linked list has no
    /// indexer.
    /// </summary>
    public class DetectorList : LinkedList<Detector>
    {
        public bool HasUnknown
        {
            get
            {
                // Throws if a null detector is stored, unlike GetDetectorWithID which skips null
                // values.
                LinkedListNode<Detector> tmpDetLnode = First;
                for (int i = 0; i < this.Count; i++)
                {
                    if (tmpDetLnode.Value.isUnknown) return true;
                    tmpDetLnode = tmpDetLnode.Next;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the first detector whose ID matches, or null when none does; null entries are
        /// skipped.
        /// </summary>
        public Detector GetDetectorWithID(int IDofDetector)
        {
            LinkedListNode<Detector> tmpDetLnode = First;
            for (int i = 0; i < this.Count; i++)
            {
                if (tmpDetLnode.Value != null)
                {
                    if (tmpDetLnode.Value.IDOfDetector == IDofDetector)
                    {
                        return tmpDetLnode.Value;
                    }
                }
                tmpDetLnode = tmpDetLnode.Next;
            }
            return null;
        }

        public Detector GetFirstDetector()
        {
            if (this.Count > 0)
            {
                return First.Value;
            }
            return null;
        }

        /// <summary>
        /// Linear walk; any index outside 0..Count-1, including negatives, yields null instead of
        /// throwing.
        /// </summary>
        public Detector GetDetectorWithIndex(int index)
        {
            LinkedListNode<Detector> tmpDetLnode = First;
            for (int i = 0; i < this.Count; i++)
            {
                if (index == i)
                {
                    return tmpDetLnode.Value;
                }
                tmpDetLnode = tmpDetLnode.Next;
            }
            return null;
        }

        /// <summary>
        /// Treats the list as a ring: after the last detector it wraps to the first. Returns null
        /// if the detector is not in the list.
        /// </summary>
        public Detector GetNextDetector(Detector detector)
        {
            LinkedListNode<Detector> tmpDetLnode = this.Find(detector);
            if (tmpDetLnode == null) return null;
            if (tmpDetLnode.Next != null) return tmpDetLnode.Next.Value;
            return First.Value;
        }

        /// <summary>
        /// Goes round the ring once; if no other detector is online, the passed detector comes back
        /// whatever its own status, and the loop ends when it is reached again.
        /// </summary>
        public Detector GetNextOnlineDetector(Detector detector)
        {
            Detector tmpDet = GetNextDetector(detector);
            if (tmpDet == null) return null;
            while (tmpDet != detector && tmpDet.OnlineStatus != DetectorOnlineStatus.Online)
            {
                tmpDet = GetNextDetector(tmpDet);
            }
            return tmpDet;
        }

        /// <summary>
        /// Hides the base Remove so the detector's event handler is detached before it leaves the
        /// list.
        /// </summary>
        public void Remove(Detector det)
        {
            det.RemoveEventHandler();
            base.Remove(det);
        }
        public Detector[] ToArray()
        {
            int i = 0;
            Detector[] array = new Detector[Count];
            LinkedListNode<Detector> node = First;
            while (i < Count)
            {
                array[i++] = node.Value;
                node = node.Next;
            }
            return array;
        }

    }
}
