/*
 * Works out a daily log file path of the form
 * LogFolder/AppName/ServerName/yyyyMM/AppName_ServerName_yyyyMMdd.txt and creates the month
 * folder. It also collects text lines and joins them with HTML line breaks for display.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CyteNix.Data.Monitor
{
  public class MonitorLogViewModel
  {
    private string currentLogFileName;

    public string LogFolder
    {
      get => logFolder;
      // The path uses the current AppName and ServerName, so those must be set before LogFolder,
      // as the constructor does.
      set
      {
        logFolder = value;
        var folder = Path.Combine(logFolder, AppName, ServerName, DateTime.Now.ToString("yyyyMM"));
        try
        {
          // Errors while creating the folder are swallowed. The file name is still computed.
          if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        }
        catch (Exception)
        {
        }

        // The date is fixed when LogFolder is assigned and stays the same until LogFolder is set
        // again.
        currentLogFileName = Path.Combine(folder, AppName + "_" + ServerName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
      }
    }

    public string ServerName { get; set; }
    public string AppName { get; set; }
    public DateTime LastRequest { get; set; }

    private string logFolder;

    public MonitorLogViewModel(string logFolder, string appName, string serverName)
    {
      ServerName = serverName;
      AppName = appName;
      // This must come last, because the LogFolder setter reads AppName and ServerName.
      LogFolder = logFolder;
    }

    private List<string> textLines;

    public List<string> TextLines
    {
      get
      {
        if (textLines == null) textLines = new List<string>();
        return textLines;
      }
    }

    public string TextLog
    {
      get
      {
        try
        {
          // TextLines is created on demand and is never null, so null is returned only if the join
          // throws.
          if (TextLines != null) return string.Join("<br />", textLines);
        }
        catch (Exception)
        {
        }

        return null;
      }
    }
  }
}
