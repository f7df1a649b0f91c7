namespace EdTrainer
{
    /// <summary>
    /// запрашиваемый документ (ED.11003, CMN.11208, CMN.11266, CMN.15019)
    /// </summary>
    class InventoryDoc
    {
        public string isPrDocumentName;
        public string isPrDocumentNumber;
        public string isPrDocumentDate;
        public string isDocCode;
        public string isRequestDocID;

        /// <param name="n_sArchDocID">ID документа в архиве (в запрос не пишется)</param>
        public InventoryDoc(string n_sPrDocumentName, string n_sPrDocumentNumber, string n_sPrDocumentDate, string n_sDocCode,
                            string n_sArchDocID, string n_sRequestDocID)
        {
            isPrDocumentName = n_sPrDocumentName;
            isPrDocumentNumber = n_sPrDocumentNumber;
            isPrDocumentDate = n_sPrDocumentDate;
            isDocCode = n_sDocCode;
            isRequestDocID = n_sRequestDocID;
        }
    }
}
