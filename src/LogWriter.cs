/*
 * Appends one timestamped line per call, fields joined by " | ", to App_Data/<category>.log,
 * creating the folder when needed.
 */
using System;
using System.IO;
using System.Web;

namespace FT
{
    /// <summary>Appends dated lines to App_Data/&lt;category&gt;.log in the site's root.</summary>
    public static class LogWriter
    {
        private static readonly object objLock = new object();

        public static void WriteLog(string pageName, string methodName, string message, string category)
        {
            string strDir = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + pageName + " | " + methodName + " | " + message + Environment.NewLine;
            // The line is built outside the lock; directory creation and the append share one
            // static lock, so concurrent calls in this AppDomain never interleave lines.
            lock (objLock)
            {
                Directory.CreateDirectory(strDir);
                File.AppendAllText(Path.Combine(strDir, category + ".log"), strLine);
            }
        }
    }
}
