namespace EdTrainer
{
	/// <summary>
	/// тип делегат, используемый для перехвата ожидания ответа
	/// </summary>
	/// <param name="iMsgType">тип сообщения</param>
	/// <param name="iMsgNumb">номер сообщения</param>
	/// <param name="iCurUser">индекс текущего пользователя, под которым работает сценарий</param>
    internal delegate void callBackForWaiteMessage(string iMsgType, int iMsgNumb, int iCurUser);

	/// <summary>
	/// структура для хранения параметров сообщений
	/// </summary>
	internal struct ed2ConstVal
    {
        /// <summary>
        /// This is a value type, so assigning it copies all four fields. Changing a copy taken from
        /// a collection does not change the stored entry.
        /// </summary>
        public string m_sMessageType;
        public string m_sMessageDescr;
        public string m_sXMLElemnt;
        public string m_sXMLValue;
    }

	/// <summary>
	/// структура для хранения ошибки сообщения
	/// </summary>
    internal struct ed2Error
    {
        /// <summary>
        /// All fields are strings and start as null in a default instance.
        /// </summary>
        public string m_sErrCode;
        public string m_sErrUroven;
        public string m_sErrGrafa;
        public string m_sErrValue;
        public string m_sErrDescription;
        public string m_sErrAdditionInfo;
    }


	/// <summary>
	/// структура для хранения ДТ условий запрещения регистрации
	/// </summary>
    internal struct ed2DTReqUsl
    {
        /// <summary>
        /// Each bool flag is paired with the substring field that follows it, with one description
        /// per condition.
        /// </summary>
        public bool m_sDT_REG_USL1;
        public string m_sDT_REG_SUBSTR1;
        public bool m_sDT_REG_USL2;
        public string m_sDT_REG_SUBSTR2;
        public string m_sDT_REG_DESCRIPTION;
    }

	/// <summary>
	/// структура для хранения ДТ условий запроса документов
	/// </summary>
    internal struct ed2DTRequestDoc
    {
        /// <summary>
        /// The document type and name are kept together, one instance per requested document.
        /// </summary>
        public string m_sDT_REQUEST_DOC_TYPE;
        public string m_sDT_REQUEST_DOC_NAME;
    }


	/// <summary>
	/// структура для хранения ДТ условий запрещения выпуска
	/// </summary>
    internal struct ed2DTVipUsl
    {
        /// <summary>
        /// This has the same pair-of-conditions layout as the registration structures, applied to
        /// the release decision.
        /// </summary>
        public bool m_sDT_VIP_USL1;
        public string m_sDT_VIP_SUBSTR1;
        public bool m_sDT_VIP_USL2;
        public string m_sDT_VIP_SUBSTR2;
        public string m_sDT_VIP_DESCRIPTION;
    }

	/// <summary>
	/// структура для хранения ПИ условий запрещения регистрации
	/// </summary>
    internal struct ed2PIReqUsl
    {
        public bool m_sPI_REG_USL1;
        public string m_sPI_REG_SUBSTR1;
        public bool m_sPI_REG_USL2;
        public string m_sPI_REG_SUBSTR2;
        public string m_sPI_REG_DESCRIPTION;
    }

	/// <summary>
	/// структура для хранения ТД условий запрещения регистрации
	/// </summary>
    internal struct ed2TDReqUsl
    {
        /// <summary>
        /// The transit structures repeat the declaration layout field for field, using the TD
        /// prefix.
        /// </summary>
        public bool m_sTD_REG_USL1;
        public string m_sTD_REG_SUBSTR1;
        public bool m_sTD_REG_USL2;
        public string m_sTD_REG_SUBSTR2;
        public string m_sTD_REG_DESCRIPTION;
    }

	/// <summary>
	/// структура для хранения ТД условий запроса документов
	/// </summary>
    internal struct ed2TDRequestDoc
    {
        public string m_sTD_REQUEST_DOC_TYPE;
        public string m_sTD_REQUEST_DOC_NAME;
    }

	/// <summary>
	/// структура для хранения ТД условий запрещения выпуска
	/// </summary>
    internal struct ed2TDVipUsl
    {
        public bool m_sTD_VIP_USL1;
        public string m_sTD_VIP_SUBSTR1;
        public bool m_sTD_VIP_USL2;
        public string m_sTD_VIP_SUBSTR2;
        public string m_sTD_VIP_DESCRIPTION;
    }

	
}
