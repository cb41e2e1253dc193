/*
 * Abstract base that stores one object describing a task, null by default, exposed read-only
 * through Task.
 */
namespace IxviRen
{
    public abstract class PortTask
    {

        private object _task;
        
        public PortTask()
        {
            _task = null;
        }

        public PortTask(object task):this()
        {
            _task = task;
        }

        public object Task { get { return _task; } }

    }
}
