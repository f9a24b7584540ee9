namespace IxtaVik {
    /// <summary>
    /// Message is listed in ISO 20022
    /// </summary>
    public enum TzPaymentOrderMessage { 
        /// <summary>
        /// NONE is the only member without a localization attribute and has value 0, so a default
        /// TzPaymentOrderMessage is NONE. The other member names match the ISO 20022 status reason
        /// code text exactly, for example AC01 and RR12. Their localization ids run from 537650 for
        /// AC01 to 537676 for RR12 in declaration order.
        /// </summary>
        NONE,

        /// <summary>
        /// Incorrect account number
        /// </summary>
        [TzLocalization(537650, "Incorrect account number")]
        AC01,

        /// <summary>
        /// Wrong agent
        /// </summary>
        [TzLocalization(537651, "Wrong agent")]
        AGNT,

        /// <summary>
        /// Amount must be greater than zero
        /// </summary>
        [TzLocalization(537652, "Amount must be greater than zero")]
        AM01,

        /// <summary>
        /// Not allowed amount
        /// </summary>
        [TzLocalization(537653, "Not allowed amount")]
        AM02,

        /// <summary>
        /// Not allowed currency
        /// </summary>
        [TzLocalization(537654, "Not allowed currency")]
        AM03,

        /// <summary>
        /// Invalid control sum
        /// </summary>
        [TzLocalization(537655, "Invalid control sum")]
        AM10,

        /// <summary>
        /// Value in Number Of Transactions does not match the number of transactions
        /// </summary>
        [TzLocalization(537656, "Value in Number Of Transactions does not match the number of transactions")]
        AM18,

        /// <summary>
        /// Identification of customer is not consistent with associated account number
        /// </summary>
        [TzLocalization(537657, "Identification of customer is not consistent with associated account number")]
        BE01,

        /// <summary>
        /// Value in Country Code is not valid
        /// </summary>
        [TzLocalization(537658, "Value in Country Code is not valid")]
        BE09,

        /// <summary>
        /// Value in Requested Execution Date or Requested Collection Date is too far in the future
        /// </summary>
        [TzLocalization(537659, "Value in Requested Execution Date or Requested Collection Date is too far in the future")]
        CH03,

        /// <summary>
        /// Value in Requested Execution Date or Requested Collection Date is too far in the past
        /// </summary>
        [TzLocalization(537660, "Value in Requested Execution Date or Requested Collection Date is too far in the past")]
        CH04,
 
        /// <summary>
        /// Element is not to be used at B - and C - Level
        /// </summary>
        [TzLocalization(537661, "Element is not to be used at B - and C - Level")]
        CH07,

        /// <summary>
        /// Value in Creditor Identifier is incorrect
        /// </summary>
        [TzLocalization(537662, "Value in Creditor Identifier is incorrect")]
        CH11,

        /// <summary>
        /// Content of element includes more than 140 characters
        /// </summary>
        [TzLocalization(537663, "Content of element includes more than 140 characters")]
        CH15,

        /// <summary>
        /// Content is formally incorrect
        /// </summary>
        [TzLocalization(537664, "Content is formally incorrect")]
        CH16,

        /// <summary>
        /// Element is not admitted
        /// </summary>
        [TzLocalization(537665, "Element is not admitted")]
        CH17,
 
        /// <summary>
        /// Number of decimal points not compatible with the currency
        /// </summary>
        [TzLocalization(537666, "Number of decimal points not compatible with the currency")]
        CH20,
 
        /// <summary>
        /// Required compulsory element missing
        /// </summary>
        [TzLocalization(537667, "Required compulsory element missing")]
        CH21,

        /// <summary>
        /// Incorrect currency
        /// </summary>
        [TzLocalization(537668, "Incorrect currency")]
        CURR,
 
        /// <summary>
        /// Invalid date
        /// </summary>
        [TzLocalization(537669, "Invalid date")]
        DT01,
 
        /// <summary>
        /// Date of settlement is set for the next possible banking business / Post Office working day(this code does not lead to a rejection; it is only there for information)
        /// </summary>
        [TzLocalization(537670, "Date of settlement is set for the next possible banking business / Post Office working day(this code does not lead to a rejection; it is only there for information)")]
        DT06,

        /// <summary>
        /// Value of Message Identification is not unique
        /// </summary>
        [TzLocalization(537671, "Value of Message Identification is not unique")]
        DU01,

        /// <summary>
        /// Value in Payment Information Identification is not unambiguously in the message
        /// </summary>
        [TzLocalization(537672, "Value in Payment Information Identification is not unambiguously in the message")]
        DU02,

        /// <summary>
        /// Element Instruction Identification is not unique in the B-Level
        /// </summary>
        [TzLocalization(537673, "Element Instruction Identification is not unique in the B-Level")]
        DU05,

        /// <summary>
        /// No mandate(payment authorization)
        /// </summary>
        [TzLocalization(537674, "No mandate(payment authorization)")]
        MD01,

        /// <summary>
        /// Bank identifier incorrect
        /// </summary>
        [TzLocalization(537675, "Bank identifier incorrect")]
        RC01,

        /// <summary>
        /// Invalid identification
        /// </summary>
        [TzLocalization(537676, "Invalid identification")]
        RR12
    }

    /// <summary>
    /// Provides types of payment orders.
    /// </summary>
    public enum DDPaymentOrderType {
        /// <summary>
        /// LastschriftVerfahrenLSV
        /// </summary>
        LSV,

        /// <summary>
        /// Postfinance CH
        /// </summary>
        PostFinance,

        /// <summary>
        /// SEPA (EU Standard)
        /// </summary>
        SEPA,

        /// <summary>
        /// Outgoing postal payment (pain.008 of a postal account)
        /// </summary>
        IPS,

        /// <summary>
        /// Postal direct debit with an ESR reference (9/31 digits)
        /// </summary>
        ESR9_31,

        /// <summary>
        /// Postal direct debit
        /// </summary>
        Postal
    }
}
