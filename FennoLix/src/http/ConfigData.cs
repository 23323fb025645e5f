/*
 * Supplies application settings and branding read from files in the application's base folder. The
 * icon and logo are read and decoded again on every property access, while the four title strings
 * are decoded once when the class is initialized. Service addresses and the version come from
 * config.xml when that file exists and holds the requested element; otherwise they come from the
 * appSettings section of the application configuration.
 */
using System;
using System.Configuration;
using System.Windows.Media.Imaging;
using FennoLix.Xml;
using System.Xml;
using System.IO;

namespace FennoLix.http
{
    public class ConfigData
    {
        public static BitmapImage getIcon
        {
            get
            {
                return Common.Base64StringToImage(XmlTool.getXmlNodeValue(AppDomain.CurrentDomain.BaseDirectory + "resources", "Icon"));
            }
        }
        public static System.Windows.Media.ImageSource getLogo
        {
            get
            {
                return Common.Base64StringToImageSource(XmlTool.getXmlNodeValue(AppDomain.CurrentDomain.BaseDirectory + "resources", "Logo"));
            }
        }
        /// <summary>
        /// These fields read the resources file once, when the class is first used, so later
        /// changes to that file are not seen during the same run.
        /// </summary>
        public static string getBiddingTitle = Common.Base64StringToStr(XmlTool.getXmlNodeValue(AppDomain.CurrentDomain.BaseDirectory + "resources", "BiddingTitle"));
        public static string getTenderTitle = Common.Base64StringToStr(XmlTool.getXmlNodeValue(AppDomain.CurrentDomain.BaseDirectory + "resources", "TenderTitle"));
        public static string getTempTitle = Common.Base64StringToStr(XmlTool.getXmlNodeValue(AppDomain.CurrentDomain.BaseDirectory + "resources", "TempTitle"));
        public static string getEnvironTitle = Common.Base64StringToStr(XmlTool.getXmlNodeValue(AppDomain.CurrentDomain.BaseDirectory + "resources", "TempEnviron"));
        public static string getServiceUrl()
        {
            // A config.xml next to the program takes priority over appSettings. The first
            // ServiceUrl element found anywhere in it is returned exactly as written, with no
            // trailing slash trimmed.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\config.xml")) //如果配置文件存在
            {
                XmlDocument xmldoc  = new XmlDocument();
                xmldoc.Load(AppDomain.CurrentDomain.BaseDirectory + "\\config.xml");
                XmlNodeList xmlnode = xmldoc.SelectNodes("//ServiceUrl");
                if (xmlnode.Count > 0)
                {
                    return xmlnode[0].InnerText;
                }
            }
            // Returns null when the key is absent or empty. One trailing slash is removed, so
            // "abc/" becomes "abc" and "abc//" becomes "abc/".
            string url = ConfigurationSettings.AppSettings["ServiceUrl"];
            if (String.IsNullOrEmpty(url))
            {
                return null;
            }
            else
            {
                if (url.Substring(url.Length - 1, 1) == "/")
                {
                    return url.Substring(0, url.Length - 1);
                }
                return url;
            }
        }
        /// <summary>
        /// Same lookup as getServiceUrl() but for any element or key name passed in type, which is
        /// placed directly into the XPath //type.
        /// </summary>
        public static string getServiceUrl(string type)
        {
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\config.xml")) //如果配置文件存在
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(AppDomain.CurrentDomain.BaseDirectory + "\\config.xml");
                XmlNodeList xmlnode = xmldoc.SelectNodes("//" + type);
                if (xmlnode.Count > 0)
                {
                    return xmlnode[0].InnerText;
                }
            }
            string url = ConfigurationSettings.AppSettings[type];
            if (String.IsNullOrEmpty(url))
            {
                return null;
            }
            else
            {
                if (url.Substring(url.Length - 1, 1) == "/")
                {
                    return url.Substring(0, url.Length - 1);
                }
                return url;
            }
        }
        public static string getVersion()
        {
            // The appSettings value is read first and then replaced by the first Version element
            // in config.xml when one exists. Unlike the service URLs, no slash is trimmed, and a
            // missing value stays null.
            String version = ConfigurationSettings.AppSettings["Version"];
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\config.xml")) //如果配置文件存在
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(AppDomain.CurrentDomain.BaseDirectory + "\\config.xml");
                XmlNodeList xmlnode = xmldoc.SelectNodes("//Version");
                if (xmlnode.Count > 0)
                {
                    version = xmlnode[0].InnerText;
                }
            }
            return version;
        }
        public static string getFixedPwd = "<FIXED_PASSWORD>";
    }
}
