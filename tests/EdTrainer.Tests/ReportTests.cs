/*
 * Runs a preliminary information and then a declaration through the main window and checks the
 * printed procedure report. The report is expected to be a single preview page: a header row, then
 * the declaration numbered 2 ahead of the preliminary information numbered 1.
 */
using System.Drawing.Printing;
using Xunit;

namespace EdTrainer.Tests
{
    public class ReportTests
    {
        [Fact]
        public void ReportListsProceduresInPrintDataOrder()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.12001", null, "<PI><cat_ru:DocumentID>PI-1</cat_ru:DocumentID><DeclarantDetails><OrganizationName>ООО Ромашка</OrganizationName></DeclarantDetails></PI>");
                form.ProcessMessages();
                env.Drop("CMN.11023", "DT-PROC-1", TestEnv.Declaration());
                form.ProcessMessages();

                using (ProcedureReport report = form.CreateReport())
                {
                    PreviewPrintController controller = new PreviewPrintController();
                    report.PrintController = controller;
                    // PreviewPrintController renders into memory rather than to a printer, so
                    // Print fills m_lRows and the page count can be checked without a device.
                    report.Print();
                    Assert.Single(controller.GetPreviewPageInfo());
                    Assert.Equal(new[] { "#", "ФИО декларанта", "Поданный документ", "Статус", "Время выполнения (мин.)" }, report.m_lRows[0]);
                    Assert.Equal(new[] { "2", "Иванов Иван ", "Декларация на товары (ДТ)", "Зарегистрирована", "0" }, report.m_lRows[1]);
                    Assert.Equal(new[] { "1", "Не опредлено", "Предварительная информация (ПИ)", "ПИ зарегистрирована", "0" }, report.m_lRows[2]);
                }
            }
        }
    }
}
