/*
 * Checks the main window and its three dialogs against files in the startup path. The dialog tests
 * fill a dialog from freshly loaded settings or reference data and edit its controls directly.
 * They then pass it to the main form's Apply method and load a new GlobalSettings or
 * GlobalConstant from disk to confirm what was saved.
 */
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace EdTrainer.Tests
{
    public class WindowTests
    {
        [Fact]
        public void MainWindowStartsOnNewDatabase()
        {
            // Created only to clear old files; Start is skipped, so the form opens without a saved
            // settings file and is expected to create ED_DATA.db itself.
            new TestEnv();
            using (frmMain form = new frmMain())
            {
                Assert.True(File.Exists(Path.Combine(Application.StartupPath, "ED_DATA.db")));
                Assert.Equal(12, ((DataTable)form.dgvProcedures.DataSource).Columns.Count);
                Assert.Equal(7, ((DataTable)form.dgvArchives.DataSource).Columns.Count);
                Assert.Equal("Процедур: 0", form.lblProcCount.Text);
            }
        }

        [Fact]
        public void SettingsWindowSavesSettingsAndUsers()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            using (frmSettings dialog = new frmSettings())
            {
                GlobalSettings shown = new GlobalSettings(Application.StartupPath);
                shown.LoadSettings();
                shown.SetSetttingsToForm(dialog);
                dialog.txtPeriod.Text = "7";
                dialog.numDocRequestPercent.Value = 30;
                dialog.cbCompressMsg.Checked = true;
                dialog.Show();
                dialog.btnAddUser.PerformClick();
                // The added user is expected in row 1, after ivanov from TestEnv; only its name
                // and input folder are set.
                dialog.dataGridViewUsers["nameColumn", 1].Value = "petrov";
                dialog.dataGridViewUsers["inputFolderColumn", 1].Value = "/tmp/petrov/in";
                // The receive timer is expected to change at once, with 7 seconds becoming a 7000
                // ms interval.
                form.ApplySettings(dialog);
                Assert.Equal(7000, form.timerReceive.Interval);
            }
            GlobalSettings saved = new GlobalSettings(Application.StartupPath);
            saved.LoadSettings();
            Assert.Equal(7, saved.receivePeriod);
            Assert.Equal(30, saved.reqDocPercent);
            Assert.True(saved.compressMsg);
            Assert.Equal(2, saved.m_alUsers.Count);
            ed2user added = (ed2user)saved.m_alUsers[1];
            Assert.Equal("petrov", added.userName);
            // The stored input folder gets a backslash appended to the path as entered.
            Assert.Equal("/tmp/petrov/in\\", added.inFolder);
            Assert.True(added.isActive);
        }

        [Fact]
        public void ScriptWindowSavesScripts()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            using (frmScript dialog = new frmScript())
            {
                GlobalSettings shown = new GlobalSettings(Application.StartupPath);
                shown.LoadSettings();
                shown.SetSetttingsToScriptForm(dialog);
                // Rows are addressed by position, so a change in script order would change which
                // scripts these edits hit.
                Assert.Equal(21, dialog.dgvDeclScripts.Rows.Count);
                dialog.dgvDeclScripts[0, 4].Value = true;    // SC_NOTREG
                dialog.dgvTranzitScripts[0, 2].Value = false; // SC_NEEDCORR
                dialog.dgvPIScripts[0, 1].Value = true;       // SC_PIUSETP
                form.ApplyScripts(dialog);
            }
            GlobalSettings saved = new GlobalSettings(Application.StartupPath);
            saved.LoadSettings();
            Assert.True(((ed2ScriptElement)saved.ScriptsDT["SC_NOTREG"]).isActive);
            Assert.False(((ed2ScriptElement)saved.ScriptsTranzD["SC_NEEDCORR"]).isActive);
            Assert.True(((ed2ScriptElement)saved.ScriptsPI["SC_PIUSETP"]).isActive);
        }

        [Fact]
        public void ConstWindowSavesReferenceData()
        {
            TestEnv env = new TestEnv();
            // curr_def.xml is not recreated by TestEnv, so its text is kept here and written back
            // after each edit.
            string currencyFile = Path.Combine(Application.StartupPath, "curr_def.xml");
            string currencies = File.ReadAllText(currencyFile);
            using (frmMain form = env.Start())
            using (frmConst dialog = new frmConst())
            {
                GlobalConstant shown = new GlobalConstant(Application.StartupPath);
                shown.LoadDataFromFile();
                shown.SetDataToForm(dialog);
                // The grid keeps a trailing new-row placeholder, hence the minus one; three
                // currencies come from the file.
                Assert.Equal(3, dialog.dgvCurrency.Rows.Count - 1);
                dialog.dgvCurrency.Rows.Add("826", "GBP", "1", "Фунт стерлингов", "117.5");
                dialog.dgvDTREGUsl.Rows.Add(true, "ООО Ромашка", false, "", "Декларант в списке риска");
                dialog.dgvConstValue.Rows.Add("ED.11002", "Номер процедуры", "ProcedureID", "1");
                form.ApplyConst(dialog);
            }
            GlobalConstant saved = new GlobalConstant(Application.StartupPath);
            saved.LoadDataFromFile();
            // The file is restored before the assertions, so a failing assert cannot leave the
            // edited currencies for later tests.
            File.WriteAllText(currencyFile, currencies);
            Assert.Equal("117.5", saved.iXMLDocCurrency.SelectSingleNode("//Valute[CharCode='GBP']/Value").InnerText);
            ed2DTReqUsl rule = (ed2DTReqUsl)Assert.Single(saved.m_alDT_REG_List);
            Assert.True(rule.m_sDT_REG_USL1);
            Assert.Equal("Декларант в списке риска", rule.m_sDT_REG_DESCRIPTION);
            Assert.Equal("ProcedureID", ((ed2ConstVal)Assert.Single(saved.m_alConstrList)).m_sXMLElemnt);

            // без файла курсов окно заполняется с пустой таблицей валют
            File.Delete(currencyFile);
            // Loaded while the file is absent, and the file is restored straight after, so only
            // this instance lacks currencies.
            GlobalConstant withoutCurrency = new GlobalConstant(Application.StartupPath);
            withoutCurrency.LoadDataFromFile();
            File.WriteAllText(currencyFile, currencies);
            using (frmConst dialog = new frmConst())
            {
                withoutCurrency.SetDataToForm(dialog);
                // Only the placeholder row remains in the currency grid, while the rule saved
                // above still fills one row.
                Assert.Equal(1, dialog.dgvCurrency.Rows.Count);
                Assert.Equal(1, dialog.dgvDTREGUsl.Rows.Count - 1);
            }
        }
    }
}
