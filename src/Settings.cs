/*
 * Loads a lookup from mode IDs to descriptions out of an XML file next to the executable and
 * answers lookups, returning a fixed fallback string for unknown IDs. init must run before
 * getXmlDocDescription, because the map stays null until it does. It also resets the
 * ValidateMessage flag.
 */
namespace EdTrainer
{
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;

    public static class Settings
    {
        private static Dictionary<string, string> xmldocDescriptions;
        public static bool ValidateMessage;

        // Methods
        public static void init()
        {
            ValidateMessage = false;
            xmldocDescriptions = loadXmlDocDescriptions();
        }

        private static Dictionary<string, string> loadXmlDocDescriptions()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            XmlDocument document = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities while
            // reading the file.
            document.XmlResolver = null;
            document.Load(Path.Combine(Application.StartupPath, "xmldoc_description.xml"));
            // Takes the second top-level node as the root, which expects one node, such as an XML
            // declaration, before it. Each child needs ModeID and Description elements. A repeated
            // ModeID keeps the last description.
            foreach (XmlNode node in document.ChildNodes[1])
            {
                dictionary[node["ModeID"].InnerText] = node["Description"].InnerText;
            }
            return dictionary;
        }

        public static string getXmlDocDescription(string docID)
        {
            string str;
            // An absent ID leaves str null, which triggers the fallback.
            xmldocDescriptions.TryGetValue(docID, out str);
            if (str == null)
            {
                str = "нет описания";
            }
            return str;
        }

        // Fields
        public static string[] ExchType = new string[] { "19200", "19212", "524000" };
    }
}
