/*
 * Keeps the application's reference tables in memory and moves them between two XML files, a set
 * of editable grids and a lookup of message descriptions. LoadDataFromFile reads the currency file
 * into a live XmlDocument and the constants file into nine ArrayLists of small records, one list
 * per section, and rebuilds the shared message dictionary. SetDataToForm copies the lists and
 * currency rows into the grids of a frmConst, SetSettingsToClass copies edited rows back into the
 * same fields, and SaveDataToFile writes every list and the currency document to disk. Every
 * reader expects the document root to be the second top-level node, where the writers place it
 * after the XML declaration.
 */
namespace EdTrainer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// Instance state is the two file paths, the nine lists and the currency document; only the
    /// message dictionary is static, so every instance sees the dictionary built by the most recent
    /// LoadDataFromFile call on any instance.
    /// </summary>
    internal class GlobalConstant
    {
        /// <summary>
        /// Full path of the constants file, set once by the constructor; each section loader opens
        /// and parses it again, and SaveDataToFile overwrites it completely.
        /// </summary>
        public string m_ConstFileName;
        /// <summary>
        /// Shared by all instances and null until the first LoadDataFromFile, so getXmlDoMessages
        /// needs that call to have run on some instance before it is used.
        /// </summary>
        private static Dictionary<string, string> xmldocDoMessages;
        /// <summary>
        /// Each list below holds the records of one section of the constants file in file order;
        /// the loaders and SetSettingsToClass clear and refill them, and the other methods only
        /// read them.
        /// </summary>
        public ArrayList m_alErrorList = new ArrayList();
        public ArrayList m_alConstrList = new ArrayList();
        public ArrayList m_alDT_REG_List = new ArrayList();
        public ArrayList m_alDT_VIP_List = new ArrayList();
        public ArrayList m_alDT_RqDoc = new ArrayList();
        public ArrayList m_alTD_REG_List = new ArrayList();
        public ArrayList m_alTD_VIP_List = new ArrayList();
        public ArrayList m_alTD_RqDoc = new ArrayList();
        public ArrayList m_alPI_REG_List = new ArrayList();
        /// <summary>
        /// Path of the currency file; unlike the constants, its content is not parsed into records
        /// but kept as the DOM in iXMLDocCurrency.
        /// </summary>
        public string m_CurrencyFileName;
        /// <summary>
        /// Stays an empty document when the currency file is missing and no currency rows have been
        /// taken from the grid.
        /// </summary>
        public XmlDocument iXMLDocCurrency = new XmlDocument();

        /// <summary>
        /// Both files are placed directly in the given folder, while loadXmlMessages reads its file
        /// from Application.StartupPath, so the two folders may differ.
        /// </summary>
        public GlobalConstant(string n_AppPath)
        {
            this.m_CurrencyFileName = Path.Combine(n_AppPath, "curr_def.xml");
            this.m_ConstFileName = Path.Combine(n_AppPath, "app_const.xml");
        }
        /// <summary>
        /// Refreshes all data from disk. A missing currency file leaves iXMLDocCurrency as it was,
        /// and a missing constants file leaves all nine lists as they were, because only the
        /// loaders clear them. The message dictionary is rebuilt in every case, so a missing
        /// messages file makes this call throw even when both other files exist.
        /// </summary>
        public void LoadDataFromFile()
        {
	        if (File.Exists(this.m_CurrencyFileName))
	        {
		        // Load replaces whatever the document held before, so repeated calls do not stack
		        // content.
		        this.iXMLDocCurrency.Load(this.m_CurrencyFileName);
	        }
	        if (File.Exists(this.m_ConstFileName))
	        {
		        // The nine loaders each reopen the constants file and fill separate lists, so
		        // their order does not change the result; but if one throws, for example on a flag
		        // that is not a boolean, the lists later in this sequence and the message
		        // dictionary keep their old content.
		        this.LoadDataFromFile_errorlist();
		        this.LoadDataFromFile_XMLConst();
		        this.LoadDataFromFile_DT_REG();
		        this.LoadDataFromFile_DT_VIP();
		        this.LoadDataFromFile_DT_ReqDoc();
		        this.LoadDataFromFile_TD_REG();
		        this.LoadDataFromFile_TD_VIP();
		        this.LoadDataFromFile_TD_ReqDoc();
                this.LoadDataFromFile_PI_REG();
	        }
	        // Assigned only after the lists are loaded, so a failure above leaves the previous
	        // dictionary in place.
	        xmldocDoMessages = loadXmlMessages();
        }

        /// <summary>
        /// Builds a map from message type to description. The loop walks the children of the second
        /// top-level node, expected to be the root after the declaration; each child must contain
        /// both Type and Description elements, or reading InnerText on the missing one throws. When
        /// two children share a Type, the later one wins, because the indexer overwrites the
        /// earlier value.
        /// </summary>
        private Dictionary<string, string> loadXmlMessages()
        {
	        Dictionary<string, string> ret = new Dictionary<string, string>();

	        XmlDocument iXMLMess = new XmlDocument();
	        // XmlDocument.Load throws when the file is missing or not well-formed; nothing here
	        // catches it, so the exception reaches whoever called LoadDataFromFile.
	        iXMLMess.Load(Path.Combine(Application.StartupPath, "messages.xml"));

	        foreach (XmlNode iMess in iXMLMess.ChildNodes[1])
	        {
                ret[iMess["Type"].InnerText] = iMess["Description"].InnerText;
	        }

	        return ret;
        }
        /// <summary>
        /// Returns the description for a message type, or a fixed fallback text when the type is
        /// unknown. TryGetValue leaves ret null on a miss, which the following check replaces with
        /// the fallback; a null docType makes TryGetValue throw ArgumentNullException instead.
        /// </summary>
        public string getXmlDoMessages(string docType)
        {
            string ret;
            xmldocDoMessages.TryGetValue(docType, out ret);

            if (ret == null) ret = "нет описания";

            return ret;
        }

        /// <summary>
        /// Reads the ERRORLIST section into m_alErrorList. Every child node of the section becomes
        /// one record whatever its element name, and each of the six fields is set only when its
        /// element exists. For example, an entry holding only ERRORCODE with text 101 gives a
        /// record with code "101" and five null strings; a comment node inside the section gives a
        /// record with all six fields null.
        /// </summary>
        private void LoadDataFromFile_errorlist()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        iXMLDocSet.Load(this.m_ConstFileName);
	        // Cleared before the section check, so a file without ERRORLIST yields an empty list
	        // instead of keeping earlier records.
	        this.m_alErrorList.Clear();

	        // Item(1) is the root only when one node, such as the declaration SaveDataToFile
	        // writes, comes before it; the same layout is assumed by every loader below.
	        if (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes.Count; ++ix)
		        {
			        ed2Error i_EC;
			        i_EC = default(ed2Error);

			        if (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRORCODE"] != null)
			        {
				        i_EC.m_sErrCode = (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRORCODE"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRUROVEN"] != null)
			        {
				        i_EC.m_sErrUroven = (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRUROVEN"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRGRAFA"] != null)
			        {
				        i_EC.m_sErrGrafa = (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRGRAFA"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRVALUE"] != null)
			        {
				        i_EC.m_sErrValue = (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRVALUE"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRDESCR"] != null)
			        {
				        i_EC.m_sErrDescription = (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRDESCR"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRADITIONINFO"] != null)
			        {
				        i_EC.m_sErrAdditionInfo = (iXMLDocSet.ChildNodes.Item(1)["ERRORLIST"].ChildNodes[ix]["ERRADITIONINFO"].InnerText);
			        }

			        // Added even when none of the six elements was found, so the list count always
			        // equals the number of child nodes in the section.
			        this.m_alErrorList.Add(i_EC);
		        }
	        }
        }

        /// <summary>
        /// Reads XMLCONSTLIST into m_alConstrList the same way: four optional strings per child
        /// node, absent ones left null, and the list cleared first so a missing section leaves it
        /// empty.
        /// </summary>
        private void LoadDataFromFile_XMLConst()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        iXMLDocSet.Load(this.m_ConstFileName);
	        this.m_alConstrList.Clear();

	        if (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes.Count; ++ix)
		        {
			        ed2ConstVal i_EC;
			        i_EC = default(ed2ConstVal);

			        if (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes[ix]["MESSAGEDESCR"] != null)
			        {
				        i_EC.m_sMessageDescr = (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes[ix]["MESSAGEDESCR"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes[ix]["MESSAGETYPE"] != null)
			        {
				        i_EC.m_sMessageType = (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes[ix]["MESSAGETYPE"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes[ix]["XMLELEMENT"] != null)
			        {
				        i_EC.m_sXMLElemnt = (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes[ix]["XMLELEMENT"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes[ix]["XMLVALUE"] != null)
			        {
				        i_EC.m_sXMLValue = (iXMLDocSet.ChildNodes.Item(1)["XMLCONSTLIST"].ChildNodes[ix]["XMLVALUE"].InnerText);
			        }
			        this.m_alConstrList.Add(i_EC);
		        }
	        }
        }

        /// <summary>
        /// Reads DT_REGS into m_alDT_REG_List. The two flags go through bool.Parse, which accepts
        /// True or False in any letter case with surrounding white space and throws FormatException
        /// on anything else, such as 1 or yes; that exception ends this loader and the rest of
        /// LoadDataFromFile. SaveDataToFile writes flags with bool.ToString, giving True or False,
        /// so files it produces parse back unchanged.
        /// </summary>
        private void LoadDataFromFile_DT_REG()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        iXMLDocSet.Load(this.m_ConstFileName);
	        this.m_alDT_REG_List.Clear();

	        if (iXMLDocSet.ChildNodes.Item(1)["DT_REGS"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes.Count; ++ix)
		        {
			        ed2DTReqUsl i_DTReqUsl;
			        i_DTReqUsl = default(ed2DTReqUsl);

			        // An absent flag element leaves the flag false, so a record with neither USL
			        // element reads as two unset flags.
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_USL1"] != null)
			        {
				        i_DTReqUsl.m_sDT_REG_USL1 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_USL1"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_SUBSTR1"] != null)
			        {
				        i_DTReqUsl.m_sDT_REG_SUBSTR1 = iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_SUBSTR1"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_USL2"] != null)
			        {
				        i_DTReqUsl.m_sDT_REG_USL2 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_USL2"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_SUBSTR2"] != null)
			        {
				        i_DTReqUsl.m_sDT_REG_SUBSTR2 = iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_SUBSTR2"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_DESCRIPTION"] != null)
			        {
				        i_DTReqUsl.m_sDT_REG_DESCRIPTION = iXMLDocSet.ChildNodes.Item(1)["DT_REGS"].ChildNodes[ix]["DT_REG_DESCRIPTION"].InnerText;
			        }
			        this.m_alDT_REG_List.Add(i_DTReqUsl);
		        }
	        }
        }

        /// <summary>
        /// Same pattern as the DT_REGS loader, for the DT_VIPS section, with the same bool.Parse
        /// rule for both flags and null for absent strings.
        /// </summary>
        private void LoadDataFromFile_DT_VIP()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        iXMLDocSet.Load(this.m_ConstFileName);
	        this.m_alDT_VIP_List.Clear();

	        if (iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes.Count; ++ix)
		        {
			        ed2DTVipUsl i_DTVipUsl;
			        i_DTVipUsl = default(ed2DTVipUsl);

			        if (iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_USL1"] != null)
			        {
				        i_DTVipUsl.m_sDT_VIP_USL1 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_USL1"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_SUBSTR1"] != null)
			        {
				        i_DTVipUsl.m_sDT_VIP_SUBSTR1 = iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_SUBSTR1"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_USL2"] != null)
			        {
				        i_DTVipUsl.m_sDT_VIP_USL2 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_USL2"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_SUBSTR2"] != null)
			        {
				        i_DTVipUsl.m_sDT_VIP_SUBSTR2 =  iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_SUBSTR2"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_DESCRIPTION"] != null)
			        {
				        i_DTVipUsl.m_sDT_VIP_DESCRIPTION = iXMLDocSet.ChildNodes.Item(1)["DT_VIPS"].ChildNodes[ix]["DT_VIP_DESCRIPTION"].InnerText;
			        }
			        this.m_alDT_VIP_List.Add(i_DTVipUsl);
		        }
	        }
        }

        /// <summary>
        /// Reads DT_REQDOCS: each child node gives a type and a name string, each null when its
        /// element is absent.
        /// </summary>
        private void LoadDataFromFile_DT_ReqDoc()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        iXMLDocSet.Load(this.m_ConstFileName);
	        this.m_alDT_RqDoc.Clear();

	        if (iXMLDocSet.ChildNodes.Item(1)["DT_REQDOCS"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["DT_REQDOCS"].ChildNodes.Count; ++ix)
		        {
			        ed2DTRequestDoc i_DTRequestDoc;
			        i_DTRequestDoc = default(ed2DTRequestDoc);

			        if (iXMLDocSet.ChildNodes.Item(1)["DT_REQDOCS"].ChildNodes[ix]["DT_REQUEST_DOC_TYPE"] != null)
			        {
				        i_DTRequestDoc.m_sDT_REQUEST_DOC_TYPE = iXMLDocSet.ChildNodes.Item(1)["DT_REQDOCS"].ChildNodes[ix]["DT_REQUEST_DOC_TYPE"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["DT_REQDOCS"].ChildNodes[ix]["DT_REQUEST_DOC_NAME"] != null)
			        {
				        i_DTRequestDoc.m_sDT_REQUEST_DOC_NAME = iXMLDocSet.ChildNodes.Item(1)["DT_REQDOCS"].ChildNodes[ix]["DT_REQUEST_DOC_NAME"].InnerText;
			        }
			        this.m_alDT_RqDoc.Add(i_DTRequestDoc);
		        }
	        }
        }

        /// <summary>
        /// Reads TD_REGS into m_alTD_REG_List with the same five fields, flag parsing and defaults
        /// as the DT_REGS loader.
        /// </summary>
        private void LoadDataFromFile_TD_REG()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        iXMLDocSet.Load(this.m_ConstFileName);
	        this.m_alTD_REG_List.Clear();

	        if (iXMLDocSet.ChildNodes.Item(1)["TD_REGS"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes.Count; ++ix)
		        {
			        ed2TDReqUsl i_TDReqUsl;
			        i_TDReqUsl = default(ed2TDReqUsl);

			        if (iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_USL1"] != null)
			        {
				        i_TDReqUsl.m_sTD_REG_USL1 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_USL1"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_SUBSTR1"] != null)
			        {
				        i_TDReqUsl.m_sTD_REG_SUBSTR1 = iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_SUBSTR1"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_USL2"] != null)
			        {
				        i_TDReqUsl.m_sTD_REG_USL2 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_USL2"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_SUBSTR2"] != null)
			        {
				        i_TDReqUsl.m_sTD_REG_SUBSTR2 = iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_SUBSTR2"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_DESCRIPTION"] != null)
			        {
				        i_TDReqUsl.m_sTD_REG_DESCRIPTION = iXMLDocSet.ChildNodes.Item(1)["TD_REGS"].ChildNodes[ix]["TD_REG_DESCRIPTION"].InnerText;
			        }
			        this.m_alTD_REG_List.Add(i_TDReqUsl);
		        }
	        }
        }

        /// <summary>
        /// Reads PI_REGS into m_alPI_REG_List with the same five fields and flag parsing as
        /// DT_REGS; the extra pair of braces only opens a nested scope and changes nothing.
        /// </summary>
        private void LoadDataFromFile_PI_REG()
        {
            {
                XmlDocument iXMLDocSet = new XmlDocument();
                iXMLDocSet.Load(this.m_ConstFileName);
                this.m_alPI_REG_List.Clear();

                if (iXMLDocSet.ChildNodes.Item(1)["PI_REGS"] != null)
                {
                    for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes.Count; ++ix)
                    {
                        ed2PIReqUsl i_PIReqUsl;
                        i_PIReqUsl = default(ed2PIReqUsl);

                        if (iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_USL1"] != null)
                        {
                            i_PIReqUsl.m_sPI_REG_USL1 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_USL1"].InnerText);
                        }
                        if (iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_SUBSTR1"] != null)
                        {
                            i_PIReqUsl.m_sPI_REG_SUBSTR1 = iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_SUBSTR1"].InnerText;
                        }
                        if (iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_USL2"] != null)
                        {
                            i_PIReqUsl.m_sPI_REG_USL2 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_USL2"].InnerText);
                        }
                        if (iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_SUBSTR2"] != null)
                        {
                            i_PIReqUsl.m_sPI_REG_SUBSTR2 = iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_SUBSTR2"].InnerText;
                        }
                        if (iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_DESCRIPTION"] != null)
                        {
                            i_PIReqUsl.m_sPI_REG_DESCRIPTION = iXMLDocSet.ChildNodes.Item(1)["PI_REGS"].ChildNodes[ix]["PI_REG_DESCRIPTION"].InnerText;
                        }
                        this.m_alPI_REG_List.Add(i_PIReqUsl);
                    }
                }
            }
        }

        /// <summary>
        /// Reads TD_VIPS into m_alTD_VIP_List with the same rules as the DT_VIPS loader.
        /// </summary>
        private void LoadDataFromFile_TD_VIP()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        iXMLDocSet.Load(this.m_ConstFileName);
	        this.m_alTD_VIP_List.Clear();

	        if (iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes.Count; ++ix)
		        {
			        ed2TDVipUsl i_TDVipUsl;
			        i_TDVipUsl = default(ed2TDVipUsl);

			        if (iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_USL1"] != null)
			        {
				        i_TDVipUsl.m_sTD_VIP_USL1 = bool.Parse(iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_USL1"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_SUBSTR1"] != null)
			        {
				        i_TDVipUsl.m_sTD_VIP_SUBSTR1 = iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_SUBSTR1"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_USL2"] != null)
			        {
				        i_TDVipUsl.m_sTD_VIP_USL2 =  bool.Parse(iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_USL2"].InnerText);
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_SUBSTR2"] != null)
			        {
				        i_TDVipUsl.m_sTD_VIP_SUBSTR2 = iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_SUBSTR2"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_DESCRIPTION"] != null)
			        {
				        i_TDVipUsl.m_sTD_VIP_DESCRIPTION = iXMLDocSet.ChildNodes.Item(1)["TD_VIPS"].ChildNodes[ix]["TD_VIP_DESCRIPTION"].InnerText;
			        }
			        this.m_alTD_VIP_List.Add(i_TDVipUsl);
		        }
	        }
        }

        /// <summary>
        /// Reads TD_REQDOCS into m_alTD_RqDoc: a type and a name per child node, null when absent.
        /// </summary>
        private void LoadDataFromFile_TD_ReqDoc()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        iXMLDocSet.Load(this.m_ConstFileName);
	        this.m_alTD_RqDoc.Clear();

	        if (iXMLDocSet.ChildNodes.Item(1)["TD_REQDOCS"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocSet.ChildNodes.Item(1)["TD_REQDOCS"].ChildNodes.Count; ++ix)
		        {
			        ed2TDRequestDoc i_TDRequestDoc;
			        i_TDRequestDoc = default(ed2TDRequestDoc);

			        if (iXMLDocSet.ChildNodes.Item(1)["TD_REQDOCS"].ChildNodes[ix]["TD_REQUEST_DOC_TYPE"] != null)
			        {
				        i_TDRequestDoc.m_sTD_REQUEST_DOC_TYPE = iXMLDocSet.ChildNodes.Item(1)["TD_REQDOCS"].ChildNodes[ix]["TD_REQUEST_DOC_TYPE"].InnerText;
			        }
			        if (iXMLDocSet.ChildNodes.Item(1)["TD_REQDOCS"].ChildNodes[ix]["TD_REQUEST_DOC_NAME"] != null)
			        {
				        i_TDRequestDoc.m_sTD_REQUEST_DOC_NAME = iXMLDocSet.ChildNodes.Item(1)["TD_REQDOCS"].ChildNodes[ix]["TD_REQUEST_DOC_NAME"].InnerText;
			        }
			        this.m_alTD_RqDoc.Add(i_TDRequestDoc);
		        }
	        }
        }

        /// <summary>
        /// Rebuilds the constants file from the nine lists, then saves the currency document to its
        /// own file. The new document is a declaration followed by a SETTINGS root, which puts the
        /// root at Item(1) where the loaders look for it. Every section is written even when its
        /// list is empty, as an empty element that loads back as an empty list. Per-record element
        /// names such as ERROR or DT_REG are not checked by the loaders, which read every child of
        /// a section.
        /// </summary>
        public void SaveDataToFile()
        {
	        XmlDocument iXMLDocSet = new XmlDocument();
	        XmlNode iXMLDocElem;
	        // CreateNode with XmlDeclaration and empty names produces a declaration with version
	        // 1.0 and no encoding or standalone attribute.
	        XmlNode iXmlNode = iXMLDocSet.CreateNode(XmlNodeType.XmlDeclaration, "", "");
	        iXMLDocSet.AppendChild(iXmlNode);

	        // Додаємо корневий елемент
	        iXmlNode = iXMLDocSet.CreateElement("", "SETTINGS", "");
	        iXMLDocSet.AppendChild(iXmlNode);

	        XmlNode iXmlElement;
	        // Each section element is built detached and attached to the root only after its
	        // records, so the root ends up with sections in the order of the AppendChild calls:
	        // ERRORLIST, XMLCONSTLIST, DT_REGS, DT_VIPS, DT_REQDOCS, TD_REGS, PI_REGS, TD_VIPS,
	        // TD_REQDOCS.
	        XmlNode errList = iXMLDocSet.CreateElement("", "ERRORLIST", "");
	        // The foreach casts each list item to ed2Error, so an item of any other type makes it
	        // throw InvalidCastException before anything is saved.
	        foreach (ed2Error itemErr in this.m_alErrorList)
	        {
		        iXMLDocElem = iXMLDocSet.CreateElement("", "ERROR", "");
		        // These element names must match the ones read in LoadDataFromFile_errorlist,
		        // including the spellings ERRUROVEN and ERRADITIONINFO, or saved values will not
		        // load back.
		        iXmlElement = iXMLDocSet.CreateElement("", "ERRORCODE", "");
		        iXmlElement.InnerText = (itemErr.m_sErrCode);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "ERRUROVEN", "");
		        iXmlElement.InnerText = (itemErr.m_sErrUroven);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "ERRGRAFA", "");
		        iXmlElement.InnerText = (itemErr.m_sErrGrafa);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "ERRVALUE", "");
		        iXmlElement.InnerText = (itemErr.m_sErrValue);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "ERRDESCR", "");
		        iXmlElement.InnerText = (itemErr.m_sErrDescription);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "ERRADITIONINFO", "");
		        iXmlElement.InnerText = (itemErr.m_sErrAdditionInfo);
		        iXMLDocElem.AppendChild(iXmlElement);
		        errList.AppendChild(iXMLDocElem);
	        }
	        iXMLDocSet.ChildNodes.Item(1).AppendChild(errList);
	        XmlNode xmlConstValList = iXMLDocSet.CreateElement("", "XMLCONSTLIST", "");
	        foreach (ed2ConstVal itemErr in this.m_alConstrList)
	        {
		        // Names here must likewise match LoadDataFromFile_XMLConst, where the XMLELEMENT
		        // text fills m_sXMLElemnt.
		        iXMLDocElem = iXMLDocSet.CreateElement("", "XMLCONST", "");
		        iXmlElement = iXMLDocSet.CreateElement("", "MESSAGEDESCR", "");
		        iXmlElement.InnerText = (itemErr.m_sMessageDescr);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "MESSAGETYPE", "");
		        iXmlElement.InnerText = (itemErr.m_sMessageType);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "XMLELEMENT", "");
		        iXmlElement.InnerText = (itemErr.m_sXMLElemnt);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "XMLVALUE", "");
		        iXmlElement.InnerText = (itemErr.m_sXMLValue);
		        iXMLDocElem.AppendChild(iXmlElement);
		        xmlConstValList.AppendChild(iXMLDocElem);
	        }
	        iXMLDocSet.ChildNodes.Item(1).AppendChild(xmlConstValList);
	        XmlNode dt_reg_list = iXMLDocSet.CreateElement("", "DT_REGS", "");
	        foreach (ed2DTReqUsl item_dt_reg in this.m_alDT_REG_List)
	        {
		        iXMLDocElem = iXMLDocSet.CreateElement("", "DT_REG", "");
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_REG_USL1", "");
		        // Flags are written with bool.ToString, which gives True or False, the form
		        // bool.Parse in the loader accepts.
		        iXmlElement.InnerText = (item_dt_reg.m_sDT_REG_USL1).ToString();
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_REG_SUBSTR1", "");
		        iXmlElement.InnerText = (item_dt_reg.m_sDT_REG_SUBSTR1);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_REG_USL2", "");
		        iXmlElement.InnerText = item_dt_reg.m_sDT_REG_USL2.ToString();
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_REG_SUBSTR2", "");
		        iXmlElement.InnerText = (item_dt_reg.m_sDT_REG_SUBSTR2);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_REG_DESCRIPTION", "");
		        iXmlElement.InnerText = (item_dt_reg.m_sDT_REG_DESCRIPTION);
		        iXMLDocElem.AppendChild(iXmlElement);
		        dt_reg_list.AppendChild(iXMLDocElem);
	        }
	        iXMLDocSet.ChildNodes.Item(1).AppendChild(dt_reg_list);
	        XmlNode dt_vip_list = iXMLDocSet.CreateElement("", "DT_VIPS", "");
	        foreach (ed2DTVipUsl item_dt_vip in this.m_alDT_VIP_List)
	        {
		        iXMLDocElem = iXMLDocSet.CreateElement("", "DT_VIP", "");

		        iXmlElement = iXMLDocSet.CreateElement("", "DT_VIP_USL1", "");
		        iXmlElement.InnerText = item_dt_vip.m_sDT_VIP_USL1.ToString();
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_VIP_SUBSTR1", "");
		        iXmlElement.InnerText = (item_dt_vip.m_sDT_VIP_SUBSTR1);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_VIP_USL2", "");
		        iXmlElement.InnerText = item_dt_vip.m_sDT_VIP_USL2.ToString();
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_VIP_SUBSTR2", "");
		        iXmlElement.InnerText = (item_dt_vip.m_sDT_VIP_SUBSTR2);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_VIP_DESCRIPTION", "");
		        iXmlElement.InnerText = (item_dt_vip.m_sDT_VIP_DESCRIPTION);
		        iXMLDocElem.AppendChild(iXmlElement);
		        dt_vip_list.AppendChild(iXMLDocElem);
	        }
	        iXMLDocSet.ChildNodes.Item(1).AppendChild(dt_vip_list);
	        XmlNode dt_reqdoc_list = iXMLDocSet.CreateElement("", "DT_REQDOCS", "");
	        foreach (ed2DTRequestDoc item_dt_reqdoc in this.m_alDT_RqDoc)
	        {
		        // The request document records carry only the type and name elements read by
		        // LoadDataFromFile_DT_ReqDoc.
		        iXMLDocElem = iXMLDocSet.CreateElement("", "DT_REQDOC", "");
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_REQUEST_DOC_TYPE", "");
		        iXmlElement.InnerText = (item_dt_reqdoc.m_sDT_REQUEST_DOC_TYPE);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "DT_REQUEST_DOC_NAME", "");
		        iXmlElement.InnerText = (item_dt_reqdoc.m_sDT_REQUEST_DOC_NAME);
		        iXMLDocElem.AppendChild(iXmlElement);
		        dt_reqdoc_list.AppendChild(iXMLDocElem);
	        }
	        iXMLDocSet.ChildNodes.Item(1).AppendChild(dt_reqdoc_list);
	        XmlNode td_reg_list = iXMLDocSet.CreateElement("", "TD_REGS", "");
	        foreach (ed2TDReqUsl item_td_reg in this.m_alTD_REG_List)
	        {
		        iXMLDocElem = iXMLDocSet.CreateElement("", "TD_REG", "");
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_REG_USL1", "");
		        iXmlElement.InnerText = (item_td_reg.m_sTD_REG_USL1).ToString();
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_REG_SUBSTR1", "");
		        iXmlElement.InnerText = (item_td_reg.m_sTD_REG_SUBSTR1);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_REG_USL2", "");
		        iXmlElement.InnerText = item_td_reg.m_sTD_REG_USL2.ToString();
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_REG_SUBSTR2", "");
		        iXmlElement.InnerText = (item_td_reg.m_sTD_REG_SUBSTR2);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_REG_DESCRIPTION", "");
		        iXmlElement.InnerText = (item_td_reg.m_sTD_REG_DESCRIPTION);
		        iXMLDocElem.AppendChild(iXmlElement);
		        td_reg_list.AppendChild(iXMLDocElem);
	        }
	        iXMLDocSet.ChildNodes.Item(1).AppendChild(td_reg_list);
	        
            // PI_REGS is written between TD_REGS and TD_VIPS; the loaders find sections by name,
            // so this position has no effect on reading.
            XmlNode pi_reg_list = iXMLDocSet.CreateElement("", "PI_REGS", "");
            foreach (ed2PIReqUsl item_pi_reg in this.m_alPI_REG_List)
            {
                iXMLDocElem = iXMLDocSet.CreateElement("", "PI_REG", "");
                iXmlElement = iXMLDocSet.CreateElement("", "PI_REG_USL1", "");
                iXmlElement.InnerText = (item_pi_reg.m_sPI_REG_USL1).ToString();
                iXMLDocElem.AppendChild(iXmlElement);
                iXmlElement = iXMLDocSet.CreateElement("", "PI_REG_SUBSTR1", "");
                iXmlElement.InnerText = (item_pi_reg.m_sPI_REG_SUBSTR1);
                iXMLDocElem.AppendChild(iXmlElement);
                iXmlElement = iXMLDocSet.CreateElement("", "PI_REG_USL2", "");
                iXmlElement.InnerText = item_pi_reg.m_sPI_REG_USL2.ToString();
                iXMLDocElem.AppendChild(iXmlElement);
                iXmlElement = iXMLDocSet.CreateElement("", "PI_REG_SUBSTR2", "");
                iXmlElement.InnerText = (item_pi_reg.m_sPI_REG_SUBSTR2);
                iXMLDocElem.AppendChild(iXmlElement);
                iXmlElement = iXMLDocSet.CreateElement("", "PI_REG_DESCRIPTION", "");
                iXmlElement.InnerText = (item_pi_reg.m_sPI_REG_DESCRIPTION);
                iXMLDocElem.AppendChild(iXmlElement);
                pi_reg_list.AppendChild(iXMLDocElem);
            }
            iXMLDocSet.ChildNodes.Item(1).AppendChild(pi_reg_list);

	        XmlNode td_vip_list = iXMLDocSet.CreateElement("", "TD_VIPS", "");
	        foreach (ed2TDVipUsl item_td_vip in this.m_alTD_VIP_List)
	        {
		        iXMLDocElem = iXMLDocSet.CreateElement("", "TD_VIP", "");

		        iXmlElement = iXMLDocSet.CreateElement("", "TD_VIP_USL1", "");
		        iXmlElement.InnerText = (item_td_vip.m_sTD_VIP_USL1).ToString();
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_VIP_SUBSTR1", "");
		        iXmlElement.InnerText = (item_td_vip.m_sTD_VIP_SUBSTR1);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_VIP_USL2", "");
		        iXmlElement.InnerText = item_td_vip.m_sTD_VIP_USL2.ToString();
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_VIP_SUBSTR2", "");
		        iXmlElement.InnerText = (item_td_vip.m_sTD_VIP_SUBSTR2);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_VIP_DESCRIPTION", "");
		        iXmlElement.InnerText = (item_td_vip.m_sTD_VIP_DESCRIPTION);
		        iXMLDocElem.AppendChild(iXmlElement);
		        td_vip_list.AppendChild(iXMLDocElem);
	        }
	        iXMLDocSet.ChildNodes.Item(1).AppendChild(td_vip_list);
	        XmlNode td_reqdoc_list = iXMLDocSet.CreateElement("", "TD_REQDOCS", "");
	        foreach (ed2TDRequestDoc item_td_reqdoc in this.m_alTD_RqDoc)
	        {
		        iXMLDocElem = iXMLDocSet.CreateElement("", "TD_REQDOC", "");
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_REQUEST_DOC_TYPE", "");
		        iXmlElement.InnerText = (item_td_reqdoc.m_sTD_REQUEST_DOC_TYPE);
		        iXMLDocElem.AppendChild(iXmlElement);
		        iXmlElement = iXMLDocSet.CreateElement("", "TD_REQUEST_DOC_NAME", "");
		        iXmlElement.InnerText = (item_td_reqdoc.m_sTD_REQUEST_DOC_NAME);
		        iXMLDocElem.AppendChild(iXmlElement);
		        td_reqdoc_list.AppendChild(iXMLDocElem);
	        }
	        iXMLDocSet.ChildNodes.Item(1).AppendChild(td_reqdoc_list);

	        // The constants file is overwritten first; if this Save throws, the currency document
	        // is not saved and its file stays as it was.
	        iXMLDocSet.Save(this.m_ConstFileName);
	        // The currency document is written exactly as held in memory, whether it came from
	        // disk or was rebuilt by SetSettingsToClass.
	        iXMLDocCurrency.Save(this.m_CurrencyFileName);
        }

        /// <summary>
        /// Shows the in-memory data in the grids of the given form: each grid is cleared and then
        /// gets one row per record, in list order, with cells passed in the order of the grid's
        /// columns. Clearing first means a repeated call replaces rows instead of appending.
        /// SetSettingsToClass reads the same column positions back, so the cell order here and
        /// there must stay in step.
        /// </summary>
        public void SetDataToForm(frmConst ifrmConst)
        {
	        ifrmConst.dgvCurrency.Rows.Clear();
	        // Currency rows are shown only when the root has a Valute child. After that check
	        // every child of the root is read, and each must contain NumCode, CharCode, Nominal,
	        // Name and Value, or InnerText on a null element throws. A currency document that was
	        // never loaded has no Item(1) and shows no currency rows.
	        if (iXMLDocCurrency.ChildNodes.Item(1)?["Valute"] != null)
	        {
		        for (int ix = 0; ix < iXMLDocCurrency.ChildNodes.Item(1).ChildNodes.Count; ++ix)
		        {
			        ifrmConst.dgvCurrency.Rows.Add(iXMLDocCurrency.ChildNodes.Item(1).ChildNodes[ix]["NumCode"].InnerText,
											        iXMLDocCurrency.ChildNodes.Item(1).ChildNodes[ix]["CharCode"].InnerText,
											        iXMLDocCurrency.ChildNodes.Item(1).ChildNodes[ix]["Nominal"].InnerText,
											        iXMLDocCurrency.ChildNodes.Item(1).ChildNodes[ix]["Name"].InnerText,
											        iXMLDocCurrency.ChildNodes.Item(1).ChildNodes[ix]["Value"].InnerText);
		        }
	        }
	        // The error grid gets all six fields in record order, the same column order
	        // SetSettingsToClass reads.
	        ifrmConst.dgvError.Rows.Clear();
	        foreach (ed2Error itemErr in this.m_alErrorList)
	        {
		        ifrmConst.dgvError.Rows.Add(itemErr.m_sErrCode, itemErr.m_sErrUroven, itemErr.m_sErrGrafa,
									        itemErr.m_sErrValue, itemErr.m_sErrDescription, itemErr.m_sErrAdditionInfo);
	        }
	        ifrmConst.dgvConstValue.Rows.Clear();
	        foreach (ed2ConstVal itemErr in this.m_alConstrList)
	        {
		        // The message type goes to the first column and the description to the second, the
		        // reverse of the order in the file; SetSettingsToClass reads column 0 as the type
		        // and column 1 as the description, which matches.
		        ifrmConst.dgvConstValue.Rows.Add(itemErr.m_sMessageType, 
										        itemErr.m_sMessageDescr, 
										        itemErr.m_sXMLElemnt, 
										        itemErr.m_sXMLValue);
	        }
	        ifrmConst.dgvDTREGUsl.Rows.Clear();
	        foreach (ed2DTReqUsl item_dt_reg in this.m_alDT_REG_List)
	        {
		        // Flags go to columns 0 and 2 as bool values; SetSettingsToClass turns them back
		        // with bool.Parse on their text and uses column 1 to decide whether a row is kept.
		        ifrmConst.dgvDTREGUsl.Rows.Add(item_dt_reg.m_sDT_REG_USL1, 
										        item_dt_reg.m_sDT_REG_SUBSTR1,
										        item_dt_reg.m_sDT_REG_USL2,
										        item_dt_reg.m_sDT_REG_SUBSTR2,
										        item_dt_reg.m_sDT_REG_DESCRIPTION);
	        }
	        ifrmConst.dgvDTVIPUSL.Rows.Clear();
	        foreach (ed2DTVipUsl item_dt_vip in this.m_alDT_VIP_List)
	        {
		        ifrmConst.dgvDTVIPUSL.Rows.Add(item_dt_vip.m_sDT_VIP_USL1,
										        item_dt_vip.m_sDT_VIP_SUBSTR1,
										        item_dt_vip.m_sDT_VIP_USL2,
										        item_dt_vip.m_sDT_VIP_SUBSTR2,
										        item_dt_vip.m_sDT_VIP_DESCRIPTION);
	        }
	        // Request document grids have two columns, type then name, and SetSettingsToClass keys
	        // them on the type.
	        ifrmConst.dgvDTReqDoc.Rows.Clear();
	        foreach (ed2DTRequestDoc item_dt_reqdoc in this.m_alDT_RqDoc)
	        {
		        ifrmConst.dgvDTReqDoc.Rows.Add(item_dt_reqdoc.m_sDT_REQUEST_DOC_TYPE,
										        item_dt_reqdoc.m_sDT_REQUEST_DOC_NAME);
	        }
	        ifrmConst.dgvTD_REGUsl.Rows.Clear();
	        foreach (ed2TDReqUsl item_td_reg in this.m_alTD_REG_List)
	        {
		        ifrmConst.dgvTD_REGUsl.Rows.Add(item_td_reg.m_sTD_REG_USL1,
										        item_td_reg.m_sTD_REG_SUBSTR1,
										        item_td_reg.m_sTD_REG_USL2,
										        item_td_reg.m_sTD_REG_SUBSTR2,
										        item_td_reg.m_sTD_REG_DESCRIPTION);
	        }
	        ifrmConst.dgvTD_VIPUSL.Rows.Clear();
	        foreach (ed2TDVipUsl item_td_vip in this.m_alTD_VIP_List)
	        {
		        ifrmConst.dgvTD_VIPUSL.Rows.Add(item_td_vip.m_sTD_VIP_USL1,
										        item_td_vip.m_sTD_VIP_SUBSTR1,
										        item_td_vip.m_sTD_VIP_USL2,
										        item_td_vip.m_sTD_VIP_SUBSTR2,
										        item_td_vip.m_sTD_VIP_DESCRIPTION);
	        }
	        ifrmConst.dgvTD_ReqDoc.Rows.Clear();
	        foreach (ed2TDRequestDoc item_td_reqdoc in this.m_alTD_RqDoc)
	        {
		        ifrmConst.dgvTD_ReqDoc.Rows.Add(item_td_reqdoc.m_sTD_REQUEST_DOC_TYPE,
										        item_td_reqdoc.m_sTD_REQUEST_DOC_NAME);
	        }
            // The PI grid is filled last but uses the same five-column layout as the DT and TD
            // rule grids.
            ifrmConst.dgvPI_REGUsl.Rows.Clear();
            foreach (ed2PIReqUsl item_pi_reg in this.m_alPI_REG_List)
            {
                ifrmConst.dgvPI_REGUsl.Rows.Add(item_pi_reg.m_sPI_REG_USL1,
                                                item_pi_reg.m_sPI_REG_SUBSTR1,
                                                item_pi_reg.m_sPI_REG_USL2,
                                                item_pi_reg.m_sPI_REG_SUBSTR2,
                                                item_pi_reg.m_sPI_REG_DESCRIPTION);
            }
        }

        /// <summary>
        /// Copies grid contents back into the fields. A grid with zero rows leaves its list or the
        /// currency document untouched, so this method never empties them; otherwise the target is
        /// cleared and refilled from rows whose key cell is not null, which skips blank rows such
        /// as an empty new row. Other null cells become empty strings or false flags. The result
        /// reaches disk only when SaveDataToFile is called afterwards.
        /// </summary>
        public void SetSettingsToClass(frmConst ifrmConst)
        {
	        if (ifrmConst.dgvCurrency.Rows.Count > 0)
	        {
		        // RemoveAll drops the old declaration and root too, so both are recreated before
		        // rows are added, keeping the root at Item(1) where the append below and
		        // SetDataToForm expect it.
		        this.iXMLDocCurrency.RemoveAll();
		        XmlNode iXmlNode;
		        iXmlNode = this.iXMLDocCurrency.CreateNode(XmlNodeType.XmlDeclaration, "", "");
		        this.iXMLDocCurrency.AppendChild(iXmlNode);

		        // Додаємо корневий елемент
		        iXmlNode = this.iXMLDocCurrency.CreateElement("", "ValCurs", "");
		        this.iXMLDocCurrency.AppendChild(iXmlNode);

		        XmlNode iXMLDocElem;
		        XmlNode iXmlElement;
		        for (int ix = 0; ix < ifrmConst.dgvCurrency.Rows.Count; ++ix)
		        {
			        // NumCode is the key cell: a row without it is left out, while empty CharCode,
			        // Nominal, Name or Value cells are written as empty elements. Example: a row
			        // with NumCode 123 and nothing else becomes a Valute with NumCode 123 and four
			        // empty children.
			        if (ifrmConst.dgvCurrency[0, ix].Value != null)
			        {
				        iXMLDocElem = this.iXMLDocCurrency.CreateElement("", "Valute", "");
				        iXmlElement = this.iXMLDocCurrency.CreateElement("", "NumCode", "");
				        iXmlElement.InnerText = (ifrmConst.dgvCurrency[0, ix].Value.ToString());
				        iXMLDocElem.AppendChild(iXmlElement);
				        iXmlElement = this.iXMLDocCurrency.CreateElement("", "CharCode", "");
				        iXmlElement.InnerText = (ifrmConst.dgvCurrency[1, ix].Value == null ? "" : ifrmConst.dgvCurrency[1, ix].Value.ToString());
				        iXMLDocElem.AppendChild(iXmlElement);
				        iXmlElement = this.iXMLDocCurrency.CreateElement("", "Nominal", "");
				        iXmlElement.InnerText = (ifrmConst.dgvCurrency[2, ix].Value == null ? "" : ifrmConst.dgvCurrency[2, ix].Value.ToString());
				        iXMLDocElem.AppendChild(iXmlElement);
				        iXmlElement = this.iXMLDocCurrency.CreateElement("", "Name", "");
				        iXmlElement.InnerText = (ifrmConst.dgvCurrency[3, ix].Value == null ? "" : ifrmConst.dgvCurrency[3, ix].Value.ToString());
				        iXMLDocElem.AppendChild(iXmlElement);
				        iXmlElement = this.iXMLDocCurrency.CreateElement("", "Value", "");
				        iXmlElement.InnerText = (ifrmConst.dgvCurrency[4, ix].Value == null ? "" : ifrmConst.dgvCurrency[4, ix].Value.ToString());
				        iXMLDocElem.AppendChild(iXmlElement);
				        // Each Valute goes under the ValCurs root, so SetDataToForm later finds a
				        // Valute child there and shows these rows.
				        this.iXMLDocCurrency.ChildNodes.Item(1).AppendChild(iXMLDocElem);
			        }
		        }
	        }
	        if (ifrmConst.dgvError.Rows.Count > 0)
	        {
		        // Cleared only once the grid is known to have rows, so an empty grid keeps the old
		        // error list.
		        this.m_alErrorList.Clear();
		        for (int ix = 0; ix < ifrmConst.dgvError.Rows.Count; ++ix)
		        {
			        // Column 0, the error code, is the key: rows without it are dropped, and it is
			        // read below without a null fallback because this check has just passed.
			        if (ifrmConst.dgvError[0, ix].Value != null)
			        {
				        ed2Error i_Err;
				        i_Err = default(ed2Error);

				        i_Err.m_sErrCode = (ifrmConst.dgvError[0, ix].Value.ToString());
				        i_Err.m_sErrUroven = (ifrmConst.dgvError[1, ix].Value == null ? "" : ifrmConst.dgvError[1, ix].Value.ToString());
				        i_Err.m_sErrGrafa = (ifrmConst.dgvError[2, ix].Value == null ? "" : ifrmConst.dgvError[2, ix].Value.ToString());
				        i_Err.m_sErrValue = (ifrmConst.dgvError[3, ix].Value == null ? "" : ifrmConst.dgvError[3, ix].Value.ToString());
				        i_Err.m_sErrDescription = (ifrmConst.dgvError[4, ix].Value == null ? "" : ifrmConst.dgvError[4, ix].Value.ToString());
				        i_Err.m_sErrAdditionInfo = (ifrmConst.dgvError[5, ix].Value == null ? "" : ifrmConst.dgvError[5, ix].Value.ToString());
				        this.m_alErrorList.Add(i_Err);
			        }
		        }
	        }
	        // The constant grid keys on column 0, the message type, and keeps rows with any of the
	        // other three cells empty.
	        if (ifrmConst.dgvConstValue.Rows.Count > 0)
	        {
		        this.m_alConstrList.Clear();
		        for (int ix = 0; ix < ifrmConst.dgvConstValue.Rows.Count; ++ix)
		        {
			        if (ifrmConst.dgvConstValue[0, ix].Value != null)
			        {
				        ed2ConstVal i_РC;
				        i_РC = default(ed2ConstVal);

                        i_РC.m_sMessageType = ifrmConst.dgvConstValue[0, ix].Value == null ? "" : ifrmConst.dgvConstValue[0, ix].Value.ToString();
				        i_РC.m_sMessageDescr = ifrmConst.dgvConstValue[1, ix].Value == null ? "" : ifrmConst.dgvConstValue[1, ix].Value.ToString();
				        i_РC.m_sXMLElemnt = ifrmConst.dgvConstValue[2, ix].Value == null ? "" : ifrmConst.dgvConstValue[2, ix].Value.ToString();
				        i_РC.m_sXMLValue = ifrmConst.dgvConstValue[3, ix].Value == null ? "" : ifrmConst.dgvConstValue[3, ix].Value.ToString();
				        this.m_alConstrList.Add(i_РC);
			        }
		        }
	        }
	        // Here the key is column 1, the first substring, not the flag in column 0; a row with
	        // both flags set but no first substring is dropped.
	        if (ifrmConst.dgvDTREGUsl.Rows.Count > 0)
	        {
		        this.m_alDT_REG_List.Clear();
		        for (int ix = 0; ix < ifrmConst.dgvDTREGUsl.Rows.Count; ++ix)
		        {
			        if (ifrmConst.dgvDTREGUsl[1, ix].Value != null)
			        {
				        ed2DTReqUsl i_Err;
				        i_Err = default(ed2DTReqUsl);

				        // Flags are parsed from the cell text: a checkbox value of true gives True
				        // and parses, while text other than True or False throws FormatException,
				        // which ends the whole method with this list cleared and partly refilled
				        // and the later grids not read.
				        i_Err.m_sDT_REG_USL1 = (ifrmConst.dgvDTREGUsl[0, ix].Value == null ? false : bool.Parse(ifrmConst.dgvDTREGUsl[0, ix].Value.ToString()));
				        i_Err.m_sDT_REG_SUBSTR1 = (ifrmConst.dgvDTREGUsl[1, ix].Value == null ? "" : ifrmConst.dgvDTREGUsl[1, ix].Value.ToString());
				        i_Err.m_sDT_REG_USL2 = (ifrmConst.dgvDTREGUsl[2, ix].Value == null ? false : bool.Parse(ifrmConst.dgvDTREGUsl[2, ix].Value.ToString()));
				        i_Err.m_sDT_REG_SUBSTR2 = (ifrmConst.dgvDTREGUsl[3, ix].Value == null ? "" : ifrmConst.dgvDTREGUsl[3, ix].Value.ToString());
				        i_Err.m_sDT_REG_DESCRIPTION = (ifrmConst.dgvDTREGUsl[4, ix].Value == null ? "" : ifrmConst.dgvDTREGUsl[4, ix].Value.ToString());
				        this.m_alDT_REG_List.Add(i_Err);
			        }
		        }
	        }
	        // Same rules as the DT_REG grid: column 1 is the key and the flags in columns 0 and 2
	        // are parsed with bool.Parse.
	        if (ifrmConst.dgvDTVIPUSL.Rows.Count > 0)
	        {
		        this.m_alDT_VIP_List.Clear();
		        for (int ix = 0; ix < ifrmConst.dgvDTVIPUSL.Rows.Count; ++ix)
		        {
			        if (ifrmConst.dgvDTVIPUSL[1, ix].Value != null)
			        {
				        ed2DTVipUsl i_Err;
				        i_Err = default(ed2DTVipUsl);

				        i_Err.m_sDT_VIP_USL1 = (ifrmConst.dgvDTVIPUSL[0, ix].Value == null ? false : bool.Parse(ifrmConst.dgvDTVIPUSL[0, ix].Value.ToString()));
				        i_Err.m_sDT_VIP_SUBSTR1 = (ifrmConst.dgvDTVIPUSL[1, ix].Value == null ? "" : ifrmConst.dgvDTVIPUSL[1, ix].Value.ToString());
				        i_Err.m_sDT_VIP_USL2 = (ifrmConst.dgvDTVIPUSL[2, ix].Value == null ? false : bool.Parse(ifrmConst.dgvDTVIPUSL[2, ix].Value.ToString()));
				        i_Err.m_sDT_VIP_SUBSTR2 = (ifrmConst.dgvDTVIPUSL[3, ix].Value == null ? "" : ifrmConst.dgvDTVIPUSL[3, ix].Value.ToString());
				        i_Err.m_sDT_VIP_DESCRIPTION = (ifrmConst.dgvDTVIPUSL[4, ix].Value == null ? "" : ifrmConst.dgvDTVIPUSL[4, ix].Value.ToString());
				        this.m_alDT_VIP_List.Add(i_Err);
			        }
		        }
	        }
	        // Key is column 0, the document type; an empty name cell becomes an empty string.
	        if (ifrmConst.dgvDTReqDoc.Rows.Count > 0)
	        {
		        this.m_alDT_RqDoc.Clear();
		        for (int ix = 0; ix < ifrmConst.dgvDTReqDoc.Rows.Count; ++ix)
		        {
			        if (ifrmConst.dgvDTReqDoc[0, ix].Value != null)
			        {
				        ed2DTRequestDoc i_Err;
				        i_Err = default(ed2DTRequestDoc);

				        i_Err.m_sDT_REQUEST_DOC_TYPE = (ifrmConst.dgvDTReqDoc[0, ix].Value == null ? "" : ifrmConst.dgvDTReqDoc[0, ix].Value.ToString());
				        i_Err.m_sDT_REQUEST_DOC_NAME = (ifrmConst.dgvDTReqDoc[1, ix].Value == null ? "" : ifrmConst.dgvDTReqDoc[1, ix].Value.ToString());
				        this.m_alDT_RqDoc.Add(i_Err);
			        }
		        }
	        }
	        // TD rule rows follow the DT_REG rules: column 1 as key, flags from columns 0 and 2.
	        if (ifrmConst.dgvTD_REGUsl.Rows.Count > 0)
	        {
		        this.m_alTD_REG_List.Clear();
		        for (int ix = 0; ix < ifrmConst.dgvTD_REGUsl.Rows.Count; ++ix)
		        {
			        if (ifrmConst.dgvTD_REGUsl[1, ix].Value != null)
			        {
				        ed2TDReqUsl i_Err;
				        i_Err = default(ed2TDReqUsl);

				        i_Err.m_sTD_REG_USL1 = (ifrmConst.dgvTD_REGUsl[0, ix].Value == null ? false : bool.Parse(ifrmConst.dgvTD_REGUsl[0, ix].Value.ToString()));
				        i_Err.m_sTD_REG_SUBSTR1 = (ifrmConst.dgvTD_REGUsl[1, ix].Value == null ? "" : ifrmConst.dgvTD_REGUsl[1, ix].Value.ToString());
				        i_Err.m_sTD_REG_USL2 = (ifrmConst.dgvTD_REGUsl[2, ix].Value == null ? false : bool.Parse(ifrmConst.dgvTD_REGUsl[2, ix].Value.ToString()));
				        i_Err.m_sTD_REG_SUBSTR2 = (ifrmConst.dgvTD_REGUsl[3, ix].Value == null ? "" : ifrmConst.dgvTD_REGUsl[3, ix].Value.ToString());
				        i_Err.m_sTD_REG_DESCRIPTION = (ifrmConst.dgvTD_REGUsl[4, ix].Value == null ? "" : ifrmConst.dgvTD_REGUsl[4, ix].Value.ToString());
				        this.m_alTD_REG_List.Add(i_Err);
			        }
		        }
	        }
	        // TD VIP rows use the same key column and flag parsing as the DT VIP grid.
	        if (ifrmConst.dgvTD_VIPUSL.Rows.Count > 0)
	        {
		        this.m_alTD_VIP_List.Clear();
		        for (int ix = 0; ix < ifrmConst.dgvTD_VIPUSL.Rows.Count; ++ix)
		        {
			        if (ifrmConst.dgvTD_VIPUSL[1, ix].Value != null)
			        {
				        ed2TDVipUsl i_Err;
				        i_Err = default(ed2TDVipUsl);

				        i_Err.m_sTD_VIP_USL1 = (ifrmConst.dgvTD_VIPUSL[0, ix].Value == null ? false : bool.Parse(ifrmConst.dgvTD_VIPUSL[0, ix].Value.ToString()));
				        i_Err.m_sTD_VIP_SUBSTR1 = (ifrmConst.dgvTD_VIPUSL[1, ix].Value == null ? "" : ifrmConst.dgvTD_VIPUSL[1, ix].Value.ToString());
				        i_Err.m_sTD_VIP_USL2 = (ifrmConst.dgvTD_VIPUSL[2, ix].Value == null ? false : bool.Parse(ifrmConst.dgvTD_VIPUSL[2, ix].Value.ToString()));
				        i_Err.m_sTD_VIP_SUBSTR2 = (ifrmConst.dgvTD_VIPUSL[3, ix].Value == null ? "" : ifrmConst.dgvTD_VIPUSL[3, ix].Value.ToString());
				        i_Err.m_sTD_VIP_DESCRIPTION = (ifrmConst.dgvTD_VIPUSL[4, ix].Value == null ? "" : ifrmConst.dgvTD_VIPUSL[4, ix].Value.ToString());
				        this.m_alTD_VIP_List.Add(i_Err);
			        }
		        }
	        }
	        // Key is column 0, the document type, as in the DT request document grid.
	        if (ifrmConst.dgvTD_ReqDoc.Rows.Count > 0)
	        {
		        this.m_alTD_RqDoc.Clear();
		        for (int ix = 0; ix < ifrmConst.dgvTD_ReqDoc.Rows.Count; ++ix)
		        {
			        if (ifrmConst.dgvTD_ReqDoc[0, ix].Value != null)
			        {
				        ed2TDRequestDoc i_Err;
				        i_Err = default(ed2TDRequestDoc);

				        i_Err.m_sTD_REQUEST_DOC_TYPE = (ifrmConst.dgvTD_ReqDoc[0, ix].Value == null ? "" : ifrmConst.dgvTD_ReqDoc[0, ix].Value.ToString());
				        i_Err.m_sTD_REQUEST_DOC_NAME = (ifrmConst.dgvTD_ReqDoc[1, ix].Value == null ? "" : ifrmConst.dgvTD_ReqDoc[1, ix].Value.ToString());
				        this.m_alTD_RqDoc.Add(i_Err);
			        }
		        }
	        }
            // PI rule rows use the same layout and rules as the DT and TD rule grids, and are read
            // last, so a flag parse failure in any earlier grid leaves this list unchanged.
            if (ifrmConst.dgvPI_REGUsl.Rows.Count > 0)
            {
                this.m_alPI_REG_List.Clear();
                for (int ix = 0; ix < ifrmConst.dgvPI_REGUsl.Rows.Count; ++ix)
                {
                    if (ifrmConst.dgvPI_REGUsl[1, ix].Value != null)
                    {
                        ed2PIReqUsl i_PIeq;
                        i_PIeq = default(ed2PIReqUsl);

                        i_PIeq.m_sPI_REG_USL1 = (ifrmConst.dgvPI_REGUsl[0, ix].Value == null ? false : bool.Parse(ifrmConst.dgvPI_REGUsl[0, ix].Value.ToString()));
                        i_PIeq.m_sPI_REG_SUBSTR1 = (ifrmConst.dgvPI_REGUsl[1, ix].Value == null ? "" : ifrmConst.dgvPI_REGUsl[1, ix].Value.ToString());
                        i_PIeq.m_sPI_REG_USL2 = (ifrmConst.dgvPI_REGUsl[2, ix].Value == null ? false : bool.Parse(ifrmConst.dgvPI_REGUsl[2, ix].Value.ToString()));
                        i_PIeq.m_sPI_REG_SUBSTR2 = (ifrmConst.dgvPI_REGUsl[3, ix].Value == null ? "" : ifrmConst.dgvPI_REGUsl[3, ix].Value.ToString());
                        i_PIeq.m_sPI_REG_DESCRIPTION = (ifrmConst.dgvPI_REGUsl[4, ix].Value == null ? "" : ifrmConst.dgvPI_REGUsl[4, ix].Value.ToString());
                        this.m_alPI_REG_List.Add(i_PIeq);
                    }
                }
            }
        }
    }
}
