/*
 * Main window: builds the procedure, message, document and archive grids, loads settings and
 * reference data, opens the database and polls for messages on a timer. The Database object fills
 * the grids directly from the grid references it gets in the constructor. Each timer tick runs
 * ProcessMessages and then RefreshGrids. Menu items open modal dialogs, and OK in each dialog
 * copies its values back and saves them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EdTrainer
{
    /// <summary>
    /// Главное окно тренажера: процедуры, сообщения, запрошенные документы, архив РТУА.
    /// Обработка сообщений - в frmMain.Messages.cs.
    /// </summary>
    partial class frmMain : Form
    {
        /// <summary>
        /// Shared by reference with both Message objects and read by the message-processing code on
        /// every tick.
        /// </summary>
        GlobalSettings m_Settings;
        GlobalConstant m_Const;
        Database m_DB;
        /// <summary>
        /// One object is reused for every received file, and another for every callback from
        /// Database.CheckWaiteMessage.
        /// </summary>
        Message m_InMessage;    // входящее сообщение
        Message m_WaitMessage;  // сообщение, ожидающее отправки

        internal DataGridView dgvProcedures;
        internal DataGridView dgvMessages;
        internal DataGridView dgvRequestDoc;
        internal DataGridView dgvArchives;
        internal DataGridView dgvArchFiles;
        internal Timer timerReceive;
        internal Label lblUser;
        internal Label lblUserID;
        internal Label lblCustomsCode;
        internal Label lblRequestDocCnt;
        internal ToolStripStatusLabel lblProcCount;

        // во время обновления гридов выбор строки не обрабатывается: соединение с базой еще открыто
        bool m_bRefreshing;

        public frmMain()
        {
            // Must run first, because Database takes the grid fields by reference and they have to
            // exist by then.
            InitializeComponent();

            Config.init();
            m_Settings = new GlobalSettings(Application.StartupPath);
            m_Settings.LoadSettings();
            m_Const = new GlobalConstant(Application.StartupPath);
            m_Const.LoadDataFromFile();

            // Existence is checked before the Database object is created, and the schema script
            // ED_DATA.sql is run only when the file was absent.
            bool bNewDB = !File.Exists(Path.Combine(Application.StartupPath, "ED_DATA.db"));
            m_DB = new Database(ref dgvProcedures, ref dgvMessages, ref dgvRequestDoc, ref dgvArchives, ref dgvArchFiles);
            if (bNewDB)
            {
                m_DB.ExecuteUpdateQuery(File.ReadAllText(Path.Combine(Application.StartupPath, "ED_DATA.sql")));
            }

            m_InMessage = new Message(ref m_Settings, ref m_Const);
            m_WaitMessage = new Message(ref m_Settings, ref m_Const);

            RefreshGrids();
            // receivePeriod is in seconds, e.g. 5 gives 5000 ms; Timer.Interval rejects values
            // below 1, so the setting must be at least 1.
            timerReceive.Interval = m_Settings.receivePeriod * 1000;
            timerReceive.Start();
        }

        /// <summary>
        /// Creates the menu, status bar, split panels, grids and timer in code. Only the two grids
        /// with master rows, procedures and archives, get SelectionChanged handlers that load their
        /// detail grids.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "Тренажер ЭД";
            ClientSize = new Size(1100, 700);
            StartPosition = FormStartPosition.CenterScreen;

            MenuStrip menuMain = new MenuStrip();
            menuMain.Items.Add("Настройки", null, menuSettings_Click);
            menuMain.Items.Add("Сценарии", null, menuScripts_Click);
            menuMain.Items.Add("Справочники", null, menuConst_Click);
            menuMain.Items.Add("Печать", null, menuPrint_Click);

            StatusStrip statusMain = new StatusStrip();
            lblProcCount = new ToolStripStatusLabel();
            statusMain.Items.Add(lblProcCount);

            SplitContainer splitMain = new SplitContainer();
            splitMain.Dock = DockStyle.Fill;
            splitMain.Orientation = Orientation.Horizontal;
            splitMain.SplitterDistance = 300;

            // процедуры и общая информация
            dgvProcedures = CreateGrid();
            dgvProcedures.SelectionChanged += dgvProcedures_SelectionChanged;
            GroupBox grpInfo = new GroupBox();
            grpInfo.Text = "Общая информация";
            grpInfo.Dock = DockStyle.Right;
            grpInfo.Width = 260;
            lblUser = AddInfoLabel(grpInfo, 25);
            lblUserID = AddInfoLabel(grpInfo, 50);
            lblCustomsCode = AddInfoLabel(grpInfo, 75);
            lblRequestDocCnt = AddInfoLabel(grpInfo, 100);
            splitMain.Panel1.Controls.Add(dgvProcedures);
            splitMain.Panel1.Controls.Add(grpInfo);

            // вкладки процедуры и архива
            TabControl tabDetails = new TabControl();
            tabDetails.Dock = DockStyle.Fill;
            dgvMessages = CreateGrid();
            AddTab(tabDetails, "СООБЩЕНИЯ ЭД").Controls.Add(dgvMessages);
            dgvRequestDoc = CreateGrid();
            AddTab(tabDetails, "РЕГИСТРАЦИЯ ДОКУМЕНТОВ").Controls.Add(dgvRequestDoc);
            SplitContainer splitArchive = new SplitContainer();
            splitArchive.Dock = DockStyle.Fill;
            dgvArchives = CreateGrid();
            dgvArchives.SelectionChanged += dgvArchives_SelectionChanged;
            dgvArchFiles = CreateGrid();
            splitArchive.Panel1.Controls.Add(dgvArchives);
            splitArchive.Panel2.Controls.Add(dgvArchFiles);
            AddTab(tabDetails, "АРХИВ ДЕКЛАРАЦИЙ РТУА").Controls.Add(splitArchive);
            splitMain.Panel2.Controls.Add(tabDetails);

            Controls.Add(splitMain);
            Controls.Add(statusMain);
            Controls.Add(menuMain);
            MainMenuStrip = menuMain;

            timerReceive = new Timer();
            timerReceive.Tick += timerReceive_Tick;
        }

        private DataGridView CreateGrid()
        {
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            // Grids are read-only and allow single full-row selection, so SelectedRows[0] is the
            // one chosen row.
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.RowHeadersVisible = false;
            return grid;
        }

        private TabPage AddTab(TabControl n_tabControl, string n_sText)
        {
            TabPage page = new TabPage(n_sText);
            n_tabControl.TabPages.Add(page);
            return page;
        }

        private Label AddInfoLabel(GroupBox n_grpBox, int n_iTop)
        {
            Label label = new Label();
            label.SetBounds(10, n_iTop, 240, 20);
            n_grpBox.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Обновление всех гридов и строки состояния
        /// </summary>
        public void RefreshGrids()
        {
            m_bRefreshing = true;
            try
            {
                m_DB.RefreshProcedureGrid();
                m_DB.RefreshArchiveGrid();
            }
            finally
            {
                m_bRefreshing = false;
            }
            // The handlers are called explicitly after the flag is cleared, so the detail grids
            // and labels match whatever row is selected after the reload.
            dgvProcedures_SelectionChanged(dgvProcedures, EventArgs.Empty);
            dgvArchives_SelectionChanged(dgvArchives, EventArgs.Empty);
            // The count comes from GetProCount, not from the number of grid rows.
            lblProcCount.Text = "Процедур: " + m_DB.GetProCount().ToString();
        }

        private void dgvProcedures_SelectionChanged(object sender, EventArgs e)
        {
            if (m_bRefreshing || dgvProcedures.SelectedRows.Count == 0)
            {
                return;
            }
            // Every grid filled into dgvProcedures must have an "ID" column holding the procedure
            // row ID.
            int niID = Convert.ToInt32(dgvProcedures.SelectedRows[0].Cells["ID"].Value);
            m_DB.RefreshMessageGrid(niID);
            m_DB.RefreshGetDocGrid(niID);

            string sUserID = "", sUserName = "", sCustomsCode = "";
            int niCurUser = 0, niReqCnt = 0;
            m_DB.GetAdditionalInfo(niID, ref sUserID, ref sUserName, ref sCustomsCode, ref niCurUser);
            // The label shows the count from GetRequestMSGCnt, read separately from the detail
            // grid.
            m_DB.GetRequestMSGCnt(niID, ref niReqCnt);
            lblUser.Text = "Пользователь: " + sUserName;
            lblUserID.Text = "ID пользователя: " + sUserID;
            lblCustomsCode.Text = "Код таможни: " + sCustomsCode;
            lblRequestDocCnt.Text = "Запрошено документов: " + niReqCnt.ToString();
        }

        private void dgvArchives_SelectionChanged(object sender, EventArgs e)
        {
            if (m_bRefreshing || dgvArchives.SelectedRows.Count == 0)
            {
                return;
            }
            // The archive ID is passed as text, unlike the integer procedure ID above.
            m_DB.RefreshRTUFileGrid(dgvArchives.SelectedRows[0].Cells["ID"].Value.ToString());
        }

        private void timerReceive_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps ticks from piling up while a long pass runs; finally restarts
            // the timer even when processing throws, and the exception still propagates.
            timerReceive.Stop();
            try
            {
                ProcessMessages();
            }
            finally
            {
                timerReceive.Start();
            }
        }

        private void menuSettings_Click(object sender, EventArgs e)
        {
            using (frmSettings settingsForm = new frmSettings())
            {
                m_Settings.SetSetttingsToForm(settingsForm);
                // Settings are applied only on OK; Cancel discards the dialog's changes.
                if (settingsForm.ShowDialog(this) == DialogResult.OK)
                {
                    ApplySettings(settingsForm);
                }
            }
        }

        /// <summary>
        /// OK в окне настроек: настройки сохраняются, период опроса применяется к таймеру
        /// </summary>
        internal void ApplySettings(frmSettings n_settingsForm)
        {
            m_Settings.SetSettingsToClass(n_settingsForm);
            m_Settings.SaveSettings();
            // A new polling period takes effect on the running timer without a restart.
            timerReceive.Interval = m_Settings.receivePeriod * 1000;
        }

        private void menuScripts_Click(object sender, EventArgs e)
        {
            using (frmScript scriptForm = new frmScript())
            {
                m_Settings.SetSetttingsToScriptForm(scriptForm);
                if (scriptForm.ShowDialog(this) == DialogResult.OK)
                {
                    ApplyScripts(scriptForm);
                }
            }
        }

        internal void ApplyScripts(frmScript n_scriptForm)
        {
            m_Settings.SetSettingsToScriptClass(n_scriptForm);
            m_Settings.SaveSettings();
        }

        private void menuConst_Click(object sender, EventArgs e)
        {
            using (frmConst constForm = new frmConst())
            {
                m_Const.SetDataToForm(constForm);
                if (constForm.ShowDialog(this) == DialogResult.OK)
                {
                    ApplyConst(constForm);
                }
            }
        }

        internal void ApplyConst(frmConst n_constForm)
        {
            m_Const.SetSettingsToClass(n_constForm);
            m_Const.SaveDataToFile();
        }

        private void menuPrint_Click(object sender, EventArgs e)
        {
            // Both objects are disposed on leaving, and disposing the report also disposes its
            // font.
            using (PrintPreviewDialog previewDialog = new PrintPreviewDialog())
            using (ProcedureReport report = CreateReport())
            {
                previewDialog.Document = report;
                previewDialog.ShowDialog(this);
            }
        }

        internal ProcedureReport CreateReport()
        {
            // Each print gets a new report; its rows load when printing begins, so the data
            // reflects the database at that moment.
            return new ProcedureReport(m_DB);
        }
    }
}
