/*
 * Works out today's log file path under a folder/app/server/month tree and loads the tail of a log
 * file into an in-memory line list, which is joined into one text block for display. The
 * constructor must assign the server and app names before the folder, because the folder setter
 * builds the path from both. Reading opens the file with shared read/write access, so a file that
 * another process is still writing can be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyteNix.Data.Monitor
{
    public class LoggingServerViewModel : BaseViewModel
    {
        string serverName;
        string appName;
        bool enableLogList;
        string currentLogFileName;
        string logFolder;
        List<string> textLines;
        public event TextLinesFilledHandler TextLinesFilled;

        /// <summary>
        /// ServerName and appName are set first because the LogFolder setter reads both.
        /// </summary>
        public LoggingServerViewModel(string logFolder, string appName, string serverName)
        {
            ServerName = serverName;
            this.appName = appName;
            LogFolder = logFolder;
        }

        public string LogFolder
        {
            get
            {
                return logFolder;
            }
            set
            {
                logFolder = value;
                // The path has the form folder/app/server/yyyyMM, with the month taken from the
                // local clock when the setter runs.
                string logFolderAppServer = Path.Combine(logFolder, appName, serverName, DateTime.Now.ToString("yyyyMM"));
                // Errors from creating the directory are swallowed, so the file name below is
                // still computed.
                try
                {
                    if (!Directory.Exists(logFolderAppServer))
                    {
                        Directory.CreateDirectory(logFolderAppServer);
                    }
                }
                catch (Exception)
                {
                }

                // The name is app_server_yyyyMMdd.txt. It stays fixed until LogFolder is assigned
                // again.
                currentLogFileName = Path.Combine(logFolderAppServer, appName + "_" + serverName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            }
        }

        public string ServerName { get => serverName; set => serverName = value; }

        public List<string> TextLines
        {
            get
            {
                if (textLines == null)
                {
                    textLines = new List<string>();
                }
                return textLines;
            }
        }
        public string TextLog
        {
            get
            {
                // Reads through TextLines, so an empty list is created if none exists yet.
                return string.Join(Environment.NewLine, TextLines);
            }
            set
            {

            }
        }
        public long TextLinesSelectedIndex
        {
            get
            {
                // Index of the last line, or -1 when the list is empty.
                return TextLines.Count - 1;
            }
        }

        public bool EnableLogList
        {
            get => enableLogList;
            set
            {
                if (value == false)
                {
                    enableLogList = value;
                }
            }
        }

        public bool EnabledLogList
        {
            get
            {
                // True only when the file fixed by the last LogFolder assignment exists on disk.
                return File.Exists(currentLogFileName);
            }
        }


        public void ReadAllLinesNonExclusive(string logFilePath)
        {
            // Each call replaces the earlier lines instead of appending to them.
            TextLines.Clear();

            using (var fs = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            {
                // Only the last 60000 bytes are read. A 100000-byte file starts at 40000, and a
                // 30000-byte file starts at 0. The first line after the seek may be partial.
                long sPos = sr.BaseStream.Seek(sr.BaseStream.Length - (Math.Min(sr.BaseStream.Length, 60000)), SeekOrigin.Begin); ;

                long cPos = 0;
                long prevPos = 0;
                while (sr.ReadLine() is string line)
                {
                    TextLines.Add(line);
                    // Percent of the stream still unread. Position counts bytes the reader has
                    // already buffered, so at 50000 of 100000 it prints 50.
                    cPos = 100 - (sr.BaseStream.Position * 100 / sr.BaseStream.Length);
                    if (prevPos != cPos)
                    {
                        prevPos = cPos;
                        Console.Write("{0} ", cPos);
                    }
                }
            }
        }
        protected internal void OnTextLinesFilled()
        {
            TextLinesFilled?.Invoke(null, null);
        }
        internal void UnsubscribeEvents()
        {
            if (TextLinesFilled != null)
            {
                // Each delegate is removed one at a time, leaving the event with no subscribers.
                foreach (var handler in TextLinesFilled.GetInvocationList())
                {
                    TextLinesFilled -= (TextLinesFilledHandler)handler;
                }
            }
        }
    }
}
