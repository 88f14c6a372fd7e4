/*
 * Small helpers used by the settings code: an append-only text log in the same AppData folder as
 * the cache, message boxes, a millisecond timestamp, JSON file writing and an OS version check.
 * Logging and JSON saving catch their own errors and report them instead of throwing.
 */
using LitJson;
using System;
using System.Windows;

namespace oblator.tools
{
    internal static class Utils
    {
        /// <summary>
        /// Same folder as GlobalSettings.LOCAL_APP_DATA_PATH; the log file is appended across runs
        /// until ResetLog deletes it.
        /// </summary>
        internal static readonly string LOG_PATH = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "qcdldplus", "qcdldlog.txt");

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="str"></param>
        /// <param name="e"></param>
        public static void WriteLog(string str, Exception e = null)
        {
            try
            {
                // Opening in append mode on each call adds whole lines and closes the file between
                // writes.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(LOG_PATH, true)) { //追加
                    sw.WriteLine(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ") + str);
                    if (e != null)
                    {
                        sw.WriteLine(e.Message + "\n" + e.StackTrace);
                    }
                }
            }catch(Exception ex)
            {
                // A failure to write the log goes to the console instead, so the caller does not
                // see the error.
                Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
            }
        }

        public static void ResetLog()
        {
            if (System.IO.File.Exists(LOG_PATH))
            {
                System.IO.File.Delete(LOG_PATH);
            }
        }

        public static string GetLogContent()
        {
            string str = string.Empty;
            // Empty if the log file does not exist, for example right after ResetLog.
            if (!System.IO.File.Exists(LOG_PATH))
            {
                return str;
            }
            using (var reader = new System.IO.StreamReader(LOG_PATH))
            {
                str = reader.ReadToEnd();
            }
            return str;
        }

        /// <summary>
        /// 显示错误信息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="title"></param>
        public static void ShowErrorMessageBox(string msg, string title = "错误")
        {
            MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        ///显示消息框
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="title"></param>
        public static void ShowMessageBox(string msg, string title = "提示", Action confirmCallback = null, Action cancelCallback = null)
        {
            MessageBoxResult result = MessageBox.Show(msg, title, MessageBoxButton.OKCancel, MessageBoxImage.Information);
            // Cancel, or a result of 0, runs cancelCallback; any other result runs
            // confirmCallback. Either callback may be null, in which case nothing runs.
            if (result == MessageBoxResult.Cancel || (int)result == 0)
            {
                if (cancelCallback != null) cancelCallback();
            }
            else
            {
                if (confirmCallback != null) confirmCallback();
            }
        }

        /// <summary>
        /// 获取当前时间戳
        /// </summary>
        /// <returns></returns>
        public static string GetDateTimeLongString()
        {
            // Milliseconds since the Unix epoch in UTC, as a decimal string. GetUinAccountList
            // parses it back with long.Parse to order accounts.
            var startTime = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            return ((long)(DateTimeOffset.UtcNow - startTime).TotalMilliseconds).ToString();
        }

        /// <summary>
        /// 保存JSON文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="jsonData"></param>
        public static bool SaveJsonFile(string fileName, JsonData jsonData)
        {
            try
            {
                // Serializes the whole tree and overwrites the file. Any exception is logged and
                // reported as false.
                string jsonText = JsonMapper.ToJson(jsonData);
                System.IO.File.WriteAllText(fileName, jsonText, System.Text.Encoding.UTF8);

            }catch(Exception e)
            {
                WriteLog("Error:" + e.Message + "\n" + e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查系统是否为win10及以后版本
        /// </summary>
        /// <returns></returns>
        public static bool CheckOSIsWin10Up()
        {
            // Checks only the major version. Environment.OSVersion can report an older version
            // when the application manifest does not declare support for newer Windows.
            if (Environment.OSVersion.Version.Major >= 10)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
