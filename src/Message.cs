/*
 * Emulates one side of a customs message exchange: incoming XML envelopes are parsed into public
 * fields, checked, and answered with reply envelopes built from XML templates. LoadInMessage reads
 * the header and type-specific IDs of an incoming file, and ValidateMe checks that same file
 * against the XSD set for its SoftVersion. The check methods read the declaration named by
 * MainDT_XMLFName, or msgBody, and leave results in i_sWaitDescription, errorList, DocList,
 * remoteCustoms and requestDocList. SaveOutMessage loads a template, stamps new IDs, dates,
 * MessageNumber and those stored values into it, applies configured overrides, can compress the
 * body, and saves it. All steps share the instance fields, so loads and checks must run before the
 * reply that uses them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using ICSharpCode.SharpZipLib.Zip;
using System.Data;
using System.Data.SQLite;

namespace EdTrainer
{
    /// <summary>
    /// One instance carries the state of the current exchange. Its public fields are written by
    /// LoadInMessage, by the check methods and by callers, and are read back by SaveOutMessage.
    /// Values persist from one call to the next unless a method resets them, so a reused instance
    /// can carry a field from an earlier message into a later reply.
    /// </summary>
    class Message
    {
        /// <summary>
        /// Set from the incoming header by LoadInMessage. Inside SaveOutMessage a parameter with
        /// the same name hides this field, so the reply type comes from the caller, not from here.
        /// </summary>
        public string MessageType;
        public string UserName;
        public string UserId;
        public string SoftVersion;
        public string CustomsCode;
        /// <summary>
        /// The incoming envelope's ID. SaveOutMessage writes it as the reply's InitialEnvelopeID,
        /// which links the reply to the message it answers.
        /// </summary>
        public string EnvelopeID;
        public string InitialEnvelopeID;
        public string OrganizationName;
        /// <summary>
        /// Filled by isRemoteDecl with the goods location's customs office code. ED.11006 replies
        /// write it as their Code, so isRemoteDecl has to run before that reply is built.
        /// </summary>
        public string remoteCustoms;
        /// <summary>
        /// Chosen per message type in LoadInMessage. ED.11001 gets a fresh GUID, other types read
        /// it from the message, and some store a fixed text. When the header names a MainProccessID
        /// and SubProccessID is still empty, the two are swapped so that this field holds the main
        /// process.
        /// </summary>
        public string ProccessID;
        /// <summary>
        /// Reset to "" at the start of LoadInMessage, and the process swap depends on that reset.
        /// Several SaveOutMessage cases insert it as a MainProccessID header element and then clear
        /// it, so that value is used by one reply only.
        /// </summary>
        public string SubProccessID;
        public string DocumentID;
        public string XmlFileName;
        /// <summary>
        /// Holds the validator's text after a failed ValidateMe. CMN.00001 and CMN.00006 replies
        /// copy it into ResultDescription. A passing validation leaves any earlier text in place.
        /// </summary>
        public string validateError;
        public string FillPerson;
        public string Code;
        /// <summary>
        /// Path of the main declaration file. The check methods, the request list builders and
        /// several SaveOutMessage cases load it with XmlDocument.Load, which throws if the path is
        /// missing or the file is not valid XML, so it must be set first.
        /// </summary>
        public string MainDT_XMLFName;
        /// <summary>
        /// Written as RefDocumentID or GTDDocumentID in replies that refer back to the main
        /// declaration.
        /// </summary>
        public string MainDTDocumentID; //ID документа ДТ
        public string ED_ContainerID;
        public string ExchType;
        /// <summary>
        /// The check methods clear this and append one "-text;\r\n" line for each rule that fires,
        /// so an empty value means the check passed. SaveOutMessage reuses it as reason text in
        /// refusal replies. For CMN.12091 it must hold at least four ';'-separated parts.
        /// </summary>
        public string i_sWaitDescription;
        /// <summary>
        /// Built by the CMN.12002 reply as PI_RegDateTime;Date;PINumber;PI_RegID, read back from
        /// the template after it is filled. CMN.12091 reads parts 1, 2 and 3 of i_sWaitDescription
        /// in this same order.
        /// </summary>
        public string PiIDData;
        /// <summary>
        /// InnerXml of the last incoming file that parsed. IsPICheckOK runs its rules against this
        /// text rather than reloading the file.
        /// </summary>
        public string msgBody;
        /// <summary>
        /// Set by LoadInMessage before the file is parsed, so ValidateMe and the delete prompt both
        /// refer to the last file passed in, even when parsing failed.
        /// </summary>
        string currentXMLFileName;
        /// <summary>
        /// NewEvelopeID and NewDocumentID are fresh GUIDs on every SaveOutMessage call. They stay
        /// readable afterwards, so a caller can record what the saved reply carries.
        /// </summary>
        public string NewEvelopeID;
        public string NewDocumentID;
        /// <summary>
        /// Taken from RequestPositionID of an ED.11004 message. CMN.11004 and CMN.11034 replies
        /// write it as their RefDocumentID.
        /// </summary>
        public string i_sRequestDocumentID;
        /// <summary>
        /// Only the CMN.11004 reply reads this, as RecipDocumentID. LoadInMessage never sets it, so
        /// the caller must.
        /// </summary>
        public string i_sRecipDocumentID;
        /// <summary>
        /// i_sArchiveName and i_sDeclarantID come from CMN.00201, and i_sArchivRTUID and the
        /// i_sRTU_DOC_* fields from CMN.00202. CMN.00003 and CMN.00003F echo the declarant and
        /// archive IDs back. i_sRTU_FileID is never set by this class.
        /// </summary>
        public string i_sArchiveName;
        public string i_sDeclarantID;
        public string i_sArchivRTUID;
        public string i_sRTU_DOC_Name;
        public string i_sRTU_DOC_TYPE;
        public string i_sRTU_DOC_Number;
        public string i_sRTU_FileID;
        /// <summary>
        /// dtContainer and dtsContainer hold the OuterXml cut from the main declaration for
        /// splicing into a reply. Each container case resets both to "" first, so a missing part
        /// splices in nothing.
        /// </summary>
        string dtContainer;
        string dtsContainer;
        /// <summary>
        /// Scratch nodes used while cutting containers out of addXmlDoc. They are refilled on every
        /// container case and their values are not used afterwards.
        /// </summary>
        XmlNode XmlNodeESADout_CU, XmlNodeDTSout_CU, XmlNodeDTSout;
        /// <summary>
        /// Raw text of SignDouble from a CMN.11074 message, stored as read.
        /// </summary>
        public string i_sDublFlag;
        /// <summary>
        /// Filled by CheckPriznak with pil:DocList fragments and substituted for %DocList% in the
        /// ED.11011 template, so CheckPriznak must run before that reply.
        /// </summary>
        public string DocList;
        /// <summary>
        /// ChangeSign of a CMN.11049 message parsed as an int. Non-numeric text throws, which
        /// LoadInMessage's handler turns into a failed load.
        /// </summary>
        public int ptdWaitCorrection;
        public int i_CurUser;
        /// <summary>
        /// Provides the flags read here: activeDeleteDialog, compressMsg, reqDocPercent,
        /// requestDocInArch and checkInArch.
        /// </summary>
        public GlobalSettings m_sGSettings;
        /// <summary>
        /// Source of the rule lists used by the checks, the fallback request documents, the extra
        /// error entries and the per-type value overrides applied at the end of SaveOutMessage.
        /// </summary>
        public GlobalConstant m_sGConst;

        /// <summary>
        /// File names of the namespace prefix maps. The header map lives directly under Template
        /// and the body map under Template/&lt;SoftVersion&gt;, so every version folder needs its
        /// own body map.
        /// </summary>
        string isF_HeaderNameSpace = "msg_head_ns.xml";
        string isF_BodyNameSpace = "msg_body_ns.xml";

        /// <summary>
        /// InventoryDoc entries rebuilt by the PrepareRequestList methods, each of which clears it
        /// first. The request cases of SaveOutMessage turn them into numbered rid:RequestedDoc
        /// elements.
        /// </summary>
        public ArrayList requestDocList = new ArrayList();
        /// <summary>
        /// clsErorInfo entries written by CheckESADOk, which clears the list at the start. ED.11005
        /// replies emit them last-first.
        /// </summary>
        public ArrayList errorList = new ArrayList();
        /// <summary>
        /// Reused by the container cases of SaveOutMessage to load the main declaration. After a
        /// call it still holds the last declaration loaded.
        /// </summary>
        public XmlDocument addXmlDoc = new XmlDocument();

        /// <summary>
        /// Methods below declare a local tmpXmlDoc that hides this field, so their documents are
        /// separate from it.
        /// </summary>
        public XmlDocument tmpXmlDoc = new XmlDocument();

        /// <summary>
        /// Keeps the settings and constants passed in. Every method reads its flags and lists
        /// through these two fields.
        /// </summary>
        public Message(ref GlobalSettings n_sGSettings, ref GlobalConstant n_sGConst)
        {
            m_sGSettings = n_sGSettings;
            m_sGConst = n_sGConst;
        }

        private bool LoadLastMessageFromDB(String nsProcedure, String nsInitEvelopeId)
        {
            return true;
        }
        /// <summary>
        /// Passes when the file named by currentXMLFileName validates against the schemas for the
        /// current SoftVersion. Both values come from LoadInMessage, so that method must run first.
        /// A missing schema folder fails with its own message, and a failed validation copies the
        /// validator's result text into validateError.
        /// </summary>
        public bool ValidateMe()
        {
            // Builds <startup folder>/Template/<SoftVersion>/xsd. SoftVersion already has '/'
            // replaced by '-', so it can serve as a folder name.
            string schemaDir = Path.Combine(Path.Combine(Path.Combine(Application.StartupPath, "Template"), SoftVersion), "xsd");
            if (Directory.Exists(schemaDir))
            {
                if (!XsdSchemaValidator.validate(currentXMLFileName, schemaDir, true))
                {
                    validateError = XsdSchemaValidator.validationResult;
                    return false;
                }
            }
            else
            {
                validateError = "Не найдена директория со схемами проверки";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false without any prompt if the file does not parse or a namespace map file is
        /// missing. After that, an exception while reading any field makes it offer to delete the
        /// file and return false. On success the public fields describe the new message. Fields
        /// that no case sets keep their values from the previous message.
        /// </summary>
        public bool LoadInMessage(string fileName)
        {
            XmlNamespaceManager xmlNSMng;

            currentXMLFileName = fileName;
            // Local document that hides the tmpXmlDoc field.
            XmlDocument tmpXmlDoc = new XmlDocument();
            try
            {
                tmpXmlDoc.Load(currentXMLFileName);
            }
            catch (System.Exception)
            {
                return false;
            }
            // msgBody is stored before the namespace checks, so it changes even when the load
            // later fails.
            msgBody = tmpXmlDoc.InnerXml;
            xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            // The namespace manager is needed only by the few queries that pass it, but a missing
            // header map still fails the whole load.
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return false;
            }

            // Cleared so a CMN.00202 archive ID and an earlier sub-process do not leak into this
            // message. The MainProccessID swap below relies on SubProccessID starting empty.
            i_sArchivRTUID = "";
            SubProccessID = "";

            try
            {
                EnvelopeID = XmlExtension.getv(tmpXmlDoc, "EnvelopeID");
                InitialEnvelopeID = XmlExtension.getv(tmpXmlDoc, "InitialEnvelopeID");
                CustomsCode = XmlExtension.getv(tmpXmlDoc, "CustomsCode");

                ExchType = XmlExtension.getv(tmpXmlDoc, "ExchType");
                SoftVersion = XmlExtension.getv(tmpXmlDoc, "SoftVersion");
                // Turns the version into a folder name for the body map and schemas. For example
                // "5.9.1/3.3.8" becomes "5.9.1-3.3.8", the form the CMN.00003 reply compares
                // against.
                SoftVersion = SoftVersion.Replace("/", "-");
                // The body map depends on the version just read, so it can only load after
                // SoftVersion is known.
                if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
                {
                    return false;
                }

                UserName = XmlExtension.getv(tmpXmlDoc, "SenderInformation");
                MessageType = XmlExtension.getv(tmpXmlDoc, "MessageType");
                UserId = XmlExtension.getv(tmpXmlDoc, "ParticipantID");
                // Keeps only the text after the last '/'. "a/b/name" gives "name", and a value
                // with no '/' is kept whole because LastIndexOf returns -1 and the substring
                // starts at 0. SaveOutMessage builds ReceiverInformation from this.
                UserName = UserName.Substring(UserName.LastIndexOf('/') + 1);

                string tmpstr;

                // Each case reads the values its later reply needs. A required node that is absent
                // makes SelectSingleNode return null, and the InnerText call then throws
                // NullReferenceException, which the outer handler turns into the delete prompt.
                switch (MessageType)
                {
                    // A declaration opens a new process, so its ProccessID is a new GUID rather
                    // than a value from the file, and SubProccessID takes the header's
                    // MainProccessID.
                    case "ED.11001"://декларация
                        ProccessID = Guid.NewGuid().ToString();
                        OrganizationName = XmlExtension.getv(tmpXmlDoc, "OrganizationName");
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        SubProccessID = XmlExtension.getv(tmpXmlDoc, "MainProccessID");
                        break;
                    case "CMN.12066":
                        // Only the first DocumentID in document order is read, because "//"
                        // returns the first match.
                        ProccessID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText;
                        OrganizationName = tmpXmlDoc.SelectSingleNode("//*[local-name()='DeclarantDetails']/*[local-name()='OrganizationName']").InnerText;
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        FillPerson = "-";
                        Code = tmpXmlDoc.SelectSingleNode("//*[local-name()='CustomsOfficeCode']").InnerText;//код поста
                        break;
                    case "CMN.12142":
                    case "CMN.12068":
                        // This type carries no process ID, so a fixed text stands in.
                        ProccessID = "не определено";
                        OrganizationName = tmpXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CUConsignee']/*[local-name()='OrganizationName']").InnerText;
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        FillPerson = XmlExtension.getv(tmpXmlDoc, "PersonSurname") + " "
                                    + XmlExtension.getv(tmpXmlDoc, "PersonName") + " "
                                    + XmlExtension.getv(tmpXmlDoc, "PersonMiddleName");
                        Code = tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText;//код поста
                        break;
                    case "CMN.12001":
                        ProccessID = "не определено";
                        OrganizationName = tmpXmlDoc.SelectSingleNode("//*[local-name()='DeclarantDetails']/*[local-name()='OrganizationName']").InnerText;
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        FillPerson = "Не опредлено";
                        // Preset post code that CustomsOfficeCode replaces when the message has
                        // one.
                        Code = "10000000";//код поста
                        if (tmpXmlDoc.SelectSingleNode("//*[local-name()='CustomsOfficeCode']") != null)
                        {
                            Code = tmpXmlDoc.SelectSingleNode("//*[local-name()='CustomsOfficeCode']").InnerText;//код поста
                        }
                        break;
                    case "CMN.15032":
                        ProccessID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText;
                        break;
                    case "CMN.11261":
                        ProccessID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText;
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        // For this type the container ID is the same as the document ID.
                        ED_ContainerID = DocumentID;
                        break;
                    case "CMN.11256":
                    case "CMN.11272":
                        ProccessID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText;
                        // The container ID is the first DocumentID in the message.
                        ED_ContainerID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        break;
                    case "CMN.11024":
                    case "CMN.11126":
                    case "CMN.11044":
                    case "CMN.11023":
                    case "CMN.11048":
                    case "CMN.11025":
                    case "CMN.11141":
                    case "CMN.15035":
                    case "CMN.15003":
                    case "CMN.15027":
                    case "CMN.11253":
                    case "CMN.15030":
                        // For this group the container ID is the DocumentID directly under
                        // ED_Container, and FillPerson joins surname, name and middle name with
                        // single spaces.
                        ProccessID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText;
                        ED_ContainerID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ED_Container']/*[local-name()='DocumentID']").InnerText;
                        FillPerson = XmlExtension.getv(tmpXmlDoc, "PersonSurname") + " "
                                    + XmlExtension.getv(tmpXmlDoc, "PersonName") + " "
                                    + XmlExtension.getv(tmpXmlDoc, "PersonMiddleName");
                        break;
                    case "CMN.15022":
                    case "CMN.15021":
                    case "CMN.00004":
                        // ProccessID is optional for these types. Without it the previous
                        // message's value stays.
                        if (tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']") != null)
                        {
                            ProccessID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText;
                        }
                        break;
                    case "ED.11004":
                        ProccessID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText;
                        // RequestPositionID is kept as the ID that later CMN.11004 and CMN.11034
                        // replies refer to.
                        i_sRequestDocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='RequestPositionID']").InnerText;
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        break;
                    case "CMN.11011":
                        ProccessID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText;
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        break;
                    case "CMN.00201":
                        i_sArchiveName = tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchiveName']").InnerText; ;
                        i_sDeclarantID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchDeclID']").InnerText;
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        break;
                    case "CMN.00202":
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        i_sArchivRTUID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchID']").InnerText;
                        i_sDeclarantID = tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchDeclID']").InnerText;
                        i_sRTU_DOC_TYPE = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocCode']").InnerText;
                        // Name and number are reset, so a document without them keeps none of the previous one's.
                        i_sRTU_DOC_Name = "";
                        i_sRTU_DOC_Number = "";
                        XmlNode DocBaseInfo = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocBaseInfo']");
                        if (DocBaseInfo != null)
                        {
                            // Inside DocBaseInfo the document name is required and throws if
                            // absent, but the number is optional.
                            i_sRTU_DOC_Name = DocBaseInfo.SelectSingleNode(".//*[local-name()='PrDocumentName']").InnerText;
                            if (DocBaseInfo.SelectSingleNode(".//*[local-name()='PrDocumentNumber']") != null)
                            {
                                i_sRTU_DOC_Number = DocBaseInfo.SelectSingleNode(".//*[local-name()='PrDocumentNumber']").InnerText;
                            }
                        }
                        break;
                    case "CMN.11074":
                        // The manager is passed, but the local-name() test needs no prefixes.
                        ProccessID = tmpXmlDoc.SelectSingleNode(".//*[local-name()='ProccessID']", xmlNSMng).InnerText;
                        i_sDublFlag = tmpXmlDoc.SelectSingleNode(".//*[local-name()='SignDouble']").InnerText;
                        break;
                    case "CMN.11049":
                        ProccessID = tmpXmlDoc.SelectSingleNode(".//*[local-name()='ProccessID']", xmlNSMng).InnerText;
                        // int.Parse throws FormatException on non-integer text, which fails the
                        // load through the outer handler.
                        ptdWaitCorrection = int.Parse(tmpXmlDoc.SelectSingleNode(".//*[local-name()='ChangeSign']", xmlNSMng).InnerText);
                        break;
                    case "CMN.11312":
                    case "CMN.11306":
                        ProccessID = tmpXmlDoc.SelectSingleNode(".//*[local-name()='ProccessID']", xmlNSMng).InnerText;
                        SubProccessID = XmlExtension.getv(tmpXmlDoc, "MainProccessID");
                        DocumentID = tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText;
                        break;
                    // Unknown types take ProccessID and DocumentID if present. Missing nodes are
                    // swallowed here, so these types never trigger the delete prompt, and a
                    // failure leaves the previous values.
                    default:
                        try
                        {
                            ProccessID = tmpXmlDoc.SelectSingleNode(".//*[local-name()='ProccessID']", xmlNSMng).InnerText;
                            DocumentID = tmpXmlDoc.SelectSingleNode(".//*[local-name()='DocumentID']", xmlNSMng).InnerText;
                        }
                        catch
                        {
                        }
                        break;
                }
                // When no case set a sub-process and the header names a main one, the message's
                // own process becomes the sub-process. For example ProccessID "P2" with
                // MainProccessID "P1" ends as ProccessID "P1" and SubProccessID "P2".
                if (SubProccessID == "")
                {
                    tmpstr = XmlExtension.getv(tmpXmlDoc, "MainProccessID");
                    if (tmpstr != "")
                    {
                        SubProccessID = ProccessID;
                        ProccessID = tmpstr;
                    }
                }
            }
            catch (System.Exception)
            {
                // ExchType is cleared so a later reply does not copy a value from a failed
                // message, because SaveOutMessage copies it only when it is longer than two
                // characters.
                ExchType = "";
                // activeDeleteDialog lets only one delete prompt be open at a time. While one is
                // showing, a further failure keeps its file and just returns false.
                if (!m_sGSettings.activeDeleteDialog)
                {
                    m_sGSettings.activeDeleteDialog = true;
                    if (System.Windows.Forms.MessageBox.Show("Во время обработки файла " + currentXMLFileName + " возникла ошибка. Удалить этот файл из папки входящих сообщений?", "Ошибка", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        File.Delete(currentXMLFileName);
                    }
                    m_sGSettings.activeDeleteDialog = false;
                }
                return false;
            }


            return true;
        }

        /// <summary>
        /// Builds reply MessageType from the template SourceFile and saves it as DistinationFile.
        /// If the template or a namespace map is missing it returns with nothing written. specInfo
        /// switches variants ("PI", "MRPI", "UEP"), replaceProcess swaps process roles for a few
        /// types, and mdata is read only by CMN.11357. A type with no case gets only the header
        /// edits and the overrides.
        /// </summary>
        public void SaveOutMessage(string SourceFile, string DistinationFile, string MessageType, int MessageNumber, string specInfo = "", bool replaceProcess = false, MessageData mdata = null)
        {
            // New IDs on every call, so two replies never share an envelope or document ID.
            NewEvelopeID = Guid.NewGuid().ToString();
            NewDocumentID = Guid.NewGuid().ToString();

            XmlDocument tmpXmlDoc = new XmlDocument();
            if (!File.Exists(SourceFile)) return;
            tmpXmlDoc.Load(SourceFile);
            XmlNamespaceManager xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return;
            }

            // The certificate element is written only when a certificate is configured.
            if (Config.X509Certificate != "")
            {
                XmlExtension.sets(tmpXmlDoc, "X509Certificate", Config.X509Certificate);
            }
            // The reply gets a new envelope ID and points back to the incoming one through
            // InitialEnvelopeID.
            XmlExtension.set(tmpXmlDoc, "EnvelopeID", NewEvelopeID);
            XmlExtension.set(tmpXmlDoc, "InitialEnvelopeID", EnvelopeID);
            // The receiver is a fixed prefix followed by UserName, the last segment of the
            // incoming SenderInformation.
            XmlExtension.set(tmpXmlDoc, "ReceiverInformation", "smtp://eps.customs.ru/" + UserName);
            // The local time is stamped with the machine's offset.
            XmlExtension.set(tmpXmlDoc, "PreparationDateTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));

            // ParticipantID, ProccessID and CustomsCode echo the incoming header, so a reply stays
            // in the sender's process.
            XmlExtension.set(tmpXmlDoc, "ParticipantID", UserId);
            XmlExtension.set(tmpXmlDoc, "ProccessID", ProccessID);
            XmlExtension.set(tmpXmlDoc, "CustomsCode", CustomsCode);
            // The incoming ExchType is copied only when it is longer than two characters and the
            // template's ExchType does not hold that one fixed value, which the template keeps.
            // The template must contain an ExchType element for this test to run.
            if (ExchType != null && ExchType.Length > 2 && tmpXmlDoc.SelectSingleNode("//*[local-name()='ExchType']").InnerText != "524000")
            {
                tmpXmlDoc.SelectSingleNode("//*[local-name()='ExchType']").InnerText = ExchType;
            }
            // The body map loads after the header edits. A missing map returns before saving, so
            // those edits are lost.
            if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
            {
                return;
            }

            // Most cases follow one pattern: DocumentID becomes NewDocumentID, RefDocumentID the
            // incoming DocumentID, and date and time fields today in "yyyy-MM-dd" and "HH:mm:ss".
            // "//" queries hit the first matching element in document order. A missing required
            // node throws out of this method, because only the overrides below are guarded.
            switch (MessageType)
            {
                
                // Reads parts 1 to 3 of i_sWaitDescription, the layout PiIDData gets from
                // CMN.12002. For "t;d;n;r" the reply gets Date d, PINumber n and PI_RegID r. Fewer
                // than four parts throws IndexOutOfRangeException.
                case "CMN.12091"://Открепление ПИ
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='PI_RegDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ReferenceID']").InnerText = DocumentID;
                    // Split runs again for each part, and every call gives the same array.
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='PI_RegID']").InnerText = i_sWaitDescription.Split(';')[3];
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Date']").InnerText = i_sWaitDescription.Split(';')[1];
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='PINumber']").InnerText = i_sWaitDescription.Split(';')[2];
                    break;
                
                // Two RefDocumentID elements are set: the first in the document and the one under
                // Response.
                case "CMN.00001P":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='CreateDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Response']/*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    break;
                case "CMN.00001":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    // A fixed result code goes out with the validator's text as its description.
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ResultCode']").InnerText = "01.00000.00";
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ResultDescription']").InnerText = validateError;
                    break;
                case "CMN.00006":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ResultCode']").InnerText = "01.00000.00";
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ResultDescription']").InnerText = validateError;
                    break;
                // A MainProccessID element in the EDHeader namespace is added before ParticipantID
                // when a sub-process is known, and specInfo "PI" removes the header's ProccessID
                // element. SubProccessID is kept here.
                case "CMN.00002A":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Response']/*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    if (SubProccessID.Length > 0)
                    {
                        // CreateElement with the header namespace URI puts the new element in the
                        // same namespace as its EDHeader siblings.
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("MainProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        _tmpNode.InnerText = SubProccessID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                    }
                    if (specInfo == "PI")
                    {
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").ParentNode.RemoveChild(tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']"));
                    }
                    break;
                case "CMN.00002":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Response']/*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    if (SubProccessID.Length > 0)
                    {
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("MainProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        _tmpNode.InnerText = SubProccessID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                    }
                    if (specInfo == "PI")
                    {
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").ParentNode.RemoveChild(tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']"));
                    }
                    break;
                // Same as CMN.00002 but the second reference sits under Result rather than
                // Response.
                case "CMN.000020":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Result']/*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    if (SubProccessID.Length > 0)
                    {
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("MainProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        _tmpNode.InnerText = SubProccessID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                    }
                    break;
                // ProcedureID carries the process ID. After its MainProccessID header is inserted,
                // SubProccessID is cleared so the next reply does not add it again.
                case "ED.110020":
                case "ED.11002":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ProcedureID']").InnerText = ProccessID;
                    if (SubProccessID.Length > 0)
                    {
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("MainProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        _tmpNode.InnerText = SubProccessID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                        SubProccessID = "";
                    }
                    break;
                // RefDocumentID goes through XmlExtension.sets rather than a direct node write.
                // With specInfo "PI" the ProccessID header element is removed.
                case "CMN.00004":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    XmlExtension.sets(tmpXmlDoc, "RefDocumentID", DocumentID);
                    if (SubProccessID.Length > 0)
                    {
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("MainProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        _tmpNode.InnerText = SubProccessID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                        SubProccessID = "";
                    }
                    if (specInfo == "PI")
                    {
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']").ParentNode.RemoveChild(tmpXmlDoc.SelectSingleNode("//*[local-name()='ProccessID']"));
                    }
                    break;
                // Fills the registration number fields from MessageNumber and today, then records
                // them in PiIDData for a later CMN.12091.
                case "CMN.12002":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ReferenceID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='PI_RegDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Date']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    // PINumber is nine digits: MessageNumber 42 gives "000000042".
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='PINumber']").InnerText = MessageNumber.ToString("000000000");
                    // PI_RegID is Code-31-ddMMyy-nnnn-1. Code "C" and MessageNumber 42 give
                    // "C-31-ddMMyy-0042-1" with today's date in place of ddMMyy.
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='PI_RegID']").InnerText = string.Format("{0}-31-{1}-{2}-1", Code, DateTime.Now.ToString("ddMMyy"), MessageNumber.ToString("0000"));
                    // The values are read back from the nodes just written, so PiIDData matches
                    // the reply exactly.
                    PiIDData = tmpXmlDoc.SelectSingleNode("//*[local-name()='PI_RegDateTime']").InnerText + ";"
                        + tmpXmlDoc.SelectSingleNode("//*[local-name()='Date']").InnerText + ";"
                        + tmpXmlDoc.SelectSingleNode("//*[local-name()='PINumber']").InnerText + ";"
                        + tmpXmlDoc.SelectSingleNode("//*[local-name()='PI_RegID']").InnerText;
                    // "MRPI" adds a ProccessID header element carrying the current process and
                    // clears SubProccessID.
                    if (specInfo == "MRPI")//регистрация МРПИ
                    {
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("ProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        _tmpNode.InnerText = ProccessID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                        SubProccessID = "";
                    }
                    break;
                // Sends the check result text from i_sWaitDescription as ResultDescription.
                case "CMN.12003":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ReferenceID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ResultDescription']").InnerText = i_sWaitDescription;
                    if (specInfo == "MRPI")//регистрация МРПИ
                    {
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("ProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        _tmpNode.InnerText = ProccessID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                        SubProccessID = "";
                    }
                    break;
                // Every date field gets today. The nested ReqDataDecl element gets the same new
                // DocumentID and incoming reference as the top level.
                case "CMN.11252":

                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ResolDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DateLimit']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DateGuarantee']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DateRelease']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    // Seven digits: MessageNumber 42 gives "0000042".
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");

                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ReqDataDecl']/*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ReqDataDecl']/*[local-name()='RefDocumentID']").InnerText = DocumentID;

                    break;

                // Every DocumentID element in the template gets the one new GUID.
                case "CMN.11066":
                    foreach (XmlNode item in tmpXmlDoc.SelectNodes("//*[local-name()='DocumentID']"))
                    {
                        item.InnerText = NewDocumentID;
                    }
                    break;
                case "CMN.11067":
                    foreach (XmlNode item in tmpXmlDoc.SelectNodes("//*[local-name()='DocumentID']"))
                    {
                        item.InnerText = NewDocumentID;
                    }
                    break;

                // GTDNumber here is six digits: 42 gives "000042".
                case "CMN.11273":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    // Six digits here, where the other registration cases use seven.
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("000000");
                    break;

                // Both types fill IssueDate, registration date and time, post Code and GTD number.
                // The GTDID child elements are written directly as well as through XmlExtension.
                case "CMN.11337"://решение о ТК
                case "CMN.11001":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    XmlExtension.set(tmpXmlDoc, "IssueDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    XmlExtension.sets(tmpXmlDoc, "RegistrationDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.sets(tmpXmlDoc, "GTDNumber", MessageNumber.ToString("0000000"));
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    break;
                // ControlStartDate and ControlStartTime mark the start of control as now.
                case "CMN.11002":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ControlStartDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ControlStartTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    XmlNode gtdNumberNode = tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']");
                    // "UEP" asks for a six-digit number, so 42 gives "000042" instead of
                    // "0000042".
                    if (specInfo == "UEP")
                    {
                        gtdNumberNode.InnerText = MessageNumber.ToString("000000");
                    }
                    else
                    {
                        gtdNumberNode.InnerText = MessageNumber.ToString("0000000");
                    }
                    break;
                // The registration number lives under GTDID here, so the GTDID children are
                // addressed by path.
                case "CMN.15005":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    break;
                // The number lives under TDNumber for this type.
                case "CMN.15006":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='TransitStampDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='TDNumber']/*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='TDNumber']/*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    // StatusName is a fixed refusal prefix followed by the reason text.
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='StatusName']").InnerText = "Отказ в выпуске - " + i_sWaitDescription;
                    break;
                // Every field here goes through XmlExtension, so no direct lookup can throw on a
                // missing element.
                case "CMN.15007":
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "DocumentDateTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                    XmlExtension.set(tmpXmlDoc, "TransitStampDateTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "TransitDateLimit", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "RegistrationDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "GTDNumber", MessageNumber.ToString("0000000"));
                    break;
                // Notification date and time are set to now, plus the post code and registration
                // number.
                case "CMN.15028":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='NotifDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='NotifTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    break;
                // Only the ID, the two timestamps and the customs code change. No reference or
                // number is written.
                case "CMN.15016":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='TransitStampDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    break;
                // ProcedureID takes the process and DeclarationID the incoming document ID, with
                // DubleDateTime set to now.
                case "CMN.11073":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ProcedureID']").InnerText = ProccessID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DeclarationID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DubleDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    break;
                // Same fields as CMN.15016.
                case "CMN.15020":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='TransitStampDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    break;
                // Like CMN.15028 but without the Code element.
                case "CMN.15015":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='NotifDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='NotifTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    break;
                // Sets the registration number and issuer for this group. The refusal fields are
                // filled only when a check left a reason in i_sWaitDescription, otherwise the
                // template's values stay.
                case "CMN.15004":
                case "CMN.11062":
                case "CMN.11062_1761":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    // CustomsCode/ddMMyy/seven digits: code "C" and MessageNumber 42 give
                    // "C/ddMMyy/0000042" with today's date.
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegNumber']").InnerText = CustomsCode + "/" + DateTime.Now.ToString("ddMMyy") + "/" + MessageNumber.ToString("0000000");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='OrganizationName']").InnerText = OrganizationName;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='IssueDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    if (i_sWaitDescription.Length > 0)
                    {
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ReasonRefusal']").InnerText = "Отказ в регистрации в соответствии с п. 3 ст. 111 ТК ЕАЭС ";
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='Comment']").InnerText = i_sWaitDescription;
                    }
                    break;
                // Receipt time carries the machine's UTC offset through "zzz".
                case "CMN.15023":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocRecieptTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    break;
                // Besides the usual IDs and registration data, a fixed acceptance text goes into
                // Comments.
                case "CMN.15044":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='SendDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    XmlExtension.sets(tmpXmlDoc, "Comments", "Корректирвока принята. Данные соответствуют документам.");
                    break;
                // DocList is spliced in as raw text and the whole document is reparsed, so its
                // fragments must be well-formed and use prefixes the template declares. A null
                // DocList just removes the placeholder, since Replace with null deletes matches.
                case "ED.11011":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("%DocList%", DocList);
                    break;
                // PrepareRequestList_TD must fill requestDocList before the list is rendered.
                // RefDocumentID points at the main declaration rather than the incoming message.
                case "CMN.15019":
                    PrepareRequestList_TD(MessageNumber, m_sGSettings.reqDocPercent);
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "RefDocumentID", MainDTDocumentID);
                    XmlExtension.set(tmpXmlDoc, "SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "RequestDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "Code", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "CustomsCode", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "RegistrationDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "GTDNumber", MessageNumber.ToString("0000000"));
                    string tdRequestText = "";
                    // Position numbers start at 1, so the third document gets Position 3.
                    for (int pos = 0; pos < requestDocList.Count; pos++)
                    {
                        InventoryDoc reqDoc = (InventoryDoc)requestDocList[pos];
                        tdRequestText += "<rid:RequestedDoc>";
                        tdRequestText += "<cat_ru:PrDocumentName>" + reqDoc.isPrDocumentName + "</cat_ru:PrDocumentName>";
                        tdRequestText += "<cat_ru:PrDocumentNumber>" + reqDoc.isPrDocumentNumber + "</cat_ru:PrDocumentNumber>";
                        tdRequestText += "<cat_ru:PrDocumentDate>" + reqDoc.isPrDocumentDate + "</cat_ru:PrDocumentDate>";
                        tdRequestText += "<rid:RequestPositionID>" + reqDoc.isRequestDocID + "</rid:RequestPositionID>";
                        tdRequestText += "<rid:Position>" + (pos + 1).ToString() + "</rid:Position>";
                        tdRequestText += "<rid:DocCode>" + reqDoc.isDocCode + "</rid:DocCode>";
                        tdRequestText += "<rid:RequestorName></rid:RequestorName>";
                        tdRequestText += "<rid:CommKind>0</rid:CommKind>";
                        tdRequestText += "</rid:RequestedDoc>";
                    }
                    // The search string must match how the template writes the empty placeholder.
                    // XmlDocument keeps <X></X> and <X /> apart, and ED.11003 uses the
                    // self-closing form. Reassigning InnerXml reparses the text, so the rid and
                    // cat_ru prefixes must be declared in the template.
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<EMULATE_TEMPLATE_REQUEST></EMULATE_TEMPLATE_REQUEST>", tdRequestText);
                    break;
                // CMN.11266 opens a child process: a new GUID becomes ProccessID and the current
                // process becomes MainProccessID. Both types then fill the request list from the
                // main declaration.
                case "CMN.11208":
                case "CMN.11266":
                    if (MessageType == "CMN.11266")
                    {
                        XmlExtension.set(tmpXmlDoc, "ProccessID", Guid.NewGuid().ToString());
                        XmlExtension.set(tmpXmlDoc, "MainProccessID", ProccessID);
                    }
                    // requestDocList is rebuilt here from the main declaration's first goods item,
                    // with a random share chosen by reqDocPercent.
                    PrepareRequestList(MessageNumber, m_sGSettings.reqDocPercent);
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "RefDocumentID", MainDTDocumentID);
                    XmlExtension.set(tmpXmlDoc, "SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "RequestDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "Code", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "CustomsCode", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "RegistrationDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "GTDNumber/GTDNumber", MessageNumber.ToString("0000000"));
                    string dtRequestText = "";
                    for (int pos = 0; pos < requestDocList.Count; pos++)
                    {
                        InventoryDoc reqDoc = (InventoryDoc)requestDocList[pos];
                        dtRequestText += "<rid:RequestedDoc>";
                        dtRequestText += "<cat_ru:PrDocumentName>" + reqDoc.isPrDocumentName + "</cat_ru:PrDocumentName>";
                        // An empty document number is left out rather than written as an empty
                        // element.
                        if (reqDoc.isPrDocumentNumber != null && reqDoc.isPrDocumentNumber.Length > 0)
                        {
                            dtRequestText += "<cat_ru:PrDocumentNumber>" + reqDoc.isPrDocumentNumber + "</cat_ru:PrDocumentNumber>";
                        }
                        dtRequestText += "<cat_ru:PrDocumentDate>" + reqDoc.isPrDocumentDate + "</cat_ru:PrDocumentDate>";
                        dtRequestText += "<rid:RequestPositionID>" + reqDoc.isRequestDocID + "</rid:RequestPositionID>";
                        dtRequestText += "<rid:Position>" + (pos + 1).ToString() + "</rid:Position>";
                        dtRequestText += "<rid:DocCode>" + reqDoc.isDocCode + "</rid:DocCode>";
                        dtRequestText += "<rid:CommKind>0</rid:CommKind>";
                        dtRequestText += "</rid:RequestedDoc>";
                    }
                    // Unlike ED.11003, this template's placeholder is written as an empty start
                    // and end tag.
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<EMULATE_TEMPLATE_REQUEST></EMULATE_TEMPLATE_REQUEST>", dtRequestText);
                    break;
                // Same request list as CMN.11208, plus an empty RequestorName, for a template
                // whose placeholder is self-closing.
                case "ED.11003":
                    if (MessageType == "CMN.11266")
                    {
                        XmlExtension.set(tmpXmlDoc, "ProccessID", Guid.NewGuid().ToString());
                        XmlExtension.set(tmpXmlDoc, "MainProccessID", ProccessID);
                    }
                    PrepareRequestList(MessageNumber, m_sGSettings.reqDocPercent);
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "RefDocumentID", MainDTDocumentID);
                    XmlExtension.set(tmpXmlDoc, "SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "RequestDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "Code", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "CustomsCode", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "RegistrationDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "GTDNumber/GTDNumber", MessageNumber.ToString("0000000"));
                    string edRequestText = "";
                    for (int pos = 0; pos < requestDocList.Count; pos++)
                    {
                        InventoryDoc reqDoc = (InventoryDoc)requestDocList[pos];
                        edRequestText += "<rid:RequestedDoc>";
                        edRequestText += "<cat_ru:PrDocumentName>" + reqDoc.isPrDocumentName + "</cat_ru:PrDocumentName>";
                        if (reqDoc.isPrDocumentNumber != null && reqDoc.isPrDocumentNumber.Length > 0)
                        {
                            edRequestText += "<cat_ru:PrDocumentNumber>" + reqDoc.isPrDocumentNumber + "</cat_ru:PrDocumentNumber>";
                        }
                        edRequestText += "<cat_ru:PrDocumentDate>" + reqDoc.isPrDocumentDate + "</cat_ru:PrDocumentDate>";
                        edRequestText += "<rid:RequestPositionID>" + reqDoc.isRequestDocID + "</rid:RequestPositionID>";
                        edRequestText += "<rid:Position>" + (pos + 1).ToString() + "</rid:Position>";
                        edRequestText += "<rid:DocCode>" + reqDoc.isDocCode + "</rid:DocCode>";
                        edRequestText += "<rid:RequestorName></rid:RequestorName>";
                        edRequestText += "<rid:CommKind>0</rid:CommKind>";
                        edRequestText += "</rid:RequestedDoc>";
                    }
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<EMULATE_TEMPLATE_REQUEST />", edRequestText);
                    break;
                // Inserts a pending MainProccessID header once and clears SubProccessID, as the
                // ED.11002 case does.
                case "CMN.11268":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocRecieptTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    if (SubProccessID.Length > 0)
                    {
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("MainProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        _tmpNode.InnerText = SubProccessID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                        SubProccessID = "";
                    }
                    break;
                // These paths use prefixes, so m1, m4, confirmdoc, cat_ru and catExch_ru must all
                // be defined by the loaded namespace maps. An undefined prefix makes the query
                // throw an XPathException.
                case "CMN.11004":
                    // The document ID here is a new GUID rather than NewDocumentID, so it differs
                    // from the value exposed after the call.
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/confirmdoc:ConfirmDocsRecip/cat_ru:DocumentID", xmlNSMng).InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/confirmdoc:ConfirmDocsRecip/cat_ru:RefDocumentID", xmlNSMng).InnerText = i_sRequestDocumentID;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/confirmdoc:ConfirmDocsRecip/confirmdoc:SendDate", xmlNSMng).InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/confirmdoc:ConfirmDocsRecip/confirmdoc:RecipDoc/catExch_ru:RecipDocumentID", xmlNSMng).InnerText = i_sRecipDocumentID;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/confirmdoc:ConfirmDocsRecip/confirmdoc:RecipDoc/catExch_ru:RecipDocTime", xmlNSMng).InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/confirmdoc:ConfirmDocsRecip/confirmdoc:RecipDoc/catExch_ru:RecipDate", xmlNSMng).InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/confirmdoc:ConfirmDocsRecip/confirmdoc:RecipDoc/catExch_ru:RecipTime", xmlNSMng).InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/confirmdoc:ConfirmDocsRecip/confirmdoc:Customs/cat_ru:Code", xmlNSMng).InnerText = CustomsCode;
                    break;
                case "CMN.15025":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentRegNumberNotif']").SelectSingleNode("//*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    // The registration number is a fixed office prefix, today as ddMMyy and the
                    // seven-digit MessageNumber.
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentRegNumberNotif']").SelectSingleNode("//*[local-name()='DocumentRegNumber']").InnerText = "10000000/" + DateTime.Now.ToString("ddMMyy") + "/" + MessageNumber.ToString("0000000");
                    break;
                // The + and - variants share one template fill and differ only in the template
                // file chosen by the caller.
                case "CMN.11009+":
                case "CMN.11009-":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ExamFinishDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ExamFinishTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    break;
                // The "-" variant writes a fixed refusal prefix plus the upper-cased reason. Both
                // then splice the declaration containers from MainDT_XMLFName into the reply.
                case "CMN.11033-":
                case "CMN.11033+":
                    if (MessageType == "CMN.11033-")
                    {
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ResolutionDescription']").InnerText = "ОТКАЗАНО В ВЫПУСКЕ ПО ПРИЧИНЕ " + i_sWaitDescription.ToUpper();
                    }
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ED_Container']").SelectSingleNode("//*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutCustomsMark']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutCustomsMark']/*[local-name()='GTDDocumentID']").InnerText = MainDTDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutResolution']/*[local-name()='DateInf']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutResolution']//*[local-name()='TimeInf']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutCommonMark']/*[local-name()='DateInf']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutCommonMark']/*[local-name()='TimeInf']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    // Containers are cleared first, so a part missing from the declaration splices
                    // in as nothing.
                    dtContainer = "";
                    dtsContainer = "";
                    // Reloads the main declaration into addXmlDoc each time, so edits to that file
                    // since the last reply are picked up.
                    addXmlDoc.Load(MainDT_XMLFName);
                    XmlNodeESADout_CU = addXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CU']");
                    XmlNodeDTSout_CU = addXmlDoc.SelectSingleNode("//*[local-name()='DTSout_CU']");
                    XmlNodeDTSout = addXmlDoc.SelectSingleNode("//*[local-name()='DTSout']");
                    if (XmlNodeESADout_CU != null)
                    {
                        // Goes up four levels from ESADout_CU to the element that wraps it whole.
                        // The declaration must nest it at least that deep, or a null parent
                        // throws.
                        dtContainer = XmlNodeESADout_CU.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    if (XmlNodeDTSout_CU != null)
                    {
                        dtsContainer = XmlNodeDTSout_CU.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    if (XmlNodeDTSout != null)
                    {
                        // When both DTSout_CU and DTSout exist, DTSout wins because it is assigned
                        // last.
                        dtsContainer = XmlNodeDTSout.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    // Placeholders are replaced in the serialized text and the result is reparsed,
                    // so the spliced containers become real nodes of the reply.
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<ESADOUT_CU />", dtContainer).Replace("<DTS />", dtsContainer);
                    break;
                // Same as CMN.11033 except for element name case. local-name() comparison is
                // case-sensitive, so GTDoutCustomsMark must be spelled as the template spells it.
                case "CMN.11010-":
                case "CMN.11010+":
                    if (MessageType == "CMN.11010-")
                    {
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ResolutionDescription']").InnerText = "ОТКАЗАНО В ВЫПУСКЕ ПО ПРИЧИНЕ " + i_sWaitDescription.ToUpper();
                    }
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ED_Container']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDoutCustomsMark']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDoutCustomsMark']/*[local-name()='GTDDocumentID']").InnerText = MainDTDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutResolution']/*[local-name()='DateInf']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutResolution']/*[local-name()='TimeInf']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutCommonMark']/*[local-name()='DateInf']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutCommonMark']/*[local-name()='TimeInf']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='CustomsCode']").InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    dtContainer = "";
                    dtsContainer = "";
                    addXmlDoc.Load(MainDT_XMLFName);
                    XmlNodeESADout_CU = addXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CU']");
                    XmlNodeDTSout_CU = addXmlDoc.SelectSingleNode("//*[local-name()='DTSout_CU']");
                    XmlNodeDTSout = addXmlDoc.SelectSingleNode("//*[local-name()='DTSout']");
                    if (XmlNodeESADout_CU != null)
                    {
                        dtContainer = XmlNodeESADout_CU.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    if (XmlNodeDTSout_CU != null)
                    {
                        dtsContainer = XmlNodeDTSout_CU.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    if (XmlNodeDTSout != null)
                    {
                        dtsContainer = XmlNodeDTSout.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<ESADOUT_CU />", dtContainer).Replace("<DTS />", dtsContainer);
                    break;
                // Same splice as CMN.11010 without the refusal text, then the process IDs are
                // written according to replaceProcess.
                case "CMN.11309":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ED_Container']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDoutCustomsMark']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDoutCustomsMark']/*[local-name()='GTDDocumentID']").InnerText = MainDTDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutResolution']/*[local-name()='DateInf']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutResolution']/*[local-name()='TimeInf']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutCommonMark']/*[local-name()='DateInf']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDOutCommonMark']/*[local-name()='TimeInf']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='CustomsCode']").InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDID']/*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    dtContainer = "";
                    dtsContainer = "";
                    addXmlDoc.Load(MainDT_XMLFName);
                    XmlNodeESADout_CU = addXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CU']");
                    XmlNodeDTSout_CU = addXmlDoc.SelectSingleNode("//*[local-name()='DTSout_CU']");
                    XmlNodeDTSout = addXmlDoc.SelectSingleNode("//*[local-name()='DTSout']");
                    if (XmlNodeESADout_CU != null)
                    {
                        dtContainer = XmlNodeESADout_CU.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    if (XmlNodeDTSout_CU != null)
                    {
                        dtsContainer = XmlNodeDTSout_CU.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    if (XmlNodeDTSout != null)
                    {
                        dtsContainer = XmlNodeDTSout.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<ESADOUT_CU />", dtContainer).Replace("<DTS />", dtsContainer);
                    // replaceProcess puts the sub-process in ProccessID and the main one in
                    // MainProccessID. Otherwise they go the other way round.
                    if (replaceProcess)
                    {
                        XmlExtension.set(tmpXmlDoc, "ProccessID", SubProccessID);
                        XmlExtension.set(tmpXmlDoc, "MainProccessID", ProccessID);
                    }
                    else
                    {
                        XmlExtension.set(tmpXmlDoc, "ProccessID", ProccessID);
                        XmlExtension.set(tmpXmlDoc, "MainProccessID", SubProccessID);
                    }
                    break;
                // Copies the release-before-declaration block from the main declaration into the
                // reply.
                case "CMN.11264":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDDocumentID']").InnerText = MainDTDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("000000");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DateInf']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='TimeInf']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    string releaseText = "";
                    addXmlDoc.Load(MainDT_XMLFName);
                    // When the declaration lacks AppReleaseGoodsBeforeDT, releaseText stays "" and
                    // the placeholder is simply removed.
                    XmlNode releaseNode = addXmlDoc.SelectSingleNode("//*[local-name()='AppReleaseGoodsBeforeDT']");
                    if (releaseNode != null)
                    {
                        releaseText = releaseNode.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<AppReleaseGoodsBeforeDT />", releaseText);
                    break;
                // Every path passes through nested signature objects and needs the m1, m4, edcont,
                // permit and cat_ru prefixes from the maps.
                case "CMN.11034":
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/cat_ru:DocumentID", xmlNSMng).InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/cat_ru:RefDocumentID", xmlNSMng).InnerText = i_sRequestDocumentID;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/permit:SendDate", xmlNSMng).InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/permit:SendTime", xmlNSMng).InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/permit:NewGTDdeadline", xmlNSMng).InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/permit:Customs/cat_ru:Code", xmlNSMng).InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/permit:GTDNumber/cat_ru:CustomsCode", xmlNSMng).InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/permit:GTDNumber/cat_ru:RegistrationDate", xmlNSMng).InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/permit:PermitRecallGTD/permit:GTDNumber/cat_ru:GTDNumber", xmlNSMng).InnerText = MessageNumber.ToString("0000000");
                    break;
                // Renders errorList last-first, so an error added first by CheckESADOk comes out
                // last. Each entry also gets an empty second ErrDescription, goods number 1 and a
                // fixed ErrElement path.
                case "ED.11005":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='SendDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocID']").InnerText = MainDTDocumentID;
                    string errorText = "";
                    for (int errIndex = errorList.Count - 1; errIndex >= 0; errIndex--)
                    {
                        clsErorInfo errInfo = (clsErorInfo)errorList[errIndex];
                        // These elements have no prefix, so after reparsing they take whatever
                        // default namespace is in scope where the placeholder stood.
                        errorText += "<Error>";
                        errorText += "<DateInf>" + errInfo.isDateInf + "</DateInf>";
                        errorText += "<TimeInf>" + errInfo.isTimeInf + "</TimeInf>";
                        errorText += "<ErrCode>" + errInfo.isErrCode + "</ErrCode>";
                        errorText += "<ErrorName>" + errInfo.isErrorName + "</ErrorName>";
                        errorText += "<ErrDescription>" + errInfo.isErrDescription + "</ErrDescription>";
                        errorText += "<ErrDescription></ErrDescription>";
                        errorText += "<GTDGoodsNumber>1</GTDGoodsNumber>";
                        errorText += "<ErrElement>ED_Container/ContainerDoc[0]/DocBody/Signature/Object/ESADout_CU</ErrElement>";
                        errorText += "<ErrField>" + errInfo.isErrField + "</ErrField>";
                        errorText += "<ErrLevel>" + errInfo.isErrLevel + "</ErrLevel>";
                        errorText += "<CodeOrder></CodeOrder>";
                        errorText += "<CorrectValue>" + errInfo.isCorrectValue + "</CorrectValue>";
                        errorText += " </Error>";
                    }
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<EMULATE_TEMPLATE_REQUEST></EMULATE_TEMPLATE_REQUEST>", errorText);
                    break;
                // Acknowledges receipt: new ID, reference to the incoming document, offset-stamped
                // receipt time and post code.
                case "CMN.11072":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocRecieptTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = CustomsCode;
                    break;
                // A fixed document name and number "001" are written with today's date.
                case "CMN.11413":
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "RefDocumentID", DocumentID);
                    XmlExtension.set(tmpXmlDoc, "PrDocumentName", "Расчет утилизационного сбора");
                    XmlExtension.set(tmpXmlDoc, "PrDocumentNumber", "001");
                    XmlExtension.set(tmpXmlDoc, "PrDocumentDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    break;
                // CloseProcedureID names the current process, and the close and processing times
                // carry the UTC offset.
                case "CMN.11161":
                    XmlExtension.set(tmpXmlDoc, "ProcessingDateTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                    XmlExtension.sets(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "DateInf", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "CloseDateTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                    XmlExtension.set(tmpXmlDoc, "CloseProcedureID", ProccessID);
                    break;
                // The rejection points at the current process through MainProccessID, leaving the
                // template's ProccessID element untouched.
                case "CMN.11414":
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "RefDocumentID", DocumentID);
                    XmlExtension.set(tmpXmlDoc, "MainProccessID", ProccessID);
                    XmlExtension.set(tmpXmlDoc, "RejectDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "RejectTime", DateTime.Now.ToString("HH:mm:ss"));
                    XmlExtension.set(tmpXmlDoc, "Code", CustomsCode);
                    break;
                // Like CMN.11413 with an offset-stamped RegDateTime added.
                case "CMN.11415":
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "RefDocumentID", DocumentID);
                    XmlExtension.set(tmpXmlDoc, "RegDateTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                    XmlExtension.set(tmpXmlDoc, "PrDocumentName", "Расчет утилизационного сбора");
                    XmlExtension.set(tmpXmlDoc, "PrDocumentNumber", "001");
                    XmlExtension.set(tmpXmlDoc, "PrDocumentDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    break;
                case "ED.11006":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    // The post code is the remote office found by isRemoteDecl, not CustomsCode.
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = remoteCustoms;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='SendDate']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    break;
                // Two template layouts: one SoftVersion keeps the archive IDs under
                // ResultInformation, the others under Response. The version string is the '-' form
                // made in LoadInMessage.
                case "CMN.00003":
                    if (SoftVersion == "5.9.1-3.3.8")
                    {
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ResultInformation']").SelectSingleNode("//*[local-name()='ArchDeclID']").InnerText = i_sDeclarantID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ResultInformation']").SelectSingleNode("//*[local-name()='ArchID']").InnerText = i_sArchivRTUID;
                    }
                    else
                    {
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='Response']").SelectSingleNode("*[local-name()='RefDocumentID']").InnerText = DocumentID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchDeclID']").InnerText = i_sDeclarantID;
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchID']").InnerText = i_sArchivRTUID;
                    }
                    break;
                // ArchDocID comes from i_sRTU_FileID, which the caller must set because this class
                // never does.
                case "CMN.00003F":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Response']").SelectSingleNode("*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchDeclID']").InnerText = i_sDeclarantID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchID']").InnerText = i_sArchivRTUID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ArchDocID']").InnerText = i_sRTU_FileID;
                    break;
                // Opens a sub-process for this exchange: a new GUID is stored in SubProccessID and
                // sent as ProccessID, with the main process as MainProccessID.
                case "CMN.11005":
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "NotifReqDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "InspDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "InspTime", DateTime.Now.ToString("HH:mm:ss"));
                    XmlExtension.sets(tmpXmlDoc, "Code", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "CustomsCode", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "GTDNumber", MessageNumber.ToString("0000000"));
                    XmlExtension.set(tmpXmlDoc, "RegistrationDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    // The new ID stays in the field, so later replies that send SubProccessID as
                    // ProccessID, such as CMN.11095 and CMN.11007, remain in the same sub-process.
                    SubProccessID = Guid.NewGuid().ToString();
                    XmlExtension.set(tmpXmlDoc, "ProccessID", SubProccessID);
                    XmlExtension.set(tmpXmlDoc, "MainProccessID", ProccessID);
                    break;
                // Continues the sub-process opened by CMN.11005, so that reply must come first or
                // SubProccessID holds whatever was left before.
                case "CMN.11095":
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "ReqDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.set(tmpXmlDoc, "Code", CustomsCode);
                    XmlExtension.set(tmpXmlDoc, "ProccessID", SubProccessID);
                    XmlExtension.set(tmpXmlDoc, "MainProccessID", ProccessID);
                    break;

                // The correction list comes from PrepareCorrectList. If that returns "", the
                // placeholder is simply removed.
                case "CMN.11064":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ResolDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Date']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DateLimitPriorRelease']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DeclName']").InnerText = OrganizationName;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    string xmlText = tmpXmlDoc.InnerXml;
                    xmlText = xmlText.Replace("<EMULATE_TEMPLATE_REQUEST></EMULATE_TEMPLATE_REQUEST>", PrepareCorrectList());
                    tmpXmlDoc.InnerXml = xmlText;
                    break;

                // DateLimit is tomorrow, and the organization and receiver names are copied from
                // the declarant and signer of the main declaration.
                case "CMN.11255":
                case "CMN.11031":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DecisionDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DateLimit']").InnerText = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
                    XmlExtension.sets(tmpXmlDoc, "Code", CustomsCode);
                    XmlExtension.sets(tmpXmlDoc, "Date", DateTime.Now.ToString("yyyy-MM-dd"));
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    XmlDocument declXmlDoc = new XmlDocument();
                    // A separate document is loaded here, so addXmlDoc keeps its earlier content.
                    declXmlDoc.Load(MainDT_XMLFName);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='OrganizationName']").InnerText = declXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CUDeclarant']/*[local-name()='OrganizationName']").InnerText;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ShortName']").InnerText = declXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CUDeclarant']/*[local-name()='OrganizationName']").InnerText;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ReceiveInfo']/*[local-name()='PersonName']").InnerText =
                        declXmlDoc.SelectSingleNode("//*[local-name()='SigningDetails']/*[local-name()='PersonSurname']").InnerText + " " +
                        declXmlDoc.SelectSingleNode("//*[local-name()='SigningDetails']/*[local-name()='PersonName']").InnerText;
                    break;
                // The PermitChangeData paths need the permitchangedata prefix from the body map.
                // The same number goes to both the GTDNumber and the KDTRegNumber blocks.
                case "CMN.11014":
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/cat_ru:DocumentID", xmlNSMng).InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/cat_ru:RefDocumentID", xmlNSMng).InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:SendDate", xmlNSMng).InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:SendTIme", xmlNSMng).InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:Customs/cat_ru:Code", xmlNSMng).InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:GTDNumber/cat_ru:CustomsCode", xmlNSMng).InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:GTDNumber/cat_ru:RegistrationDate", xmlNSMng).InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:GTDNumber/cat_ru:GTDNumber", xmlNSMng).InnerText = MessageNumber.ToString("0000000");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:KDTRegNumber/cat_ru:CustomsCode", xmlNSMng).InnerText = CustomsCode;
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:KDTRegNumber/cat_ru:RegistrationDate", xmlNSMng).InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/permitchangedata:PermitChangeData/permitchangedata:KDTRegNumber/cat_ru:GTDNumber", xmlNSMng).InnerText = MessageNumber.ToString("0000000");
                    break;

                // The container and the inspection act get separate new GUIDs. The act's dates are
                // today, and the sub-process is sent as ProccessID.
                case "CMN.11007":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ED_Container']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ActInspection']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ActInspection']/*[local-name()='SendDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ActInspection']/*[local-name()='BeginInspectionDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ActInspection']/*[local-name()='EndInspectionDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    XmlExtension.set(tmpXmlDoc, "ProccessID", SubProccessID);
                    XmlExtension.set(tmpXmlDoc, "MainProccessID", ProccessID);
                    break;
                // The container refers to the incoming document, and the rejection gets its own
                // GUID and the current date and time.
                case "CMN.11128":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ED_Container']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ED_Container']/*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RejectReqOperation']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RejectReqOperation']/*[local-name()='RejectDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RejectReqOperation']/*[local-name()='RejectTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='Customs']/*[local-name()='Code']").InnerText = CustomsCode;
                    break;
                case "CMN.11356": //CMN.11356
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = DocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='ScanDate']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    break;
                // mdata must be non-null for this type, because RequestPositionID is read from it.
                case "CMN.11357":
                    XmlExtension.set(tmpXmlDoc, "DocumentID", NewDocumentID);
                    XmlExtension.set(tmpXmlDoc, "RefDocumentID", DocumentID);
                    XmlExtension.set(tmpXmlDoc, "RequestPositionID", mdata.RequestPositionID);
                    XmlExtension.set(tmpXmlDoc, "DocumentModeID", "1004129E");
                    XmlExtension.set(tmpXmlDoc, "ScanID", Guid.NewGuid().ToString());
                    break;
                // When a sub-process is known, a MainProccessID header is added and SubProccessID
                // is cleared. With replaceProcess the sub-process becomes ProccessID and
                // CloseProcedureID, and the main process goes into the header element.
                case "CMN.11308":
                case "CMN.11314":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='CloseProcedureID']").InnerText = ProccessID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='CloseDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    if (SubProccessID != null && SubProccessID.Length > 0)
                    {
                        XmlNode _tmpNode = tmpXmlDoc.CreateElement("MainProccessID", "urn:customs.ru:Envelope:EDHeader:2.0");
                        if (replaceProcess)
                        {
                            XmlExtension.set(tmpXmlDoc, "ProccessID", SubProccessID);
                            tmpXmlDoc.SelectSingleNode("//*[local-name()='CloseProcedureID']").InnerText = SubProccessID;
                            _tmpNode.InnerText = ProccessID;
                        }
                        else
                        {
                            _tmpNode.InnerText = SubProccessID;
                        }
                        tmpXmlDoc.SelectSingleNode("//*[local-name()='EDHeader']").InsertBefore(_tmpNode, tmpXmlDoc.SelectSingleNode("//*[local-name()='ParticipantID']"));
                        SubProccessID = "";
                    }
                    break;
                // Fills a recall with new ID and today's dates, sends ProccessID and
                // MainProccessID as stored without swapping, and splices the declaration
                // containers like CMN.11033.
                case "CMN.11313":
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='PermitRecallGTD']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    XmlExtension.sets(tmpXmlDoc, "NewGTDdeadline", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.sets(tmpXmlDoc, "SendDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.sets(tmpXmlDoc, "SendTime", DateTime.Now.ToString("HH:mm:ss"));
                    XmlExtension.sets(tmpXmlDoc, "Code", CustomsCode);
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    XmlExtension.sets(tmpXmlDoc, "RegistrationDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.sets(tmpXmlDoc, "GTDNumber", MessageNumber.ToString("0000000"));
                    XmlExtension.set(tmpXmlDoc, "ProccessID", ProccessID);
                    XmlExtension.set(tmpXmlDoc, "MainProccessID", SubProccessID);
                    dtContainer = "";
                    dtsContainer = "";
                    addXmlDoc.Load(this.MainDT_XMLFName);
                    XmlNodeESADout_CU = addXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CU']");
                    XmlNodeDTSout_CU = addXmlDoc.SelectSingleNode("//*[local-name()='DTSout_CU']");
                    XmlNodeDTSout = addXmlDoc.SelectSingleNode("//*[local-name()='DTSout']");
                    if (XmlNodeESADout_CU != null)
                    {
                        dtContainer = XmlNodeESADout_CU.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    if (XmlNodeDTSout_CU != null)
                    {
                        dtsContainer = XmlNodeDTSout_CU.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    if (XmlNodeDTSout != null)
                    {
                        dtsContainer = XmlNodeDTSout.ParentNode.ParentNode.ParentNode.ParentNode.OuterXml;
                    }
                    tmpXmlDoc.InnerXml = tmpXmlDoc.InnerXml.Replace("<ESADOUT_CU />", dtContainer).Replace("<DTS />", dtsContainer);
                    break;
                // Opens a child process with a new GUID under the current one and takes the
                // organization name from the main declaration's declarant.
                case "CMN.11310":
                    XmlExtension.set(tmpXmlDoc, "ProccessID", Guid.NewGuid().ToString());
                    XmlExtension.set(tmpXmlDoc, "MainProccessID", ProccessID);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = NewDocumentID;
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='DeclChangeDecision']/*[local-name()='DocumentID']").InnerText = Guid.NewGuid().ToString();
                    XmlExtension.sets(tmpXmlDoc, "DecisionDate", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.sets(tmpXmlDoc, "DateLimit", DateTime.Now.ToString("yyyy-MM-dd"));
                    XmlExtension.sets(tmpXmlDoc, "TimeLimit", DateTime.Now.ToString("HH:mm:ss"));
                    XmlDocument mainDtXmlDoc = new XmlDocument();
                    mainDtXmlDoc.Load(MainDT_XMLFName);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='OrganizationName']").InnerText = mainDtXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CUDeclarant']/*[local-name()='OrganizationName']").InnerText;
                    XmlExtension.sets(tmpXmlDoc, "CustomsCode", CustomsCode);
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    tmpXmlDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = MessageNumber.ToString("0000000");
                    break;
            }
            // Overrides run after the case edits, so a configured value wins over anything set
            // above.
            try
            {
                // The handler wraps the whole loop, so an exception from one entry skips every
                // entry after it without any message.
                foreach (ed2ConstVal nItem in m_sGConst.m_alConstrList)
                {
                    // An entry applies when its type matches the reply type regardless of case, or
                    // when it is exactly "*". The reply type is the parameter, for example
                    // "CMN.11033-".
                    if (nItem.m_sMessageType.ToUpper() == MessageType.ToUpper() || nItem.m_sMessageType == "*")
                    {
                        if (nItem.m_sXMLElemnt.Trim() != "")
                        {
                            // Only the first element with that local name is changed, and entries
                            // with a blank element name are skipped.
                            XmlNode _tmpValueNode = tmpXmlDoc.SelectSingleNode("//*[local-name()='" + nItem.m_sXMLElemnt.Trim() + "']");
                            if (_tmpValueNode != null)
                            {
                                _tmpValueNode.InnerText = nItem.m_sXMLValue;
                            }
                        }
                    }
                }
            }
            catch
            {
            };
            // Compression runs after the overrides, so the compressed body already holds them.
            if (m_sGSettings.compressMsg)
            {
                // The Body's InnerXml is zipped and Base64-encoded, then the Body's content is
                // replaced by one Compressed element holding that text.
                string s1 = tmpXmlDoc.SelectSingleNode("//*[local-name()='Body']").InnerXml;
                string s1c = Convert.ToBase64String(zipText(s1));

                XmlNode _tmpNode = tmpXmlDoc.CreateElement("Compressed", "urn:customs.ru:CompressedBody:1.0");
                _tmpNode.InnerText = s1c;
                tmpXmlDoc.SelectSingleNode("//*[local-name()='Body']").RemoveAll();
                tmpXmlDoc.SelectSingleNode("//*[local-name()='Body']").AppendChild(_tmpNode);
            }
            // Save replaces any existing file at DistinationFile.
            tmpXmlDoc.Save(DistinationFile);
        }

        /// <summary>
        /// Zips the text, encoded with Encoding.Default, into one entry named myData at level 3 and
        /// returns the memory stream's bytes.
        /// </summary>
        private byte[] zipText2(string text)
        {
            System.IO.MemoryStream inStream = new System.IO.MemoryStream(Encoding.Default.GetBytes(text));
            System.IO.MemoryStream outStream = new System.IO.MemoryStream();
            ZipOutputStream compresser = new ZipOutputStream(outStream);
            compresser.SetLevel(3);

            ZipEntry entry = new ZipEntry("myData");
            compresser.PutNextEntry(entry);
            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(inStream, compresser, new byte[4096]);
            compresser.CloseEntry();
            byte[] res = outStream.ToArray();
            return res;
        }

        /// <summary>
        /// Returns a one-entry zip named myData holding the text. A null input gives null.
        /// </summary>
        private byte[] zipText(string text)
        {
            if (text == null)
                return null;
            using (Stream inputStream = new MemoryStream())
            {
                using (ZipOutputStream stream = new ZipOutputStream(inputStream))
                {
                    ZipEntry entry = new ZipEntry("myData");
                    stream.PutNextEntry(entry);
                    using (StreamWriter writer = new System.IO.StreamWriter(stream))
                    {
                        // StreamWriter(Stream) writes UTF-8 without a byte order mark, so the
                        // zipped bytes are UTF-8.
                        writer.Write(text.ToCharArray());
                        writer.Flush();
                        // Finish writes the zip trailer while the streams are still open, so the
                        // buffer copied next is a complete archive.
                        stream.Finish();

                        // The whole memory stream is copied from its start before the using blocks
                        // close the streams.
                        byte[] bufferReuslt = new byte[inputStream.Length];
                        inputStream.Seek(0, SeekOrigin.Begin);
                        inputStream.Read(bufferReuslt, 0, bufferReuslt.Length);

                        return bufferReuslt;
                    }
                }
            }
        }

        /// <summary>
        /// Builds requestDocList from the presented documents of goods item 1 in the main
        /// declaration. A document qualifies when its kind code exists and is not "0", and a random
        /// draw picks it. Unless requestDocInArch is set, documents already carrying an
        /// ElectronicDocumentID are skipped. If none is picked, configured fallbacks, or a single
        /// built-in document, are used, so the list never ends empty once both maps load.
        /// </summary>
        private void PrepareRequestList(int msgID, int percentReq)
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            System.Random tmpObj = new Random();
            tmpXmlDoc.Load(MainDT_XMLFName);

            XmlNamespaceManager xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return;
            }
            if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
            {
                return;
            }

            // Clearing comes after the map checks, so a missing map leaves the previous list
            // unchanged.
            requestDocList.Clear();
            // Only goods with GoodsNumeric 1 are examined, and the prefixed path needs every
            // prefix from both maps.
            XmlNodeList _tmpNodeList = tmpXmlDoc.SelectNodes("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/esadout:ESADout_CU/esadout:ESADout_CUGoodsShipment/esadout:ESADout_CUGoods[catESAD_cu:GoodsNumeric = 1]/esadout:ESADout_CUPresentedDocument", xmlNSMng);
            bool requestExist = false;
            XmlNode _tmpNode;
            for (int i = 0; i < _tmpNodeList.Count; i++)
            {
                _tmpNode = _tmpNodeList[i].SelectSingleNode(".//*[local-name()='DocPresentKindCode']");
                // Next(0, 100) yields 0 to 99, so the test passes for percentReq of the 100
                // values: 30 needs 70 or more, 0 never passes and 100 always does.
                if (_tmpNode != null && _tmpNode.InnerText != "0" /*исключить имеющиеся в архиве*/ && tmpObj.Next(0, 100) >= (100 - percentReq))
                {
                    if (m_sGSettings.requestDocInArch || (_tmpNodeList[i].SelectSingleNode(".//*[local-name()='ElectronicDocumentID']") == null))
                    {

                        requestExist = true;
                        string nElectronicDocumentID = "";
                        // The indexer matches a child by its qualified name, so the declaration
                        // must use these exact prefixes. Under another prefix the field reads as
                        // missing.
                        if (_tmpNodeList[i]["catESAD_cu:ElectronicDocumentID"] != null)
                        {
                            nElectronicDocumentID = _tmpNodeList[i]["catESAD_cu:ElectronicDocumentID"].InnerText;
                        }
                        // The mode code has no null check, so a presented document without
                        // PresentedDocumentModeCode throws. Each entry gets a new GUID as its
                        // request position ID.
                        requestDocList.Add(new InventoryDoc(
                                       _tmpNodeList[i]["cat_ru:PrDocumentName"] != null ? _tmpNodeList[i]["cat_ru:PrDocumentName"].InnerText : "",
                                       _tmpNodeList[i]["cat_ru:PrDocumentNumber"] != null ? _tmpNodeList[i]["cat_ru:PrDocumentNumber"].InnerText : "",
                                       _tmpNodeList[i]["cat_ru:PrDocumentDate"] != null ? _tmpNodeList[i]["cat_ru:PrDocumentDate"].InnerText : "",
                            _tmpNodeList[i]["catESAD_cu:PresentedDocumentModeCode"].InnerText,
                            nElectronicDocumentID, Guid.NewGuid().ToString()));
                    }
                }
            }
            if (!requestExist)
            {
                // Fallback documents take today's date and "-" as number. Each gets two new GUIDs,
                // one in place of the electronic document ID and one as the request position.
                if (m_sGConst.m_alDT_RqDoc.Count > 0)
                {
                    foreach (ed2DTRequestDoc nItem in m_sGConst.m_alDT_RqDoc)
                    {
                        requestDocList.Add(new InventoryDoc(nItem.m_sDT_REQUEST_DOC_NAME, "-",
                                DateTime.Now.ToString("yyyy-MM-dd"), nItem.m_sDT_REQUEST_DOC_TYPE,
                                Guid.NewGuid().ToString(), Guid.NewGuid().ToString()));
                    }
                }
                else
                {
                    requestDocList.Add(new InventoryDoc("Прошу потвердить наличие товара в указаном в графе 30 месте", "",
                                    "", "09999", Guid.NewGuid().ToString(), Guid.NewGuid().ToString()));
                }
            }

        }

        /// <summary>
        /// Picks, without randomness, every presented document of goods item 1 whose kind code is
        /// "1". There is no fallback, so the list can end empty.
        /// </summary>
        private void PrepareRequestList_forpriznak(int niMsgNumb, int niPercent)
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            System.Random tmpObj = new Random();
            tmpXmlDoc.Load(MainDT_XMLFName);

            XmlNamespaceManager xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return;
            }
            if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
            {
                return;
            }

            requestDocList.Clear();
            XmlNodeList _tmpNodeList = tmpXmlDoc.SelectNodes("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/esadout:ESADout_CU/esadout:ESADout_CUGoodsShipment/esadout:ESADout_CUGoods[catESAD_cu:GoodsNumeric = 1]/esadout:ESADout_CUPresentedDocument", xmlNSMng);
            XmlNode _tmpNode;
            for (int i = 0; i < _tmpNodeList.Count; i++)
            {
                _tmpNode = _tmpNodeList[i].SelectSingleNode(".//*[local-name()='DocPresentKindCode']");
                if (_tmpNode != null && _tmpNode.InnerText == "1" /*только тареьный статус*/)
                {
                    string nElectronicDocumentID = "";
                    if (_tmpNodeList[i]["catESAD_cu:ElectronicDocumentID"] != null)
                    {
                        nElectronicDocumentID = _tmpNodeList[i]["catESAD_cu:ElectronicDocumentID"].InnerText;
                    }
                    requestDocList.Add(new InventoryDoc(
                                    _tmpNodeList[i]["cat_ru:PrDocumentName"] != null ? _tmpNodeList[i]["cat_ru:PrDocumentName"].InnerText : "",
                                    _tmpNodeList[i]["cat_ru:PrDocumentNumber"] != null ? _tmpNodeList[i]["cat_ru:PrDocumentNumber"].InnerText : "",
                                    _tmpNodeList[i]["cat_ru:PrDocumentDate"] != null ? _tmpNodeList[i]["cat_ru:PrDocumentDate"].InnerText : "",
                        _tmpNodeList[i]["catESAD_cu:PresentedDocumentModeCode"].InnerText,
                        nElectronicDocumentID, Guid.NewGuid().ToString()));
                }
            }
        }

        /// <summary>
        /// Builds requestDocList from the inventory lines of the main declaration, choosing each at
        /// random by niPercent and skipping lines with an ArchDocID child. If none is chosen,
        /// configured fallbacks or one built-in document are used.
        /// </summary>
        private void PrepareRequestList_TD(int niMsgNumb, int niPercent)
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            System.Random tmpObj = new Random();
            tmpXmlDoc.Load(MainDT_XMLFName);

            XmlNamespaceManager xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return;
            }
            if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
            {
                return;
            }

            requestDocList.Clear();
            // The path runs through the Inventory container, so it needs the invnt prefix from the
            // body map.
            XmlNodeList _tmpNodeList = tmpXmlDoc.SelectNodes("//m1:Envelope/m1:Body/m4:Signature/m4:Object/edcont:ED_Container/edcont:ContainerDoc/edcont:DocBody/m4:Signature/m4:Object/invnt:Inventory/invnt:InventoryInstance/invnt:InventDocument", xmlNSMng);
            bool requestExist = false;
            for (int i = 0; i < _tmpNodeList.Count; i++)
            {
                // Same draw as PrepareRequestList: niPercent 30 passes for draws 70 to 99.
                // ArchDocID is matched by its unprefixed name.
                if (tmpObj.Next(0, 100) >= (100 - niPercent) && _tmpNodeList[i]["ArchDocID"] == null)
                {
                    requestExist = true;
                    // InvDocCode and InventLineID are required, and the inventory line ID is
                    // carried as the document's second ID.
                    requestDocList.Add(new InventoryDoc(_tmpNodeList[i]["InvDocName"].InnerText != null ? _tmpNodeList[i]["InvDocName"].InnerText : "",
                                   _tmpNodeList[i]["InvDocNumber"] != null ? _tmpNodeList[i]["InvDocNumber"].InnerText : "",
                                   _tmpNodeList[i]["InvDocDate"] != null ? _tmpNodeList[i]["InvDocDate"].InnerText : "",
                        _tmpNodeList[i]["InvDocCode"].InnerText, _tmpNodeList[i]["InventLineID"].InnerText, Guid.NewGuid().ToString()));
                }
            }

            if (!requestExist)
            {
                if (m_sGConst.m_alTD_RqDoc.Count > 0)
                {
                    foreach (ed2TDRequestDoc nItem in m_sGConst.m_alTD_RqDoc)
                    {
                        // Fallback documents use today's date and a fixed number text.
                        requestDocList.Add(new InventoryDoc(nItem.m_sTD_REQUEST_DOC_NAME, "б/н",
                                        DateTime.Now.ToString("yyyy-MM-dd"), nItem.m_sTD_REQUEST_DOC_TYPE,
                                        Guid.NewGuid().ToString(), Guid.NewGuid().ToString()));
                    }
                }
                else
                {
                    requestDocList.Add(new InventoryDoc("Прошу потвердить наличие товара в месте прибытия", "",
                                    "", "09999", Guid.NewGuid().ToString(), Guid.NewGuid().ToString()));
                }
            }

        }

        /// <summary>
        /// Passes when every presented document in the declaration whose kind code is present and
        /// not "0" or "3" has an ElectronicDocumentID. Unlike the request list it looks at all
        /// goods items. If a namespace map is missing it returns true, so the check counts as
        /// passed.
        /// </summary>
        public bool CheckAllInArch()
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            System.Random tmpObj = new Random();
            tmpXmlDoc.Load(MainDT_XMLFName);

            XmlNamespaceManager xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return true;
            }
            if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
            {
                return true;
            }

            XmlNodeList _tmpNodeList = tmpXmlDoc.SelectNodes("//*[local-name()='ESADout_CUPresentedDocument']", xmlNSMng);
            XmlNode _tmpNode;
            for (int i = 0; i < _tmpNodeList.Count; i++)
            {
                _tmpNode = _tmpNodeList[i].SelectSingleNode(".//*[local-name()='DocPresentKindCode']");
                // A document without a kind code is not examined.
                if (_tmpNode != null && _tmpNode.InnerText != "0" && _tmpNode.InnerText != "3" /*исключить имеющиеся в архиве*/)
                {
                    if (_tmpNodeList[i].SelectSingleNode(".//*[local-name()='ElectronicDocumentID']") == null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns one rktsg:ValuationCustCost fragment for each CustomsCost element of the main
        /// declaration, numbered from 1 in document order. A missing namespace map returns "", and
        /// a value that does not parse as a number throws.
        /// </summary>
        public string PrepareCorrectList()
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            System.Random tmpObj = new Random();
            tmpXmlDoc.Load(MainDT_XMLFName);

            XmlNamespaceManager xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return "";
            }
            if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
            {
                return "";
            }

            XmlNodeList _tmpNodeList = tmpXmlDoc.SelectNodes("//*[local-name()='CustomsCost']", xmlNSMng);
            string tmpstr = "";
            string customsCost;
            double customsCost_dbl;
            int i = 0;
            for (int _i = 0; _i < _tmpNodeList.Count; _i++)
            {
                // i runs one ahead of _i, so the first goods item gets NumberGood 1.
                i++;
                tmpstr += "<rktsg:ValuationCustCost>";
                tmpstr += "<rktsg:NumberGood>" + i.ToString() + "</rktsg:NumberGood>";
                tmpstr += "<rktsg:ArtAgreement>7</rktsg:ArtAgreement>";
                customsCost = _tmpNodeList[_i].InnerText;
                if (customsCost.Length > 0)
                {
                    // Each goods value is raised by 15% and rounded to 2 places, e.g. 1000 gives
                    // 1150. Parsing and ToString use the invariant culture, as XML decimals do.
                    // An empty value becomes 15000.
                    customsCost_dbl = Math.Round(double.Parse(customsCost, CultureInfo.InvariantCulture) + double.Parse(customsCost, CultureInfo.InvariantCulture) * 0.15, 2);
                    tmpstr += "<rktsg:CustCostGoods>" + customsCost_dbl.ToString(CultureInfo.InvariantCulture) + "</rktsg:CustCostGoods>";
                }
                else
                {
                    tmpstr += "<rktsg:CustCostGoods>15000</rktsg:CustCostGoods>";
                }
                // SourceInf is the current CustomsCode followed by a fixed suffix. ArtAgreement
                // and MethodNumber are fixed values.
                tmpstr += "<rktsg:SourceInf>" + CustomsCode + "/2009110/0000376</rktsg:SourceInf>";
                tmpstr += "<rktsg:MethodNumber>6</rktsg:MethodNumber>";
                tmpstr += "</rktsg:ValuationCustCost>";
            }

            return tmpstr;
        }


        /// <summary>
        /// Stricter than CheckAllInArch: every ESADout_CUPresentedDocument must have an
        /// ElectronicDocumentID whatever its kind code. A missing namespace map again counts as
        /// passed.
        /// </summary>
        public bool TDCheckAllInArch()
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            System.Random tmpObj = new Random();
            tmpXmlDoc.Load(MainDT_XMLFName);

            XmlNamespaceManager xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return true;
            }
            if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
            {
                return true;
            }

            XmlNodeList _tmpNodeList = tmpXmlDoc.SelectNodes("//*[local-name()='ESADout_CUPresentedDocument']", xmlNSMng);
            for (int i = 0; i < _tmpNodeList.Count; i++)
            {
                if (_tmpNodeList[i].SelectSingleNode(".//*[local-name()='ElectronicDocumentID']") == null)
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Runs the DT registration rules on the main declaration. A rule fires when the presence
        /// of SUBSTR1 anywhere in the root element's XML, ignoring case, equals USL1, and, if
        /// SUBSTR2 is not blank, the presence of SUBSTR2 equals USL2. For example SUBSTR1 "X" with
        /// USL1 false fires when "X" is absent. Each fired rule adds one line, and no lines means
        /// true.
        /// </summary>
        public bool DTCheckRegistrationByTKS() //прохождение по критериям методички
        {
            //подрузумевается, что MainDT_XMLFName - ДТС У УПТД!!!
            //DTCheckRegistrationByTKS
            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.Load(MainDT_XMLFName);
            i_sWaitDescription = "";
            // ChildNodes[1] is taken as the root, so the file must have one node before it, such
            // as an XML declaration. The search covers tag names and attributes as well as text.
            string curXml = tmpXmlDoc.ChildNodes[1].OuterXml;
            foreach (ed2DTReqUsl nItem in m_sGConst.m_alDT_REG_List)
            {
                if ((curXml.IndexOf(nItem.m_sDT_REG_SUBSTR1, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sDT_REG_USL1)
                {
                    if (nItem.m_sDT_REG_SUBSTR2.Trim() != "")
                    {
                        if ((curXml.IndexOf(nItem.m_sDT_REG_SUBSTR2, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sDT_REG_USL2)
                        {
                            i_sWaitDescription += "-" + nItem.m_sDT_REG_DESCRIPTION + ";\r\n";
                        }
                    }
                    else
                    {
                        i_sWaitDescription += "-" + nItem.m_sDT_REG_DESCRIPTION + ";\r\n";
                    }
                }
            }
            // With checkInArch the archive check adds one more failure line, as in
            // TDCheckRegistrationByTKTS.
            if (m_sGSettings.checkInArch)
            {
                // The archive check uses CheckAllInArch, which ignores documents of kind "0" and
                // "3".
                if (!CheckAllInArch())
                {
                    i_sWaitDescription += "- Документы 44й графы не размещены в электронном архиве документов; \r\n";
                }
            }
            return i_sWaitDescription.Length <= 0;
        }

        /// <summary>
        /// Applies the same substring rules with the PI rule list, but to the incoming message in
        /// msgBody instead of a file. msgBody must come from a successful LoadInMessage, and its
        /// second child node is taken as the root.
        /// </summary>
        public bool IsPICheckOK() //прохождение по критериям методички
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.LoadXml(msgBody);
            i_sWaitDescription = "";
            string curXml = tmpXmlDoc.ChildNodes[1].OuterXml;
            foreach (ed2PIReqUsl nItem in m_sGConst.m_alPI_REG_List)
            {
                if ((curXml.IndexOf(nItem.m_sPI_REG_SUBSTR1, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sPI_REG_USL1)
                {
                    if (nItem.m_sPI_REG_SUBSTR2.Trim() != "")
                    {
                        if ((curXml.IndexOf(nItem.m_sPI_REG_SUBSTR2, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sPI_REG_USL2)
                        {
                            i_sWaitDescription += "-" + nItem.m_sPI_REG_DESCRIPTION + ";\r\n";
                        }
                    }
                    else
                    {
                        i_sWaitDescription += "-" + nItem.m_sPI_REG_DESCRIPTION + ";\r\n";
                    }
                }
            }
            return i_sWaitDescription.Length <= 0;
        }

        /// <summary>
        /// Same rule evaluation with the TD rule list. With checkInArch set it adds the archive
        /// line when TDCheckAllInArch fails, and that check requires an electronic ID on every
        /// presented document.
        /// </summary>
        public bool TDCheckRegistrationByTKTS() //прохождение по критериям методички
        {
            //подрузумевается, что MainDT_XMLFName - ДТС У УПТД!!!
            //TDCheckRegistrationByTKTS

            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.Load(MainDT_XMLFName);
            i_sWaitDescription = "";
            string curXml = tmpXmlDoc.ChildNodes[1].OuterXml;
            foreach (ed2TDReqUsl nItem in m_sGConst.m_alTD_REG_List)
            {
                if ((curXml.IndexOf(nItem.m_sTD_REG_SUBSTR1, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sTD_REG_USL1)
                {
                    if (nItem.m_sTD_REG_SUBSTR2.Trim() != "")
                    {
                        if ((curXml.IndexOf(nItem.m_sTD_REG_SUBSTR2, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sTD_REG_USL2)
                        {
                            i_sWaitDescription += "-" + nItem.m_sTD_REG_DESCRIPTION + ";\r\n";
                        }
                    }
                    else
                    {
                        i_sWaitDescription += "-" + nItem.m_sTD_REG_DESCRIPTION + ";\r\n";
                    }
                }
            }
            if (m_sGSettings.checkInArch)
            {
                if (!TDCheckAllInArch())
                {
                    i_sWaitDescription += "- Документы 44й графы не размещены в электронном архиве документов; \r\n";
                }
            }
            return i_sWaitDescription.Length <= 0;
        }

        /// <summary>
        /// Same rule evaluation with the TD release rules and no archive check.
        /// </summary>
        public bool TDCheckVipusk() //прохождение по критериям методички
        {
            //подрузумевается, что MainDT_XMLFName - ДТС У УПТД!!!
            //TDCheckVipusk

            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.Load(MainDT_XMLFName);
            i_sWaitDescription = "";
            string curXml = tmpXmlDoc.ChildNodes[1].OuterXml;
            foreach (ed2TDVipUsl nItem in m_sGConst.m_alTD_VIP_List)
            {
                if ((curXml.IndexOf(nItem.m_sTD_VIP_SUBSTR1, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sTD_VIP_USL1)
                {
                    if (nItem.m_sTD_VIP_SUBSTR2.Trim() != "")
                    {
                        if ((curXml.IndexOf(nItem.m_sTD_VIP_SUBSTR2, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sTD_VIP_USL2)
                        {
                            i_sWaitDescription += "-" + nItem.m_sTD_VIP_DESCRIPTION + ";\r\n";
                        }
                    }
                    else
                    {
                        i_sWaitDescription += "-" + nItem.m_sTD_VIP_DESCRIPTION + ";\r\n";
                    }
                }
            }
            return i_sWaitDescription.Length <= 0;
        }

        /// <summary>
        /// A null MainDT_XMLFName fails before i_sWaitDescription is cleared, so the text from the
        /// previous check remains.
        /// </summary>
        public bool DTCheckVipusk() //прохождение по критериям методички
        {
            if (MainDT_XMLFName == null) return false;
            //подрузумевается, что MainDT_XMLFName - ДТ!!!

            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.Load(MainDT_XMLFName);
            i_sWaitDescription = "";
            string curXml = tmpXmlDoc.ChildNodes[1].OuterXml;
            foreach (ed2DTVipUsl nItem in m_sGConst.m_alDT_VIP_List)
            {
                if ((curXml.IndexOf(nItem.m_sDT_VIP_SUBSTR1, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sDT_VIP_USL1)
                {
                    if (nItem.m_sDT_VIP_SUBSTR2.Trim() != "")
                    {
                        if ((curXml.IndexOf(nItem.m_sDT_VIP_SUBSTR2, StringComparison.OrdinalIgnoreCase) >= 0) == nItem.m_sDT_VIP_USL2)
                        {
                            i_sWaitDescription += "-" + nItem.m_sDT_VIP_DESCRIPTION + ";\r\n";
                        }
                    }
                    else
                    {
                        i_sWaitDescription += "-" + nItem.m_sDT_VIP_DESCRIPTION + ";\r\n";
                    }
                }
            }
            return i_sWaitDescription.Length <= 0;
        }
        /// <summary>
        /// Despite the name, nSubstring is an element local name, not text. The result is true when
        /// any element with that name exists, for example "DTSout" in a file that has a DTSout
        /// element.
        /// </summary>
        public bool CheckSubstringInCurrentXML(string ifName, string nSubstring)
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.Load(ifName);
            if (tmpXmlDoc.SelectSingleNode(".//*[local-name()='" + nSubstring + "']") == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each mode code in Config.DocPresentsControl, the first presented document with that
        /// exact code whose kind code is present and not "2" adds one pil:DocList entry to DocList.
        /// Fields missing from the document are written empty. The result is true when nothing was
        /// added, and DocList then stays "".
        /// </summary>
        public bool CheckPriznak()//проверка признаков
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.Load(MainDT_XMLFName);

            XmlNode _tmpNode, DocPresentKind, _tmpXmlNodeName;

            // Slot {9} takes the kind code, {7} CustomsCode, {8} the random number and {10} a date
            // three months back. The slots appear out of numeric order in the template.
            string xmlPattern = "<pil:DocList>\r\n" +
                "                <cat_ru:PrDocumentName>{0}</cat_ru:PrDocumentName>\r\n" +
                "                <cat_ru:PrDocumentNumber>{1}</cat_ru:PrDocumentNumber>\r\n" +
                "                <cat_ru:PrDocumentDate>{2}</cat_ru:PrDocumentDate>\r\n" +
                "                <pil:DocCode>{3}</pil:DocCode>\r\n" +
                "                <pil:ArchID>{4}</pil:ArchID>\r\n" +
                "                <pil:ArchDocID>{5}</pil:ArchDocID>\r\n" +
                "                <pil:DocumentModeID>{6}</pil:DocumentModeID>\r\n" +
                "                <pil:ProvidingIndicationMark>{9}</pil:ProvidingIndicationMark>\r\n" +
                "                <pil:FirstDT>\r\n" +
                "                <cat_ru:CustomsCode>{7}</cat_ru:CustomsCode>\r\n" +
                "                <cat_ru:RegistrationDate>{10}</cat_ru:RegistrationDate>\r\n" +
                "                <cat_ru:GTDNumber>{8}</cat_ru:GTDNumber>\r\n" +
                "                </pil:FirstDT>\r\n" +
                "                <pil:ResultCode>002</pil:ResultCode>\r\n" +
                "                <pil:ResultDescription>Документ предоставлялся ранее</pil:ResultDescription>\r\n" +
                "                </pil:DocList>";

            System.Random rObj = new Random();
            // One random number from 0 to 999 serves every entry of this call, written as seven
            // digits: 57 gives "0000057".
            int gtdLastNumber = rObj.Next(0, 1000);

            DocList = "";
            foreach (string docModeCode in Config.DocPresentsControl)
            {
                // The code is matched as the element's full text, so surrounding whitespace
                // prevents a match.
                DocPresentKind = tmpXmlDoc.SelectSingleNode("//*[local-name()='PresentedDocumentModeCode' and text() = '" + docModeCode + "']");
                if (DocPresentKind != null)
                {
                    _tmpNode = DocPresentKind.ParentNode.SelectSingleNode(".//*[local-name()='DocPresentKindCode']");
                    // The other fields are read from the parent of the mode code element, the
                    // presented document itself.
                    if (_tmpNode != null && _tmpNode.InnerText != "2")
                    {
                        DocList += string.Format(xmlPattern,
                            (_tmpXmlNodeName = DocPresentKind.ParentNode.SelectSingleNode(".//*[local-name()='PrDocumentName']")) != null ? _tmpXmlNodeName.InnerText : "",
                            (_tmpXmlNodeName = DocPresentKind.ParentNode.SelectSingleNode(".//*[local-name()='PrDocumentNumber']")) != null ? _tmpXmlNodeName.InnerText : "",
                            (_tmpXmlNodeName = DocPresentKind.ParentNode.SelectSingleNode(".//*[local-name()='PrDocumentDate']")) != null ? _tmpXmlNodeName.InnerText : "",
                            (_tmpXmlNodeName = DocPresentKind.ParentNode.SelectSingleNode(".//*[local-name()='PresentedDocumentModeCode']")) != null ? _tmpXmlNodeName.InnerText : "",
                            (_tmpXmlNodeName = DocPresentKind.ParentNode.SelectSingleNode(".//*[local-name()='ElectronicDocumentID']")) != null ? _tmpXmlNodeName.InnerText : "",
                            (_tmpXmlNodeName = DocPresentKind.ParentNode.SelectSingleNode(".//*[local-name()='ElectronicArchID']")) != null ? _tmpXmlNodeName.InnerText : "",
                            (_tmpXmlNodeName = DocPresentKind.ParentNode.SelectSingleNode(".//*[local-name()='DocumentModeID']")) != null ? _tmpXmlNodeName.InnerText : "",
                            CustomsCode,
                            gtdLastNumber.ToString("0000000"),
                            _tmpNode.InnerText,
                            DateTime.Now.AddMonths(-3).ToString("yyyy-MM-dd"));
                    }
                }
            }

            return DocList == "";
        }

        /// <summary>
        /// Stores the goods location's customs office in remoteCustoms and returns true when it
        /// differs from CustomsCode. Without a CustomsOffice element it returns false and leaves
        /// remoteCustoms as it was.
        /// </summary>
        public bool isRemoteDecl()
        {
            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.Load(MainDT_XMLFName);

            if (tmpXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CUGoodsLocation']/*[local-name()='CustomsOffice']") == null) return false;
            remoteCustoms = tmpXmlDoc.SelectSingleNode("//*[local-name()='ESADout_CUGoodsLocation']/*[local-name()='CustomsOffice']").InnerText;
            return remoteCustoms != CustomsCode;
        }
        /// <summary>
        /// Compares the declaration's contract currency rate with the rate for that currency in
        /// iSrtList. A mismatch fills errorList with a rate error followed by every configured
        /// extra error and returns false. RUB, an empty table or a missing namespace map return
        /// true or false without comparing.
        /// </summary>
        public bool CheckESADOk(ref SortedList iSrtList)
        {//Проверка корректности указания курсов валют в ДТ
            XmlDocument tmpXmlDoc = new XmlDocument();
            tmpXmlDoc.Load(MainDT_XMLFName);
            XmlNamespaceManager xmlNSMng = new XmlNamespaceManager(tmpXmlDoc.NameTable);
            if (!LoadHeaderNameSpace(ref xmlNSMng))
            {
                return false;
            }
            if (!LoadBodyNameSpace(ref xmlNSMng, SoftVersion))
            {
                return false;
            }

            // errorList is cleared before any early return except the namespace failures, so a
            // passing check leaves it empty.
            errorList.Clear();

            // ContractCurrencyCode is required. A missing element throws before the empty-table
            // shortcut is reached.
            string kindCurr = tmpXmlDoc.SelectSingleNode("//*[local-name()='ContractCurrencyCode']").InnerText;
            if (iSrtList.Count == 0)
            {
                return true;
            }
            if (kindCurr != "RUB")
            {
                // The declaration's rate is parsed by AsFloat, so "74,5" and "74.5" both give
                // 74.5.
                float rateCurr = AsFloat(tmpXmlDoc.SelectSingleNode("//*[local-name()='ContractCurrencyRate']").InnerText);
                // The table value and the declaration's rate are both parsed invariantly after
                // replacing ',' with '.'. Floats are compared exactly.
                // A currency missing from the table throws NullReferenceException.
                if (AsFloat(iSrtList[kindCurr].ToString()) != rateCurr)
                {
                    // The table's rate is passed as the last argument, the value the declaration
                    // should have carried.
                    errorList.Add(new clsErorInfo(
                        DateTime.Now.ToString("yyyy-MM-dd"),
                        DateTime.Now.ToString("HH:mm:ss"),
                        "0000001.00",
                        "В 23й графе указан не актуальный курс.",
                        "В 23й графе указакть курс валюты соответствующий текущей дате",
                        "1", "23", "3", "Приказ ФТС N 895 от 06.05.10", iSrtList[kindCurr].ToString()));
                    // Every configured error is appended after the rate error, with the same date
                    // and time.
                    foreach (ed2Error nItem in m_sGConst.m_alErrorList)
                    {
                        errorList.Add(new clsErorInfo(DateTime.Now.ToString("yyyy-MM-dd"),
                                DateTime.Now.ToString("HH:mm:ss"), nItem.m_sErrCode, nItem.m_sErrDescription, nItem.m_sErrAdditionInfo, "1", nItem.m_sErrGrafa, nItem.m_sErrUroven, "", nItem.m_sErrValue));
                    }
                    return false;
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Accepts a comma or a dot as the decimal mark by turning commas into dots. A value that
        /// also has thousand separators, such as "1,234.5", becomes "1.234.5" and throws
        /// FormatException.
        /// </summary>
        public float AsFloat(string s)
        {
            return float.Parse(s.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds one prefix for each child of the map file's root: the child's element name is the
        /// prefix and its text the namespace URI. The root is taken as ChildNodes[1], so the map
        /// file needs one node, such as an XML declaration, before it. A missing file returns
        /// false.
        /// </summary>
        bool LoadHeaderNameSpace(ref XmlNamespaceManager nXmlNSMng)
        {
            if (!File.Exists(Path.Combine(Application.StartupPath, "Template\\" + isF_HeaderNameSpace)))
            {
                return false;
            }
            XmlDocument tXmlDoc = new XmlDocument();
            tXmlDoc.Load(Path.Combine(Application.StartupPath, "Template\\" + isF_HeaderNameSpace));
            for (int i = 0; i < tXmlDoc.ChildNodes[1].ChildNodes.Count; i++)
            {
                // An element named m1 with text U lets XPath queries write m1:Envelope for
                // elements in namespace U.
                nXmlNSMng.AddNamespace(tXmlDoc.ChildNodes[1].ChildNodes[i].Name, tXmlDoc.ChildNodes[1].ChildNodes[i].InnerText);
            }
            return true;
        }

        /// <summary>
        /// Loads the body map for one version folder, format, into the same manager, after the
        /// header map has been added.
        /// </summary>
        bool LoadBodyNameSpace(ref XmlNamespaceManager nXmlNSMng, string format)
        {
            if (!File.Exists(Path.Combine(Application.StartupPath, "Template\\" + format + "\\" + isF_BodyNameSpace)))
            {
                return false;
            }
            XmlDocument tXmlDoc = new XmlDocument();
            tXmlDoc.Load(Path.Combine(Application.StartupPath, "Template\\" + format + "\\" + isF_BodyNameSpace));
            for (int i = 0; i < tXmlDoc.ChildNodes[1].ChildNodes.Count; i++)
            {
                nXmlNSMng.AddNamespace(tXmlDoc.ChildNodes[1].ChildNodes[i].Name, tXmlDoc.ChildNodes[1].ChildNodes[i].InnerText);
            }
            return true;
        }
    }
}
