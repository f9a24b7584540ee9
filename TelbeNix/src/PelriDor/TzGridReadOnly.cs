using System.Windows.Forms;

namespace PelriDor
{
  /// <summary>
  /// The read-only grid: rows shown as they come, no editing.
  /// </summary>
  public class TzGridReadOnly : DataGridView
  {
    public TzGridReadOnly()
    {
      ReadOnly = true;
      AllowUserToAddRows = false;
      AllowUserToDeleteRows = false;
      SelectionMode = DataGridViewSelectionMode.FullRowSelect;
    }
  }

  public class TzColumnReadOnly : DataGridViewTextBoxColumn
  {
  }

  public class TzRowReadOnly : DataGridViewRow
  {
  }
}
