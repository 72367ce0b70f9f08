/*
 * Finds and extracts the lines of text log files that carry a given process id. Trace builds one
 * file path per LogTraceFile entry, and ReadAllLinesNonExclusive collects the tagged lines plus
 * the untagged context just above the first tag, prefixing each line with a stamp taken from the
 * path; the per-file results are concatenated. TraceAndClearSensitive instead walks a
 * service/server folder, finds the same tagged range in each matching file, strips [*]-delimited
 * fields from those lines and rewrites the file in place. Both read and write ISO-8859-1 text and
 * share only LogFolder.
 */
using System.IO;

namespace CyteNix.Data.Monitor;
internal class LogTracer(string logFolder)
{
    internal string LogFolder { get; set; } = logFolder;

    /// <summary>
    /// Returns an empty string when LogFolder is blank or absent; entries whose file does not
    /// exist, or whose file has no tagged lines, add nothing.
    /// </summary>
    internal string Trace(List<LogTraceFile> logFiles, int processId)
    {
        if (string.IsNullOrWhiteSpace(LogFolder) || !Directory.Exists(LogFolder))
        {
            return "";
        }
        var result = new System.Text.StringBuilder();
        foreach (var logFile in logFiles)
        {
            // For Service "Service_Import" and Host "H1" this gives LogFolder/H1/<first six
            // characters of Date>/svc_import_H1_<Date>.txt; a Date shorter than six characters
            // makes Substring throw.
            string logFilePath = Path.Combine(LogFolder, logFile.Host, logFile.Date.Substring(0, 6), $"{logFile.Service.ToLower().Replace("service_", "svc_")}_{logFile.Host}_{logFile.Date}.txt");
            if (!File.Exists(logFilePath))
            {
                continue;
            }
            var traceResult = ReadAllLinesNonExclusive(logFilePath, processId);
            if (!string.IsNullOrEmpty(traceResult))
            {
                result.AppendLine(traceResult);
            }
        }
        return result.ToString();
    }

