/*
 * Keeps a local SQLite file beside the executable in step with five DataGridView controls handed
 * in by the form, and answers lookups about procedures, their messages, requested documents and
 * archive entries. Every method uses the same pattern: SetConnection lazily builds one shared
 * connection, the method opens it, runs a data adapter fill or a reader, writes the result into a
 * grid, a ref parameter or a return value, and closes it again. Because of that shared open and
 * close, methods are not meant to be entered while another one still holds the connection open.
 * CheckWaiteMessage runs a countdown over procedures flagged as waiting: each call lowers the
 * stored counter, and once it reaches zero it fills a Message, calls back and clears the flag. All
 * writes go through ExecuteUpdateQuery or ExecuteInsertQuery, each wrapped in a transaction that
 * is committed before the connection closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;

namespace EdTrainer
{
    class Database
    {
        /// <summary>
        /// No WHERE or ORDER BY, so rows come back in SQLite's own order, and RefreshProcedureGrid
        /// restores the selection only by row index, not by procedure ID.
        /// </summary>
        string i_SQL_MAINGRID = "SELECT ID, PROC_ORG, PROC_STARTTIME, PROC_STATUS, PROC_EDVERSION, PROC_WAITEMSG_CNT, PROC_USERNAME, PROC_PROCEDUREID, PROC_REQUESTDOC_CNT, PROC_CURR_DT, PROC_TYPE, PROC_FILL_PERSON FROM ED_PROCEDURES";
        /// <summary>
        /// Reset and refilled on every RefreshProcedureGrid; i_DT then points at its first table,
        /// which becomes the grid's DataSource.
        /// </summary>
        DataSet i_DS = new DataSet();
        DataTable i_DT = new DataTable();

        /// <summary>
        /// Ends in "MSG_NUMB = ", and RefreshMessageGrid appends the integer procedure ID straight
        /// after it.
        /// </summary>
        string i_SQL_MMSGGRID = "SELECT MSG_EVELOPEID,MSG_INTIME, MSG_TYPE, MSG_TOCUSTDIRECTION, MSG_FILENAME FROM ED_MESSAGES WHERE MSG_NUMB = ";
        DataSet i_DS2 = new DataSet();
        DataTable i_DT2 = new DataTable();

        string i_GETMSG_CNT_BY_TYPE_CNT = "SELECT COUNT(*) FROM ED_MESSAGES WHERE ";
        string i_GETMSG_FILE = "SELECT MSG_FILENAME FROM ED_MESSAGES WHERE ";

        //данные для окна "Общая информация"
        string i_SQL_GETADDITIONAL = "SELECT * FROM ED_PROCEDURES WHERE ID = {0}";

        //данные для окна "Запрашиваемые документы"
        string i_SQL_REQUESTDOC = "SELECT ED_RQ_DOCID, ED_RQ_DOCNAME, ED_RQ_DOCNUMBER, ED_RQ_DOCDATE, ED_RQ_DOCCODE, ED_RQ_ISRECEIVE FROM ED_REQUESTDOC WHERE ED_RQ_PROCID = ";
        DataSet i_DS4 = new DataSet();
        DataTable i_DT4 = new DataTable();

        string i_SQL_MSG_GETLASTID = "SELECT MSG_TYPE, MSG_NUMB FROM ED_MESSAGES WHERE MSG_EVELOPEID = ";
        string i_SQL_MSG_GETMAINID = "SELECT ID, PROC_STATUS, PROC_FEATURE FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = ";

        string i_SQL_PROC_GETREQ_CNT = "SELECT PROC_REQUESTDOC_CNT FROM ED_PROCEDURES WHERE ID = ";
        /// <summary>
        /// Prefix for every procedure update; callers append the SET list and a WHERE ID clause,
        /// and CheckWaiteMessage chains several such statements, separated by semicolons, into one
        /// string.
        /// </summary>
        string i_SQL_MSG_UPDATE = "UPDATE ED_PROCEDURES SET ";
        /// <summary>
        /// CheckWaiteMessage reads these columns by name from the filled table, so a renamed column
        /// here breaks that loop at run time.
        /// </summary>
        string i_SQL_PROC_SELECTWAITE = "SELECT ID, PROC_PROCEDUREID, PROC_CUSTCODE, PROC_EDVERSION, PROC_USERNAME, PROC_USERID, PROC_WAITEMSG_TYPE, PROC_WAITEMSG_CNT, PROC_WAITEMSG_INITEVELOPE, PROC_WAITEMSG_DOCID, PROC_CURUSER, PROC_WAITEMSG_DESCR " +
                                          "FROM ED_PROCEDURES WHERE PROC_IS_WAITEMSG = 1"; //сообщение  ожидающее отправления
        string i_SQL_MSG_GETMAINDT_FNAME_DOCID = "SELECT PROC_CURR_DT, PROC_CURR_DT_DOCID, PROC_CONTAINER_ID FROM ED_PROCEDURES WHERE ID=";
        /// <summary>
        /// Counts only requested documents whose ED_RQ_ISRECEIVE is 0; the procedure ID is appended
        /// as text.
        /// </summary>
        string i_SQL_MSG_REGQUESTDOC_ANSWERCNT = "SELECT COUNT(*) FROM ED_REQUESTDOC WHERE ED_RQ_ISRECEIVE = 0 and ED_RQ_PROCID= ";

        DataSet i_DS3 = new DataSet();
        DataTable i_DT3 = new DataTable();

        /// <summary>
        /// One connection for the object's lifetime; it is created on first use by SetConnection,
        /// then opened and closed around each call.
        /// </summary>
        System.Data.SQLite.SQLiteConnection i_sql_con;
        /// <summary>
        /// Reassigned by most methods, so it only ever holds the command of the latest call.
        /// </summary>
        System.Data.SQLite.SQLiteCommand i_sql_cmd;
        System.Data.SQLite.SQLiteDataAdapter i_DB;
        System.Data.SQLite.SQLiteDataAdapter i_DB2;
        System.Data.SQLite.SQLiteDataAdapter i_DB3;
        System.Data.SQLite.SQLiteDataAdapter i_DB4;

        string iDBName;

        System.Windows.Forms.DataGridView i_GridView;   //общая информация
        System.Windows.Forms.DataGridView i_MSGGridView;    //сообщения
        System.Windows.Forms.DataGridView i_RegDocGrid; //документы
        /// <summary>
        /// Collects the batched UPDATE statements in CheckWaiteMessage; it is emptied at the start
        /// of each run.
        /// </summary>
        string i_sUpdateMsgConcat = "";

        //окна отображения информации по архиву ртуа
        System.Windows.Forms.DataGridView i_DGrid_ARCHRTU;
        System.Windows.Forms.DataGridView i_DGrid_FILESRTU;
        string i_SQL_RTUFOLDER = "SELECT ID, AR_ARCHID, AR_CURUSER, AR_FOLDERNAME, AR_CREATETIME, AR_DECLID, AR_CUSTCODE FROM ED_ARCH_RTU";
        string i_SQL_RTUFILE = "SELECT ID, AR_ARCHID, AR_DOCNAME, AR_DOCTYPE, AR_DOCNUMBER, AR_CREATETIME, AR_DOCID FROM ED_ARCHFILE WHERE AR_ARCHID = ";
        DataSet i_DS_ARCH = new DataSet();
        DataTable i_DT_ARCH = new DataTable();
        DataSet i_DS_AFILE = new DataSet();
        DataTable i_DT_AFILE = new DataTable();
        string i_SQL_GET_RTU_ID = "SELECT ID FROM ED_ARCH_RTU WHERE AR_ARCHID =";
        System.Data.SQLite.SQLiteDataAdapter i_DB_ARCH;
        System.Data.SQLite.SQLiteDataAdapter i_DB_AFILE;

        string i_SQL_PROC_GETALLREQDOC = "SELECT * FROM ED_REQUESTDOC WHERE ED_RQ_PROCID = ";
        DataSet i_DS5 = new DataSet();
        System.Data.SQLite.SQLiteDataAdapter i_DB5;

        string i_SQL_PROC_COUNT = "SELECT COUNT(*) FROM ED_PROCEDURES";

        /// <summary>
        /// Only stores the grid references; the database is not touched until the first refresh or
        /// query.
        /// </summary>
        public Database(ref System.Windows.Forms.DataGridView nGrid, ref System.Windows.Forms.DataGridView nMsgGrid, ref System.Windows.Forms.DataGridView nRegDocGrid, ref System.Windows.Forms.DataGridView nDGrid_ARCHRTU, ref System.Windows.Forms.DataGridView nDGrid_FILESRTU)
        {
            i_GridView = nGrid;
            i_MSGGridView = nMsgGrid;
            i_RegDocGrid = nRegDocGrid;
            i_DGrid_ARCHRTU = nDGrid_ARCHRTU;
            i_DGrid_FILESRTU = nDGrid_FILESRTU;
        }
        /// <summary>
        /// Builds the connection object once, pointing at ED_DATA.db in the startup folder; it is
        /// not opened here, so every caller must Open and Close it itself.
        /// </summary>
        private void SetConnection()
        {
            if (i_sql_con == null)
            {
                iDBName = Path.Combine(Application.StartupPath, "ED_DATA.db");
                i_sql_con = new SQLiteConnection("Data Source=" + iDBName + ";Version=3;New=False;Compress=True;");
            }
        }
        public void RefreshProcedureGrid()
        {
            // The selected row index is taken before rebinding, because the grid's rows are
            // rebuilt from the new table. Example: row 3 selected and five rows after refresh, so
            // row 3 is selected again; if the table shrank to three rows, index 3 is out of range
            // and nothing is re-selected. Index 0 is never restored explicitly.
            int niSelRow = 0;

            if (i_GridView.SelectedRows.Count > 0)
                niSelRow = i_GridView.SelectedRows[0].Cells[0].RowIndex;


            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();

            string sSQL = i_SQL_MAINGRID;

            i_DB = new SQLiteDataAdapter(sSQL, i_sql_con);

            // Reset drops the previous tables, so Fill creates a fresh Tables[0] instead of
            // merging new rows into the old ones.
            i_DS.Reset();
            i_DB.Fill(i_DS);
            i_DT = i_DS.Tables[0];
            i_GridView.DataSource = i_DT;
            // The grid reads from the in-memory DataTable, so the connection can close before the
            // grid is refreshed.
            i_sql_con.Close();
            i_GridView.Refresh();
            i_GridView.Update();

            if (niSelRow > 0 && niSelRow < i_GridView.Rows.Count)
            {
                i_GridView.Rows[niSelRow].Selected = true;
            }
        }

        //обновить данные на вкладке "АРХИВ ДЕКЛАРАЦИЙ РТУА"
        public void RefreshArchiveGrid()
        {
            int niSelRow = 0;
            if (i_DGrid_ARCHRTU.SelectedRows.Count > 0)
                niSelRow = i_DGrid_ARCHRTU.SelectedRows[0].Cells[0].RowIndex;

            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();

            string sSQL = i_SQL_RTUFOLDER;

            i_DB_ARCH = new SQLiteDataAdapter(sSQL, i_sql_con);

            // Same clear-then-fill step as the procedure grid, so the archive grid never shows
            // rows from both the old and the new fill.
            i_DS_ARCH.Reset();
            i_DB_ARCH.Fill(i_DS_ARCH);
            i_DT_ARCH = i_DS_ARCH.Tables[0];
            i_DGrid_ARCHRTU.DataSource = i_DT_ARCH;
            i_sql_con.Close();

            if (niSelRow > 0 && niSelRow < i_DGrid_ARCHRTU.Rows.Count)
            {
                i_DGrid_ARCHRTU.Rows[niSelRow].Selected = true;
            }
        }

        //обновить данные для отображения файлов архива в РТУ
        public void RefreshRTUFileGrid(string nArchID)
        {
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();

            // The archive ID is bound as a parameter, and a null ID is sent as an empty string.
            string sSQL = i_SQL_RTUFILE + "@ArchID";

            i_DB_AFILE = new SQLiteDataAdapter(sSQL, i_sql_con);
            i_DB_AFILE.SelectCommand.Parameters.AddWithValue("@ArchID", nArchID ?? "");

            i_DS_AFILE.Reset();
            i_DB_AFILE.Fill(i_DS_AFILE);
            i_DT_AFILE = i_DS_AFILE.Tables[0];
            i_DGrid_FILESRTU.DataSource = i_DT_AFILE;
            i_sql_con.Close();
        }     

        //обновить данные на вкладке "СООБЩЕНИЯ ЭД"
        public void RefreshMessageGrid(int nID)
        {
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();

            // nID is an int, so appending it as text puts only digits and an optional sign into
            // the statement.
            string sSQL = i_SQL_MMSGGRID + nID.ToString();

            i_DB2 = new SQLiteDataAdapter(sSQL, i_sql_con);

            i_DS2.Reset();
            i_DB2.Fill(i_DS2);
            i_DT2 = i_DS2.Tables[0];
            i_MSGGridView.DataSource = i_DT2;
            i_sql_con.Close();
        }

        //обновить данные на вкладке "РЕГИСТРАЦИЯ ДОКУМЕНТОВ"
        public void RefreshGetDocGrid(int nID)
        {
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();

            string sSQL = i_SQL_REQUESTDOC + nID.ToString();


            i_DB4 = new SQLiteDataAdapter(sSQL, i_sql_con);

            i_DS4.Reset();
            i_DB4.Fill(i_DS4);
            i_DT4 = i_DS4.Tables[0];
            i_RegDocGrid.DataSource = i_DT4;
            i_sql_con.Close();
        }

        //получить "последнее" ID сообщения по EnvelopeID
        public void GetLastMessageID(string nsProcedure, string nsInitEvelopeId, ref string nsMeType, ref int niMsgNumb)
        {
            // The outputs are reset first, so a missing row leaves type "" and number 0. A row
            // whose MSG_TYPE is empty or NULL (DBNull prints as "") gives -1; otherwise the row's
            // MSG_NUMB is returned. Example: a row with type "A" and number 17 gives ("A", 17).
            nsMeType = "";
            niMsgNumb = 0;

            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            i_sql_cmd.CommandText = i_SQL_MSG_GETLASTID + "@EnvelopeID AND MSG_PROCEDUREID = @Procedure";
            i_sql_cmd.Parameters.AddWithValue("@EnvelopeID", nsInitEvelopeId ?? "");
            i_sql_cmd.Parameters.AddWithValue("@Procedure", nsProcedure ?? "");

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                // Only the first row is read, and with no ORDER BY that is whichever row SQLite
                // returns first for this envelope and procedure.
                if (reader.Read())
                {
                    nsMeType = reader[0].ToString();
                    if (nsMeType == "")
                        niMsgNumb = -1;
                    else
                        niMsgNumb = Convert.ToInt32(reader[1]);
                }
            }

            i_sql_con.Close();
        }


        /// <summary>
        /// Same lookup and the same 0 / -1 / MSG_NUMB outcomes as the overload above, but matched
        /// on the envelope ID alone.
        /// </summary>
        public void GetLastMessageID(string nsInitEvelopeId, ref string nsMeType, ref int niMsgNumb)
        {
            nsMeType = "";
            niMsgNumb = 0;


            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            i_sql_cmd.CommandText = i_SQL_MSG_GETLASTID + "@EnvelopeID";
            i_sql_cmd.Parameters.AddWithValue("@EnvelopeID", nsInitEvelopeId ?? "");

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    nsMeType = reader[0].ToString();
                    if (nsMeType == "")
                        niMsgNumb = -1;
                    else
                        niMsgNumb = Convert.ToInt32(reader[1]);
                }
            }

            i_sql_con.Close();
        }

        //получить ID сообщения по ID _Procedure
        public void GetMainID(string nsProcedure, ref int niMsgNumb)
        {
            // Discards the status and feature values that the full overload also reads.
            string lsStatus = "";
            int lnFeatures = 0;
            GetMainID(nsProcedure, ref niMsgNumb, ref lsStatus, ref lnFeatures);
        }

        //получить ID сообщения по ID _Procedure
        public void GetMainID(string nsProcedure, ref int niMsgNumb, ref string nsStatus, ref int nfeatures)
        {

            // Only niMsgNumb is reset. nsStatus and nfeatures keep the caller's values when no row
            // matches, and nfeatures also keeps its value when PROC_FEATURE is empty or NULL.
            niMsgNumb = 0;
            string sMsgID = "";


            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            i_sql_cmd.CommandText = i_SQL_MSG_GETMAINID + "@Procedure";
            i_sql_cmd.Parameters.AddWithValue("@Procedure", nsProcedure ?? "");

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    sMsgID = reader[0].ToString();
                    nsStatus = reader[1].ToString();
                    if (reader[2].ToString() != "")
                    {
                        // int.Parse throws if PROC_FEATURE holds text that is not an integer.
                        nfeatures = int.Parse(reader[2].ToString());
                    }


                    // The result is 0 when no row matches, -1 when the ID reads as empty, and
                    // otherwise the procedure's ID, which is the key the other methods take as
                    // niMsgNumb.
                    if (sMsgID == "")
                        niMsgNumb = -1;
                    else
                        niMsgNumb = Convert.ToInt32(sMsgID);
                }
            }

            i_sql_con.Close();
        }

        /// <summary>
        /// nMSgCnt is changed only when the procedure row exists and its count is not NULL.
        /// </summary>
        public void GetRequestMSGCnt(int niMsgNumb, ref int nMSgCnt)
        {
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            // The argument is the procedure's row ID, appended as digits, not a message number.
            i_sql_cmd.CommandText = i_SQL_PROC_GETREQ_CNT + niMsgNumb.ToString();

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read() && reader[0] != DBNull.Value)
                {
                    nMSgCnt = Convert.ToInt32(reader[0]);
                }
            }

            i_sql_con.Close();
        }

        public int ExecuteInsertQuery(string n_txtQuery)
        {
            // Runs the same insert path with an empty parameter array.
            return ExecuteInsertQuery(n_txtQuery, new SQLiteParameter[0]);
        }

        /// <summary>
        /// То же, значения передаются параметрами.
        /// </summary>
        public int ExecuteInsertQuery(string n_txtQuery, SQLiteParameter[] nParams)
        {
            SetConnection();
            i_sql_con.Open();
            int retValue = 0;
            using (SQLiteTransaction sqlTransaction = i_sql_con.BeginTransaction())
            {
                using (var command = i_sql_con.CreateCommand())
                {
                    i_sql_cmd = i_sql_con.CreateCommand();
                    // "SELECT last_insert_rowid();" is appended directly, so n_txtQuery must end
                    // with its own semicolon. The insert and this SELECT run in the same command
                    // and transaction, so the first row read holds the new rowid. Example: "INSERT
                    // INTO T(A) VALUES(@a);" returns the new row's ID.
                    i_sql_cmd.CommandText = n_txtQuery + "SELECT last_insert_rowid();";
                    i_sql_cmd.Parameters.AddRange(nParams);

                    using (var reader = i_sql_cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The rowid is a 64-bit value; Convert.ToInt32 throws once it exceeds
                            // int.MaxValue, and retValue stays 0 if no row is read.
                            retValue = Convert.ToInt32(reader[0]);
                        }
                    }
                }
                sqlTransaction.Commit();
            }
            i_sql_con.Close();
            return retValue;
        }

        public int GetRequestDocCnt(int niMsgNumb)
        {

            int nResCnt = 0;
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            // COUNT(*) always returns one row, so a procedure with no unreceived documents yields
            // 0 rather than leaving the default.
            i_sql_cmd.CommandText = i_SQL_MSG_REGQUESTDOC_ANSWERCNT + niMsgNumb.ToString();

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    nResCnt = Convert.ToInt32(reader[0]);
                }
            }
            i_sql_con.Close();

            return nResCnt;
        }

        public int GetProCount()
        {

            int iRetCount = 0;
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            // Counts every procedure row; the result is 0 only for an empty table.
            i_sql_cmd.CommandText = i_SQL_PROC_COUNT;

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    iRetCount = Convert.ToInt32(reader[0]);
                }
            }
            i_sql_con.Close();

            return iRetCount;
        }
        
        //получить кол-во сообщений определенного типа
        public int GetMsgTypeCount(int iMSGId, string iMSGType)
        {
            int iRetCount = 0;

            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            // The ID is inlined as digits while the type is bound as a parameter; a null type is
            // sent as "".
            i_sql_cmd.CommandText = i_GETMSG_CNT_BY_TYPE_CNT + " MSG_NUMB = " + iMSGId.ToString() + " AND MSG_TYPE = @MsgType";
            i_sql_cmd.Parameters.AddWithValue("@MsgType", iMSGType ?? "");

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    iRetCount = Convert.ToInt32(reader[0]);
                }
            }
            i_sql_con.Close();

            return iRetCount;
        }

        //получить путь к файлу сообщения определенного типа
        public string GetFilePathByType(int iMSGId, string iMSGType)
        {
            string iRetCount = "";

            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            // Returns MSG_FILENAME from the first matching row, or "" when nothing matches or the
            // column is NULL.
            i_sql_cmd.CommandText = i_GETMSG_FILE + " MSG_NUMB = " + iMSGId.ToString() + " AND MSG_TYPE = @MsgType";
            i_sql_cmd.Parameters.AddWithValue("@MsgType", iMSGType ?? "");

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    iRetCount = reader[0].ToString();
                }
            }
            i_sql_con.Close();

            return iRetCount;
        }

        //получить ID в архиве РТУ по номеру
        public int GetArchId(string nARCHID)
        {
            // Starts at -1, so a missing archive is told apart from a real ID. The match is on
            // AR_ARCHID, and the value returned is the table's own ID column.
            int iRetCount = -1;

            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            i_sql_cmd.CommandText = i_SQL_GET_RTU_ID + "@ArchID";
            i_sql_cmd.Parameters.AddWithValue("@ArchID", nARCHID ?? "");

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    iRetCount = Convert.ToInt32(reader[0]);
                }
            }
            i_sql_con.Close();

            return iRetCount;
        }

        //проверка сообщений ожидающих отправки
        public void CheckWaiteMessage(callBackForWaiteMessage nCallFunc, ref Message nEdMSG)
        {
            // Waiting rows are loaded into i_DT3 first, and the connection is closed before the
            // loop. The callback therefore runs with the connection closed and can call other
            // methods of this class.
            int nContCount, nMsgID;

            SetConnection();
            i_sql_con.Open();

            string sSQL = i_SQL_PROC_SELECTWAITE;

            i_DB3 = new SQLiteDataAdapter(sSQL, i_sql_con);

            i_DS3.Reset();
            i_DB3.Fill(i_DS3);
            i_DT3 = i_DS3.Tables[0];
            i_sql_con.Close();

            i_sUpdateMsgConcat = "";

            for (int i = 0; i < i_DT3.Rows.Count; i++)
            {
                // PROC_WAITEMSG_CNT, ID and PROC_CURUSER must hold integer text; a NULL reads as
                // "" and makes the conversion throw before any update is written.
                nContCount = Convert.ToInt32(i_DT3.Rows[i]["PROC_WAITEMSG_CNT"].ToString());
                nMsgID = Convert.ToInt32(i_DT3.Rows[i]["ID"].ToString());

                // A counter at or below zero means the message is due. Example: when the counter
                // is stored as 2, the next call writes 1, the one after writes 0, and the third
                // call fires the callback.
                if (nContCount <= 0)
                {
                    // The same nEdMSG object is overwritten for each due row, so after the method
                    // returns it holds the last due row's values. The callback itself receives
                    // only the type, the procedure ID and the current user.
                    nEdMSG.MessageType = i_DT3.Rows[i]["PROC_WAITEMSG_TYPE"].ToString();
                    nEdMSG.DocumentID = i_DT3.Rows[i]["PROC_WAITEMSG_DOCID"].ToString();
                    nEdMSG.EnvelopeID = i_DT3.Rows[i]["PROC_WAITEMSG_INITEVELOPE"].ToString();

                    nEdMSG.CustomsCode = i_DT3.Rows[i]["PROC_CUSTCODE"].ToString();
                    nEdMSG.ProccessID = i_DT3.Rows[i]["PROC_PROCEDUREID"].ToString();
                    nEdMSG.UserName = i_DT3.Rows[i]["PROC_USERNAME"].ToString();
                    nEdMSG.UserId = i_DT3.Rows[i]["PROC_USERID"].ToString();
                    nEdMSG.SoftVersion = i_DT3.Rows[i]["PROC_EDVERSION"].ToString();
                    nEdMSG.i_CurUser = int.Parse(i_DT3.Rows[i]["PROC_CURUSER"].ToString());
                    nEdMSG.i_sWaitDescription = i_DT3.Rows[i]["PROC_WAITEMSG_DESCR"].ToString();
                    nCallFunc(nEdMSG.MessageType, nMsgID, nEdMSG.i_CurUser);

                    // Clears the waiting flag, type, counter, envelope and document ID, but leaves
                    // PROC_CURUSER and PROC_WAITEMSG_DESCR as they were.
                    i_sUpdateMsgConcat = i_sUpdateMsgConcat + i_SQL_MSG_UPDATE + " PROC_IS_WAITEMSG=0,  PROC_WAITEMSG_TYPE='', PROC_WAITEMSG_CNT=0, PROC_WAITEMSG_INITEVELOPE='', PROC_WAITEMSG_DOCID='' WHERE ID=" + nMsgID.ToString() + ";";
                }
                else
                {
                    nContCount--;
                    i_sUpdateMsgConcat = i_sUpdateMsgConcat + i_SQL_MSG_UPDATE + " PROC_WAITEMSG_CNT=" + nContCount.ToString() + " WHERE ID=" + nMsgID.ToString() + ";";
                }
            }

            // All queued statements run once, in one transaction, after every callback has
            // returned; if a callback throws, none of the decrements or clears are written. With
            // no waiting rows the string is empty and ExecuteUpdateQuery skips it.
            ExecuteUpdateQuery(i_sUpdateMsgConcat);
        }

        /// <summary>
        /// Arms or changes a procedure's waiting state. Numbers are inlined as digits and strings
        /// are bound as parameters. CheckWaiteMessage only picks rows where nbMSGStatus was written
        /// as 1, niMsgCnt is its countdown, and nCurrMsg is stored in PROC_CURUSER, later passed to
        /// the callback.
        /// </summary>
        public void UpdateProc_WriteWaiteMsg(int niMsgId, int nbMSGStatus, string niMSGType, int niMsgCnt,
                                                                     string nsEnvelopeId, string nsDocumentID, int nCurrMsg, string iDescr = "")
        {
            string sSQL = i_SQL_MSG_UPDATE + " PROC_IS_WAITEMSG=" + nbMSGStatus.ToString() + ",  PROC_WAITEMSG_TYPE=@MsgType" +
               ", PROC_WAITEMSG_CNT=" + niMsgCnt.ToString() + ", PROC_WAITEMSG_INITEVELOPE=@EnvelopeID" +
               ", PROC_WAITEMSG_DOCID=@DocumentID, PROC_CURUSER=" + nCurrMsg.ToString() + ", PROC_WAITEMSG_DESCR=@Descr  WHERE ID=" + niMsgId.ToString();
            ExecuteUpdateQuery(sSQL, new SQLiteParameter[]
            {
                new SQLiteParameter("@MsgType", (object)(niMSGType ?? "")),
                new SQLiteParameter("@EnvelopeID", (object)(nsEnvelopeId ?? "")),
                new SQLiteParameter("@DocumentID", (object)(nsDocumentID ?? "")),
                new SQLiteParameter("@Descr", (object)(iDescr ?? ""))
            });
        }

        /// <summary>
        /// Same update as UpdateProc_WriteWaiteMsg, but the envelope, document ID and PROC_CURUSER
        /// columns keep their stored values.
        /// </summary>
        public void UpdateProc_WriteWaiteMsg2(int niMsgId, int nbMSGStatus, string niMSGType, int niMsgCnt, string iDescr)
        {
            string sSQL = i_SQL_MSG_UPDATE + " PROC_IS_WAITEMSG=" + nbMSGStatus.ToString() + ",  PROC_WAITEMSG_TYPE=@MsgType" +
               ", PROC_WAITEMSG_CNT=" + niMsgCnt.ToString() + ", PROC_WAITEMSG_DESCR=@Descr  WHERE ID=" + niMsgId.ToString();
            ExecuteUpdateQuery(sSQL, new SQLiteParameter[]
            {
                new SQLiteParameter("@MsgType", (object)(niMSGType ?? "")),
                new SQLiteParameter("@Descr", (object)(iDescr ?? ""))
            });
        }

        public void ExecuteUpdateQuery(string niSQL)
        {
            // Runs the parameterised overload with no parameters.
            ExecuteUpdateQuery(niSQL, new SQLiteParameter[0]);
        }

        public void ExecuteUpdateQuery(string niSQL, SQLiteParameter[] nParams)
        {
            // A string of five characters or fewer is skipped without opening the connection,
            // which is how the empty batch from CheckWaiteMessage is ignored. A null string throws
            // on Length.
            if (niSQL.Length > 5)
            {
                SetConnection();
                i_sql_con.Open();
                using (SQLiteTransaction sqlTransaction = i_sql_con.BeginTransaction())
                {
                    using (var command = i_sql_con.CreateCommand())
                    {
                        // A string holding several semicolon-separated statements runs through one
                        // ExecuteNonQuery inside the single transaction.
                        command.CommandText = niSQL;
                        command.Parameters.AddRange(nParams);
                        command.ExecuteNonQuery();
                    }
                    sqlTransaction.Commit();
                }
                i_sql_con.Close();
            }
        }

        //получить основной XML, ID документа и ID контейнера процедуры
        public void GetMainDTXMLFNameAndDocId(int niMsgNumb, ref string nsXMLFName, ref string nsDocId, ref string nsContId)
        {

            // Unlike GetLastMessageID, the ref outputs are not reset, so they keep the caller's
            // values when no procedure row matches.
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            i_sql_cmd.CommandText = i_SQL_MSG_GETMAINDT_FNAME_DOCID + niMsgNumb.ToString();

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    nsXMLFName = reader["PROC_CURR_DT"].ToString();
                    nsDocId = reader["PROC_CURR_DT_DOCID"].ToString();
                    nsContId = reader["PROC_CONTAINER_ID"].ToString();
                }
            }

            i_sql_con.Close();
        }

        public string GetMainXML(int ID)
        {
            string sResVal = "";

            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            // Uses the same query as GetMainDTXMLFNameAndDocId but keeps only PROC_CURR_DT,
            // returning "" when the ID matches no row.
            i_sql_cmd.CommandText = i_SQL_MSG_GETMAINDT_FNAME_DOCID + ID.ToString();

            using (var reader = i_sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    sResVal = reader["PROC_CURR_DT"].ToString();
                }
            }

            i_sql_con.Close();
            return sResVal;
        }

        public void GetAdditionalInfo(int niMsgNumb, ref string UserID, ref string UserName, ref string CustomsCode, ref int userid)
        {

            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            // niMsgNumb is an int formatted into the {0} placeholder, so only digits and an
            // optional sign reach the statement.
            i_sql_cmd.CommandText = string.Format(i_SQL_GETADDITIONAL, niMsgNumb);

            // finally closes the connection even when int.Parse on PROC_CURUSER throws; in that
            // case the three string outputs have already been assigned.
            try
            {
                using (var reader = i_sql_cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        UserID = reader["PROC_USERID"].ToString();
                        UserName = reader["PROC_USERNAME"].ToString();
                        CustomsCode = reader["PROC_CUSTCODE"].ToString();
                        userid = int.Parse(reader["PROC_CURUSER"].ToString());
                    }
                }
            }
            finally
            {
                i_sql_con.Close();
            }
        }

        public void GetAllReqDoc(int isMSGNumb, ref DataTable n_DT5)
        {
            SetConnection();
            i_sql_con.Open();

            // Selects every column of the requested documents, unlike the grid query, and hands
            // the first filled table back through n_DT5.
            string sSQL = i_SQL_PROC_GETALLREQDOC + isMSGNumb.ToString();

            i_DB5 = new SQLiteDataAdapter(sSQL, i_sql_con);

            i_DS5.Reset();
            i_DB5.Fill(i_DS5);
            n_DT5 = i_DS5.Tables[0];
            i_sql_con.Close();
        }

        //получить данные для печати
        public DataTable GetPrintData(ref Dictionary<string, string> columns)
        {
            //названия колонок
            columns.Clear();
            // Keys are the result column names and values are the print headers. ROW and WORKTIME
            // are computed in the query below, not stored columns.
            columns.Add("ROW", "#");
            columns.Add("PROC_FILL_PERSON", "ФИО декларанта");
            columns.Add("PROC_TYPE", "Поданный документ");
            columns.Add("PROC_STATUS", "Статус");
            columns.Add("WORKTIME", "Время выполнения (мин.)");

            //получить рекордсет
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            // ROW counts the procedures whose ID is not greater than this row's, so it is the rank
            // by ID: IDs 3, 7 and 9 give 1, 2 and 3 whatever the name ordering. WORKTIME is the
            // JulianDay difference in days times 1440, truncated by the cast: 10:00 to 10:45:30
            // gives 45.5, stored as 45. It is NULL when either time is NULL or cannot be parsed.
            i_DB = new SQLiteDataAdapter("SELECT (select count(*) from ED_PROCEDURES b  where a.id >= b.id) as ROW, PROC_FILL_PERSON, PROC_TYPE, PROC_STATUS, Cast((JulianDay(PROC_LMSGTIME) - JulianDay(PROC_STARTTIME)) * 24 * 60 As Integer) as WORKTIME FROM ED_PROCEDURES as a ORDER BY PROC_FILL_PERSON", i_sql_con);
            // своя выборка: i_DS держит таблицу грида процедур
            DataSet ds = new DataSet();
            i_DB.Fill(ds);
            DataTable t = ds.Tables[0];
            i_sql_con.Close();

            return t;
        }
    }
}
