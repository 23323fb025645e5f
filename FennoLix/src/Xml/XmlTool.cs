using System.Xml;

namespace FennoLix.Xml
{
    public class XmlTool
    {
        /// <summary>
        /// The text of the first element of that name in the XML file; null when there is none.
        /// </summary>
        public static string getXmlNodeValue(string path, string name)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(path);
            XmlNodeList xmlnode = xmldoc.GetElementsByTagName(name);
            if (xmlnode.Count > 0)
            {
                return xmlnode[0].InnerText;
            }
            return null;
        }
    }
}
