/*
 * Data holders for COA records, views over them, account areas, and cost centers. A CostCenter
 * owns a list of CostCenterMethod entries, and each entry pairs a master key and a child key with
 * a percentage.
 */
using System;
using System.Collections.Generic;

namespace NorteNix.Models
{
    /// <summary>
    /// AccountArea has no constructor, so its id starts at 0 rather than -1.
    /// </summary>
    public class AccountArea
    {
        public int id { get; set; }
        public string name { get; set; }
        public bool balanceOrNominal { get; set; }
    }

    public class COAView
    {
        public COAView()
        {
            id = -1;
            coaFID = -1;
        }
        public int id { get; set; }

        public string name { get; set; }

        public int coaFID { get; set; }

    }

    public class COA
    {

        public COA()
        {
            id = -1;
        }

        public int id { get; set; }

        public string name { get; set; }

        public bool isMaster { get; set; }
    }
    public class CostCenter
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string comment { get; set; }
        public bool isGroup { get; set; }
        public bool isProject { get; set; }
        public bool isInactive { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public int parentId { get; set; }
        public int groupId { get; set; }
        /// <summary>
        /// methods has a private setter, so outside code can add to or clear the list made in the
        /// constructor but cannot swap it for another list.
        /// </summary>
        public List<CostCenterMethod> methods { get; private set; }

        public CostCenter()
        {
            id = -1;
            isGroup = false;
            isProject = false;
            isInactive = false;
            startDate = endDate = DateTime.MinValue;
            methods = new List<CostCenterMethod>();

        }
    }
    public class CostCenterMethod
    {
        // fid of parent cc
        public int masterFid { get; set; }
        // fid of chield cc
        public int childFid { get; set; }
        // percentage for each cc
        public decimal percentage { get; set; }
        /// <summary>
        /// percentage is not set here and starts at 0.
        /// </summary>
        public CostCenterMethod()
        {
            masterFid = -1;
            childFid = -1;
        }

    }
}
