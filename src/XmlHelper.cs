/*
 * Reads one attribute of a child element under the root Profile element of an XML file. Any load
 * or lookup failure is logged and gives an empty string.
 */
using log4net;
using System;
using System.IO;
using System.Xml;


namespace TeachClient
{
    public class XmlHelper
    {
        private ILog log = LogHelper.GetLogger(typeof(XmlHelper));
     

        public string Read(string path, string node, string attribute)
        {

            try
            {
                XmlDocument doc = new XmlDocument();

                //通过创建XmlReaderSettings对象，读取时忽略注释节点

                XmlReaderSettings set = new XmlReaderSettings();

                set.IgnoreComments = true;

                using (XmlReader reader = XmlReader.Create(path, set))
                {
                    doc.Load(reader);
                }

                XmlNode xNode;

                XmlElement xElem;

                xNode = doc.SelectSingleNode("Profile");
                // node is an XPath relative to Profile; if either element is missing, the null
                // result throws here, and the catch turns that into an empty return.
                xElem = (XmlElement)xNode.SelectSingleNode(node);
                return xElem.GetAttribute(attribute);

            }
            catch (Exception ex)
            {
                log.Error("解析Profile_Pc512K.xml文件出错！", ex);
            }

            return "";
        }



    }
}
