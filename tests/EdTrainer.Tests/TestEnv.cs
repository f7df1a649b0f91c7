/*
 * Builds an isolated environment for the tests. It deletes the database, settings and reference
 * files next to the test program, then creates a unique temporary in/out folder pair for one user.
 * Settings and Const are edited in memory, and Start writes both to disk before constructing the
 * form. Drop wraps a body in a SOAP envelope and writes it to the incoming folder, while Out,
 * OutTypes, Query and Status read the replies and ED_PROCEDURES. Parallel test runs are disabled
 * because every instance shares the same files under the startup path.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EdTrainer.Tests
{
    /// <summary>
    /// Чистое окружение рядом с тестовой программой: база, настройки и справочники создаются заново,
    /// у пользователя свои папки входящих и исходящих.
    /// </summary>
    class TestEnv
    {
        /// <summary>
        /// Sent as SoftVersion in every envelope Drop builds.
        /// </summary>
        public const string Version = "5.9.1/3.3.8";
        public readonly string InFolder;
        public readonly string OutFolder;
        /// <summary>
        /// Both point at the startup path, so their files are the ones the constructor deletes and
        /// Start rewrites.
        /// </summary>
        public readonly GlobalSettings Settings = new GlobalSettings(Application.StartupPath);
        public readonly GlobalConstant Const = new GlobalConstant(Application.StartupPath);

        public TestEnv()
        {
            string start = Application.StartupPath;
            // File.Delete does not throw for a missing file, so no existence check is needed;
            // Directory.Delete does throw on an absent directory, hence the check on Messages.
            foreach (string name in new[] { "ED_DATA.db", "settings.xml", "app_const.xml" })
            {
                File.Delete(Path.Combine(start, name));
            }
            if (Directory.Exists(Path.Combine(start, "Messages")))
            {
                Directory.Delete(Path.Combine(start, "Messages"), true);
            }
            // A new GUID per instance keeps each test's folders apart; nothing here removes them
            // afterwards.
            string root = Path.Combine(Path.GetTempPath(), "edtrainer-" + Guid.NewGuid().ToString("N"));
            InFolder = Path.Combine(root, "in");
            OutFolder = Path.Combine(root, "out");
            Directory.CreateDirectory(InFolder);
            Directory.CreateDirectory(OutFolder);
            Settings.receivePeriod = 1;
            Settings.timePeriod1 = Settings.timePeriod2 = Settings.timePeriod3 = Settings.timePeriod4 = 0;
            // Folder paths get a trailing slash; the user name and ID match the end of the sender
            // address and the ParticipantID that Drop writes into each envelope.
            Settings.m_alUsers.Add(new ed2user("ivanov", "ID001", true, InFolder + "/", OutFolder + "/"));
            // These scripts start switched off, so each test turns on only what it exercises.
            Script("SC_ZAPDOC", false);
            Script("SC_NOTREG", false);
            Script("SC_NOTVIP", false);
            Script("SC_ENDOFORM", false);
            // Loaded after app_const.xml was deleted above, so rules a test adds are appended to
            // whatever this load yields without that file.
            Const.LoadDataFromFile();
        }

        /// <summary>
        /// Sets the flag in each of the declaration, transit and preliminary-information script
        /// collections that holds this name and skips the others, so a name none of them knows
        /// changes nothing; it only reaches disk through a later Start.
        /// </summary>
        public void Script(string name, bool active)
        {
            foreach (var scripts in new[] { Settings.ScriptsDT, Settings.ScriptsTranzD, Settings.ScriptsPI })
            {
                if (scripts[name] != null)
                {
                    ((ed2ScriptElement)scripts[name]).isActive = active;
                }
            }
        }

        /// <summary>
        /// Сохраняет настройки и справочники и запускает главное окно
        /// </summary>
        public frmMain Start()
        {
            Settings.SaveSettings();
            Const.SaveDataToFile();
            return new frmMain();
        }

        /// <summary>
        /// Each call gets its own EnvelopeID and file name type_GUID.xml. A null processId omits
        /// hdr:ProccessID, and initialEnvelopeId defaults to an empty element. The body is inserted
        /// unescaped, so it may use any prefix declared on the envelope.
        /// </summary>
        public void Drop(string type, string processId, string body, string initialEnvelopeId = "")
        {
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<m1:Envelope xmlns:m1=\"http://www.w3.org/2001/06/soap-envelope\" xmlns:m4=\"http://www.w3.org/2000/09/xmldsig#\"" +
                " xmlns:roi=\"urn:customs.ru:Envelope:RoutingInf:1.0\" xmlns:hdr=\"urn:customs.ru:Envelope:EDHeader:2.0\"" +
                " xmlns:cat_ru=\"urn:customs.ru:CommonAggregateTypes\" xmlns:catESAD_cu=\"urn:customs.ru:CUESADCommonAggregateTypesCust\"" +
                " xmlns:edcont=\"urn:customs.ru:Information:ExchangeDocuments:ED_Container\" xmlns:esadout=\"urn:customs.ru:Information:CustomsDocuments:ESADout_CU\"" +
                " xmlns:invnt=\"urn:customs.ru:Information:ExchangeDocuments:Inventory\">" +
                "<m1:Header><roi:RoutingInf><roi:EnvelopeID>" + Guid.NewGuid() + "</roi:EnvelopeID><roi:InitialEnvelopeID>" + initialEnvelopeId + "</roi:InitialEnvelopeID>" +
                "<roi:SenderInformation>smtp://eps.customs.ru/ivanov</roi:SenderInformation></roi:RoutingInf>" +
                "<hdr:EDHeader><hdr:MessageType>" + type + "</hdr:MessageType>" + (processId == null ? "" : "<hdr:ProccessID>" + processId + "</hdr:ProccessID>") +
                "<hdr:ParticipantID>ID001</hdr:ParticipantID><hdr:CustomsCode>10000000</hdr:CustomsCode><hdr:ExchType>19200</hdr:ExchType>" +
                "<hdr:SoftVersion>" + Version + "</hdr:SoftVersion></hdr:EDHeader></m1:Header>" +
                "<m1:Body><m4:Signature><m4:Object>" + body + "</m4:Object></m4:Signature></m1:Body></m1:Envelope>";
            File.WriteAllText(Path.Combine(InFolder, type + "_" + Guid.NewGuid().ToString("N") + ".xml"), xml);
        }

        /// <summary>
        /// Открытие процедуры (ED.11001): возвращает ProcedureID из ED.11002
        /// </summary>
        public string OpenProcedure(frmMain form)
        {
            // Out asserts a single ED.11002 file, so calling this twice in one environment would
            // fail on the second call.
            Drop("ED.11001", null, "<Request><cat_ru:DocumentID>" + Guid.NewGuid() + "</cat_ru:DocumentID><cat_ru:OrganizationName>ООО Ромашка</cat_ru:OrganizationName></Request>");
            form.ProcessMessages();
            return Out("ED.11002").GetElementsByTagName("ProcedureID")[0].InnerText;
        }

        /// <summary>
        /// rate fills ContractCurrencyRate and presented is appended after the two default
        /// presented documents, so tests can vary the declaration without rebuilding the container.
        /// </summary>
        public static string Declaration(string rate = "92.5", string presented = "")
        {
            return "<edcont:ED_Container><cat_ru:DocumentID>CONT-1</cat_ru:DocumentID><edcont:ContainerDoc><edcont:DocBody><m4:Signature><m4:Object>" +
                "<esadout:ESADout_CU><cat_ru:DocumentID>DT-1</cat_ru:DocumentID>" +
                "<esadout:ESADout_CUDeclarant><cat_ru:OrganizationName>ООО Ромашка</cat_ru:OrganizationName></esadout:ESADout_CUDeclarant>" +
                "<esadout:ESADout_CUGoodsShipment><esadout:ContractCurrencyCode>USD</esadout:ContractCurrencyCode><esadout:ContractCurrencyRate>" + rate + "</esadout:ContractCurrencyRate>" +
                "<esadout:ESADout_CUGoodsLocation><esadout:CustomsOffice>10000010</esadout:CustomsOffice></esadout:ESADout_CUGoodsLocation>" +
                "<esadout:ESADout_CUGoods><catESAD_cu:GoodsNumeric>1</catESAD_cu:GoodsNumeric>" +
                PresentedDocument("Контракт", "К-1", "03011") + PresentedDocument("Инвойс", "И-7", "04021") + presented +
                "</esadout:ESADout_CUGoods></esadout:ESADout_CUGoodsShipment>" +
                "<esadout:SigningDetails><cat_ru:PersonSurname>Иванов</cat_ru:PersonSurname><cat_ru:PersonName>Иван</cat_ru:PersonName></esadout:SigningDetails>" +
                "</esadout:ESADout_CU></m4:Object></m4:Signature></edcont:DocBody></edcont:ContainerDoc></edcont:ED_Container>";
        }

        public static string PresentedDocument(string name, string number, string mode, string kind = "1")
        {
            return "<esadout:ESADout_CUPresentedDocument><cat_ru:PrDocumentName>" + name + "</cat_ru:PrDocumentName><cat_ru:PrDocumentNumber>" + number +
                "</cat_ru:PrDocumentNumber><cat_ru:PrDocumentDate>2026-01-10</cat_ru:PrDocumentDate><catESAD_cu:PresentedDocumentModeCode>" + mode +
                "</catESAD_cu:PresentedDocumentModeCode><catESAD_cu:DocPresentKindCode>" + kind + "</catESAD_cu:DocPresentKindCode></esadout:ESADout_CUPresentedDocument>";
        }

        public string[] OutTypes()
        {
            // The type is the file name up to its last underscore, so CMN.12002_ab.xml gives
            // CMN.12002; duplicates are kept, which lets tests count replies of one type.
            return Directory.GetFiles(OutFolder).Select(f => Path.GetFileName(f).Substring(0, Path.GetFileName(f).LastIndexOf('_'))).OrderBy(t => t).ToArray();
        }

        /// <summary>
        /// Единственный ответ данного типа в папке исходящих
        /// </summary>
        public XmlDocument Out(string type)
        {
            // Assert.Single fails the test when there is no reply of this type or more than one.
            string file = Assert.Single(Directory.GetFiles(OutFolder, type + "_*.xml"));
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        public static DataTable Query(string sql)
        {
            // Opens a new connection on the database file next to the program for each call.
            using (var con = new SQLiteConnection("Data Source=" + Path.Combine(Application.StartupPath, "ED_DATA.db")))
            using (var adapter = new SQLiteDataAdapter(sql, con))
            {
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public static string Status()
        {
            // Reads only the first row and throws when ED_PROCEDURES is empty, so it suits tests
            // with a single procedure.
            return Query("SELECT PROC_STATUS FROM ED_PROCEDURES").Rows[0][0].ToString();
        }
    }
}
