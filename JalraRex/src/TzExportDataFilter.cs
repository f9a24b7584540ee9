/*
 * Collects the "id" values of the COA, COATreeView, AccountArea and FiscalYear tables of a DataSet
 * into one list per table. FixTag is a plain holder of three integers.
 */
using System.Collections;
using System.Data;

using System.Windows.Forms;

using IxtaVik;

namespace JalraRex
{
  public class TzExportDataFilter
  {
    public ArrayList FiscalYear_IDs = new ArrayList();
    public ArrayList COA_IDs = new ArrayList();
    public ArrayList COATreeView_Types = new ArrayList();
    public ArrayList AccountArea_IDs = new ArrayList();

    /// <summary>
    /// Each list is cleared first, so a table missing from the DataSet leaves its list empty rather
    /// than stale. The id values are added boxed, as read.
    /// </summary>
    public void Fill(DataSet ds)
    {
      DataTable dtCOA = ds.Tables["COA"];
      this.COA_IDs.Clear();
      if (dtCOA != null)
      {
        foreach (DataRow dr in dtCOA.Rows)
        {
          this.COA_IDs.Add(dr["id"]);
        }
      }

      DataTable dtCOATreeView = ds.Tables["COATreeView"];
      this.COATreeView_Types.Clear();
      if (dtCOATreeView != null)
      {
        foreach (DataRow dr in dtCOATreeView.Rows)
        {
          this.COATreeView_Types.Add(dr["id"]);
        }
      }

      DataTable dtAccountArea = ds.Tables["AccountArea"];
      this.AccountArea_IDs.Clear();
      if (dtAccountArea != null)
      {
        foreach (DataRow dr in dtAccountArea.Rows)
        {
          this.AccountArea_IDs.Add(dr["id"]);
        }
      }

      DataTable dtFiscalYear = ds.Tables["FiscalYear"];
      this.FiscalYear_IDs.Clear();
      if (dtFiscalYear != null)
      {
        foreach (DataRow dr in dtFiscalYear.Rows)
        {
          this.FiscalYear_IDs.Add(dr["id"]);
        }
      }
    }
  }

  public class FixTag
  {
    public int dbID;
    public int intData1;
    public int intData2;
  }
}
