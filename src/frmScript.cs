/*
 * Builds a dialog with three tabs, ДТ, ТД and ПИ, each holding one grid of scripts, and exposes
 * the grids as public fields so outside code can fill their rows and read them back. AddScriptTab
 * creates every tab the same way, so all three grids share one column layout; the constructor adds
 * the tab control to the form and then passes the form to DialogButtons.Add.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EdTrainer
{
    /// <summary>
    /// Окно сценариев. Заполняется GlobalSettings.SetSetttingsToScriptForm,
    /// читается GlobalSettings.SetSettingsToScriptClass.
    /// </summary>
    public class frmScript : Form
    {
        /// <summary>
        /// All three grids use the column order set by AddScriptTab: index 0 is the on/off
        /// checkbox, 1 the script text, 2 the script name, and code that fills or reads rows must
        /// keep to these indexes.
        /// </summary>
        public DataGridView dgvDeclScripts;
        public DataGridView dgvTranzitScripts;
        public DataGridView dgvPIScripts;

        public frmScript()
        {
            Text = "Сценарии";
            ClientSize = new Size(760, 520);
            StartPosition = FormStartPosition.CenterParent;

            TabControl tabScripts = new TabControl();
            // The tab control ends at y = 475 in a 520-pixel-high client area, leaving a strip
            // below it; anchoring all four sides keeps that strip while the tabs stretch with the
            // form.
            tabScripts.SetBounds(5, 5, 750, 470);
            tabScripts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvDeclScripts = AddScriptTab(tabScripts, "ДТ");
            dgvTranzitScripts = AddScriptTab(tabScripts, "ТД");
            dgvPIScripts = AddScriptTab(tabScripts, "ПИ");
            Controls.Add(tabScripts);

            DialogButtons.Add(this);
        }

        // колонки: признак активности, текст, имя сценария
        private DataGridView AddScriptTab(TabControl n_tabControl, string n_sText)
        {
            TabPage page = new TabPage(n_sText);
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            // Users can neither add nor remove rows, and the two text columns are read-only, so
            // the checkbox is the only cell a user can change.
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            DataGridViewCheckBoxColumn activeColumn = new DataGridViewCheckBoxColumn();
            activeColumn.HeaderText = "Вкл.";
            activeColumn.Width = 40;
            grid.Columns.Add(activeColumn);
            DataGridViewTextBoxColumn textColumn = new DataGridViewTextBoxColumn();
            textColumn.HeaderText = "Сценарий";
            textColumn.ReadOnly = true;
            textColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns.Add(textColumn);
            DataGridViewTextBoxColumn nameColumn = new DataGridViewTextBoxColumn();
            nameColumn.HeaderText = "Имя";
            nameColumn.ReadOnly = true;
            nameColumn.Width = 130;
            grid.Columns.Add(nameColumn);
            page.Controls.Add(grid);
            n_tabControl.TabPages.Add(page);
            return grid;
        }
    }
}
