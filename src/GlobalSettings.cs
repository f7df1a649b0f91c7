/*
 * Holds the program's settings in memory and moves them between three places: an XML file, the
 * settings and script windows, and the fields read by the rest of the program. The constructor
 * fixes the file path and fills three ordered script tables with default on/off flags.
 * LoadSettings then overwrites fields and flags with whatever the file holds, and SaveSettings
 * rebuilds the whole file from the current fields. The form methods come in pairs: one copies
 * fields into a window's controls and the other copies the edited controls back. Both sides of
 * each pair depend on the same grid column order and script keys.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace EdTrainer
{
	    /// <summary>
        /// Класс с настройками программы в оперативной памяти 
        /// </summary>
        public class GlobalSettings
        {
            #region Параметры данных

            /// <summary>
            /// The period values start at 10 and are replaced from the file or from the settings
            /// window; this one is kept in the file as RECEIVEPERIOD and edited in txtPeriod.
            /// </summary>
            public int receivePeriod = 10;
            public int timePeriod1 = 10;   // сообщения о выпуске ДТ транзитом
            public int timePeriod2 = 10;   // сообщения о требовании доп электронных документов при режиме АС-выпуска
            public int timePeriod3 = 10;   // период опрос сообщения ПИ
            public int timePeriod4 = 10;   // период опроса сообщений о ДТ невыпуске ДТ транзитом
            /// <summary>
            /// Stored in the file under the tag REQDOCPERENT and edited through a numeric up-down
            /// control, which accepts it only when it lies within that control's own range.
            /// </summary>
            public int reqDocPercent = 50;

            /// <summary>
            /// These flags start false and are set either from the file's tags or from the settings
            /// window's check boxes.
            /// </summary>
            public bool useReport;
            public bool useCTMEDSrv;
            public bool checkInArch;
            public bool requestDocInArch;
            public bool backupMsg;
            public bool tdUINWait;
            public bool compressMsg;
            public bool activeDeleteDialog;

            /// <summary>
            /// Set by the constructor to settings.xml inside the start folder, and used by both
            /// LoadSettings and SaveSettings, so load and save address the same file unless this
            /// field is changed.
            /// </summary>
            public string settingFileName;
            /// <summary>
            /// SaveSettings writes this as COMPUTERID, but LoadSettings does not read that tag
            /// back, so after a load it keeps its prior value.
            /// </summary>
            public string computerID = "";
            public string computerActivation = "";
            /// <summary>
            /// The connection strings start null, are read only from the file, and are not touched
            /// by the window methods here.
            /// </summary>
            public string srvName;
            public string srvPort;
            public string certName;
            public string certPassw;

            // активация
            public bool isReg;
            public int regCnt;

            /// <summary>
            /// Each table maps a script key to an ed2ScriptElement and keeps insertion order.
            /// Integer indexing in SaveSettings and the form methods therefore walks entries in the
            /// order the constructor added them, while string indexing in LoadSettings and
            /// SetSettingsToScriptClass finds a single entry by key.
            /// </summary>
            public OrderedDictionary ScriptsDT = new OrderedDictionary();
            public OrderedDictionary ScriptsTranzD = new OrderedDictionary();
            public OrderedDictionary ScriptsPI = new OrderedDictionary();

            /// <summary>
            /// Untyped list whose items are cast to ed2user wherever they are read, so adding any
            /// other type would make those casts throw.
            /// </summary>
            public ArrayList m_alUsers = new ArrayList();
            #endregion


            /// <summary>
            /// конструктор с параметрами заполнения
            /// </summary>
            /// <param name="n_StartPath"></param>
            public GlobalSettings(string n_StartPath)
            {
                // Path.Combine inserts a separator only when one is needed, so "C:\App" and
                // "C:\App\" both give "C:\App\settings.xml".
                settingFileName = Path.Combine(n_StartPath, "settings.xml");
                #region заполнение элементами
                // ДТ
                // первый параметр - признак активности, 
                //последний - список вызываемых объектов
                ScriptsDT.Add("SC_PAYDOC", new ed2ScriptElement(false, "Запрос информации о чеках (CMN.11255)", "SC_PAYDOC", "CMN.11255",""));
                // Each key may appear only once per table, because OrderedDictionary.Add throws
                // ArgumentException on a duplicate key. The same key string can repeat across
                // tables, as SC_NOTREG, SC_ZAPDOC and SC_NOTVIP do, because each table is
                // separate.
                ScriptsDT.Add("SC_PRIZNAK", new ed2ScriptElement(false, "Контроль признаков документов 44й графы (ED.11011)", "SC_PRIZNAK", "ED.11011", ""));
                ScriptsDT.Add("SC_PROTOKOL", new ed2ScriptElement(false, "Перечень ошибок, выявленных в процессе ФЛК (ED.11005)", "SC_PROTOKOL", "ED.11005", ""));
                ScriptsDT.Add("SC_DUBL", new ed2ScriptElement(false, "Уведомление о дублировании ДТ (CMN.11073)", "SC_DUBL", "CMN.11073", ""));
                // In the declaration table, only SC_NOTREG, SC_ZAPDOC, SC_NOTVIP and SC_ENDOFORM
                // start active; every other entry starts off until the file or the script window
                // turns it on.
                ScriptsDT.Add("SC_NOTREG", new ed2ScriptElement(true, "Отказ в регистрации по условию (CMN.11062)", "SC_NOTREG", "CMN.11062", ""));
                ScriptsDT.Add("SC_ZAPDOC", new ed2ScriptElement(true, "Требование на представление электронных документов (ED.11003)", "SC_ZAPDOC", "ED.11003", ""));
                ScriptsDT.Add("SC_CORRECTDT", new ed2ScriptElement(false, "Запрос инспектора на внесение изменений в ДТ (CMN.11031)", "SC_CORRECTDT", "CMN.11031", ""));
                ScriptsDT.Add("SC_CONTROLCLASS", new ed2ScriptElement(false, "Уведомление о проведении доп. проверки по классификации товара (CMN.11066)", "SC_CONTROLCLASS", "CMN.11066", ""));
                ScriptsDT.Add("SC_CONTROLCOUNTRY", new ed2ScriptElement(false, "Уведомление о проведении доп. проверки по стране происхождения (CMN.11067)", "SC_CONTROLCOUNTRY", "CMN.11067", ""));
                ScriptsDT.Add("SC_REQDATADECL", new ed2ScriptElement(false, "Запрос документов и(или) сведений для подтверждения (CMN.11252)", "SC_REQDATADECL", "CMN.11252", ""));
                ScriptsDT.Add("SC_SCANCANCEL", new ed2ScriptElement(false, "Отказ в запросе на сканирования (CMN.11308)", "SC_SCANCANCEL", "CMN.11308", ""));
                ScriptsDT.Add("SC_UTILCANCEL", new ed2ScriptElement(false, "Отказ в приеме расчета утилизационного сбора (CMN.11414)", "SC_UTILCANCEL", "CMN.11414", ""));
                ScriptsDT.Add("SC_UTILSEND", new ed2ScriptElement(false, "Отправка декларанту расчета утилизационного сбора после регистрации (CMN.11415)", "SC_UTILSEND", "CMN.11415", ""));
                ScriptsDT.Add("SC_UTILNOTAPPLY", new ed2ScriptElement(false, "Отправка декларанту оформление утилизационного сбора невозможно (CMN.11161)", "SC_UTILNOTAPPLY", "CMN.11161", ""));
                ScriptsDT.Add("SC_SCANONREG", new ed2ScriptElement(false, "Запрос на предоставление оригинала документа до выпуска (CMN.11208)", "SC_SCANONREG", "CMN.11208", ""));
                ScriptsDT.Add("SC_SCANAFTEREND", new ed2ScriptElement(false, "Требование на предоставление оригинала документа после выпуска (CMN.11266)", "SC_SCANAFTEREND", "CMN.11266", ""));
                ScriptsDT.Add("SC_DOSM", new ed2ScriptElement(false, "Уведомление о принятии решения по пров. фактического контроля (CMN.11005)", "SC_DOSM", "CMN.11005", ""));
                ScriptsDT.Add("SC_DOSM_TREB", new ed2ScriptElement(false, "Требование о проведении операций в товарами при досмотре  (CMN.11095)", "SC_DOSM_TREB", "CMN.11095", ""));
                ScriptsDT.Add("SC_NOTVIP", new ed2ScriptElement(true, "Решение по товарам электронной декларации по условию (CMN.11033, CMN.11010)", "SC_NOTVIP", "CMN.11033", ""));
                ScriptsDT.Add("SC_ENDOFORM", new ed2ScriptElement(true, "Оформление завершено после выпуска (CMN.11314)", "SC_ENDOFORM", "CMN.11314", ""));
                ScriptsDT.Add("SC_ENDZAP", new ed2ScriptElement(false, "Решение на внесение изменений в окончательно выпущенную ДТ (CMN.11310)", "SC_ENDZAP", "CMN.11310", ""));
                //TD 
                ScriptsTranzD.Add("SC_NOTREG", new ed2ScriptElement(true, "Отказ в регистрации ЭТД по условию (CMN.15004)", "SC_NOTREG", "CMN.15004", ""));
                // Only SC_PEREGRUZ starts inactive in the transit table; the other four entries
                // default to active.
                ScriptsTranzD.Add("SC_ZAPDOC", new ed2ScriptElement(true, "Запрос дополнительных электронных документов (CMN.15019)", "SC_ZAPDOC", "CMN.15019", ""));
                ScriptsTranzD.Add("SC_NEEDCORR", new ed2ScriptElement(true, "Ждать получение корректировки перед выпуском (CMN.15024)", "SC_NEEDCORR", "CMN.15024", ""));
                ScriptsTranzD.Add("SC_NOTVIP", new ed2ScriptElement(true, "Выпуск товаров запрещен по условию (CMN.15006)", "SC_NOTVIP", "CMN.15006", ""));
                ScriptsTranzD.Add("SC_PEREGRUZ", new ed2ScriptElement(false, "Ждать сообщения о перегрузке перед подтверждением о прибытии (CMN.15010/CMN.15012)", "SC_PEREGRUZ", "CMN.15010", ""));

                // ПИ
                ScriptsPI.Add("SC_PICONTROL", new ed2ScriptElement(true, "Проверять ПИ на ошибки (CMN.12003)", "SC_PICONTROL", "CMN.12003", ""));
                // In the ПИ table, SC_PICONTROL starts active and SC_PIUSETP starts inactive.
                ScriptsPI.Add("SC_PIUSETP", new ed2ScriptElement(false, "Получать уведомление об использовании ПИ (CMN.12091)", "SC_PIUSETP", "CMN.12091", ""));
                #endregion заполнение элементами

            }


            /// <summary>
            /// Загрузка настроек из файла
            /// </summary>
            public void LoadSettings()
            {
                // When the file does not exist, nothing is read and every field keeps its
                // constructor default or the value it already had.
                if (File.Exists(settingFileName))
                {
                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, loading does not fetch DTDs or external entities that the
                    // file refers to.
                    xDoc.XmlResolver = null;
					// загрузка документа
                    xDoc.Load(settingFileName);
                    // Load sits outside the try below, so a malformed file throws to the caller;
                    // only errors in reading individual values are swallowed. Item(1) is used as
                    // the root because SaveSettings writes the XML declaration as child 0 and the
                    // SETTINGS element as child 1. A file laid out differently, such as one
                    // without a declaration, makes Item(1) point elsewhere or be null.
                    if (xDoc.ChildNodes.Count > 0)
                    {
                        // The empty catch ends the load at the first failing value without
                        // reporting anything to the caller. For example, "yes" in USEREPORT makes
                        // bool.Parse throw: fields read before it keep the file's values, and
                        // fields after it keep their earlier ones.
                        try
                        {
                            // фундаментальные параметры входа

                            if (xDoc.ChildNodes.Item(1)["USEREPORT"] != null)
                            {
                                // Each tag is optional: the element indexer returns the first
                                // child with that name or null, so a missing tag leaves the field
                                // unchanged and tag order in the file does not matter. bool.Parse
                                // accepts "True" or "False" in any letter case, which covers what
                                // bool.ToString writes in SaveSettings.
                                useReport = bool.Parse(xDoc.ChildNodes.Item(1)["USEREPORT"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["RECEIVEPERIOD"] != null)
                            {
                                // int.Parse rejects empty or non-numeric text, so a tag such as
                                // <RECEIVEPERIOD></RECEIVEPERIOD> ends the load here through the
                                // catch.
                                receivePeriod = int.Parse(xDoc.ChildNodes.Item(1)["RECEIVEPERIOD"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["CMN11001PERIOD"] != null)
                            {
                                timePeriod1 = int.Parse(xDoc.ChildNodes.Item(1)["CMN11001PERIOD"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["ED11003PERIOD"] != null)
                            {
                                timePeriod2 = int.Parse(xDoc.ChildNodes.Item(1)["ED11003PERIOD"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["CMN11009PERIOD"] != null)
                            {
                                timePeriod3 = int.Parse(xDoc.ChildNodes.Item(1)["CMN11009PERIOD"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["CMN1103PERIOD"] != null)
                            {
                                // timePeriod4 is kept under the tag CMN1103PERIOD; SaveSettings
                                // writes the same tag, so the value round-trips.
                                timePeriod4 = int.Parse(xDoc.ChildNodes.Item(1)["CMN1103PERIOD"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["REQDOCPERENT"] != null)
                            {
                                reqDocPercent = int.Parse(xDoc.ChildNodes.Item(1)["REQDOCPERENT"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["USECTMEDSRV"] != null)
                            {
                                useCTMEDSrv = bool.Parse(xDoc.ChildNodes.Item(1)["USECTMEDSRV"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["CHECKINARCH"] != null)
                            {
                                checkInArch = bool.Parse(xDoc.ChildNodes.Item(1)["CHECKINARCH"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["REQDOCINARCH"] != null)
                            {
                                requestDocInArch = bool.Parse(xDoc.ChildNodes.Item(1)["REQDOCINARCH"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["BACKUPMESSAGES"] != null)
                            {
                                backupMsg = bool.Parse(xDoc.ChildNodes.Item(1)["BACKUPMESSAGES"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["TDUINWAIT"] != null)
                            {
                                tdUINWait = bool.Parse(xDoc.ChildNodes.Item(1)["TDUINWAIT"].InnerText);
                            }

                            if (xDoc.ChildNodes.Item(1)["COMPRESSMESSAGES"] != null)
                            {
                                compressMsg = bool.Parse(xDoc.ChildNodes.Item(1)["COMPRESSMESSAGES"].InnerText);
                            }
                          
							// парамерты соединения
                            srvName = xDoc.getv("SRVNAME");
                            // These four and the activation value are read through the
                            // document-level getv call rather than the per-element null checks used
                            // above.
                            srvPort = xDoc.getv("SRVPORT");
                            certName = xDoc.getv("CERTNAME");
                            certPassw = xDoc.getv("CERTPASS");

                            // активация компьютера
                            computerActivation = xDoc.getv("COMPUTERACTIVATION");
                            
							// загрузка пользователей
                            m_alUsers.Clear();

                            // The user list is cleared before this check, so a file without USERS
                            // ends up with no users rather than the previous ones.
                            if (xDoc.ChildNodes.Item(1)["USERS"] != null)
                            {
                                for (int i = 0; i < xDoc.ChildNodes.Item(1)["USERS"].ChildNodes.Count; i++)
                                {
                                    // Every child of USERS must have NAME, USERID, NOTACTIVE,
                                    // INPATH and OUTPATH. A missing one gives a null reference
                                    // that the catch swallows, which leaves only the users read so
                                    // far and skips all script flags. NOTACTIVE holds the isActive
                                    // value exactly as SaveSettings writes it and is passed
                                    // straight to the same constructor position.
                                    m_alUsers.Add(new ed2user(xDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["NAME"].InnerText
                                                                , xDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["USERID"].InnerText
                                                                , bool.Parse(xDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["NOTACTIVE"].InnerText)
                                                                , xDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["INPATH"].InnerText
                                                                , xDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["OUTPATH"].InnerText
                                                                ));
                                }
                            }

                            // сценарии для ДТ

                            if (xDoc.ChildNodes.Item(1)["SCRIPTS_DT"] != null)
                            {
                                // Child element names are not checked; each child is used only
                                // through its NAME and VAL elements.
                                for (int i = 0; i < xDoc.ChildNodes.Item(1)["SCRIPTS_DT"].ChildNodes.Count; i++)
                                {
                                    // Only keys created by the constructor are updated. An unknown
                                    // NAME is skipped because the string indexer of
                                    // OrderedDictionary returns null for a missing key, and
                                    // entries absent from the file keep their defaults. For
                                    // example, a file holding only SC_DUBL with VAL True turns
                                    // that flag on and leaves SC_NOTREG at its default of true.
                                    if (ScriptsDT[xDoc.ChildNodes.Item(1)["SCRIPTS_DT"].ChildNodes[i]["NAME"].InnerText] != null)
                                    {
                                        ((ed2ScriptElement)ScriptsDT[xDoc.ChildNodes.Item(1)["SCRIPTS_DT"].ChildNodes[i]["NAME"].InnerText]).isActive = bool.Parse(xDoc.ChildNodes.Item(1)["SCRIPTS_DT"].ChildNodes[i]["VAL"].InnerText);
                                    }
                                }

                            }

                            // The ПИ table is handled the same way as SCRIPTS_DT. Because all
                            // blocks share one try, an exception here also skips the transit block
                            // below.
                            if (xDoc.ChildNodes.Item(1)["SCRIPTS_PI"] != null)
                            {
                                for (int i = 0; i < xDoc.ChildNodes.Item(1)["SCRIPTS_PI"].ChildNodes.Count; i++)
                                {
                                    if (ScriptsPI[xDoc.ChildNodes.Item(1)["SCRIPTS_PI"].ChildNodes[i]["NAME"].InnerText] != null)
                                    {
                                        ((ed2ScriptElement)ScriptsPI[xDoc.ChildNodes.Item(1)["SCRIPTS_PI"].ChildNodes[i]["NAME"].InnerText]).isActive = bool.Parse(xDoc.ChildNodes.Item(1)["SCRIPTS_PI"].ChildNodes[i]["VAL"].InnerText);
                                    }
                                }

                            }

                            // The transit table is stored under SCRIPTS_TRAND, the tag
                            // SaveSettings writes for ScriptsTranzD.
                            if (xDoc.ChildNodes.Item(1)["SCRIPTS_TRAND"] != null)
                            {
                                for (int i = 0; i < xDoc.ChildNodes.Item(1)["SCRIPTS_TRAND"].ChildNodes.Count; i++)
                                {
                                    if (ScriptsTranzD[xDoc.ChildNodes.Item(1)["SCRIPTS_TRAND"].ChildNodes[i]["NAME"].InnerText] != null)
                                    {
                                        ((ed2ScriptElement)ScriptsTranzD[xDoc.ChildNodes.Item(1)["SCRIPTS_TRAND"].ChildNodes[i]["NAME"].InnerText]).isActive = bool.Parse(xDoc.ChildNodes.Item(1)["SCRIPTS_TRAND"].ChildNodes[i]["VAL"].InnerText);
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            /// <summary>
            /// Сохранение всех парамеров настроек
            /// </summary>
            public void SaveSettings()
            {
                #region создание xml файла с настройками
                
				// A new document is built on every call, so the file is fully rewritten and any
				// tag not created here is dropped from it.
				XmlDocument xDoc = new XmlDocument();
                // делаем заголовок в файле
                XmlNode xNode = xDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                // The declaration goes first and the root second. This order makes the root child
                // 1, which every Item(1) call in this method and in LoadSettings relies on.
                xDoc.AppendChild(xNode);

                // записываем корень
                xNode = xDoc.CreateElement("", "SETTINGS", "");
                xDoc.AppendChild(xNode);

                XmlNode n_Child;

                // основные параметры настроек 
                n_Child = xDoc.CreateElement("", "USEREPORT", "");
                n_Child.InnerText = useReport.ToString();
                // Each setting becomes one child of the root, holding the value's ToString text.
                // Ints come out as digits and bools as "True" or "False", which is what int.Parse
                // and bool.Parse read back.
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "RECEIVEPERIOD", "");
                n_Child.InnerText = receivePeriod.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "CHECKINARCH", "");
                n_Child.InnerText = checkInArch.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "BACKUPMESSAGES", "");
                n_Child.InnerText = backupMsg.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "COMPRESSMESSAGES", "");
                n_Child.InnerText = compressMsg.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "REQDOCINARCH", "");
                n_Child.InnerText = requestDocInArch.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "CMN11001PERIOD", "");
                n_Child.InnerText = timePeriod1.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "ED11003PERIOD", "");
                n_Child.InnerText = timePeriod2.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "CMN11009PERIOD", "");
                n_Child.InnerText = timePeriod3.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "CMN1103PERIOD", "");
                n_Child.InnerText = timePeriod4.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "REQDOCPERENT", "");
                n_Child.InnerText = reqDocPercent.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "USECTMEDSRV", "");
                n_Child.InnerText = useCTMEDSrv.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "TDUINWAIT", "");
                n_Child.InnerText = tdUINWait.ToString();
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

				// параметры входа
                n_Child = xDoc.CreateElement("", "SRVNAME", "");
                n_Child.InnerText = srvName;
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "SRVPORT", "");
                n_Child.InnerText = srvPort;
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "CERTNAME", "");
                n_Child.InnerText = certName;
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "CERTPASS", "");
                n_Child.InnerText = certPassw;
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                // The activation value and the four connection strings are written as plain
                // element text, with the same tags that LoadSettings passes to getv.
                n_Child = xDoc.CreateElement("", "COMPUTERACTIVATION", "");
                n_Child.InnerText = computerActivation;
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);

                n_Child = xDoc.CreateElement("", "COMPUTERID", "");
                n_Child.InnerText = computerID;
                xDoc.ChildNodes.Item(1).AppendChild(n_Child);


                // запись пользователей
                XmlNode n_Users = xDoc.CreateElement("", "USERS", "");
                // Each user becomes a USER element with five children, in the order NAME, USERID,
                // NOTACTIVE, INPATH, OUTPATH. An empty list still writes an empty USERS element,
                // which loads back as no users.
                for (int i = 0; i < m_alUsers.Count; i++)
                {
                    n_Child = xDoc.CreateElement("", "USER", "");
                    XmlNode n_ChildUser;

                    n_ChildUser = xDoc.CreateElement("", "NAME", "");
                    n_ChildUser.InnerText = ((ed2user)m_alUsers[i]).userName;
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildUser = xDoc.CreateElement("", "USERID", "");
                    n_ChildUser.InnerText = ((ed2user)m_alUsers[i]).userID;
                    n_Child.AppendChild(n_ChildUser);

                    // The NOTACTIVE tag receives isActive. LoadSettings passes the same text to
                    // the same constructor position, so the value survives the round trip
                    // unchanged.
                    n_ChildUser = xDoc.CreateElement("", "NOTACTIVE", "");
                    n_ChildUser.InnerText = ((ed2user)m_alUsers[i]).isActive.ToString();
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildUser = xDoc.CreateElement("", "INPATH", "");
                    n_ChildUser.InnerText = ((ed2user)m_alUsers[i]).inFolder;
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildUser = xDoc.CreateElement("", "OUTPATH", "");
                    n_ChildUser.InnerText = ((ed2user)m_alUsers[i]).outFolder;
                    n_Child.AppendChild(n_ChildUser);

                    n_Users.AppendChild(n_Child);
                }
                xDoc.ChildNodes.Item(1).AppendChild(n_Users);

                // ДТ запись

                XmlNode n_ChildScripts = xDoc.CreateElement("", "SCRIPTS_DT", "");
                // Integer indexing walks the table in insertion order, so the file lists scripts
                // in the order the constructor added them.
                for (int j = 0; j < ScriptsDT.Count; j++)
                {
                    n_Child = xDoc.CreateElement("", "SCRIPT", "");
                    XmlNode n_ChildUser;
                    n_ChildUser = xDoc.CreateElement("", "NAME", "");
                    // LoadSettings looks up the NAME written here as a dictionary key, so it must
                    // equal the key the element was added under for its flag to be restored.
                    n_ChildUser.InnerText = ((ed2ScriptElement)ScriptsDT[j]).Name;
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildUser = xDoc.CreateElement("", "VAL", "");
                    n_ChildUser.InnerText = ((ed2ScriptElement)ScriptsDT[j]).isActive.ToString();
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildScripts.AppendChild(n_Child);
                }
                xDoc.ChildNodes.Item(1).AppendChild(n_ChildScripts);

                // ПИ запись

                XmlNode n_ChildScriptsBefore = xDoc.CreateElement("", "SCRIPTS_PI", "");
                // The ПИ block is written before the transit block. LoadSettings looks tags up by
                // name, so this order can change without effect.
                for (int j = 0; j < ScriptsPI.Count; j++)
                {
                    n_Child = xDoc.CreateElement("", "SCRIPT", "");
                    XmlNode n_ChildUser;
                    n_ChildUser = xDoc.CreateElement("", "NAME", "");
                    n_ChildUser.InnerText = ((ed2ScriptElement)ScriptsPI[j]).Name;
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildUser = xDoc.CreateElement("", "VAL", "");
                    n_ChildUser.InnerText = ((ed2ScriptElement)ScriptsPI[j]).isActive.ToString();
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildScriptsBefore.AppendChild(n_Child);
                }
                xDoc.ChildNodes.Item(1).AppendChild(n_ChildScriptsBefore);

                // ТД
                XmlNode n_ChildScriptsTranz = xDoc.CreateElement("", "SCRIPTS_TRAND", "");
                for (int j = 0; j < ScriptsTranzD.Count; j++)
                {
                    n_Child = xDoc.CreateElement("", "SCRIPT", "");
                    XmlNode n_ChildUser;
                    n_ChildUser = xDoc.CreateElement("", "NAME", "");
                    n_ChildUser.InnerText = ((ed2ScriptElement)ScriptsTranzD[j]).Name;
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildUser = xDoc.CreateElement("", "VAL", "");
                    n_ChildUser.InnerText = ((ed2ScriptElement)ScriptsTranzD[j]).isActive.ToString();
                    n_Child.AppendChild(n_ChildUser);

                    n_ChildScriptsTranz.AppendChild(n_Child);
                }
                // Nothing reaches disk until the Save call after this line. An exception while
                // building, such as an item in m_alUsers that is not an ed2user, therefore leaves
                // the existing file as it was.
                xDoc.ChildNodes.Item(1).AppendChild(n_ChildScriptsTranz);


                // сохранение параметров
                xDoc.Save(settingFileName);

                #endregion
            }


            /// <summary>
            /// Получение входной и выходной директории для пользователя
            /// </summary>
            /// <param name="n_sUserName"></param>
            /// <param name="n_sUserID"></param>
            /// <param name="n_sInPath"></param>
            /// <param name="n_sOutPath"></param>
            /// <returns></returns>
            public bool GetInOutPathByUser(string n_sUserName, string n_sUserID, ref string n_sInPath, ref string n_sOutPath)
            {
                // Returns on the first user whose name and id both match by ordinal,
                // case-sensitive string equality.
                for (int i = 0; i < m_alUsers.Count; i++)
                {
                    if (((ed2user)m_alUsers[i]).userName == n_sUserName &&
                        ((ed2user)m_alUsers[i]).userID == n_sUserID)
                    {
                        // The paths are filled as soon as a match is found, even for an inactive
                        // user. An inactive match returns false yet still changes both ref
                        // arguments, whereas no match returns false and leaves them as the caller
                        // passed them.
                        n_sInPath = ((ed2user)m_alUsers[i]).inFolder;
                        n_sOutPath = ((ed2user)m_alUsers[i]).outFolder;
                        return ((ed2user)m_alUsers[i]).isActive;
                    }
                }

                return false;
            }

            /// <summary>
            /// Загрузка настроек сценариев в окно
            /// </summary>
            /// <param name="n_ifrmScrip"></param>
            public void SetSetttingsToScriptForm(frmScript n_ifrmScrip)
            {
                // Clearing each grid first keeps repeated calls from duplicating rows.
                n_ifrmScrip.dgvDeclScripts.Rows.Clear();
                for (int i = 0; i < ScriptsDT.Count; i++)
                {
                    // Column 0 gets the flag, column 1 the text and column 2 the Name.
                    // SetSettingsToScriptClass reads the key back from column 2 and the flag from
                    // column 0, so the grid columns must keep this order.
                    n_ifrmScrip.dgvDeclScripts.Rows.Add(((ed2ScriptElement)ScriptsDT[i]).isActive, ((ed2ScriptElement)ScriptsDT[i]).Text, ((ed2ScriptElement)ScriptsDT[i]).Name);
                }

                n_ifrmScrip.dgvTranzitScripts.Rows.Clear();
                for (int i = 0; i < ScriptsTranzD.Count; i++)
                {
                    n_ifrmScrip.dgvTranzitScripts.Rows.Add(((ed2ScriptElement)ScriptsTranzD[i]).isActive, ((ed2ScriptElement)ScriptsTranzD[i]).Text, ((ed2ScriptElement)ScriptsTranzD[i]).Name);
                }

                n_ifrmScrip.dgvPIScripts.Rows.Clear();
                for (int i = 0; i < ScriptsPI.Count; i++)
                {
                    n_ifrmScrip.dgvPIScripts.Rows.Add(((ed2ScriptElement)ScriptsPI[i]).isActive, ((ed2ScriptElement)ScriptsPI[i]).Text, ((ed2ScriptElement)ScriptsPI[i]).Name);
                }

            }


            /// <summary>
            /// Загрузка настроек в окно
            /// </summary>
            /// <param name="n_iSettings"></param>
            public void SetSetttingsToForm(frmSettings n_iSettings)
            {
                n_iSettings.txtPeriod.Text = receivePeriod.ToString();
                n_iSettings.txtCMN11001period.Text = timePeriod1.ToString();
                n_iSettings.txtED11003period.Text = timePeriod2.ToString();
                n_iSettings.txtCMN11009period.Text = timePeriod3.ToString();
                n_iSettings.txtCMN11033period.Text = timePeriod4.ToString();
                // Assigning NumericUpDown.Value throws ArgumentOutOfRangeException when
                // reqDocPercent lies outside the control's Minimum–Maximum range. For instance, a
                // file holding 150 fails against a maximum of 100.
                n_iSettings.numDocRequestPercent.Value = reqDocPercent;
                n_iSettings.cbUseReport.Checked = useReport;
                n_iSettings.cbBackupMsg.Checked = backupMsg;
                n_iSettings.cbCheckArch.Checked = checkInArch;
                n_iSettings.cbRequestDocInArch.Checked = requestDocInArch;
                n_iSettings.cbCompressMsg.Checked = compressMsg;
                n_iSettings.cbTDUinWaite.Checked = tdUINWait;

                // The user grid is cleared and refilled from m_alUsers, so it always mirrors the
                // list at the moment of the call.
                n_iSettings.dataGridViewUsers.Rows.Clear();
                for (int i = 0; i < m_alUsers.Count; i++)
                {
                    // The cells are filled by position: icon, name, id, active flag, input folder,
                    // an empty cell, output folder, another empty cell. SetSettingsToClass reads
                    // them back by column name, so this order must match the grid's column
                    // definitions.
                    n_iSettings.dataGridViewUsers.Rows.Add(n_iSettings.imageList.Images["user"], ((ed2user)m_alUsers[i]).userName,
                                                                                                  ((ed2user)m_alUsers[i]).userID,
                                                                                                  ((ed2user)m_alUsers[i]).isActive,
                                                                                                  ((ed2user)m_alUsers[i]).inFolder,
                                                                                                  "",
                                                                                                  ((ed2user)m_alUsers[i]).outFolder,
                                                                                                  "");
                }
            }


            /// <summary>
            /// Добавление завершающего '\' в строку
            /// </summary>
            /// <param name="iStr"></param>
            /// <returns></returns>
            private string IncludeTrBackslash(string iStr)
            {
                // Trimming comes first, so "C:\In " is checked on its last real character and
                // becomes "C:\In\". A string of only spaces trims to "" and is returned empty,
                // without a backslash.
                iStr = iStr.Trim();
                if (iStr.Length > 0)
                {
                    // Compares the single last character as a one-character string with a lone
                    // backslash.
                    if (iStr.Substring(iStr.Length - 1, 1) != "\\")
                    {
                        iStr = iStr + "\\";
                    }
                }
                // A path that already ends in a backslash passes through unchanged, so calling
                // this again on its own result gives the same string.
                return iStr;
            }
            /// <summary>
            /// Заполнение данных сценариев в класс из настроек окна скриптов
            /// </summary>
            /// <param name="n_ifrmScrip"></param>
            public void SetSettingsToScriptClass(frmScript n_ifrmScrip)
            {

                // A row whose key is not in the table is ignored. A row with an empty key or flag
                // cell makes Value.ToString throw, and that exception is not caught here.
                for (int i = 0; i < n_ifrmScrip.dgvDeclScripts.Rows.Count; i++)
                {
                    // Value.ToString on a check-box cell gives "True" or "False", which bool.Parse
                    // reads. Flags changed here reach the file only once SaveSettings runs.
                    if (ScriptsDT[n_ifrmScrip.dgvDeclScripts[2, i].Value.ToString()] != null)
                    {
                        ((ed2ScriptElement)ScriptsDT[n_ifrmScrip.dgvDeclScripts[2, i].Value.ToString()]).isActive = bool.Parse(n_ifrmScrip.dgvDeclScripts[0, i].Value.ToString());
                    }

                }

                // The transit grid is read with the same column contract: column 2 holds the key
                // and column 0 holds the flag.
                for (int i = 0; i < n_ifrmScrip.dgvTranzitScripts.Rows.Count; i++)
                {
                    if (ScriptsTranzD[n_ifrmScrip.dgvTranzitScripts[2, i].Value.ToString()] != null)
                    {
                        ((ed2ScriptElement)ScriptsTranzD[n_ifrmScrip.dgvTranzitScripts[2, i].Value.ToString()]).isActive = bool.Parse(n_ifrmScrip.dgvTranzitScripts[0, i].Value.ToString());
                    }

                }

                // The ПИ grid is handled the same way, so a key shown in one grid cannot update
                // another table.
                for (int i = 0; i < n_ifrmScrip.dgvPIScripts.Rows.Count; i++)
                {
                    if (ScriptsPI[n_ifrmScrip.dgvPIScripts[2, i].Value.ToString()] != null)
                    {
                        ((ed2ScriptElement)ScriptsPI[n_ifrmScrip.dgvPIScripts[2, i].Value.ToString()]).isActive = bool.Parse(n_ifrmScrip.dgvPIScripts[0, i].Value.ToString());
                    }

                }

            }
            /// <summary>
            /// Заполнение данных настроек программы из окна настроек
            /// </summary>
            /// <param name="settings"></param>
            public void SetSettingsToClass(frmSettings settings)
            {
                // int.Parse throws FormatException on non-numeric text and OverflowException
                // outside the Int32 range. Fields assigned before the failing box stay changed:
                // for example, bad text in txtED11003period leaves receivePeriod and timePeriod1
                // updated and the rest untouched.
                receivePeriod = int.Parse(settings.txtPeriod.Text);
                timePeriod1 = int.Parse(settings.txtCMN11001period.Text);
                timePeriod2 = int.Parse(settings.txtED11003period.Text);
                timePeriod3 = int.Parse(settings.txtCMN11009period.Text);
                timePeriod4 = int.Parse(settings.txtCMN11033period.Text);
                // The decimal-to-int cast drops any fraction, so 50.7 becomes 50.
                reqDocPercent = (int)settings.numDocRequestPercent.Value;
                useReport = settings.cbUseReport.Checked;
                checkInArch = settings.cbCheckArch.Checked;
                requestDocInArch = settings.cbRequestDocInArch.Checked;
                backupMsg = settings.cbBackupMsg.Checked;
                compressMsg = settings.cbCompressMsg.Checked;
                tdUINWait = settings.cbTDUinWaite.Checked;

                // The list is rebuilt from the grid, so users removed in the window disappear. If
                // a row throws partway through, the list holds only the rows before it.
                m_alUsers.Clear();
                for (int i = 0; i < settings.dataGridViewUsers.Rows.Count; i++)
                {
                    // The isActiveColumn value is unboxed with a direct cast, so it must hold a
                    // bool. Both folder paths pass through IncludeTrBackslash, which gives stored
                    // paths their trailing backslash.
                    m_alUsers.Add(new ed2user(settings.dataGridViewUsers["nameColumn", i].Value.ToString()
                                             , settings.dataGridViewUsers["idColumn", i].Value.ToString()
                                             , (bool)settings.dataGridViewUsers["isActiveColumn", i].Value
                                             , IncludeTrBackslash(settings.dataGridViewUsers["inputFolderColumn", i].Value.ToString())
                                             , IncludeTrBackslash(settings.dataGridViewUsers["outputFolderColumn", i].Value.ToString())
                                             ));
                }
            }
        }
}
