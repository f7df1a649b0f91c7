/*
 * xUnit tests for the electronic archive: each starts the trainer through a fresh TestEnv, drops
 * an incoming archive message, runs ProcessMessages and checks the outgoing reply, the archive
 * tables and the grids on the main form. Creating an archive (CMN.00201) must yield a CMN.00003
 * reply and one ED_ARCH_RTU row. Placing documents (CMN.00202) must store ED_ARCHFILE rows and
 * answer each one, and a document for an unknown archive must be refused with CMN.00001.
 */
using System.Data;
using System.Linq;
using System.Xml;
using Xunit;

namespace EdTrainer.Tests
{
    public class ArchiveTests
    {
        /// <summary>
        /// Builds a CMN.00202 body for the given ArchID with fixed document ID A-DOC-1 and code
        /// 04021; passing an empty baseInfo leaves out DocBaseInfo, for which the test below
        /// expects the stored name "Инвойс".
        /// </summary>
        static string Document(string archId, string baseInfo)
        {
            return "<ArchDoc><cat_ru:DocumentID>A-DOC-1</cat_ru:DocumentID><ArchID>" + archId + "</ArchID><ArchDeclID>DECL-1</ArchDeclID>" +
                "<DocCode>04021</DocCode><DocumentModeID>1003202E</DocumentModeID>" + baseInfo + "</ArchDoc>";
        }

        /// <summary>
        /// The request carries no process ID; the returned ArchID comes from the CMN.00003 reply,
        /// and later documents must quote it to be accepted.
        /// </summary>
        static string CreateArchive(TestEnv env, frmMain form)
        {
            env.Drop("CMN.00201", null, "<ArchRequest><cat_ru:DocumentID>A-REQ-1</cat_ru:DocumentID><ArchiveName>Архив Ромашки</ArchiveName><ArchDeclID>DECL-1</ArchDeclID></ArchRequest>");
            form.ProcessMessages();
            return env.Out("CMN.00003").GetElementsByTagName("ArchID")[0].InnerText;
        }

        [Fact]
        public void ArchiveIsCreated()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            {
                string archId = CreateArchive(env, form);
                Assert.Equal("DECL-1", env.Out("CMN.00003").GetElementsByTagName("ArchDeclID")[0].InnerText);
                DataTable archives = TestEnv.Query("SELECT AR_ARCHID, AR_CURUSER, AR_FOLDERNAME, AR_DECLID, AR_CUSTCODE FROM ED_ARCH_RTU");
                // Expected row: the ArchID from the reply, current user 0 as a long, the folder
                // named after ArchiveName, the declaration ID and customs code "10000000".
                Assert.Equal(new object[] { archId, 0L, "Архив Ромашки", "DECL-1", "10000000" }, archives.Rows[0].ItemArray);
                Assert.Equal(1, form.dgvArchives.Rows.Count);
            }
        }

        [Fact]
        public void DocumentsArePutInArchive()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            {
                string archId = CreateArchive(env, form);
                env.Drop("CMN.00202", null, Document(archId, "<DocBaseInfo><PrDocumentName>Счет-фактура</PrDocumentName><PrDocumentNumber>И-7</PrDocumentNumber></DocBaseInfo>"));
                form.ProcessMessages();
                env.Drop("CMN.00202", null, Document(archId, ""));
                form.ProcessMessages();

                DataTable files = TestEnv.Query("SELECT AR_ARCHID, AR_DOCNAME, AR_DOCTYPE, AR_DOCNUMBER, AR_DOCID FROM ED_ARCHFILE ORDER BY ID");
                // AR_ARCHID holds 1, the database ID of the archive row, not the ArchID string;
                // Take(4) skips the generated AR_DOCID, which is checked against the replies
                // instead.
                Assert.Equal(new object[] { 1L, "Счет-фактура", "04021", "И-7" }, files.Rows[0].ItemArray.Take(4).ToArray());
                Assert.Equal(new object[] { 1L, "Инвойс", "04021", "" }, files.Rows[1].ItemArray.Take(4).ToArray());
                // Every CMN.00003F_*.xml reply in the output folder is loaded; one of them must
                // carry the second document's AR_DOCID, and all must refer back to A-DOC-1.
                XmlDocument[] replies = System.IO.Directory.GetFiles(env.OutFolder, "CMN.00003F_*.xml")
                    .Select(f => { XmlDocument d = new XmlDocument(); d.Load(f); return d; }).ToArray();
                Assert.Contains(files.Rows[1][4].ToString(), replies.Select(d => d.GetElementsByTagName("ArchDocID")[0].InnerText));
                Assert.All(replies, d => Assert.Equal("A-DOC-1", d.SelectSingleNode("//Response/RefDocumentID").InnerText));

                // Selecting the archive row is expected to fill dgvArchFiles with that archive's
                // two files.
                form.dgvArchives.Rows[0].Selected = true;
                Assert.Equal(2, form.dgvArchFiles.Rows.Count);
            }
        }

        [Fact]
        public void DocumentForUnknownArchiveIsRefused()
        {
            TestEnv env = new TestEnv();
            using (frmMain form = env.Start())
            {
                env.Drop("CMN.00202", null, Document("NO-SUCH-ARCH", ""));
                form.ProcessMessages();

                // Only the refusal is sent and no file row is written, so an unknown ArchID stops
                // the message before anything is stored.
                Assert.Equal(new[] { "CMN.00001" }, env.OutTypes());
                Assert.Equal("Архив NO-SUCH-ARCH не найден", env.Out("CMN.00001").GetElementsByTagName("ResultDescription")[0].InnerText);
                Assert.Equal(0, TestEnv.Query("SELECT * FROM ED_ARCHFILE").Rows.Count);
            }
        }
    }
}
