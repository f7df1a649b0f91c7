/*
 * Adds an OK and a Cancel button to the bottom-right corner of a form, positioned from its current
 * client size and anchored so they stay there on resize. The Cancel button becomes the form's
 * CancelButton, so pressing Esc closes the form with DialogResult.Cancel.
 */
using System.Windows.Forms;

namespace EdTrainer
{
    /// <summary>
    /// Кнопки "OK" и "Отмена" в правом нижнем углу окна справочников и сценариев
    /// </summary>
    static class DialogButtons
    {
        public static void Add(Form n_form)
        {
            Add(n_form, "OK", 190, DialogResult.OK);
            n_form.CancelButton = Add(n_form, "Отмена", 95, DialogResult.Cancel);
        }

        private static Button Add(Form n_form, string n_sText, int n_iRight, DialogResult n_Result)
        {
            Button button = new Button();
            button.Text = n_sText;
            // For a 900×560 client area, OK sits at x=710 and Cancel at x=805, each 90 wide with a
            // 5 px gap, top at y=525.
            button.SetBounds(n_form.ClientSize.Width - n_iRight, n_form.ClientSize.Height - 35, 90, 28);
            button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button.DialogResult = n_Result;
            n_form.Controls.Add(button);
            return button;
        }
    }
}
