/*
 * Holds app-wide settings and validates XML documents against XSD schemas. Config.init resets the
 * validation flag, loads a ModeID-to-Description table from xmldoc_description.xml and reads
 * certificate text from the Template folder. XsdSchemaValidator finds every element with local
 * name Object and takes the local name of its first child. It loads the XSD file of that name from
 * a folder and validates the child content against it. Messages and errors collect in static
 * fields through one event handler, so each call overwrites the previous call's results, and they
 * must be read before the next call.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Windows.Forms;

namespace EdTrainer
{
    public static class Config
    {
        public static bool ValidateMessage;

        public static string[] ExchType = { "19200", "19212", "524000", "92410", "19210", "19360", "19250", "19390", "19400", "19380", "19430" };
        public static string[] DocPresentsControl = { "03011", "03012", "04011" };
        /// <summary>
        /// Maps ModeID text to Description text. It stays null until init runs, so
        /// getXmlDocDescription throws NullReferenceException if called before init.
        /// </summary>
        private static Dictionary<string, string> xmldocDescriptions;

        public static string edwatcherPath = @"Z:\dev\03_docker\ed2watcher_eldavan\trainer_test\data\";
        public static string X509Certificate;
        /// <summary>
        /// Must run before getXmlDocDescription. XmlDocument.Load throws if the description file is
        /// missing, so init fails in that case.
        /// </summary>
        public static void init()
        {
            ValidateMessage = false;
            xmldocDescriptions = loadXmlDocDescriptions();
            X509Certificate = LoadX509Certificate();
        }
        /// <summary>
        /// Returns the whole file text, or an empty string when the file is absent, so a missing
        /// certificate never raises an exception here.
        /// </summary>
        private static string LoadX509Certificate()
        {
            string filename = Path.Combine(Application.StartupPath, "Template", "X509Certificate.txt");
            if (File.Exists(filename))
            {
                return File.ReadAllText(filename);
            }
            else
            {
                return "";
            }
        }
        private static Dictionary<string, string> loadXmlDocDescriptions()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(Path.Combine(Application.StartupPath, "xmldoc_description.xml"));
            // ChildNodes[1] is the second top-level node, which is the root element when an XML
            // declaration comes first. Each of its children needs ModeID and Description elements,
            // or the indexer returns null and InnerText throws. When a ModeID repeats, the later
            // entry wins.
            foreach (XmlNode node in xmlDoc.ChildNodes[1])
            {
                result[node["ModeID"].InnerText] = node["Description"].InnerText;
            }
            return result;
        }
        public static string getXmlDocDescription(string docID)
        {
            string value;
            // TryGetValue leaves value null for an unknown docID, which selects the fixed fallback
            // text below.
            xmldocDescriptions.TryGetValue(docID, out value);
            if (value == null)
                value = "нет описания";
            return value;
        }
    }
    public static class XsdSchemaValidator
    {
        /// <summary>
        /// Accumulates messages during one validate call and is reset at the start of each
        /// overload.
        /// </summary>
        public static string validationResult;
        /// <summary>
        /// Shared list that only the XmlDocument overload clears, so the file overload's early
        /// returns leave the previous call's errors in place.
        /// </summary>
        public static List<ValidationError> validationErrors = new List<ValidationError>();
        public class ValidationError
        {
            public ValidationError(string description, string uri, string nodeName, int line, int pos)
            {
                this.description = description;
                this.uri = uri;
                this.nodeName = nodeName;
                this.line = line;
                this.pos = pos;
            }
            public string description;
            public string uri;
            public string nodeName;
            public int line;
            public int pos;
        }
        /// <summary>
        /// A missing file returns false with an empty validationResult. A load failure puts the
        /// exception message in validationResult.
        /// </summary>
        public static bool validate(string filename, string xsdPath, bool firstError = true)
        {
            validationResult = string.Empty;
            if (!File.Exists(filename))
            {
                return false;
            }
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(filename);
            }
            catch (Exception ex)
            {
                validationResult = ex.Message;
                return false;
            }
            return validate(xmlDoc, xsdPath, firstError);
        }

        public static bool validate(XmlDocument xmldoc, string xsdPath, bool firstError = true)
        {
            validationResult = string.Empty;
            validationErrors.Clear();

            // Validation runs only when a SoftVersion element exists with non-empty text. Its
            // value appears only in the missing-folder message.
            XmlNode softKind = xmldoc.SelectSingleNode("//*[local-name()='SoftVersion']");
            string mode = (softKind == null) ? "" : softKind.InnerText;
            if (mode != "")
            {
                if (Directory.Exists(xsdPath))
                {
                    ValidationEventHandler eventHandler = new ValidationEventHandler(xmlValidationEventHandler);
                    foreach (XmlNode node in xmldoc.SelectNodes("//*[local-name()='Object']"))
                    {
                        // The first child's prefix is stripped to pick the schema. For example,
                        // "ns:Doc" gives "Doc" and the file xsdPath\Doc.xsd. A name starting with
                        // a colon has IndexOf 0 and stays unchanged.
                        string nodeName = node.FirstChild.Name;
                        if (nodeName.IndexOf(":") > 0)
                        {
                            nodeName = nodeName.Substring(nodeName.IndexOf(":") + 1);
                        }
                        if (File.Exists(Path.Combine(xsdPath, nodeName + ".xsd")))
                        {

                            XmlSchema xsd;
                            // The schema is read again for each Object element, and the reader is
                            // disposed once the schema is parsed.
                            using (XmlTextReader xsdReader = new XmlTextReader(Path.Combine(xsdPath, nodeName + ".xsd")))
                            {
                                xsd = XmlSchema.Read(xsdReader, null);
                            }
                            XmlDocument xml = new XmlDocument();
                            xml.Schemas.Add(xsd);
                            // The Object's inner XML is parsed as a standalone document so that
                            // the schema applies at its root element.
                            xml.LoadXml(node.InnerXml);
                            xml.Validate(eventHandler);
                            // With firstError set, validation stops after the first Object that
                            // produces any error or warning. Otherwise it continues and collects
                            // errors from every Object.
                            if ((validationErrors.Count > 0) && firstError)
                                return false;
                        }
                        else
                        {
                            // A missing schema for any Object stops validation at once, even with
                            // firstError off.
                            validationResult = string.Format("XSD schema for {0} not found", nodeName);
                            return false;
                        }

                    }
                    // Returns true only when no error or warning was collected across all Object
                    // elements.
                    return validationErrors.Count <= 0;
                }
                else
                {
                    validationResult = string.Format("XSD path for {0} not found", mode);
                }
            }
            else
            {
                validationResult = string.Format("SoftKind not found");
            }
            return false;
        }
        /// <summary>
        /// Receives both errors and warnings, and every event is added to validationErrors, so
        /// warnings also make validate return false.
        /// </summary>
        private static void xmlValidationEventHandler(object sender, ValidationEventArgs args)
        {
            string message = args.Message;
            string path = string.Empty;
            if (args.Severity == XmlSeverityType.Error ||
                args.Severity == XmlSeverityType.Warning)
            {
                path = buildQualifiedElementName(args.Exception as XmlSchemaValidationException);
            }

            validationResult += args.Message;
            validationResult += (path == string.Empty) ? "" : " Node: " + path;
            validationResult += "\r\n";
            // Takes the text after the last backslash. "Doc\Item\Code" gives "Code", and a path
            // with no backslash is kept whole because LastIndexOf returns -1.
            var uri = path.Substring(path.LastIndexOf("\\") + 1);
            validationErrors.Add(
                new ValidationError(
                    message,
                    path,
                    uri,
                    args.Exception.LineNumber,
                    args.Exception.LinePosition));
        }
        /// <summary>
        /// Walks up from the failing node and skips the topmost ancestor, the one with no parent.
        /// The names are then joined root-first with backslashes. For example, element Code under
        /// Item under Doc gives "Doc\Item\Code".
        /// </summary>
        private static string buildQualifiedElementName(XmlSchemaValidationException exception)
        {
            List<String> names = new List<String>();
            XmlNode node = exception.SourceObject as XmlNode;
            names.Add(node.Name);
            while (node.ParentNode != null)
            {
                node = node.ParentNode;
                if (node.ParentNode != null)
                {
                    names.Add(node.Name);
                }
            }
            names.Reverse();
            return string.Join("\\", names.ToArray());
        }
    }
}
