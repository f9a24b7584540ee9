using System.Data;

using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// The row of an error protocol item that concerns no table row, only a kind of item (its
    /// text in the column itemType).
    /// </summary>
    internal class TzGenericErrorDataRow : TzDataRow
    {
        internal TzGenericErrorDataRow(string itemType) : base(CreateRow(itemType))
        {
        }

        private static DataRow CreateRow(string itemType)
        {
            DataTable table = new DataTable("GenericError");
            table.Columns.Add("itemType", typeof(string));
            return table.Rows.Add(itemType);
        }
    }
}
