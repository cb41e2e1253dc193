/*
 * Writes timestamped text lines to CSV log files, with one folder per day under the user's
 * Personal (documents) folder. Every log call first compares the date the current file was created
 * with today. On a change it creates the LOGS_yyMMdd folder, closes the old writer, opens a new
 * uniquely numbered file, writes the header and raises tnEvent. Because _fileCreateTime starts at
 * DateTime.MinValue, the first log call opens the first file, so no setup call is needed after
 * construction. Each write is flushed at once, so a copy made by showActualNnLogFile holds all
 * lines so far.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace PD_X_DetSoft
{
    class logFile
    {
        String _filePre;
        String _root;
        String _dayFolder;
        String _fileName;


        /// <summary>
        /// Written unchanged at the start of every new file; no line break is added after it.
        /// </summary>
        String _fileHead;
        DateTime _fileCreateTime;
        StreamWriter _w;

        public event Event_Tn tnEvent; 
        macAdresse _macAddress;

        public logFile(String preFileName, macAdresse MacAddress, String fileHead)
        {
            _fileHead = fileHead;
            _macAddress = MacAddress;
            _filePre = preFileName;
            _root = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public void logLn(DateTime time, String txt)
        {
            // Appends the platform newline, so callers of log must supply their own line end.
            log(time, txt + Environment.NewLine);
        }
        public void log(DateTime time, String txt)
        {
            // Errors from the day check or the write are swallowed, so logging never throws to the
            // caller.
            try
            {
                // The day check uses the clock, not the time argument, so an entry written after
                // midnight lands in the new day's file.
                checkAndHandleNewDay();
                _w.Write(timeToString(time) + txt);
                _w.Flush();

            }
            catch
            {
            }
        }



        public void checkOrCreateDayFolder()
        {
            // Uses today's date, not the file's. _dayFolder must be set here before createNewFile
            // builds the file name inside it.
            _dayFolder = _root + "\\LOGS_" + DateTime.Now.ToString("yyMMdd");
            DirectoryInfo di = new DirectoryInfo(_dayFolder);
            if (!di.Exists)
            {
                di.Create();
            }
        }

        String timeToString(DateTime time)
        {
            // Produces e.g. 14:05:09.007; where the long time pattern depends on the current
            // culture. The trailing semicolon ends the first CSV field.
            return time.ToLongTimeString() + "." + String.Format("{0:000}", time.Millisecond) + ";";
        }


        /// <summary>
        /// Returns the first path of the form preamble + yyMMdd + _ + optional MAC + _ +
        /// three-digit counter + . + extension that does not exist yet. For example, with
        /// ..._000.csv and ..._001.csv present it returns ..._002.csv.
        /// </summary>
        public static String CreateUniqueFilename(String preamble,String path,String extension,macAdresse mac)
        {
            int n = 0;
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            if (!dirInfo.Exists)
            {
                throw new System.ArgumentException("invalid directory - does not exist");
            }
            FileInfo fileInfo;
            DateTime heute = DateTime.Now;

            do
            {
                String xxx = heute.ToString("yyMMdd");
                if (mac != null)
                {
                    fileInfo = new FileInfo(
                                     path + "\\" +
                                           preamble + xxx + "_" + mac.ToString() + "_" + n.ToString("D3") +
                                           "." + extension);
                }
                else
                {
                    fileInfo = new FileInfo(
                                   path + "\\" +
                                         preamble + xxx + "_" + n.ToString("D3") +
                                         "." + extension);

                }
                if (!fileInfo.Exists)
                {
                    break;
                }
                n++;
            } while (true);

            return fileInfo.ToString();
        }

        public bool isANewLogDay()
        {
            if (_fileCreateTime.Date != DateTime.Now.Date)
            {
                return true;
            }
            return false;
        }
        void checkAndHandleNewDay()
        {
            // Only the date is compared, so each calendar day gets its own file. A new instance on
            // the same day starts a new numbered file, because the name search skips existing
            // ones.
            if (_fileCreateTime.Date != DateTime.Now.Date)
            {
                checkOrCreateDayFolder();
                createNewFile();
                // Subscribers are told only after the new file exists and its header is written.
                tnEvent(this, TeTnEvent.newLogFile, null, null);
            }
        }

        void addFileHead()
        {
        }

        void createNewFile()
        {
            try
            {
                if (_w != null)
                {
                    _w.Close();
                }
            }
            catch
            {
            }
            // Set before the file is opened so that the day check in later calls sees today.
            _fileCreateTime = DateTime.Now;
            _fileName = CreateUniqueFilename(_filePre, _dayFolder, "csv",_macAddress);
            // Shared for reading, as .NET's default is (Mono's is none): showActualNnLogFile copies it.
            _w = new StreamWriter(new FileStream(_fileName, FileMode.Create, FileAccess.Write, FileShare.Read));
            _w.Write(_fileHead);
            _w.Flush();
        }
        public void showActualNnLogFile()
        {
            // The copy goes beside the log as <name>.temp.csv and is overwritten each time.
            // Opening the copy leaves the live file free for further writes.
            string tempFile = System.IO.Path.Combine(_dayFolder, System.IO.Path.GetFileNameWithoutExtension(_fileName) + ".temp.csv");
            try
            {
                if (System.IO.File.Exists(_fileName))
                {
                    System.IO.File.Copy(_fileName, tempFile, true);

                    try
                    {
                        // Opens the copy with whatever program the shell associates with .csv.
                        System.Diagnostics.Process.Start(tempFile);
                    }
                    catch
                    {
                        MessageBox.Show("Konnte File " + tempFile + " nicht öffnen.");
                    }

                }

            }
            catch
            {
                MessageBox.Show("Konnte File " + tempFile + " nicht anlegen. Vielleicht ist das File bereits geöffnet?");
            }
        }

        public void Close()
        {
            try
            {
                _w.Flush();
                _w.Close();
            }
            catch { };
        }
    }
}