    /// <summary>
    /// Scrubs the tagged range of every matching log file in place; nothing is returned, and a
    /// blank or missing LogFolder or server folder ends the call silently.
    /// </summary>
    internal void TraceAndClearSensitive(string serverName, string serviceName, DateTime processDate, int processId)
    {
        if (string.IsNullOrWhiteSpace(LogFolder) || !Directory.Exists(LogFolder))
        {
            return;
        }
        string currentFolder = Path.Combine(LogFolder, serviceName);
        string fileSearchPattern = "*";
        currentFolder = Path.Combine(currentFolder, serverName);
        // For years after 2014 the search narrows to the yyyyMM subfolder and files ending in
        // yyyyMMdd.txt; otherwise every file under the server folder is processed.
        if (processDate.Year > 2014)
        {
            currentFolder = Path.Combine(currentFolder, processDate.ToString("yyyyMM"));
            fileSearchPattern = "*" + processDate.ToString("yyyyMMdd") + ".txt";
        }

        if (!Directory.Exists(currentFolder))
        {
            return;
        }
        var logFiles = Directory.GetFiles(currentFolder, fileSearchPattern, SearchOption.AllDirectories);
        string[] loglines = null;
        foreach (var logfile in logFiles)
        {
            // An empty .lck marker sits beside the log while it is read and rewritten, and is
            // deleted afterwards.
            if (!File.Exists(logfile + ".lck"))
            {
                using var fs = File.Create(logfile + ".lck");
            }
            loglines = File.ReadAllLines(logfile, System.Text.Encoding.GetEncoding("iso-8859-1"));
            int firstLine = -1;  // the first log lines match the current PID
            int lastLine = -1;

            for (int i = 0; i < loglines.Length; i++)
            {
                if (loglines[i].Contains("[PID=" + processId.ToString() + "]"))
                {
                    if (firstLine == -1)
                    {
                        firstLine = i;
                    }
                    else
                    {
                        lastLine = i;
                    }
                }
            }
            // No tagged line: the marker is removed and the file is left untouched.
            if (firstLine == -1)
            {
                File.Delete(logfile + ".lck");
                continue;
            }
            if (lastLine == -1)
            {
                lastLine = firstLine;
            }
            for (int i = firstLine - 1; i >= 0; --i)
            {
                firstLine = i;
                if (loglines[i].Contains("[PID=") || loglines[i].Contains("already being processed") ||
                    loglines[i].Contains("Checking first") || loglines[i].Contains("count:"))
                {
                    firstLine = i + 1;
                    break;
                }
            }
            for (int i = firstLine; i <= lastLine; i++)
            {
                // Only the first [*]...[*] pair is removed, markers included: "a[*]x[*]b" has
                // start 1 and end 5, so Remove(1, 7) leaves "ab". Without a closing marker the
                // line is cut at the opening one.
                int startFieldPos = loglines[i].IndexOf("[*]");
                int endFieldPos = -1;
                if (startFieldPos > -1)
                {
                    endFieldPos = loglines[i].IndexOf("[*]", startFieldPos + 2);
                    if (endFieldPos > -1)
                    {
                        loglines[i] = loglines[i].Remove(startFieldPos, endFieldPos - startFieldPos + 3);
                    }
                    else
                    {
                        loglines[i] = loglines[i].Remove(startFieldPos);
                    }
                }
            }

            // The whole file is rewritten, so lines outside the range are written back unchanged.
            File.WriteAllLines(logfile, loglines, System.Text.Encoding.GetEncoding("iso-8859-1"));
            File.Delete(logfile + ".lck");
        }
    }
    /// <summary>
    /// Collects every block of lines tagged with processId, each line prefixed with appdatestamp
    /// and a tab; returns an empty string when no line matches.
    /// </summary>
    private string ReadAllLinesNonExclusive(string logFilePath, int processId)
    {
        var appnames = logFilePath.Split('_');
        // The full path is split on '_': with more than three pieces the stamp is piece 2, '_',
        // piece 1, otherwise piece 1 alone.
        string appdatestamp = (appnames.Length > 3 ? logFilePath.Split('_')[2] + "_" + appnames[1] : appnames[1]);
        // Entries are lowercase because each line is lowercased before comparison.
        List<string> limitLineList = ["[pid=", "already being processed", "checking first", "count:", "parsing", "corrupted"];
        var finalresult = new System.Text.StringBuilder();

        var lineList = new List<string>();
        // FileShare.ReadWrite lets the file be read while another process still holds it open for
        // writing.
        using (var fs = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var sr = new StreamReader(fs, System.Text.Encoding.GetEncoding("iso-8859-1")))
        {
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                lineList.Add(line);
            }
        }
        string[] lines = lineList.ToArray();
        int firstLine = -1;  // the first log lines match the current PID
        int lastLine = -1;
        int linesAfterLastPID = 0;
        // A match resets the counter; 13 consecutive untagged lines after a match end the block.
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Contains("[PID=" + processId.ToString() + "]"))
            {
                linesAfterLastPID = 0;
                if (firstLine == -1)
                {
                    firstLine = i;
                }
                else
                {
                    lastLine = i;
                }
            }
            else if (firstLine > -1)
            {
                ++linesAfterLastPID;
                if (linesAfterLastPID == 13)
                {
                    break;
                }
            }
        }
        if (lastLine == -1)
        {
            lastLine = firstLine;
        }

        if (firstLine > -1)
        {
            // Only the first block gets this upward context; later blocks start at their first
            // tagged line.
            for (int i = firstLine - 1; i >= 0; --i)
            {
                firstLine = i;
                if (limitLineList.Any(p => lines[i].ToLower().Contains(p)))
                {
                    firstLine = i + 1;
                    break;
                }
            }
            for (int i = firstLine; i <= lastLine; i++)
            {
                finalresult.AppendLine(appdatestamp + "\t" + lines[i]);
            }
        }

        // Each further pass resumes after the previous stop point, so blocks separated by long
        // untagged gaps are still found; when the first pass found nothing, lastLine is -1 and
        // this loop is skipped.
        int nextStartLine = lastLine;
        while (nextStartLine != -1 && nextStartLine < (lines.Length - 1))
        {
            firstLine = -1;  // the first log lines match the current PID
            lastLine = -1;
            for (int i = nextStartLine + 1; i < lines.Length; i++)
            {
                // nextStartLine tracks the last index examined; a pass that reaches the end leaves
                // it at lines.Length - 1, which ends the loop.
                nextStartLine++;
                if (lines[i].Contains("[PID=" + processId.ToString() + "]"))
                {
                    linesAfterLastPID = 0;
                    if (firstLine == -1)
                    {
                        firstLine = i;
                    }
                    else
                    {
                        lastLine = i;
                    }
                }
                else if (firstLine > -1) 
                {
                    ++linesAfterLastPID;
                    if (linesAfterLastPID == 13)
                    {
                        break;
                    }
                }
            }

            if (lastLine == -1)
            {
                lastLine = firstLine;
            }
            if (firstLine > -1)
            {
                for (int i = firstLine; i <= lastLine; i++)
                {
                    finalresult.AppendLine(appdatestamp + "\t" + lines[i]);
                }
            }
        }

        return finalresult.ToString();
    }

    /// <summary>
    /// Identifies one log file for Trace; Date's first six characters name the month folder.
    /// </summary>
    internal class LogTraceFile
    {
        internal string Date { get; set; }
        internal string Host { get; set; }
        internal string Service { get; set; }
    }
}
