/*
 * Node of a COA tree. Each node holds its own keys and display settings, an optional Account,
 * balance and budget figures, and child nodes of the same type, so a whole tree hangs from its
 * root nodes.
 */
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class COATreeView
    {
        /// <summary>
        /// Twelve key fields start at -1. type and the decimal figures keep their default of 0, and
        /// account stays null.
        /// </summary>
        public COATreeView()
        {
            id = -1;
            coaFID = -1;
            accountFID = -1;
            accAreaFID = -1;
            parentID = -1;
            groupID = -1;
            compareFID = -1;
            interestFID = -1;
            liquidityGroupFID = -1;
            depreciationFID = -1;
            capitalPartnerFID = -1;
            privatePartnerFID = -1;
            children = new List<COATreeView>();
        }

        public Account account { get; set; }

        public int id { get; set; }
        public int coaFID { get; set; }
        public int accAreaFID { get; set; }
        public int accountFID { get; set; }
        public int parentID { get; set; }
        public int groupID { get; set; }
        public int compareFID { get; set; }
        public int type { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string name2 { get; set; }
        public string remarks { get; set; }

        //one to many relationship
        public IList<COATreeView> children { get; }
        public decimal balance { get; set; }
        public decimal prevBalance { get; set; }
        public decimal balanceCF { get; set; }
        public decimal budget { get; set; }
        public bool isInvisible { get; set; }
        public bool pageBefore { get; set; }
        public int linesBefore { get; set; }
        public bool isCredit { get; set; }
        public int interestFID { get; set; }
        public int liquidityGroupFID { get; set; }
        public int depreciationFID { get; set; }
        public int capitalPartnerFID { get; set; }
        public int privatePartnerFID { get; set; }
        public bool name2Usage { get; set; }
        public bool noAccBalance { get; set; }
    }
}
