/*
 * Holds one data-check error as public string fields for a protocol message. The constructor
 * copies eight of its ten arguments; the goods number and normative document arguments are not
 * stored.
 */
namespace EdTrainer
{
    /// <summary>
    /// ошибка ФЛК для протокола ED.11005
    /// </summary>
    class clsErorInfo
    {
        public string isDateInf;
        public string isTimeInf;
        public string isErrCode;
        public string isErrorName;
        public string isErrDescription;
        public string isErrField;
        public string isErrLevel;
        public string isCorrectValue;

        /// <param name="n_sGoodsNumber">номер товара (в протокол пишется 1)</param>
        /// <param name="n_sNormDoc">нормативный документ (в протокол не пишется)</param>
        public clsErorInfo(string n_sDateInf, string n_sTimeInf, string n_sErrCode, string n_sErrorName, string n_sErrDescription,
                           string n_sGoodsNumber, string n_sErrField, string n_sErrLevel, string n_sNormDoc, string n_sCorrectValue)
        {
            // All ten arguments are positional strings, and n_sGoodsNumber sits between
            // n_sErrDescription and n_sErrField, so callers must keep exactly this order.
            isDateInf = n_sDateInf;
            isTimeInf = n_sTimeInf;
            isErrCode = n_sErrCode;
            isErrorName = n_sErrorName;
            isErrDescription = n_sErrDescription;
            isErrField = n_sErrField;
            isErrLevel = n_sErrLevel;
            isCorrectValue = n_sCorrectValue;
        }
    }
}
