using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace LorbeTec
{
    /// <summary>
    /// Singleton. AddToLog queues entries, and one BackgroundWorker thread delivers them as
    /// formatted strings to the per-source handlers and to one raw handler.
    /// </summary>
    public sealed class LogSystem
    {
        private Queue<LogEntry> _logQueue;
        private readonly object _queueLock;
        private readonly object _sourceDictLock;
        private readonly object _accruedSourceListLock;
        /// <summary>
        /// AddToLog drops entries while this is false, and the dispatcher returns at once if it
        /// sees false when it starts.
        /// </summary>
        public bool LoggingSystemIsActive;

        /// <summary>
        /// Gives null instead of throwing before CreateLogSystem, because the
        /// NullReferenceException is caught.
        /// </summary>
        public static List<string> Sources
        {
            get
            {
                try
                {
                    return _instance._dispatchDelegateBySource.Keys.ToList();
                }
                catch
                {
                    return null;
                }
               
            }
          
        }

        /// <summary>
        /// Gives 0 before CreateLogSystem.
        /// </summary>
        public static int SourcesCount
        {
            get
            {
                try
                {
                    return _instance._dispatchDelegateBySource.Keys.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }
        
        // event source NewSourceEvent
        public static event NewSourceDelegate NewSourceEvent;


        // the singleton instance
        private static LogSystem _instance;

        // a semaphore to say there are items in the queue that need to be dispatched
        private Semaphore _semaphore;

        private Dictionary<string, List<NewLogEntryDispatchDelegate>> _dispatchDelegateBySource;

        private List<string> _accruedSourcesList;

        private NewLogEntryDispatchDelegate _unfilteredDispatch;

        private BackgroundWorker _dispatcher;

        /// <summary>Create a new logging system instance</summary>
        /// <seealso cref="CreateLogSystem"/>
        private LogSystem()
        {
            _queueLock = new Object();
            _sourceDictLock = new Object();
            _accruedSourceListLock = new Object();

            _logQueue = new Queue<LogEntry>();
            // Maximum count 1: the semaphore signals that the queue may be non-empty, not how many
            // entries it holds. Extra Release calls throw SemaphoreFullException, which AddToLog
            // ignores.
            _semaphore = new Semaphore(0, 1);

            _dispatcher = new BackgroundWorker();
            _dispatcher.DoWork += new DoWorkEventHandler(_dispatcher_DoWork);
           
            this._dispatchDelegateBySource = new Dictionary<string, List<NewLogEntryDispatchDelegate>>();

            this._accruedSourcesList = new List<string>();

            // Active before the dispatcher starts, which returns at once when it finds it inactive.
            LoggingSystemIsActive = true;
        }

        /// <summary>Create a new logging system instance on first call. Subsequent calls return the singleton</summary>
        /// <seealso cref="LogSystem"/>
        public static LogSystem CreateLogSystem()
        {
            if (_instance == null)
            {
                _instance = new LogSystem();
                // The dispatcher reaches the system through _instance, so it starts once that is set.
                _instance._dispatcher.RunWorkerAsync();
                return _instance;
            }
            else
            {
                return _instance;
            }
        }




        /// <summary>Make an entry in the log</summary>
        public static void AddToLog(LogEntry entry)
        {
            if (_instance == null)
            {
                throw new Exception("LogSystem not instantiated, use 'CreateLogSystem()' first");
            }

            // it is possible to not start the dispatcher thread and to avoid
            // populationg the queue when the logging system is not active
            if (!_instance.LoggingSystemIsActive)
            {
                // While inactive, entries are discarded, not held back for later.
                return;
            }

            // enqueue entry
            lock (_instance._queueLock)
            {
                _instance._logQueue.Enqueue(entry);
            }

            // if this is a new source, add it and accrue the source to be polled on next dispatch
            if (!_instance._dispatchDelegateBySource.ContainsKey(entry.source))
            {
                lock (_instance._sourceDictLock)
                {
                    _instance._dispatchDelegateBySource.Add(entry.source, null);
                    _instance._dispatchDelegateBySource[entry.source] = new List<NewLogEntryDispatchDelegate>();
                }

                lock(_instance._accruedSourceListLock)
                {
                    _instance._accruedSourcesList.Add(entry.source);
                }
            }

            // notify the dispatcher thread there is at least one item on the queue
            try
            {
                // Release comes after Enqueue so that the woken dispatcher finds the entry.
                _instance._semaphore.Release();
            }
            catch (SemaphoreFullException)
            {
                // if this is thrown it does not matter - there is already one new entry on the queue
                // and that will cause this do-while loop to continue until the queue is emptied
            }

        }

        /// <summary>Procedural dispatcher of log entries</summary>
        private void _dispatcher_DoWork(object sender, DoWorkEventArgs e)
        {
            LogEntry lentry;
            int count = 0;

            // not strictly necessary, but quicker
            if (!_instance.LoggingSystemIsActive)
            {
                return;
            }

            // Blocks until the first entry arrives.
            _instance._semaphore.WaitOne();

            while (!e.Cancel)       // infinite stop & go loop
            {
                try
                {
                    List<NewLogEntryDispatchDelegate> dispatchList;


                    // dequeue entry
                    lock (_instance._queueLock)
                    {
                        // Dequeue on an empty queue throws InvalidOperationException. The catch
                        // below then waits up to one second on the semaphore, so an idle
                        // dispatcher wakes each second or on the next AddToLog.
                        lentry = _instance._logQueue.Dequeue();
                    }

                    // check for new sources
                    if ((count = _instance._accruedSourcesList.Count) > 0 && NewSourceEvent != null)
                    {
                        for (int i = 0; i < count; ++i)
                        {
                            NewSourceEvent(_instance, _instance._accruedSourcesList[i]);
                        }

                        lock(_instance._accruedSourceListLock)
                        {
                            _instance._accruedSourcesList.RemoveRange(0, count);
                        }
                    }

                    // dispatch to raw handler if it exists
                    if (_instance._unfilteredDispatch != null)
                    {
                        // Format is day-month-two-digit-year, 24-hour time with milliseconds, then
                        // severity, source and message. An exception from this handler is not
                        // caught here. The outer catch takes it, so the per-source handlers miss
                        // that entry.
                        _instance._unfilteredDispatch(lentry.PITRaised.ToString("dd-MM-yy HH:mm:ss.fff") + " (" +
                            lentry.severity.ToString() + "): " + lentry.source + ": " + lentry.message);
                    }

                    // dispatch to sources
                    dispatchList = _instance._dispatchDelegateBySource[lentry.source];

                    if (dispatchList != null && dispatchList.Count > 0)
                    {
                        // invoke dispatches in order they were added
                        for (int i = 0; i < dispatchList.Count; ++i)
                        {
                            // Each handler's exception is swallowed so that one failing handler
                            // does not stop the rest.
                            try
                            {
                                dispatchList[i](lentry.PITRaised.ToString("dd-MM-yy HH:mm:ss.fff") + " (" +
                                    lentry.severity.ToString() + "): " + lentry.source + ": " + lentry.message);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    
                    int len;
                    lock(_instance._queueLock)
                    {
                    len = _instance._logQueue.Count;
                    }

                }
                catch (Exception)       // if anything goes wrong stall the process for a second, 
                {                       // but don't take the thread down with you
                    _instance._semaphore.WaitOne(1000);
                }

            } // end while

            return;
        }

        /// <summary>
        /// Returns null both before CreateLogSystem and when there are no sources, never an empty
        /// array.
        /// </summary>
        public static string[] GetSources()
        {
            if (_instance == null)
            {
                return null;
            }

            if (_instance._dispatchDelegateBySource.Keys != null &&
                _instance._dispatchDelegateBySource.Keys.Count > 0)
            {
                return _instance._dispatchDelegateBySource.Keys.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Called before CreateLogSystem, the NullReferenceException is swallowed and the handler
        /// is silently lost. Adding the same handler twice delivers every message to it twice.
        /// </summary>
        public static void AddSource(string source, NewLogEntryDispatchDelegate callee)
        {
            try
            {
                if (_instance._dispatchDelegateBySource.ContainsKey(source))
                {
                    lock (_instance._sourceDictLock)
                    {
                        _instance._dispatchDelegateBySource[source].Add(callee);
                    }
                }
                else
                {
                    List<NewLogEntryDispatchDelegate> list = new List<NewLogEntryDispatchDelegate>();
                    list.Add(callee);
                    lock (_instance._sourceDictLock)
                    {
                        _instance._dispatchDelegateBySource.Add(source, list);
                    }

                }
            }
            catch(Exception)
            {
                
            }
        }

        /// <summary>
        /// Removes one occurrence. Removing the last handler removes the source, so the next entry
        /// from it re-adds the source and raises NewSourceEvent again.
        /// </summary>
        public static void RemoveSource(string source, NewLogEntryDispatchDelegate callee)
        {
            try
            {
                if (_instance._dispatchDelegateBySource.ContainsKey(source) &&
                    _instance._dispatchDelegateBySource[source].Contains(callee))
                {
                    lock (_instance._sourceDictLock)
                    {
                        _instance._dispatchDelegateBySource[source].Remove(callee);
                        if (_instance._dispatchDelegateBySource[source].Count == 0)
                        {
                            _instance._dispatchDelegateBySource.Remove(source);
                        }
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>Even unfiltered (raw) events broadcast 
        /// with a stram of messages
        /// </summary>
        public static void SubscribeToAllWith(NewLogEntryDispatchDelegate rawHandler)
        {
            // Only one raw handler exists, and a new call replaces the previous one. This throws
            // NullReferenceException before CreateLogSystem.
            _instance._unfilteredDispatch = rawHandler;
        }

        public static void UnsubscribeFromAll()
        {
            _instance._unfilteredDispatch = null;
        }


        /// <summary>
        /// Handlers receive only the formatted line, not the LogEntry.
        /// </summary>
        public delegate void NewLogEntryDispatchDelegate(string Message);
        public delegate void NewSourceDelegate(object sender, string source);
    }
}
