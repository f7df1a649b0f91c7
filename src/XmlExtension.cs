/*
 * Extension helpers that read and write XmlDocument elements by local name through XPath, so
 * namespace prefixes are ignored. A bare name matches anywhere in the document. The getters return
 * an empty string when nothing matches, and the setters do nothing when nothing matches. Only sets
 * changes every match; the others act on the first match in document order.
 */
using System;
using System.Xml;

namespace EdTrainer
{

    internal static class XmlExtension
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Returns the text of the first element with this local name anywhere in the document, or
        /// an empty string.
        /// </summary>
        public static string getv(this XmlDocument x, string node)
        {
            if (x.SelectSingleNode("//*[local-name()='" + node + "']") == null)
            {
                return "";
            }
            return x.SelectSingleNode("//*[local-name()='" + node + "']").InnerText;
        }

        public static string getm(this XmlDocument x, string node)
        {
            string[] nodes = node.Split('/');
            string nodePath = "//*[local-name()='{0}']".FormatWith(nodes[0]);
            for (int i = 1; i < nodes.Length; i++)
            {
                nodePath = "{0}/*[local-name()='{1}']".FormatWith(nodePath, nodes[i]);
            }
            if (x.SelectSingleNode(nodePath) == null)
            {
                return "";
            }
            return x.SelectSingleNode(nodePath).InnerText;
        }
        /// <summary>
        /// The XmlNode indexer looks only at direct child elements and compares their qualified
        /// Name, so a prefixed child needs its prefix here.
        /// </summary>
        public static string getval(this XmlNode x, string node)
        {
            if (x[node]==null)
            {
                return "";
            }
            return x[node].InnerText;
        }
        public static XmlNodeList gets(this XmlDocument x, string node)
        {
            return x.SelectNodes("//*[local-name()='" + node + "']");
        }

        /// <summary>
        /// Handles paths of one or two segments only. Longer paths change nothing, and only the
        /// first match is updated.
        /// </summary>
        public static void set(this XmlDocument x, string node, string value)
        {
            string[] nodes = node.Split('/');
            if (nodes.Length == 1)
            {
                if (x.SelectSingleNode("//*[local-name()='" + node + "']") != null)
                {
                    x.SelectSingleNode("//*[local-name()='" + node + "']").InnerText = value;
                }
            }
            else if (nodes.Length == 2)
            {
                if (x.SelectSingleNode("//*[local-name()='" + nodes[0] + "']") != null)
                {
                    if (x.SelectSingleNode("//*[local-name()='" + nodes[0] + "']/*[local-name()='"+ nodes[1] + "']") != null)
                    {
                        x.SelectSingleNode("//*[local-name()='" + nodes[0] + "']/*[local-name()='" + nodes[1] + "']").InnerText = value;
                    }
                }
            }

        }
        /// <summary>
        /// Updates every matching element, re-running the query on each pass. Any exception is
        /// swallowed, leaving earlier matches already changed.
        /// </summary>
        public static void sets(this XmlDocument x, string node, string value)
        {
            try 
            {
                for (int i = 0, l = x.SelectNodes("//*[local-name()='" + node + "']").Count; i < l; i++)
                    x.SelectNodes("//*[local-name()='" + node + "']")[i].InnerText = value; 
            }
            catch (Exception) { }
        }
        /// <summary>
        /// An empty value removes the first matching element, along with its children. Any other
        /// value is written through set.
        /// </summary>
        public static void setrm(this XmlDocument x, string node, string value)
        {
            if (value == "")
            {
                XmlNode tempNode = x.SelectSingleNode("//*[local-name()='" + node + "']");
                if (tempNode != null)
                {
                    tempNode.ParentNode.RemoveChild(tempNode);
                }
            }
            else
            {
                x.set(node, value);
            }
        }

    }
}
