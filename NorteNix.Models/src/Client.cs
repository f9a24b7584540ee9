/*
 * Client data holder: contact details and VAT and rounding flags, plus the client's fiscal years
 * and VAT periods held as lists on the instance.
 */
using System;
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class Client
    {
        /// <summary>
        /// guid starts as Guid.Empty and the keys as -1. Both lists start empty rather than null,
        /// but their setters still allow replacing them.
        /// </summary>
        public Client()
        {
            guid = Guid.Empty;
            id = -1;
            fiscalYearFID = -1;
            currencyFID = -1;
            fiscalYears = new List<FiscalYear>();
            vatPeriods = new List<VATPeriod>();
        }

        public int id { get; set; }
        public Guid guid { get; set; }
        public int fiscalYearFID { get; set; }
        public int currencyFID { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string person { get; set; }
        public string city { get; set; }
        public string street { get; set; }
        public string remarks { get; set; }
        public string telephone { get; set; }
        public string zip { get; set; }
        public string vatNumber { get; set; }
        public DateTime backupTS { get; set; }
        public DateTime lastTimestamp { get; set; }
        /// <summary>
        /// All rounding and VAT flags start false, because the constructor leaves them unset.
        /// </summary>
        public bool isDiscountSwissRounded { get; set; }
        public bool isKCSwissRounded { get; set; }
        public bool isTemplate { get; set; }
        public bool isVATSwissRounded { get; set; }
        public bool vatAgreed { get; set; }
        public bool vatPaymentBased { get; set; }
        public bool vatRequired { get; set; }
        public bool vatSimplefied { get; set; }
        public bool isCurrent { get; set; }
        public string currencyCode { get; set; }
        public IList<FiscalYear> fiscalYears { get; set; }
        public IList<VATPeriod> vatPeriods { get; set; }
    }
}
