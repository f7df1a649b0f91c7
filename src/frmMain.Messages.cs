/*
 * Polls each active user's input folder for XML messages and routes each by its type string to a
 * branch. A branch opens or finds a row in ED_PROCEDURES, logs the message to ED_MESSAGES, writes
 * template-based replies to the user's output folder and may queue timed waits. Waits collect in
 * m_lWaits until WriteWaits stores them through Database.UpdateProc_WriteWaiteMsg.
 * Database.CheckWaiteMessage then calls WaitMessageCallback with a message type, procedure ID and
 * user index, and that call continues the procedure according to the scenario flags in
 * GlobalSettings. m_InMessage serves every received file in turn, and m_WaitMessage serves every
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace EdTrainer
{
    /// <summary>
    /// Обработка сообщений: прием из папок пользователей, ответы по сценариям, ожидания.
    /// </summary>
    partial class frmMain
    {
        /// <summary>
        /// Both container lists take the same registration branch in DispatchMessage; only the wait
        /// queued afterwards differs.
        /// </summary>
        static readonly string[] s_DTContainers = { "CMN.11023", "CMN.11024", "CMN.11025", "CMN.11044", "CMN.11048", "CMN.11126", "CMN.11141", "CMN.11253" };
        static readonly string[] s_TDContainers = { "CMN.15003", "CMN.15027", "CMN.15030", "CMN.15035" };
        /// <summary>
        /// These message types always open a new procedure; there is no lookup by process ID.
        /// </summary>
        static readonly string[] s_PIMessages = { "CMN.12001", "CMN.12066", "CMN.12068", "CMN.12142" };
        // сценарии ДТ, которые не отправляются сразу после регистрации
        static readonly string[] s_DTNotOnRegistration = { "SC_PROTOKOL", "SC_PRIZNAK", "SC_NOTREG", "SC_ZAPDOC", "SC_NOTVIP", "SC_SCANAFTEREND", "SC_ENDZAP", "SC_ENDOFORM" };

        // начатые ожидания записываются после приема сообщений и после CheckWaiteMessage:
        // CheckWaiteMessage снимает сработавшие ожидания только после своего цикла
        struct ed2Wait
        {
            /// <summary>
            /// m_iID is the ED_PROCEDURES row ID, and m_iCount is a timePeriod setting copied at
            /// the time the wait is queued.
            /// </summary>
            public int m_iID;
            public string m_sType;
            public int m_iCount;
            public string m_sEnvelopeID;
            public string m_sDocumentID;
            public int m_iCurUser;
            /// <summary>
            /// Holds extra text for the wait; the CMN.12091 wait stores the message's PiIDData
            /// here.
            /// </summary>
            public string m_sDescr;
        }
        /// <summary>
        /// Filled by WaitMessage and emptied by WriteWaits; it never keeps entries from one tick to
        /// the next.
        /// </summary>
        List<ed2Wait> m_lWaits = new List<ed2Wait>();

        /// <summary>
        /// Один такт таймера: входящие папки активных пользователей, затем ожидающие сообщения
        /// </summary>
        public void ProcessMessages()
        {
            // The index i becomes i_CurUser, and SendMessage later uses it to pick the output
            // folder from m_alUsers, so the list order must match between receipt and reply.
            for (int i = 0; i < m_Settings.m_alUsers.Count; i++)
            {
                ed2user user = (ed2user)m_Settings.m_alUsers[i];
                if (!user.isActive || !Directory.Exists(user.inFolder))
                {
                    continue;
                }
                // Files that LoadInMessage rejects are neither moved nor deleted, so they are read
                // again on every tick.
                foreach (string sFileName in Directory.GetFiles(user.inFolder, "*.xml"))
                {
                    if (!m_InMessage.LoadInMessage(sFileName))
                    {
                        continue;
                    }
                    m_InMessage.i_CurUser = i;
                    // The file is moved before dispatch, so every database row and wait refers to
                    // its path in the Messages folder.
                    DispatchMessage(m_InMessage, MoveToMessages(sFileName));
                }
            }

            WriteWaits();
            m_DB.CheckWaiteMessage(WaitMessageCallback, ref m_WaitMessage);
            WriteWaits();
            // The grids are redrawn once per tick, after all inserts, updates and waits are
            // written.
            RefreshGrids();
        }

        // обработанный файл переносится в папку Messages рядом с программой
        private string MoveToMessages(string n_sFileName)
        {
            string sFolder = Path.Combine(Application.StartupPath, "Messages");
            Directory.CreateDirectory(sFolder);
            string sStored = Path.Combine(sFolder, Path.GetFileName(n_sFileName));
            // On a name clash, a GUID prefix is added, e.g. "a.xml" is stored as "<guid>_a.xml",
            // and the earlier copy is kept.
            if (File.Exists(sStored))
            {
                sStored = Path.Combine(sFolder, Guid.NewGuid().ToString() + "_" + Path.GetFileName(n_sFileName));
            }
            File.Move(n_sFileName, sStored);
            return sStored;
        }

        private void DispatchMessage(Message m, string n_sFile)
        {
            int niID = 0;
            string sType = m.MessageType;
            // A start message always opens a new procedure and gets the ED.11002 reply.
            if (sType == "ED.11001")
            {
                niID = NewProcedure(m, "Открыта");
                AddMessage(niID, m, m.EnvelopeID, sType, 1, n_sFile);
                SendMessage(m, niID, "ED.11002");
            }
            else if (Array.IndexOf(s_DTContainers, sType) >= 0 || Array.IndexOf(s_TDContainers, sType) >= 0)
            {
                m_DB.GetMainID(m.ProccessID, ref niID);
                // A container whose process ID matches no procedure gets a new one, so it is
                // always logged.
                if (niID <= 0)
                {
                    niID = NewProcedure(m, "Открыта");
                }
                AddMessage(niID, m, m.EnvelopeID, sType, 1, n_sFile);
                // When GetMainXML returns text, the container is only logged and acknowledged:
                // procedure fields stay as they are and no wait is queued.
                if (m_DB.GetMainXML(niID) != "")
                {
                    SendMessage(m, niID, "CMN.00002");
                    return;
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(m.msgBody);
                string sDocID = XmlExtension.getm(xDoc, "ESADout_CU/DocumentID");
                // When ESADout_CU/DocumentID yields an empty string, the container ID is used as
                // the document ID instead.
                if (sDocID == "")
                {
                    sDocID = m.ED_ContainerID;
                }
                // DocumentID is set before WaitMessage, so the queued wait records this ID.
                m.DocumentID = sDocID;
                m.MainDT_XMLFName = n_sFile;
                m.MainDTDocumentID = sDocID;
                UpdateProcedure(niID, "PROC_CURR_DT = @File, PROC_CURR_DT_DOCID = @DocID, PROC_CONTAINER_ID = @ContID, PROC_FILL_PERSON = @Person, PROC_TYPE = @Type, PROC_STATUS = @Status",
                    new SQLiteParameter("@File", n_sFile), new SQLiteParameter("@DocID", sDocID), new SQLiteParameter("@ContID", m.ED_ContainerID),
                    new SQLiteParameter("@Person", m.FillPerson), new SQLiteParameter("@Type", m_Const.getXmlDoMessages(sType)), new SQLiteParameter("@Status", "Подана"));
                SendMessage(m, niID, "CMN.00002");
                // A DT gets an optional ED.11006 when isRemoteDecl is true and then waits for
                // CMN.11001; a TD waits for CMN.15005. Both use timePeriod1.
                if (Array.IndexOf(s_DTContainers, sType) >= 0)
                {
                    if (m.isRemoteDecl())
                    {
                        SendMessage(m, niID, "ED.11006");
                    }
                    WaitMessage(m, niID, "CMN.11001", m_Settings.timePeriod1);
                }
                else
                {
                    WaitMessage(m, niID, "CMN.15005", m_Settings.timePeriod1);
                }
            }
            else if (sType == "ED.11004")
            {
                m_DB.GetMainID(m.ProccessID, ref niID);
                DataTable tReqDoc = null;
                m_DB.GetAllReqDoc(niID, ref tReqDoc);
                // Every request row whose ED_RQ_DOCID matches is marked as received, so duplicate
                // request IDs are all marked at once.
                foreach (DataRow row in tReqDoc.Rows)
                {
                    if (row["ED_RQ_DOCID"].ToString() == m.i_sRequestDocumentID)
                    {
                        m_DB.ExecuteUpdateQuery("UPDATE ED_REQUESTDOC SET ED_RQ_ISRECEIVE = 1 WHERE ID = " + row["ID"].ToString());
                    }
                }
                // Copied before AddMessage and SendMessage, so the reply template can use the
                // received document's ID.
                m.i_sRecipDocumentID = m.DocumentID;
                AddMessage(niID, m, m.EnvelopeID, sType, 1, n_sFile);
                SendMessage(m, niID, "CMN.11004");
                // A release wait starts only when GetRequestDocCnt returns 0. A transit procedure
                // with SC_NEEDCORR on gets no wait here, because CMN.11049 starts it instead.
                if (m_DB.GetRequestDocCnt(niID) == 0)
                {
                    if (!IsTransit(m, niID))
                    {
                        WaitMessage(m, niID, "CMN.11033", m_Settings.timePeriod4);
                    }
                    else if (!IsScriptOn(m_Settings.ScriptsTranzD, "SC_NEEDCORR"))
                    {
                        WaitMessage(m, niID, "CMN.15007", m_Settings.timePeriod4);
                    }
                }
            }
            else if (Array.IndexOf(s_PIMessages, sType) >= 0)
            {
                niID = NewProcedure(m, "Открыта");
                UpdateProcedure(niID, "PROC_CURR_DT = @File, PROC_FILL_PERSON = @Person, PROC_TYPE = @Type",
                    new SQLiteParameter("@File", n_sFile), new SQLiteParameter("@Person", m.FillPerson), new SQLiteParameter("@Type", m_Const.getXmlDoMessages(sType)));
                AddMessage(niID, m, m.EnvelopeID, sType, 1, n_sFile);
                SendMessage(m, niID, "CMN.00002", "PI");
                // Only CMN.12066 passes "MRPI" to the reply templates; the other types pass an
                // empty string.
                string sSpecInfo = sType == "CMN.12066" ? "MRPI" : "";
                // With SC_PICONTROL off, IsPICheckOK is not called and the message is always
                // registered.
                if (IsScriptOn(m_Settings.ScriptsPI, "SC_PICONTROL") && !m.IsPICheckOK())
                {
                    SendMessage(m, niID, "CMN.12003", sSpecInfo);
                    SetStatus(niID, "ПИ отклонена");
                }
                else
                {
                    SendMessage(m, niID, "CMN.12002", sSpecInfo);
                    SetStatus(niID, "ПИ зарегистрирована");
                    if (IsScriptOn(m_Settings.ScriptsPI, "SC_PIUSETP"))
                    {
                        WaitMessage(m, niID, "CMN.12091", m_Settings.timePeriod3, m.PiIDData);
                    }
                }
            }
            else if (sType == "CMN.11049")
            {
                // No procedure is created here; if none matches, AddMessage skips logging but the
                // acknowledgement is still sent.
                m_DB.GetMainID(m.ProccessID, ref niID);
                AddMessage(niID, m, m.EnvelopeID, sType, 1, n_sFile);
                SendMessage(m, niID, "CMN.00002");
                // All three conditions must hold; ptdWaitCorrection equal to 0 means no release
                // wait follows.
                if (IsScriptOn(m_Settings.ScriptsTranzD, "SC_NEEDCORR") && m.ptdWaitCorrection != 0 && IsTransit(m, niID))
                {
                    WaitMessage(m, niID, "CMN.15007", m_Settings.timePeriod4);
                }
            }
            else if (sType == "CMN.00201")
            {
                // The archive is keyed by a fresh GUID. The reply goes out with procedure 0, so
                // AddMessage does not log it, and archive traffic appears only in ED_ARCH_RTU and
                // ED_ARCHFILE.
                m.i_sArchivRTUID = Guid.NewGuid().ToString();
                m_DB.ExecuteInsertQuery("INSERT INTO ED_ARCH_RTU (AR_ARCHID, AR_CURUSER, AR_FOLDERNAME, AR_CREATETIME, AR_DECLID, AR_CUSTCODE) VALUES (@ArchID, @CurUser, @Folder, @Time, @DeclID, @CustCode);",
                    new SQLiteParameter[] { new SQLiteParameter("@ArchID", m.i_sArchivRTUID), new SQLiteParameter("@CurUser", m.i_CurUser), new SQLiteParameter("@Folder", m.i_sArchiveName),
                        new SQLiteParameter("@Time", NowText()), new SQLiteParameter("@DeclID", m.i_sDeclarantID), new SQLiteParameter("@CustCode", m.CustomsCode) });
                SendMessage(m, 0, "CMN.00003");
            }
            else if (sType == "CMN.00202")
            {
                int niArchID = m_DB.GetArchId(m.i_sArchivRTUID);
                // GetArchId returns -1 for an unknown archive ID; the CMN.00001 reply carries the
                // text set in validateError.
                if (niArchID == -1)
                {
                    m.validateError = "Архив " + m.i_sArchivRTUID + " не найден";
                    SendMessage(m, 0, "CMN.00001");
                    return;
                }
                m.i_sRTU_FileID = Guid.NewGuid().ToString();
                string sDocName = m.i_sRTU_DOC_Name;
                // Without a document name in the message, the name is looked up from the body's
                // DocumentModeID value.
                if (sDocName == "")
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(m.msgBody);
                    sDocName = Config.getXmlDocDescription(XmlExtension.getv(xDoc, "DocumentModeID"));
                }
                m_DB.ExecuteInsertQuery("INSERT INTO ED_ARCHFILE (AR_ARCHID, AR_DOCNAME, AR_DOCTYPE, AR_DOCNUMBER, AR_CREATETIME, AR_DOCID) VALUES (@ArchID, @Name, @Type, @Number, @Time, @DocID);",
                    new SQLiteParameter[] { new SQLiteParameter("@ArchID", niArchID), new SQLiteParameter("@Name", sDocName), new SQLiteParameter("@Type", m.i_sRTU_DOC_TYPE),
                        new SQLiteParameter("@Number", m.i_sRTU_DOC_Number), new SQLiteParameter("@Time", NowText()), new SQLiteParameter("@DocID", m.i_sRTU_FileID) });
                SendMessage(m, 0, "CMN.00003F");
            }
            else
            {
                // Fallback lookup: first by ProccessID, then by InitialEnvelopeID through
                // GetLastMessageID, whose type output is discarded. If both fail, the message is
                // acknowledged but not logged.
                m_DB.GetMainID(m.ProccessID, ref niID);
                if (niID <= 0)
                {
                    string sLastType = "";
                    m_DB.GetLastMessageID(m.InitialEnvelopeID, ref sLastType, ref niID);
                }
                AddMessage(niID, m, m.EnvelopeID, sType, 1, n_sFile);
                SendMessage(m, niID, "CMN.00002");
            }
        }

        /// <summary>
        /// Сообщение, дождавшееся отправки: восстанавливается декларация процедуры и выполняется этап
        /// </summary>
        private void WaitMessageCallback(string iMsgType, int iMsgNumb, int iCurUser)
        {
            // Every due wait reuses this object, so the procedure's main declaration file,
            // document ID and container ID are reloaded before any template is filled.
            Message m = m_WaitMessage;
            m_DB.GetMainDTXMLFNameAndDocId(iMsgNumb, ref m.MainDT_XMLFName, ref m.MainDTDocumentID, ref m.ED_ContainerID);
            // Types without a case here send nothing and leave the status unchanged.
            switch (iMsgType)
            {
                case "CMN.11001":
                    RegisterDT(m, iMsgNumb);
                    break;
                case "ED.11003":
                case "CMN.15019":
                    RequestDocuments(m, iMsgNumb, iMsgType);
                    break;
                case "CMN.11033":
                    // With SC_NOTVIP on and a failed DTCheckVipusk, the "CMN.11033-" template is
                    // sent and the break skips all follow-up messages.
                    if (IsScriptOn(m_Settings.ScriptsDT, "SC_NOTVIP") && !m.DTCheckVipusk())
                    {
                        SendMessage(m, iMsgNumb, "CMN.11033-");
                        SetStatus(iMsgNumb, "Отказано в выпуске");
                        break;
                    }
                    SendMessage(m, iMsgNumb, "CMN.11033+");
                    SetStatus(iMsgNumb, "Выпуск разрешен");
                    // Follow-ups go out in this fixed order, each using the message type stored in
                    // its own script element.
                    foreach (string sName in new string[] { "SC_SCANAFTEREND", "SC_ENDZAP", "SC_ENDOFORM" })
                    {
                        if (IsScriptOn(m_Settings.ScriptsDT, sName))
                        {
                            SendMessage(m, iMsgNumb, ((ed2ScriptElement)m_Settings.ScriptsDT[sName]).message);
                        }
                    }
                    // When SC_ENDOFORM is on, this status replaces "Выпуск разрешен", which was
                    // set a few lines earlier.
                    if (IsScriptOn(m_Settings.ScriptsDT, "SC_ENDOFORM"))
                    {
                        SetStatus(iMsgNumb, "Оформление завершено");
                    }
                    break;
                case "CMN.15005":
                    if (IsScriptOn(m_Settings.ScriptsTranzD, "SC_NOTREG") && !m.TDCheckRegistrationByTKTS())
                    {
                        SendMessage(m, iMsgNumb, "CMN.15004");
                        SetStatus(iMsgNumb, "Отказано в регистрации");
                        break;
                    }
                    SendMessage(m, iMsgNumb, "CMN.15005");
                    SetStatus(iMsgNumb, "Зарегистрирована");
                    // SC_ZAPDOC takes precedence. Without it, a release wait is queued only when
                    // SC_NEEDCORR is off; otherwise CMN.11049 starts that wait later.
                    if (IsScriptOn(m_Settings.ScriptsTranzD, "SC_ZAPDOC"))
                    {
                        WaitMessage(m, iMsgNumb, "CMN.15019", m_Settings.timePeriod2);
                    }
                    else if (!IsScriptOn(m_Settings.ScriptsTranzD, "SC_NEEDCORR"))
                    {
                        WaitMessage(m, iMsgNumb, "CMN.15007", m_Settings.timePeriod4);
                    }
                    break;
                case "CMN.15007":
                    if (IsScriptOn(m_Settings.ScriptsTranzD, "SC_NOTVIP") && !m.TDCheckVipusk())
                    {
                        SendMessage(m, iMsgNumb, "CMN.15006");
                        SetStatus(iMsgNumb, "Отказано в выпуске");
                        break;
                    }
                    SendMessage(m, iMsgNumb, "CMN.15007");
                    SetStatus(iMsgNumb, "Выпуск разрешен");
                    break;
                case "CMN.12091":
                    // This reply is sent without any check once the wait falls due.
                    SendMessage(m, iMsgNumb, "CMN.12091");
                    SetStatus(iMsgNumb, "ПИ использована");
                    break;
            }
        }

        // регистрация ДТ по сценариям
        private void RegisterDT(Message m, int niID)
        {
            if (IsScriptOn(m_Settings.ScriptsDT, "SC_PROTOKOL"))
            {
                // Rates are keyed by CharCode as text; a repeated code keeps the last Value read.
                SortedList slRates = new SortedList();
                foreach (XmlNode valute in m_Const.iXMLDocCurrency.GetElementsByTagName("Valute"))
                {
                    slRates[valute["CharCode"].InnerText] = valute["Value"].InnerText;
                }
                // A failed check sends the ED.11005 protocol, stops registration and queues no
                // wait.
                if (!m.CheckESADOk(ref slRates))
                {
                    SendMessage(m, niID, "ED.11005");
                    SetStatus(niID, "Ошибки ФЛК");
                    return;
                }
            }
            // A failed CheckPriznak only adds ED.11011; registration still goes on.
            if (IsScriptOn(m_Settings.ScriptsDT, "SC_PRIZNAK") && !m.CheckPriznak())
            {
                SendMessage(m, niID, "ED.11011");
            }
            if (IsScriptOn(m_Settings.ScriptsDT, "SC_NOTREG") && !m.DTCheckRegistrationByTKS())
            {
                SendMessage(m, niID, "CMN.11062");
                SetStatus(niID, "Отказано в регистрации");
                return;
            }
            SendMessage(m, niID, "CMN.11001");
            SetStatus(niID, "Зарегистрирована");
            // Scripts are read by index in ScriptsDT order. Every active one not listed in
            // s_DTNotOnRegistration sends its message right after CMN.11001, because the listed
            // ones are sent at other stages.
            for (int i = 0; i < m_Settings.ScriptsDT.Count; i++)
            {
                ed2ScriptElement script = (ed2ScriptElement)m_Settings.ScriptsDT[i];
                if (script.isActive && Array.IndexOf(s_DTNotOnRegistration, script.Name) < 0)
                {
                    SendMessage(m, niID, script.message);
                }
            }
            // With SC_ZAPDOC on, the next stage is a document request after timePeriod2; otherwise
            // it is the release decision after timePeriod4.
            if (IsScriptOn(m_Settings.ScriptsDT, "SC_ZAPDOC"))
            {
                WaitMessage(m, niID, "ED.11003", m_Settings.timePeriod2);
            }
            else
            {
                WaitMessage(m, niID, "CMN.11033", m_Settings.timePeriod4);
            }
        }

        // запрос документов (ED.11003, CMN.15019): каждый запрошенный документ - строка ED_REQUESTDOC
        private void RequestDocuments(Message m, int niID, string n_sType)
        {
            // The request reply is sent before any rows are inserted from m.requestDocList.
            SendMessage(m, niID, n_sType);
            foreach (InventoryDoc doc in m.requestDocList)
            {
                // Each row starts with ED_RQ_ISRECEIVE 0; the ED.11004 branch sets it to 1 when
                // the document arrives.
                m_DB.ExecuteInsertQuery("INSERT INTO ED_REQUESTDOC (ED_RQ_PROCID, ED_RQ_DOCID, ED_RQ_DOCNAME, ED_RQ_DOCNUMBER, ED_RQ_DOCDATE, ED_RQ_DOCCODE, ED_RQ_ISRECEIVE) VALUES (@ProcID, @DocID, @Name, @Number, @Date, @Code, 0);",
                    new SQLiteParameter[] { new SQLiteParameter("@ProcID", niID), new SQLiteParameter("@DocID", doc.isRequestDocID), new SQLiteParameter("@Name", doc.isPrDocumentName),
                        new SQLiteParameter("@Number", doc.isPrDocumentNumber), new SQLiteParameter("@Date", doc.isPrDocumentDate), new SQLiteParameter("@Code", doc.isDocCode) });
            }
            // The count equals the list size, so an empty list stores 0.
            UpdateProcedure(niID, "PROC_REQUESTDOC_CNT = @Cnt, PROC_STATUS = @Status",
                new SQLiteParameter("@Cnt", m.requestDocList.Count), new SQLiteParameter("@Status", "Запрошены документы"));
        }

        private static bool IsScriptOn(System.Collections.Specialized.OrderedDictionary n_Scripts, string n_sName)
        {
            // n_sName must be a key in n_Scripts; for a missing key the indexer returns null.
            return ((ed2ScriptElement)n_Scripts[n_sName]).isActive;
        }

        // транзитная декларация: у процедуры есть декларация и это не ДТ (ESADout_CU)
        private bool IsTransit(Message m, int niID)
        {
            string sDocID = "", sContID = "";
            // As a side effect this overwrites m.MainDT_XMLFName; the document ID and container ID
            // read here are discarded.
            m_DB.GetMainDTXMLFNameAndDocId(niID, ref m.MainDT_XMLFName, ref sDocID, ref sContID);
            // With no stored declaration file the result is false, so the procedure counts as a
            // DT.
            return m.MainDT_XMLFName != "" && !m.CheckSubstringInCurrentXML(m.MainDT_XMLFName, "ESADout_CU");
        }

        private static string NowText()
        {
            // A fixed-width, largest-unit-first format, so these values sort as text in time
            // order.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private int NewProcedure(Message m, string n_sStatus)
        {
            string sNow = NowText();
            // Callers use the insert result as the new procedure's row ID. @Time fills both the
            // start time and the last message time, and all counters start at 0.
            return m_DB.ExecuteInsertQuery("INSERT INTO ED_PROCEDURES (PROC_ORG, PROC_STARTTIME, PROC_STATUS, PROC_EDVERSION, PROC_USERNAME, PROC_USERID, PROC_PROCEDUREID, PROC_CUSTCODE, PROC_CURUSER, PROC_LMSGTIME, PROC_WAITEMSG_CNT, PROC_REQUESTDOC_CNT, PROC_IS_WAITEMSG, PROC_CURR_DT) " +
                                           "VALUES (@Org, @Time, @Status, @Version, @UserName, @UserID, @ProcID, @CustCode, @CurUser, @Time, 0, 0, 0, '');",
                new SQLiteParameter[] { new SQLiteParameter("@Org", m.OrganizationName), new SQLiteParameter("@Time", sNow), new SQLiteParameter("@Status", n_sStatus),
                    new SQLiteParameter("@Version", m.SoftVersion), new SQLiteParameter("@UserName", m.UserName), new SQLiteParameter("@UserID", m.UserId),
                    new SQLiteParameter("@ProcID", m.ProccessID), new SQLiteParameter("@CustCode", m.CustomsCode), new SQLiteParameter("@CurUser", m.i_CurUser) });
        }

        private void UpdateProcedure(int niID, string n_sSet, params SQLiteParameter[] nParams)
        {
            // Only column fragments written in this file go into the SQL text; values travel as
            // parameters and the ID is appended as an integer.
            m_DB.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET " + n_sSet + " WHERE ID = " + niID.ToString(), nParams);
        }

        private void SetStatus(int niID, string n_sStatus)
        {
            UpdateProcedure(niID, "PROC_STATUS = @Status", new SQLiteParameter("@Status", n_sStatus));
        }

        // строка ED_MESSAGES: 1 - входящее, 0 - ответ; время процедуры обновляется
        private void AddMessage(int niID, Message m, string n_sEnvelopeID, string n_sType, int n_iToCustoms, string n_sFile)
        {
            // A procedure ID of 0 or below means no procedure, so nothing is logged; archive
            // replies rely on this.
            if (niID <= 0)
            {
                return;
            }
            string sNow = NowText();
            // MSG_NUMB holds the ED_PROCEDURES row ID, while MSG_PROCEDUREID holds the message's
            // own ProccessID text.
            m_DB.ExecuteInsertQuery("INSERT INTO ED_MESSAGES (MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, MSG_TYPE, MSG_INTIME, MSG_TOCUSTDIRECTION, MSG_FILENAME) VALUES (@Numb, @ProcID, @EnvID, @Type, @Time, @Dir, @File);",
                new SQLiteParameter[] { new SQLiteParameter("@Numb", niID), new SQLiteParameter("@ProcID", m.ProccessID), new SQLiteParameter("@EnvID", n_sEnvelopeID),
                    new SQLiteParameter("@Type", n_sType), new SQLiteParameter("@Time", sNow), new SQLiteParameter("@Dir", n_iToCustoms), new SQLiteParameter("@File", n_sFile) });
            UpdateProcedure(niID, "PROC_LMSGTIME = @Time", new SQLiteParameter("@Time", sNow));
        }

        /// <summary>
        /// Ответ по шаблону Template/(версия)/(тип).xml в папку исходящих пользователя сообщения
        /// </summary>
        private void SendMessage(Message m, int niID, string n_sType, string n_sSpecInfo = "")
        {
            string sTemp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");
            // Suffixed types such as "CMN.11033+" select their own template file, e.g.
            // Template/<SoftVersion>/CMN.11033+.xml.
            m.SaveOutMessage(Path.Combine(Path.Combine(Path.Combine(Application.StartupPath, "Template"), m.SoftVersion), n_sType + ".xml"), sTemp, n_sType, niID, n_sSpecInfo);
            // When SaveOutMessage writes no file, nothing is sent or logged.
            if (!File.Exists(sTemp))
            {
                return;
            }
            // The path is joined by plain concatenation, so outFolder must end with a separator:
            // "out\" and CMN.00002 give "out\CMN.00002_<NewEvelopeID>.xml".
            string sOutFile = ((ed2user)m_Settings.m_alUsers[m.i_CurUser]).outFolder + n_sType + "_" + m.NewEvelopeID + ".xml";
            File.Move(sTemp, sOutFile);
            AddMessage(niID, m, m.NewEvelopeID, n_sType, 0, sOutFile);
        }

        private void WaitMessage(Message m, int niID, string n_sType, int niCount, string n_sDescr = "")
        {
            // The envelope ID, document ID and user index are copied from m at this moment, so
            // later changes to the shared message do not alter the queued wait.
            ed2Wait wait = new ed2Wait();
            wait.m_iID = niID;
            wait.m_sType = n_sType;
            wait.m_iCount = niCount;
            wait.m_sEnvelopeID = m.EnvelopeID;
            wait.m_sDocumentID = m.DocumentID;
            wait.m_iCurUser = m.i_CurUser;
            wait.m_sDescr = n_sDescr;
            m_lWaits.Add(wait);
        }

        private void WriteWaits()
        {
            foreach (ed2Wait wait in m_lWaits)
            {
                // Each wait is written with flag 1, together with its type, count and message
                // identifiers.
                m_DB.UpdateProc_WriteWaiteMsg(wait.m_iID, 1, wait.m_sType, wait.m_iCount, wait.m_sEnvelopeID, wait.m_sDocumentID, wait.m_iCurUser, wait.m_sDescr);
            }
            // Clearing keeps the next WriteWaits call from writing the same waits again.
            m_lWaits.Clear();
        }
    }
}
