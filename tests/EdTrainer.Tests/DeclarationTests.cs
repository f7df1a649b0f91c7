/*
 * xUnit tests that drive the trainer through declaration processing: each builds a fresh TestEnv,
 * changes its settings, scripts or rule lists, then drops incoming messages into the input folder,
 * calls ProcessMessages and checks the outgoing files, the procedure status and the database
 * tables. Most tests open a procedure first and send the declaration (CMN.11023) under its ID, and
 * in several a second ProcessMessages call with no new input carries the procedure past
 * registration. The last tests call Message and Database directly to check decimal parsing, schema
 * validation and database queries.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace EdTrainer.Tests
{
    public class DeclarationTests
    {
        /// <summary>
        /// With only the end-of-processing script enabled, the first pass registers the declaration
        /// and the second pass, with no new input, releases it and finishes processing.
        /// </summary>
        [Fact]
        public void DeclarationIsRegisteredAndReleased()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_ENDOFORM", true);
            using (frmMain form = env.Start())
            {
                string processId = env.OpenProcedure(form);
                env.Drop("CMN.11023", processId, TestEnv.Declaration());
                form.ProcessMessages();

                // OutTypes lists types in alphabetical order, not in the order they were sent; the
                // ED_MESSAGES query below shows the real order.
                Assert.Equal(new[] { "CMN.00002", "CMN.11001", "ED.11002", "ED.11006" }, env.OutTypes());
                Assert.Equal("0000001", env.Out("CMN.11001").GetElementsByTagName("GTDNumber")[0].InnerText);
                Assert.Equal("Зарегистрирована", TestEnv.Status());
                DataTable proc = TestEnv.Query("SELECT PROC_PROCEDUREID, PROC_CURR_DT_DOCID, PROC_FILL_PERSON, PROC_TYPE FROM ED_PROCEDURES");
                // The trailing space in the filler's name is part of the expected value.
                Assert.Equal(new object[] { processId, "DT-1", "Иванов Иван ", "Декларация на товары (ДТ)" }, proc.Rows[0].ItemArray);

                // No new file is dropped here, so the release (CMN.11033+) and CMN.11314 come from
                // the state left by the first pass.
                form.ProcessMessages();
                Assert.Equal(new[] { "CMN.00002", "CMN.11001", "CMN.11033+", "CMN.11314", "ED.11002", "ED.11006" }, env.OutTypes());
                Assert.Equal("Оформление завершено", TestEnv.Status());
                DataTable messages = TestEnv.Query("SELECT MSG_TYPE, MSG_TOCUSTDIRECTION FROM ED_MESSAGES ORDER BY ID");
                // Direction 1 marks the messages dropped into the trainer (ED.11001, CMN.11023)
                // and 0 the ones it sent, listed by insertion ID.
                Assert.Equal(new[] { "ED.11001:1", "ED.11002:0", "CMN.11023:1", "CMN.00002:0", "ED.11006:0", "CMN.11001:0", "CMN.11033+:0", "CMN.11314:0" },
                             messages.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]).ToArray());
                Assert.Equal(1, form.dgvProcedures.Rows.Count);
            }
        }
    
        /// <summary>
        /// Every DT script is switched on, and then the four scripts that the other tests show
        /// producing a protocol, a registration refusal, a document request or a release refusal
        /// are switched off, so the declaration runs to the end and each remaining script sends its
        /// message.
        /// </summary>
        [Fact]
        public void ScriptsSendTheirMessages()
        {
            TestEnv env = new TestEnv();
            for (int i = 0; i < env.Settings.ScriptsDT.Count; i++)
            {
                ((ed2ScriptElement)env.Settings.ScriptsDT[i]).isActive = true;
            }
            env.Script("SC_PROTOKOL", false);
            env.Script("SC_NOTREG", false);
            env.Script("SC_ZAPDOC", false);
            env.Script("SC_NOTVIP", false);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.11023", env.OpenProcedure(form), TestEnv.Declaration());
                form.ProcessMessages();
                form.ProcessMessages();

                Assert.Equal(new[] { "CMN.00002", "CMN.11001", "CMN.11005", "CMN.11031", "CMN.11033+", "CMN.11066", "CMN.11067", "CMN.11073", "CMN.11095",
                                     "CMN.11161", "CMN.11208", "CMN.11252", "CMN.11255", "CMN.11266", "CMN.11308", "CMN.11310", "CMN.11314", "CMN.11414",
                                     "CMN.11415", "ED.11002", "ED.11006", "ED.11011" }, env.OutTypes());
                // The DocCode is looked up in its own namespace, since GetElementsByTagName with a
                // namespace matches only elements of that namespace.
                Assert.Equal("03011", env.Out("ED.11011").GetElementsByTagName("DocCode", "urn:customs.ru:Information:ExchangeDocuments:PresentedInfoList")[0].InnerText);
                Assert.Equal("Оформление завершено", TestEnv.Status());
            }
        }

        [Fact]
        public void RequestedDocumentsAreRecordedAndAnswered()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_ZAPDOC", true);
            // With the request percentage at 100 the test expects two request positions, both
            // stored in ED_REQUESTDOC and counted in PROC_REQUESTDOC_CNT.
            env.Settings.reqDocPercent = 100;
            using (frmMain form = env.Start())
            {
                string processId = env.OpenProcedure(form);
                env.Drop("CMN.11023", processId, TestEnv.Declaration());
                form.ProcessMessages();
                form.ProcessMessages();

                XmlNodeList positions = env.Out("ED.11003").GetElementsByTagName("RequestPositionID", "urn:customs.ru:Information:ExchangeDocuments:RequestInventoryDocs");
                Assert.Equal(2, positions.Count);
                Assert.Equal("Запрошены документы", TestEnv.Status());
                DataTable docs = TestEnv.Query("SELECT ED_RQ_DOCID, ED_RQ_DOCNAME, ED_RQ_DOCCODE FROM ED_REQUESTDOC ORDER BY ID");
                Assert.Equal(new object[] { positions[0].InnerText, "Контракт", "03011" }, docs.Rows[0].ItemArray);
                Assert.Equal("2", TestEnv.Query("SELECT PROC_REQUESTDOC_CNT FROM ED_PROCEDURES").Rows[0][0].ToString());

                // Answering only the first position is expected to bring a CMN.11004 receipt
                // quoting that position, while the release is held back because one position is
                // still open.
                env.Drop("ED.11004", processId, "<Doc><cat_ru:DocumentID>SCAN-1</cat_ru:DocumentID><RequestPositionID>" + positions[0].InnerText + "</RequestPositionID></Doc>");
                form.ProcessMessages();
                Assert.DoesNotContain("CMN.11033+", env.OutTypes());
                Assert.Equal(positions[0].InnerText, env.Out("CMN.11004").GetElementsByTagName("RefDocumentID", "urn:customs.ru:CommonAggregateTypes")[0].InnerText);

                env.Drop("ED.11004", processId, "<Doc><cat_ru:DocumentID>SCAN-2</cat_ru:DocumentID><RequestPositionID>" + positions[1].InnerText + "</RequestPositionID></Doc>");
                form.ProcessMessages();
                // After the second answer both positions are marked received and the release is
                // sent.
                Assert.Equal(2, env.OutTypes().Count(t => t == "CMN.11004"));
                Assert.Contains("CMN.11033+", env.OutTypes());
                Assert.Equal("0", TestEnv.Query("SELECT COUNT(*) FROM ED_REQUESTDOC WHERE ED_RQ_ISRECEIVE = 0").Rows[0][0].ToString());
            }
        }

        /// <summary>
        /// A registration rule and the archive check both fire here; both reasons must be joined in
        /// the one CMN.11062 comment, and registration must not be sent.
        /// </summary>
        [Fact]
        public void RegistrationIsRefusedByRuleAndArchiveCheck()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_NOTREG", true);
            env.Settings.checkInArch = true;
            ed2DTReqUsl rule = new ed2DTReqUsl();
            rule.m_sDT_REG_USL1 = true;
            rule.m_sDT_REG_SUBSTR1 = "ромашка";
            rule.m_sDT_REG_SUBSTR2 = "";
            rule.m_sDT_REG_DESCRIPTION = "Декларант в списке риска";
            env.Const.m_alDT_REG_List.Add(rule);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.11023", env.OpenProcedure(form), TestEnv.Declaration());
                form.ProcessMessages();

                XmlDocument refusal = env.Out("CMN.11062");
                string comment = refusal.GetElementsByTagName("Comment")[0].InnerText;
                // The rule description appears framed as "-description;" inside the comment.
                Assert.Contains("-Декларант в списке риска;", comment);
                Assert.Contains("не размещены в электронном архиве", comment);
                Assert.DoesNotContain("CMN.11001", env.OutTypes());
                Assert.Equal("Отказано в регистрации", TestEnv.Status());
            }
        }

        [Fact]
        public void ReleaseIsRefusedByRule()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_NOTVIP", true);
            // The release rule uses USL1 true with "USD" and USL2 false with "EUR"; with this
            // declaration it is expected to fire and refuse the release.
            ed2DTVipUsl rule = new ed2DTVipUsl();
            rule.m_sDT_VIP_USL1 = true;
            rule.m_sDT_VIP_SUBSTR1 = "USD";
            rule.m_sDT_VIP_USL2 = false;
            rule.m_sDT_VIP_SUBSTR2 = "EUR";
            rule.m_sDT_VIP_DESCRIPTION = "нет лицензии";
            env.Const.m_alDT_VIP_List.Add(rule);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.11023", env.OpenProcedure(form), TestEnv.Declaration());
                form.ProcessMessages();
                form.ProcessMessages();

                // The expected text is upper-cased, with the rule description framed as
                // "-description;" after the fixed prefix.
                Assert.StartsWith("ОТКАЗАНО В ВЫПУСКЕ ПО ПРИЧИНЕ -НЕТ ЛИЦЕНЗИИ;", env.Out("CMN.11033-").GetElementsByTagName("ResolutionDescription")[0].InnerText);
                Assert.DoesNotContain("CMN.11033+", env.OutTypes());
                Assert.Equal("Отказано в выпуске", TestEnv.Status());
            }
        }

        [Fact]
        public void WrongCurrencyRateGivesFlkProtocol()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_PROTOKOL", true);
            using (frmMain form = env.Start())
            {
                // The first Declaration argument is the currency rate; "90,0" differs from the
                // expected 92.5, so a protocol (ED.11005) is sent instead of registration.
                env.Drop("CMN.11023", env.OpenProcedure(form), TestEnv.Declaration("90,0"));
                form.ProcessMessages();

                XmlDocument protocol = env.Out("ED.11005");
                Assert.Equal("0000001.00", protocol.GetElementsByTagName("ErrCode")[0].InnerText);
                Assert.Equal("92.5", protocol.GetElementsByTagName("CorrectValue")[0].InnerText);
                Assert.Equal("DT-1", protocol.GetElementsByTagName("DocID")[0].InnerText);
                Assert.DoesNotContain("CMN.11001", env.OutTypes());
                Assert.Equal("Ошибки ФЛК", TestEnv.Status());
            }
        }

        [Fact]
        public void DotDecimalsAreReadOnCommaCulture()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_PROTOKOL", true);
            // The current culture is switched to ru-RU, whose decimal separator is a comma, and
            // restored in finally so later tests are not affected.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                using (frmMain form = env.Start())
                {
                    // The rate and customs cost are written with dots; registration is expected to
                    // go through, so these values are read correctly under the comma culture.
                    env.Drop("CMN.11023", env.OpenProcedure(form), TestEnv.Declaration("92.5", "<catESAD_cu:CustomsCost>100.4</catESAD_cu:CustomsCost>"));
                    form.ProcessMessages();
                    Assert.Contains("CMN.11001", env.OutTypes());
                }
                GlobalSettings settings = env.Settings;
                GlobalConstant consts = env.Const;
                // Message is built outside the form from the same settings and constants and
                // pointed at the declaration file stored for the procedure; its correction list
                // must write the cost with a dot even under ru-RU.
                Message message = new Message(ref settings, ref consts);
                message.SoftVersion = "5.9.1-3.3.8";
                message.MainDT_XMLFName = TestEnv.Query("SELECT PROC_CURR_DT FROM ED_PROCEDURES").Rows[0][0].ToString();
                Assert.Contains("<rktsg:CustCostGoods>115.46</rktsg:CustCostGoods>", message.PrepareCorrectList());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CompressedReplyCarriesBodyInZip()
        {
            TestEnv env = new TestEnv();
            // With compression on, the ED.11002 reply's SOAP Body must hold one Compressed element
            // whose base64 text is a zip with a single entry "myData" carrying the reply XML.
            env.Settings.compressMsg = true;
            using (frmMain form = env.Start())
            {
                env.Drop("ED.11001", null, "<Request><cat_ru:DocumentID>R-1</cat_ru:DocumentID><cat_ru:OrganizationName>ООО Ромашка</cat_ru:OrganizationName></Request>");
                form.ProcessMessages();

                XmlNode body = env.Out("ED.11002").GetElementsByTagName("Body", "http://www.w3.org/2001/06/soap-envelope")[0];
                XmlNode compressed = Assert.Single(body.ChildNodes.Cast<XmlNode>());
                Assert.Equal("Compressed", compressed.LocalName);
                using (ZipInputStream zip = new ZipInputStream(new MemoryStream(Convert.FromBase64String(compressed.InnerText))))
                {
                    Assert.Equal("myData", zip.GetNextEntry().Name);
                    string text = new StreamReader(zip).ReadToEnd();
                    Assert.Contains("<RefDocumentID>R-1</RefDocumentID>", text);
                }
            }
        }

        [Fact]
        public void ConstantOverridesReplyElement()
        {
            TestEnv env = new TestEnv();
            ed2ConstVal constant = new ed2ConstVal();
            // Message type and element name are given in lower case and padded with spaces; the
            // test expects the constant still to replace ProcedureID in the ED.11002 reply, which
            // OpenProcedure then returns.
            constant.m_sMessageType = "ed.11002";
            constant.m_sXMLElemnt = " ProcedureID ";
            constant.m_sXMLValue = "PROC-FIXED";
            env.Const.m_alConstrList.Add(constant);
            using (frmMain form = env.Start())
            {
                Assert.Equal("PROC-FIXED", env.OpenProcedure(form));
            }
        }

        [Fact]
        public void MessageIsValidatedAgainstSchema()
        {
            TestEnv env = new TestEnv();
            // A schema named after the root element is written under Template/5.9.1-3.3.8/xsd next
            // to the program, requiring Number to be an xs:int; the folder is removed in finally.
            string xsdFolder = Path.Combine(Application.StartupPath, "Template", "5.9.1-3.3.8", "xsd");
            Directory.CreateDirectory(xsdFolder);
            File.WriteAllText(Path.Combine(xsdFolder, "Request.xsd"),
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Request\"><xs:complexType><xs:sequence>" +
                "<xs:element name=\"Number\" type=\"xs:int\" /></xs:sequence></xs:complexType></xs:element></xs:schema>");
            try
            {
                GlobalSettings settings = env.Settings;
                GlobalConstant consts = env.Const;
                Message message = new Message(ref settings, ref consts);
                env.Drop("CMN.00100", "P-1", "<Request><Number>12</Number></Request>");
                Assert.True(message.LoadInMessage(Directory.GetFiles(env.InFolder)[0]));
                Assert.True(message.ValidateMe());

                // The previous input file is deleted first so that GetFiles(...)[0] picks up the
                // new message.
                File.Delete(Directory.GetFiles(env.InFolder)[0]);
                env.Drop("CMN.00100", "P-1", "<Request><Number>двенадцать</Number></Request>");
                Assert.True(message.LoadInMessage(Directory.GetFiles(env.InFolder)[0]));
                Assert.False(message.ValidateMe());
                Assert.Contains("Number", message.validateError);
            }
            finally
            {
                Directory.Delete(xsdFolder, true);
            }
        }

        [Fact]
        public void DatabaseAnswersQueriesOnProcedure()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            {
                string processId = env.OpenProcedure(form);
                env.Drop("CMN.11023", processId, TestEnv.Declaration());
                form.ProcessMessages();
            }
            // The form is disposed first; one dummy grid is passed for all five grid parameters
            // because only the database queries are tested here.
            DataGridView grid = new DataGridView();
            Database db = new Database(ref grid, ref grid, ref grid, ref grid, ref grid);
            string registration = Directory.GetFiles(env.OutFolder, "CMN.11001_*.xml")[0];
            // 1 is the database ID of the only procedure; the stored path is normalised to forward
            // slashes and single separators before it is compared with the real file.
            Assert.Equal(registration, db.GetFilePathByType(1, "CMN.11001").Replace("\\", "/").Replace("//", "/"));
            Assert.Equal(1, db.GetMsgTypeCount(1, "CMN.00002"));
            // Only one pass ran, so no release has been sent yet.
            Assert.Equal(0, db.GetMsgTypeCount(1, "CMN.11033+"));

            // The envelope ID is the part of the file name after "CMN.11001_".
            string envelope = Path.GetFileNameWithoutExtension(registration).Substring("CMN.11001_".Length);
            string type = "";
            int number = -5;
            // number starts at −5 so that a call leaving it untouched would fail; for an unknown
            // procedure the test expects the outputs reset to "" and 0.
            db.GetLastMessageID(TestEnv.Query("SELECT PROC_PROCEDUREID FROM ED_PROCEDURES").Rows[0][0].ToString(), envelope, ref type, ref number);
            Assert.Equal("CMN.11001", type);
            Assert.Equal(1, number);
            db.GetLastMessageID("another procedure", envelope, ref type, ref number);
            Assert.Equal("", type);
            Assert.Equal(0, number);

            // The wait is written with a count of 2; after one check the count must read 1 while
            // the callback stays uncalled, so each check counts the wait down before it fires.
            db.UpdateProc_WriteWaiteMsg2(1, 1, "CMN.11033", 2, "ждать");
            Message waiting = null;
            db.CheckWaiteMessage((t, n, u) => Assert.Fail("не должно сработать"), ref waiting);
            DataTable wait = TestEnv.Query("SELECT PROC_IS_WAITEMSG, PROC_WAITEMSG_TYPE, PROC_WAITEMSG_CNT, PROC_WAITEMSG_DESCR FROM ED_PROCEDURES");
            Assert.Equal(new object[] { 1L, "CMN.11033", 1L, "ждать" }, wait.Rows[0].ItemArray);
        }
    }
}
