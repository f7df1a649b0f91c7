/*
 * Extends XmlDocument to read and write element text by local name at any depth, ignoring
 * namespace prefixes. The setters swallow every exception, so a missing node or an invalid name
 * leaves the document unchanged without notice.
 */
namespace EdTrainer.Utils
{
    using System;
    using System.Xml;

    internal class ExXmlDocument : XmlDocument
    {
        public string getFirstVal(string nodeName)
        {
            // The name is pasted into the XPath, so an apostrophe in it breaks the expression. A
            // missing node yields an empty string.
            XmlNode node = base.SelectSingleNode("//*[local-name()='" + nodeName + "']");
            if (node != null)
            {
                return node.InnerText;
            }
            return "";
        }

        public void setAllVal(string nodeName, string value)
        {
            try
            {
                int count = base.SelectNodes("//*[local-name()='" + nodeName + "']").Count;
                for (int i = 0; i < count; i++)
                {
                    base.SelectNodes("//*[local-name()='" + nodeName + "']")[i].InnerText = value;
                }
            }
            catch (Exception)
            {
            }
        }
        public void setFirstVal(string nodeName, string value)
        {
            try
            {
                // With no match, SelectSingleNode returns null, and the resulting exception is
                // caught and ignored.
                base.SelectSingleNode("//*[local-name()='" + nodeName + "']").InnerText = value;
            }
            catch (Exception)
            {
            }
        }
    }
}
