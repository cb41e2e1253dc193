/*
 * Holds the protocol state for one detector. It starts at InitializeCommunication, and Reset
 * returns it there. TLSPoller reads and writes the state property to pick which request goes out
 * next and how a reply moves the detector on.
 */
namespace IxviRen
{
    internal class TLSStateManager
    {
        #region Constructor/Destructor

        internal TLSStateManager(Detector d)
        {
            _owner = d;
            _state = State.InitializeCommunication;
        }

        #endregion
        #region member functions
        internal void Reset()
        {
            _state = State.InitializeCommunication;
        }
        #endregion
        #region member variables
        /// <summary>
        /// GetDetectorStatus is the first member, so default(State) is GetDetectorStatus, not the
        /// start state; the constructor and Reset set InitializeCommunication explicitly.
        /// </summary>
        internal enum State : byte
        {
            GetDetectorStatus,
            InitializeCommunication, 
            SendTLSRequest,          
            GetTick,
            Idle
        };
        
        /// <summary>
        /// detector for which we are transmitting and managing
        /// </summary>
        private Detector _owner;
        /// <summary>
        /// Queries or sets the current state
        /// </summary>
        internal State state
        {
            set
            {
                _state = value;
            }
            get
            {
                return _state;
            }
        }
        private State _state;
        #endregion
    }
}
