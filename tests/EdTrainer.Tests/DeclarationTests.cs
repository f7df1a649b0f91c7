using System.Data;
using System.Linq;
using Xunit;

namespace EdTrainer.Tests
{
    public class DeclarationTests
    {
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

                Assert.Equal(new[] { "CMN.00002", "CMN.11001", "ED.11002", "ED.11006" }, env.OutTypes());
                Assert.Equal("0000001", env.Out("CMN.11001").GetElementsByTagName("GTDNumber")[0].InnerText);
                Assert.Equal("Зарегистрирована", TestEnv.Status());
                DataTable proc = TestEnv.Query("SELECT PROC_PROCEDUREID, PROC_CURR_DT_DOCID, PROC_FILL_PERSON, PROC_TYPE FROM ED_PROCEDURES");
                Assert.Equal(new object[] { processId, "DT-1", "Иванов Иван ", "Декларация на товары (ДТ)" }, proc.Rows[0].ItemArray);

                form.ProcessMessages();
                Assert.Equal(new[] { "CMN.00002", "CMN.11001", "CMN.11033+", "CMN.11314", "ED.11002", "ED.11006" }, env.OutTypes());
                Assert.Equal("Оформление завершено", TestEnv.Status());
                DataTable messages = TestEnv.Query("SELECT MSG_TYPE, MSG_TOCUSTDIRECTION FROM ED_MESSAGES ORDER BY ID");
                Assert.Equal(new[] { "ED.11001:1", "ED.11002:0", "CMN.11023:1", "CMN.00002:0", "ED.11006:0", "CMN.11001:0", "CMN.11033+:0", "CMN.11314:0" },
                             messages.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]).ToArray());
                Assert.Equal(1, form.dgvProcedures.Rows.Count);
            }
        }
    }
}
