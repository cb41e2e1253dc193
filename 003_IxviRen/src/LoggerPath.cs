/*
 * Builds the folder path for log files as a dated subfolder of an existing root directory,
 * optionally creating it. A timer set for midnight raises PathChanged with the path for the new
 * day.
 */
using System;
using System.IO;
using System.Threading;
using LorbeTec;

namespace IxviRen
{
    public class LoggerPath
    {
        public delegate void PathChangedDelegate(object sender, String newPath);
        public event PathChangedDelegate PathChanged;
        public bool AutoCreate;

        private String _rootPath;
        private DirectoryInfo _rootDirectory;
        private SelbeFenTimer _timer;

        public LoggerPath(string initialPath, bool AutoCreateSubDir)
        {
            AutoCreate = AutoCreateSubDir;
            _rootPath = initialPath;
            _rootDirectory = new DirectoryInfo(_rootPath);
            if (!_rootDirectory.Exists)
            {
                throw new ArgumentException("Invalid path - does not exist");
            }
            // At midnight the callback fires and reports the new dated path through PathChanged.
            _timer = new SelbeFenTimer(new TimerCallback(timerCB));
            _timer.ExpireOn(SelbeFenTimer.PointInTime.Midnight);
        }

        public string ActualPath
        {
            get
            {
                DirectoryInfo di;
                // The subfolder name is "LOGS_" followed by a two-digit year, month and day, taken
                // from the local clock at each read.
                String actualPart = "LOGS" + "_" + DateTime.Now.ToString("yyMMdd");
                try
                {
                    di = new DirectoryInfo(_rootDirectory + "\\" + actualPart);
                }
                catch (Exception x)
                {
                    throw x;
                }

                try
                {
                    // With AutoCreate off, a missing folder is not created, and its path is still
                    // returned.
                    if (!di.Exists && AutoCreate)
                    {
                        di.Create();
                    }
                }
                catch (Exception)
                {
                    di = null ;
                }
                // If creating the folder throws, callers get the root path instead, so logging
                // still has a directory.
                return di==null ? _rootPath : di.FullName;
                
            }
        }
        public string RootPath
        {
            set
            {
                DirectoryInfo di;
                try
                {
                    di = new DirectoryInfo(value);
                }
                catch (Exception x)
                {
                    throw x;
                }
                // A new root must already exist; ActualPath then makes its dated folders under it.
                if (!di.Exists)
                {
                    throw new ArgumentException("path does not exist or inaccessible");
                }
                _rootPath = value;
                _rootDirectory = di;
            }
            get
            {
                return _rootPath;
            }
        }

        public void timerCB(System.Object arg)
        {
            if (PathChanged != null)
            {
                PathChanged(this, ActualPath);
            }
        }
        ~LoggerPath()
        {
            // Stops and frees the midnight timer when this object is collected.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }
        }

    }



}
