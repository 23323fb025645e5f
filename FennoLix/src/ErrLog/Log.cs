/*
 * Appends timestamped text entries to two log files under the application's base folder. Errors go
 * to log\<yyyyMMdd>\errLog\errLog.txt and URL/data pairs go to log\<yyyyMMdd>\data\data.txt, and
 * each folder is created on its first write.
 */
using System;
using System.IO;

namespace FennoLix.ErrLog
{
    public class Log
    {
        /// <summary>
        /// The date segment is fixed when the class is first used, so every entry of one run lands
        /// in that day's folder.
        /// </summary>
        private static String logUrl=AppDomain.CurrentDomain.BaseDirectory + "\\log\\" + DateTime.Now.ToString("yyyyMMdd") + "\\errLog\\";

        private static String dataUrl = AppDomain.CurrentDomain.BaseDirectory + "\\log\\" + DateTime.Now.ToString("yyyyMMdd") + "\\data\\";
        public static void log(String logInfo) {
            if (!Directory.Exists(logUrl))
            {
                Directory.CreateDirectory(logUrl);
            }
            File.AppendAllText(logUrl + "errLog.txt", "time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n" + logInfo + " \r\n\r\n");
        }
        public static void data(string url,String data)
        {
            if (!Directory.Exists(dataUrl))
            {
                Directory.CreateDirectory(dataUrl);
            }
            File.AppendAllText(dataUrl + "data.txt", "time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nurl:" + url + "\r\ndata:" + data + " \r\n\r\n");
        }
    }
}
