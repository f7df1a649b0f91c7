/*
 * Builds a printable table of procedures. OnBeginPrint fills m_lRows with a header row and one
 * text row per DataTable row from Database.GetPrintData. OnPrintPage then draws rows from
 * m_iNextRow onward, page after page, until none are left.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;

namespace EdTrainer
{
    /// <summary>
    /// Отчет по процедурам для печати: строка заголовков из GetPrintData, затем строка на процедуру
    /// </summary>
    class ProcedureReport : PrintDocument
    {
        Database m_DB;
        Font m_Font = new Font(FontFamily.GenericSansSerif, 9);
        // доли ширины страницы под колонки отчета
        static readonly float[] s_fWidths = { 0.06f, 0.3f, 0.28f, 0.22f, 0.14f };

        public List<string[]> m_lRows = new List<string[]>();
        int m_iNextRow;

        public ProcedureReport(Database n_DB)
        {
            m_DB = n_DB;
            DocumentName = "Процедуры";
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            Dictionary<string, string> columns = new Dictionary<string, string>();
            DataTable table = m_DB.GetPrintData(ref columns);
            m_lRows.Clear();
            // The header comes from columns.Values and each cell from columns.Keys, both in the
            // dictionary's enumeration order, so titles line up with their cells.
            m_lRows.Add(new List<string>(columns.Values).ToArray());
            foreach (DataRow row in table.Rows)
            {
                List<string> cells = new List<string>();
                foreach (string column in columns.Keys)
                {
                    cells.Add(row[column].ToString());
                }
                m_lRows.Add(cells.ToArray());
            }
            // Resetting to the first row lets preview and a later real print both start from the
            // header.
            m_iNextRow = 0;
            base.OnBeginPrint(e);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            float fLineHeight = m_Font.GetHeight(e.Graphics) + 4;
            float fTop = e.MarginBounds.Top;
            // A page takes rows while the next one still fits: with an 18 px line and a 900 px
            // margin height, rows 0 to 49 fit and row 50 moves to the next page.
            while (m_iNextRow < m_lRows.Count && fTop + fLineHeight <= e.MarginBounds.Bottom)
            {
                float fLeft = e.MarginBounds.Left;
                for (int i = 0; i < m_lRows[m_iNextRow].Length; i++)
                {
                    float fWidth = e.MarginBounds.Width * s_fWidths[i];
                    e.Graphics.DrawString(m_lRows[m_iNextRow][i], m_Font, Brushes.Black, new RectangleF(fLeft, fTop, fWidth, fLineHeight));
                    fLeft += fWidth;
                }
                fTop += fLineHeight;
                m_iNextRow++;
            }
            // Setting HasMorePages makes the print system call OnPrintPage again for the remaining
            // rows.
            e.HasMorePages = m_iNextRow < m_lRows.Count;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Font.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
