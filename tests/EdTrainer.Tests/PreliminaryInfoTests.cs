/*
 * Drives the main window's message processing with one preliminary-information message and checks
 * the replies in the user's outgoing folder and the row left in ED_PROCEDURES. Each test builds a
 * fresh TestEnv and sets rules or scripts before Start so that Start saves them. It then drops the
 * message into the incoming folder and calls ProcessMessages once. Info supplies the shared body,
 * whose DocumentID, organization, office code and goods text the assertions and rules depend on.
 */
using System;
using System.Xml;
using Xunit;

namespace EdTrainer.Tests
{
    public class PreliminaryInfoTests
    {
        /// <summary>
        /// Body that Drop places inside the envelope; the cat_ru prefix only resolves there,
        /// because Drop's envelope declares it, so this string is not well-formed XML on its own.
        /// </summary>
        static string Info()
        {
            return "<PI><cat_ru:DocumentID>PI-1</cat_ru:DocumentID><DeclarantDetails><OrganizationName>ООО Ромашка</OrganizationName></DeclarantDetails>" +
                "<CustomsOfficeCode>10000010</CustomsOfficeCode><Goods>Станок токарный</Goods></PI>";
        }

        [Fact]
        public void InfoIsRegistered()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            {
                // A null process ID makes Drop leave out the ProccessID header element entirely,
                // which the check on the CMN.00002 reply below relies on.
                env.Drop("CMN.12001", null, Info());
                form.ProcessMessages();

                // OutTypes is sorted, so this is the sorted list of reply types, not the order in
                // which the replies were written.
                Assert.Equal(new[] { "CMN.00002", "CMN.12002" }, env.OutTypes());
                Assert.Empty(env.Out("CMN.00002").GetElementsByTagName("ProccessID", "urn:customs.ru:Envelope:EDHeader:2.0"));
                XmlDocument registration = env.Out("CMN.12002");
                Assert.Equal("000000001", registration.GetElementsByTagName("PINumber")[0].InnerText);
                // Expected as the office code from Info, then -31-, today's date as ddMMyy, the
                // counter 0001 and -1, so a run that crosses midnight between processing and this
                // line would not match.
                Assert.Equal("10000010-31-" + DateTime.Now.ToString("ddMMyy") + "-0001-1", registration.GetElementsByTagName("PI_RegID")[0].InnerText);
                // ReferenceID echoes the DocumentID of the incoming body.
                Assert.Equal("PI-1", registration.GetElementsByTagName("ReferenceID")[0].InnerText);
                Assert.Equal("ПИ зарегистрирована", TestEnv.Status());
                Assert.Equal("Предварительная информация (ПИ)", TestEnv.Query("SELECT PROC_TYPE FROM ED_PROCEDURES").Rows[0][0]);
            }
        }

        [Fact]
        public void InfoIsRefusedByRule()
        {
            TestEnv env = new TestEnv();
            // Added to Const before Start, so it is written to app_const.xml with the other
            // reference data; its substrings differ in case from the text in Info, and the test
            // still expects a refusal.
            ed2PIReqUsl rule = new ed2PIReqUsl();
            rule.m_sPI_REG_USL1 = true;
            rule.m_sPI_REG_SUBSTR1 = "станок";
            rule.m_sPI_REG_USL2 = true;
            rule.m_sPI_REG_SUBSTR2 = "ромашка";
            rule.m_sPI_REG_DESCRIPTION = "Не указан код ТН ВЭД";
            env.Const.m_alPI_REG_List.Add(rule);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.12001", null, Info());
                form.ProcessMessages();

                Assert.Equal(new[] { "CMN.00002", "CMN.12003" }, env.OutTypes());
                // The refusal text is expected to hold the rule description between a leading dash
                // and a trailing semicolon.
                Assert.Contains("-Не указан код ТН ВЭД;", env.Out("CMN.12003").GetElementsByTagName("ResultDescription")[0].InnerText);
                Assert.Equal("ПИ отклонена", TestEnv.Status());
            }
        }

        [Fact]
        public void InfoUseFollowsRegistration()
        {
            TestEnv env = new TestEnv();
            // With SC_PIUSETP on, the single ProcessMessages call is expected to produce both the
            // CMN.12002 registration and a CMN.12091 reply.
            env.Script("SC_PIUSETP", true);
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.12001", null, Info());
                form.ProcessMessages();

                XmlDocument registration = env.Out("CMN.12002");
                XmlDocument use = env.Out("CMN.12091");
                // The CMN.12091 reply must repeat PI_RegID, Date and PINumber exactly as the
                // registration gave them.
                foreach (string element in new[] { "PI_RegID", "Date", "PINumber" })
                {
                    Assert.Equal(registration.GetElementsByTagName(element)[0].InnerText, use.GetElementsByTagName(element)[0].InnerText);
                }
                Assert.Equal("PI-1", use.GetElementsByTagName("ReferenceID")[0].InnerText);
                Assert.Equal("ПИ использована", TestEnv.Status());
            }
        }

        [Fact]
        public void MultiModalInfoKeepsProcessInRegistration()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            {
                // Unlike the other tests, this message carries a process ID, which must reach the
                // CMN.12002 header and PROC_PROCEDUREID.
                env.Drop("CMN.12066", "MRPI-PROC-1", Info());
                form.ProcessMessages();

                Assert.Equal("MRPI-PROC-1", env.Out("CMN.12002").GetElementsByTagName("ProccessID", "urn:customs.ru:Envelope:EDHeader:2.0")[0].InnerText);
                Assert.Equal("MRPI-PROC-1", TestEnv.Query("SELECT PROC_PROCEDUREID FROM ED_PROCEDURES").Rows[0][0]);
            }
        }
    }
}
