/*
 * Dialog with one tab per reference table, each holding a grid. Currency rates, data-check errors
 * and element values have their own column sets. Every tab ending in registration or release
 * refusal shares s_UslColumns, and every document-request tab shares s_ReqDocColumns. The grid
 * fields are public so outside code can fill and read them. The dialog closes through the OK and
 * Cancel buttons from DialogButtons.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EdTrainer
{
    /// <summary>
    /// Окно справочников. Заполняется GlobalConstant.SetDataToForm,
    /// читается GlobalConstant.SetSettingsToClass.
    /// </summary>
    class frmConst : Form
    {
        /// <summary>
        /// Each public grid stays empty until outside code fills it; the constructor only creates
        /// the columns.
        /// </summary>
        public DataGridView dgvCurrency;
        public DataGridView dgvError;
        public DataGridView dgvConstValue;
        public DataGridView dgvDTREGUsl;
        public DataGridView dgvDTVIPUSL;
        public DataGridView dgvDTReqDoc;
        public DataGridView dgvTD_REGUsl;
        public DataGridView dgvTD_VIPUSL;
        public DataGridView dgvTD_ReqDoc;
        public DataGridView dgvPI_REGUsl;

        /// <summary>
        /// Two condition flags, each followed by its substring, then a description; the two
        /// condition columns become check boxes in AddTab.
        /// </summary>
        private static readonly string[] s_UslColumns = { "Условие 1", "Подстрока 1", "Условие 2", "Подстрока 2", "Описание" };
        private static readonly string[] s_ReqDocColumns = { "Код вида документа", "Наименование документа" };

        public frmConst()
        {
            Text = "Справочники";
            ClientSize = new Size(900, 560);
            StartPosition = FormStartPosition.CenterParent;

            TabControl tabConst = new TabControl();
            // The tab control leaves a 45 px strip at the bottom of the 560 px client area for the
            // buttons that DialogButtons places at y=525.
            tabConst.SetBounds(5, 5, 890, 510);
            tabConst.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvCurrency = AddTab(tabConst, "Курсы валют", new string[] { "Цифровой код", "Буквенный код", "Номинал", "Наименование", "Курс" });
            dgvError = AddTab(tabConst, "Ошибки ФЛК", new string[] { "Код", "Уровень", "Графа", "Значение", "Описание", "Доп. информация" });
            dgvConstValue = AddTab(tabConst, "Значения элементов", new string[] { "Тип сообщения", "Описание", "Элемент", "Значение" });
            dgvDTREGUsl = AddTab(tabConst, "ДТ: отказ в регистрации", s_UslColumns);
            dgvDTVIPUSL = AddTab(tabConst, "ДТ: отказ в выпуске", s_UslColumns);
            dgvDTReqDoc = AddTab(tabConst, "ДТ: запрос документов", s_ReqDocColumns);
            dgvTD_REGUsl = AddTab(tabConst, "ТД: отказ в регистрации", s_UslColumns);
            dgvTD_VIPUSL = AddTab(tabConst, "ТД: отказ в выпуске", s_UslColumns);
            dgvTD_ReqDoc = AddTab(tabConst, "ТД: запрос документов", s_ReqDocColumns);
            dgvPI_REGUsl = AddTab(tabConst, "ПИ: отказ в регистрации", s_UslColumns);
            Controls.Add(tabConst);

            // Called after the tab control exists, so the buttons are placed from the final
            // ClientSize.
            DialogButtons.Add(this);
        }

        // колонки с заголовком "Условие" - флажки, остальные - текст
        private DataGridView AddTab(TabControl n_tabControl, string n_sText, string[] n_sColumns)
        {
            TabPage page = new TabPage(n_sText);
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.RowHeadersVisible = false;
            foreach (string header in n_sColumns)
            {
                DataGridViewColumn column;
                // The match is by prefix, so a header such as "Условие 2" also becomes a check box
                // while "Подстрока 2" stays text.
                if (header.StartsWith("Условие"))
                {
                    column = new DataGridViewCheckBoxColumn();
                }
                else
                {
                    column = new DataGridViewTextBoxColumn();
                }
                column.HeaderText = header;
                // Fill mode shares the grid width among all columns instead of giving each a fixed
                // width.
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                grid.Columns.Add(column);
            }
            page.Controls.Add(grid);
            n_tabControl.TabPages.Add(page);
            return grid;
        }
    }
}
