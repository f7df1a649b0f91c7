/*
 * Feeds a transit container to the main window and checks registration, document requests,
 * refusals and release through the outgoing replies and ED_PROCEDURES. Each test sets scripts and
 * rules before Start, drops the same CMN.15003 message under ProcessId, and calls ProcessMessages.
 * Registration and release come from separate calls, the first yielding CMN.15005 and a later one
 * CMN.15007. Transit gives one container with a transit declaration and a two-document inventory,
 * which the request test follows by name and position.
 */
using System.Data;
using System.Linq;
using System.Xml;
using Xunit;

namespace EdTrainer.Tests
{
    public class TransitTests
    {
        const string ProcessId = "TD-PROC-1";

        /// <summary>
        /// TD-CONT-1 is the value PROC_CURR_DT_DOCID is expected to hold after registration.
        /// </summary>
        static string Transit()
        {
            return "<edcont:ED_Container><cat_ru:DocumentID>TD-CONT-1</cat_ru:DocumentID>" +
                "<edcont:ContainerDoc><edcont:DocBody><m4:Signature><m4:Object><TransitDeclaration><Carrier>ООО Перевозчик</Carrier></TransitDeclaration></m4:Object></m4:Signature></edcont:DocBody></edcont:ContainerDoc>" +
                "<edcont:ContainerDoc><edcont:DocBody><m4:Signature><m4:Object><invnt:Inventory><invnt:InventoryInstance>" +
                InventDocument("Коносамент", "04021", "L-1") + InventDocument("Инвойс", "04021", "L-2") +
                "</invnt:InventoryInstance></invnt:Inventory></m4:Object></m4:Signature></edcont:DocBody></edcont:ContainerDoc></edcont:ED_Container>";
        }

        /// <summary>
        /// Both entries share code 04021 and number 1, so only the name and InventLineID tell them
        /// apart.
        /// </summary>
        static string InventDocument(string name, string code, string line)
        {
            return "<invnt:InventDocument><InvDocName>" + name + "</InvDocName><InvDocCode>" + code + "</InvDocCode><InvDocNumber>1</InvDocNumber>" +
                "<InvDocDate>2026-01-10</InvDocDate><InventLineID>" + line + "</InventLineID></invnt:InventDocument>";
        }

        [Fact]
        public void TransitIsRegisteredAndReleased()
        {
            TestEnv env = new TestEnv();
            // SC_NEEDCORR is turned off so that the second pass can release;
            // ReleaseWaitsForCorrection covers the case where it stays on.
            env.Script("SC_NEEDCORR", false);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.15003", ProcessId, Transit());
                form.ProcessMessages();
                Assert.Equal(new[] { "CMN.00002", "CMN.15005" }, env.OutTypes());
                Assert.Equal("Зарегистрирована", TestEnv.Status());
                Assert.Equal("TD-CONT-1", TestEnv.Query("SELECT PROC_CURR_DT_DOCID FROM ED_PROCEDURES").Rows[0][0]);

                // A second pass with no new input is where the release is expected.
                form.ProcessMessages();
                Assert.Equal(new[] { "CMN.00002", "CMN.15005", "CMN.15007" }, env.OutTypes());
                // Expected as the counter 1 padded to seven digits.
                Assert.Equal("0000001", env.Out("CMN.15007").GetElementsByTagName("GTDNumber")[0].InnerText);
                Assert.Equal("Выпуск разрешен", TestEnv.Status());
            }
        }

