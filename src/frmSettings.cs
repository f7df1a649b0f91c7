/*
 * Settings dialog with five text boxes for polling and waiting periods, a 0–100 percent selector,
 * six option checkboxes and an editable grid of users with input and output folders. Small helpers
 * create each control at given coordinates and add it to the form, so InitializeComponent is
 * mostly a list of positions. Rows are added and removed through two buttons, and a "..." cell
 * opens a folder picker that writes into the text cell to its left; OK and Cancel close the dialog
 * with the matching DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EdTrainer
{
    /// <summary>
    /// Окно настроек программы. Заполняется GlobalSettings.SetSetttingsToForm,
    /// читается GlobalSettings.SetSettingsToClass.
    /// </summary>
    public class frmSettings : Form
    {
        public TextBox txtPeriod;
        public TextBox txtCMN11001period;
        public TextBox txtED11003period;
        public TextBox txtCMN11009period;
        public TextBox txtCMN11033period;
        public NumericUpDown numDocRequestPercent;
        public CheckBox cbUseReport;
        public CheckBox cbBackupMsg;
        public CheckBox cbCheckArch;
        public CheckBox cbRequestDocInArch;
        public CheckBox cbCompressMsg;
        public CheckBox cbTDUinWaite;
        /// <summary>
        /// Holds one blank 16×16 bitmap under the key "user", which becomes the image cell of every
        /// row the Add button creates.
        /// </summary>
        public ImageList imageList;
        public DataGridView dataGridViewUsers;
        internal Button btnAddUser;
        private Button btnDeleteUser;
        private Button btnOK;
        private Button btnCancel;

        public frmSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Periods sit 30 pixels apart from top 10 to 130, labels at x 10 and boxes at x 420. The
        /// users grid column order matters: image 0, name 1, ID 2, active 3, input folder 4, its
        /// button 5, output folder 6, its button 7; each button column must sit directly right of
        /// its folder column for the click handler to work.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "Настройки";
            ClientSize = new Size(820, 520);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;

            // периоды опроса
            txtPeriod = AddPeriod("Период опроса входящих папок (сек.)", 10);
            txtCMN11001period = AddPeriod("Ожидание регистрации (CMN.11001, CMN.15005), тактов", 40);
            txtED11003period = AddPeriod("Ожидание запроса документов (ED.11003, CMN.15019), тактов", 70);
            txtCMN11009period = AddPeriod("Ожидание уведомления об использовании ПИ (CMN.12091), тактов", 100);
            txtCMN11033period = AddPeriod("Ожидание решения о выпуске (CMN.11033, CMN.15007), тактов", 130);

            Label lblPercent = new Label();
            lblPercent.Text = "Процент запрашиваемых документов";
            lblPercent.SetBounds(10, 163, 400, 20);
            Controls.Add(lblPercent);
            numDocRequestPercent = new NumericUpDown();
            numDocRequestPercent.Minimum = 0;
            numDocRequestPercent.Maximum = 100;
            numDocRequestPercent.SetBounds(420, 160, 80, 24);
            Controls.Add(numDocRequestPercent);

            cbUseReport = AddCheck("Формировать отчет", 10, 195);
            cbBackupMsg = AddCheck("Сохранять копии сообщений", 10, 220);
            cbCheckArch = AddCheck("Проверять наличие документов в архиве", 10, 245);
            cbRequestDocInArch = AddCheck("Запрашивать документы, размещенные в архиве", 420, 195);
            cbCompressMsg = AddCheck("Сжимать исходящие сообщения", 420, 220);
            cbTDUinWaite = AddCheck("Ожидать УИН для ТД", 420, 245);

            imageList = new ImageList();
            imageList.ImageSize = new Size(16, 16);
            imageList.Images.Add("user", new Bitmap(16, 16));

            // пользователи
            dataGridViewUsers = new DataGridView();
            dataGridViewUsers.SetBounds(10, 275, 800, 195);
            dataGridViewUsers.AllowUserToAddRows = false;
            dataGridViewUsers.RowHeadersVisible = false;
            DataGridViewImageColumn imageColumn = new DataGridViewImageColumn();
            imageColumn.Name = "imageColumn";
            imageColumn.HeaderText = "";
            imageColumn.Width = 24;
            dataGridViewUsers.Columns.Add(imageColumn);
            AddTextColumn("nameColumn", "Пользователь", 140);
            AddTextColumn("idColumn", "ID пользователя", 110);
            DataGridViewCheckBoxColumn isActiveColumn = new DataGridViewCheckBoxColumn();
            isActiveColumn.Name = "isActiveColumn";
            isActiveColumn.HeaderText = "Активен";
            isActiveColumn.Width = 60;
            dataGridViewUsers.Columns.Add(isActiveColumn);
            AddTextColumn("inputFolderColumn", "Папка входящих", 200);
            AddButtonColumn("inputFolderButton");
            AddTextColumn("outputFolderColumn", "Папка исходящих", 200);
            AddButtonColumn("outputFolderButton");
            dataGridViewUsers.CellContentClick += dataGridViewUsers_CellContentClick;
            Controls.Add(dataGridViewUsers);

            btnAddUser = AddButton("Добавить", 10, 480);
            btnAddUser.Click += btnAddUser_Click;
            btnDeleteUser = AddButton("Удалить", 110, 480);
            btnDeleteUser.Click += btnDeleteUser_Click;
            btnOK = AddButton("OK", 630, 480);
            btnOK.DialogResult = DialogResult.OK;
            btnCancel = AddButton("Отмена", 720, 480);
            btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private TextBox AddPeriod(string n_sText, int n_iTop)
        {
            Label label = new Label();
            label.Text = n_sText;
            // The label sits 3 pixels lower than the text box so that their text lines up.
            label.SetBounds(10, n_iTop + 3, 400, 20);
            Controls.Add(label);
            TextBox textBox = new TextBox();
            textBox.SetBounds(420, n_iTop, 80, 24);
            Controls.Add(textBox);
            return textBox;
        }

        private CheckBox AddCheck(string n_sText, int n_iLeft, int n_iTop)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.Text = n_sText;
            checkBox.SetBounds(n_iLeft, n_iTop, 390, 22);
            Controls.Add(checkBox);
            return checkBox;
        }

        private Button AddButton(string n_sText, int n_iLeft, int n_iTop)
        {
            Button button = new Button();
            button.Text = n_sText;
            button.SetBounds(n_iLeft, n_iTop, 90, 28);
            Controls.Add(button);
            return button;
        }

        private void AddTextColumn(string n_sName, string n_sHeader, int n_iWidth)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.Name = n_sName;
            column.HeaderText = n_sHeader;
            column.Width = n_iWidth;
            dataGridViewUsers.Columns.Add(column);
        }

        private void AddButtonColumn(string n_sName)
        {
            DataGridViewButtonColumn column = new DataGridViewButtonColumn();
            column.Name = n_sName;
            column.HeaderText = "";
            column.Text = "...";
            column.UseColumnTextForButtonValue = true;
            column.Width = 30;
            dataGridViewUsers.Columns.Add(column);
        }

        private void btnAddUser_Click(object sender, EventArgs e)
        {
            // One value per column, in grid order: user image, default name, empty ID, active
            // ticked, empty input folder, button cell, empty output folder, button cell; the
            // button cells still show "..." because the column text is used for them.
            dataGridViewUsers.Rows.Add(imageList.Images["user"], "Новый пользователь", "", true, "", "", "", "");
        }

        private void btnDeleteUser_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid has no rows, so the button then does nothing.
            if (dataGridViewUsers.CurrentRow != null)
            {
                dataGridViewUsers.Rows.Remove(dataGridViewUsers.CurrentRow);
            }
        }

        // кнопка "..." выбирает папку для колонки слева от нее
        private void dataGridViewUsers_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks arrive with RowIndex −1 and are ignored, as are clicks in any column
            // that is not a button column.
            if (e.RowIndex < 0 || !(dataGridViewUsers.Columns[e.ColumnIndex] is DataGridViewButtonColumn))
            {
                return;
            }
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // The picker starts at the folder already in the cell, and Convert.ToString turns
                // a null cell into an empty string. A click in column 5 reads and writes column 4;
                // cancelling leaves the cell unchanged.
                dialog.SelectedPath = Convert.ToString(dataGridViewUsers[e.ColumnIndex - 1, e.RowIndex].Value);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    dataGridViewUsers[e.ColumnIndex - 1, e.RowIndex].Value = dialog.SelectedPath;
                }
            }
        }
    }
}
