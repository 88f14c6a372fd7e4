/*
 * Keeps a plain-text log under the roaming application data folder and offers a millisecond
 * timestamp and a JSON file writer that logs its failures. WriteLog appends one timestamped line
 * per call, plus the exception's message and stack trace when one is given; ResetLog deletes the
 * file, after which GetLogContent returns an empty string.
 */
using LitJson;
using System;
using System.Text;
using System.Windows;

namespace AppLauncher
{
    static class Utils
    {
        internal static readonly string LOG_PATH = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "oblator", "launcherlog.txt");
        public static void WriteLog(string str, Exception e = null)
        {
            try
            {
                // Append mode creates the file if needed, but if the oblator folder does not exist
                // the constructor throws and the catch below handles it.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(LOG_PATH, true))
                {
                    file.WriteLine(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ") + str);
                    if(e!=null)
                        file.WriteLine(e.Message + "\n" + e.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
            }
        }

        public static void ResetLog()
        {
            if(System.IO.File.Exists(LOG_PATH))
                System.IO.File.Delete(LOG_PATH);
        }

        public static string GetLogContent()
        {
            string retVal = string.Empty;
            if (!System.IO.File.Exists(LOG_PATH))
                return retVal;
            using (System.IO.StreamReader file = new System.IO.StreamReader(LOG_PATH))
            {
                retVal = file.ReadToEnd();
            }
            return retVal;
        }

        public static string GetDateTimeLongString()
        {
            var dtFrom = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            // The cast truncates the fraction, so 2.9 milliseconds after the epoch gives "2".
            var milliseconds = (long)(DateTimeOffset.UtcNow - dtFrom).TotalMilliseconds;
            return milliseconds.ToString();
        }

        public static bool SaveJsonFile(string fileName, JsonData jsonData)
        {
            try
            {
                var content = JsonMapper.ToJson(jsonData);
                // Encoding.UTF8 writes a byte order mark before the JSON text.
                System.IO.File.WriteAllText(fileName, content, Encoding.UTF8);
            }
            catch (Exception e)
            {
                WriteLog("Error:" + e.Message + "\n" + e.StackTrace);
                // A failure in serializing or in writing gives false; the error is logged, not
                // thrown.
                return false;
            }
            return true;
        }
    }
}