        [Fact]
        public void TransitRegistrationIsRefusedByRule()
        {
            TestEnv env = new TestEnv();
            // TestEnv turns SC_NOTREG off by default, so it is switched back on here for the
            // refusal rule to be exercised.
            env.Script("SC_NOTREG", true);
            ed2TDReqUsl rule = new ed2TDReqUsl();
            rule.m_sTD_REG_USL1 = true;
            rule.m_sTD_REG_SUBSTR1 = "Перевозчик";
            // Only the first condition flag is set, and the second substring is left empty.
            rule.m_sTD_REG_SUBSTR2 = "";
            rule.m_sTD_REG_DESCRIPTION = "Перевозчик не включен в реестр";
            env.Const.m_alTD_REG_List.Add(rule);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.15003", ProcessId, Transit());
                form.ProcessMessages();
                Assert.Contains("-Перевозчик не включен в реестр;", env.Out("CMN.15004").GetElementsByTagName("Comment")[0].InnerText);
                Assert.DoesNotContain("CMN.15005", env.OutTypes());
                Assert.Equal("Отказано в регистрации", TestEnv.Status());
            }
        }

        [Fact]
        public void TransitDocumentsAreRequestedAndAnswered()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_ZAPDOC", true);
            env.Script("SC_NEEDCORR", false);
            // A 100 percent request rate with SC_ZAPDOC on is expected to request both inventory
            // documents.
            env.Settings.reqDocPercent = 100;
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.15003", ProcessId, Transit());
                form.ProcessMessages();
                // The first pass registers and the second sends the CMN.15019 request.
                form.ProcessMessages();

                XmlNodeList positions = env.Out("CMN.15019").GetElementsByTagName("RequestPositionID", "urn:customs.ru:Information:ExchangeDocuments:RequestInventoryDocs");
                DataTable docs = TestEnv.Query("SELECT ED_RQ_DOCID, ED_RQ_DOCNAME FROM ED_REQUESTDOC ORDER BY ID");
                Assert.Equal(new[] { "Коносамент", "Инвойс" }, docs.Rows.Cast<DataRow>().Select(r => r[1].ToString()).ToArray());
                // Stored rows are read in ID order, and the second position ID sent must equal the
                // second stored ED_RQ_DOCID.
                Assert.Equal(positions[1].InnerText, docs.Rows[1][0]);
                Assert.Equal("Запрошены документы", TestEnv.Status());

                foreach (XmlNode position in positions)
                {
                    // Each answer quotes one requested position, and one pass is then expected to
                    // give a CMN.11004 per answer plus a release.
                    env.Drop("ED.11004", ProcessId, "<Doc><cat_ru:DocumentID>SCAN</cat_ru:DocumentID><RequestPositionID>" + position.InnerText + "</RequestPositionID></Doc>");
                }
                form.ProcessMessages();
                Assert.Equal(2, env.OutTypes().Count(t => t == "CMN.11004"));
                Assert.Contains("CMN.15007", env.OutTypes());
            }
        }

        [Fact]
        public void TransitReleaseIsRefusedByRule()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_NEEDCORR", false);
            env.Script("SC_NOTVIP", true);
            ed2TDVipUsl rule = new ed2TDVipUsl();
            // The first condition flag is false and Пломба appears nowhere in Transit, and a
            // refusal is still expected.
            rule.m_sTD_VIP_USL1 = false;
            rule.m_sTD_VIP_SUBSTR1 = "Пломба";
            rule.m_sTD_VIP_SUBSTR2 = "";
            rule.m_sTD_VIP_DESCRIPTION = "нет пломб";
            env.Const.m_alTD_VIP_List.Add(rule);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.15003", ProcessId, Transit());
                form.ProcessMessages();
                form.ProcessMessages();
                // The status text must begin with the fixed refusal prefix followed by the rule
                // description in dash-and-semicolon form.
                Assert.StartsWith("Отказ в выпуске - -нет пломб;", env.Out("CMN.15006").GetElementsByTagName("StatusName")[0].InnerText);
                Assert.DoesNotContain("CMN.15007", env.OutTypes());
                Assert.Equal("Отказано в выпуске", TestEnv.Status());
            }
        }

        [Fact]
        public void ReleaseWaitsForCorrection()
        {
            TestEnv env = new TestEnv();
            env.Script("SC_NEEDCORR", true);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.15003", ProcessId, Transit());
                form.ProcessMessages();
                // With SC_NEEDCORR on, the second pass is expected to produce no CMN.15007.
                form.ProcessMessages();
                Assert.Equal(new[] { "CMN.00002", "CMN.15005" }, env.OutTypes());

                // The correction message gets its own CMN.00002, hence two in the sorted list, and
                // release follows in the same pass.
                env.Drop("CMN.11049", ProcessId, "<Correction><ChangeSign>1</ChangeSign></Correction>");
                form.ProcessMessages();
                Assert.Equal(new[] { "CMN.00002", "CMN.00002", "CMN.15005", "CMN.15007" }, env.OutTypes());
            }
        }
    }
}
