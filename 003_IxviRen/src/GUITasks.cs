/*
 * Holds two kinds of bookkeeping for GUI work. PortState keeps at most one States value per
 * COMPort, with None standing for any port that has no entry. GUITask carries one queued work
 * item: a task type, an argument, a volatile state, and a start time set to the moment of creation
 * or WaitTime assignment plus the delay. Success and fail links can chain tasks, and a task built
 * with a parent also gets a child list. The types only store this data; callers read and set it.
 */
using System;
using System.Collections.Generic;

namespace IxviRen
{
    public class PortState
    {

        public enum States : int { IniFile_Reload, IniFile_ReadFromDetForDetID, Detector_AwaitingNewID, Scan_Port, None }

        /// <summary>
        /// Keyed by port, so a port can hold only one state at a time.
        /// </summary>
        private Dictionary<COMPort, States> StatesByCOMPort = new Dictionary<COMPort, States>();

        /// <summary>
        /// Counts ports that currently hold a state, not queued GUITask objects.
        /// </summary>
        public int NumOfTasks { get { return StatesByCOMPort.Count; } }

        public PortState()
        {

        }

        public PortState(COMPort port, States s)
        {
            SetState(port, s);
        }

        public void SetState(COMPort port, States s)
        {
            // Dictionary.Add throws on an existing key, so the old entry is removed first;
            // SetState therefore overwrites rather than failing on a repeat port.
            if (StatesByCOMPort.ContainsKey(port))
                StatesByCOMPort.Remove(port);

            StatesByCOMPort.Add(port, s);
        }

        public States StateByPort(COMPort port)
        {
            // A port with no entry reports None instead of throwing, so callers can treat None as
            // idle.
            States state = States.None;

            if (StatesByCOMPort.ContainsKey(port))
                state = StatesByCOMPort[port];

            return state;
        }

        public void ClearState(COMPort port)
        {
            // Clearing a port that has no entry does nothing.
            if (StatesByCOMPort.ContainsKey(port))
                StatesByCOMPort.Remove(port);
        }


    }

    public class GUITask
    {
        /// <summary>
        /// Lock object for writes to _state; each task owns its own.
        /// </summary>
        private readonly object _padlock;
        private List<GUITask> _childTasks;
        private GUITask _parent;
        private GUITask _nextTaskOnSuccess;
        private GUITask _nextTaskOnFail;
        private int _waitTime;
        private DateTime _startTime;
        public DateTime StartTime { get { return _startTime; } }
        /// <summary>
        /// Volatile so the lock-free getter still sees the latest write from another thread.
        /// </summary>
        private volatile GUITaskState _state;
        private GUITaskType _type;
        private object _argument;

        private delegate Object TaskContent(object argument);


        public Int32 WaitTime
        {
            get { return _waitTime; }
            // Resetting the wait also restarts it from now: setting 250 at time T gives a
            // StartTime of T + 250 ms, whatever the earlier delay was.
            set
            {
                _waitTime = value;
                _startTime = (DateTime.Now + TimeSpan.FromMilliseconds(_waitTime));
            }
        }

        public GUITask NextTaskOnSuccess
        {
            get { return _nextTaskOnSuccess; }
            set
            {
                _nextTaskOnSuccess = value;
            }
        }

        public GUITask NextTaskOnFail
        {
            get { return _nextTaskOnFail; }
            set 
            { 
                _nextTaskOnFail = value; 
            }
        }

        public GUITaskState State
        {
            get { return _state; }
            // Writes take the lock while reads rely on the volatile field, so a reader never
            // blocks.
            set { lock (_padlock) { _state = value; } }
        }

        public GUITaskType TaskType
        {
            get { return _type; }
            set { _type = value; }
        }

        public object TaskArg
        {
            get { return _argument; }
            set { _argument = value; }
        }

        public GUITask()
        {
            // Baseline for all other constructors: NotQueued, NOT_ASSIGNED, no links, and no child
            // list.
            _padlock = new object();
            _parent = null;
            _nextTaskOnFail = null;
            _nextTaskOnSuccess = null;
            _argument = null;
            _state = GUITaskState.State_NotQueued;
            _type = GUITaskType.NOT_ASSIGNED;
        }

        public GUITask(GUITask parent, Int32 delay) : this() 
        { 
            // Creates the child list and records the parent; only the constructors that take a
            // parent reach this.
            InstatiateTask(parent);
            _waitTime = delay;
            _startTime = (DateTime.Now + TimeSpan.FromMilliseconds(_waitTime));
        }
        
        /// <summary>
        /// Only used to create a sequence of tasks.
        /// </summary>
        /// <param name="task"></param>
        public void AddChildTask(GUITask task)
        {
            // Precondition: the child list exists only on tasks built through a parent
            // constructor; on any other task it is still null here.
            _childTasks.Add(task);
        }
        public GUITask(GUITaskType task,object argument):this()
        {
            _argument = argument;

            _type = task;
            // Tasks built this way get a fixed 100 ms delay, so StartTime is 100 ms after
            // creation.
            _waitTime = 100;
            _startTime = (DateTime.Now + TimeSpan.FromMilliseconds(_waitTime));
        }

        /// <summary>
        /// Chains through the parent/delay constructor, so the child list and StartTime are set
        /// before the links, argument and type are stored.
        /// </summary>
        public GUITask(GUITask parent, Int32 delay, GUITask nextTaskOnFail, GUITask nextTaskOnSuccess, GUITaskType task, object argument):this(parent,delay)
        {
            _nextTaskOnFail = nextTaskOnFail;
            _nextTaskOnSuccess = nextTaskOnSuccess;
            _argument = argument;
            _type = task;
        }

        /// <summary>
        /// Instatiates the task list according to object type..
        /// </summary>
        private  void InstatiateTask(GUITask parent)
        {
            //Create a sequence of GUITasks..
            _childTasks = new List<GUITask>();
            _parent = parent;
        }

        
    }
}
