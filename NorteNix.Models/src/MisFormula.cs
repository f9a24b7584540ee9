/*
 * Tree of MIS items. A MisFormulaTree holds named top-level items, a MisGroup nests further items,
 * and a MisFormula is a leaf holding formula text and its formulaType.
 */
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class MisFormulaTree
    {
        public MisFormulaTree()
        {
            subItems = new List<MisTreeItem>();
        }
        public string name { get; set; }
        public IList<MisTreeItem> subItems { get; set; }
    }
    public abstract class MisTreeItem
    {
        public string name { get; set; }
        public string description { get; set; }
        /// <summary>
        /// type is fixed per subclass, returning group or formula, so code holding a MisTreeItem
        /// can tell the node kind from this value alone.
        /// </summary>
        public abstract string type { get; }
    }
    public class MisGroup : MisTreeItem
    {
        public MisGroup()
        {
            subItems = new List<MisTreeItem>();
        }

        public IList<MisTreeItem> subItems { get; set; }

        public override string type { get { return "group"; } }
    }
    public class MisFormula : MisTreeItem
    {
        public string formula { get; set; }
        public string formulaType { get; set; }

        public override string type { get { return "formula"; } }
    }
}
