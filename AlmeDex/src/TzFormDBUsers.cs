using System.Data;
using System.Windows.Forms;

using PelriDor;
using TelbeNix.UserManagement;

namespace AlmeDex
{
    /// <summary>The users of a database (DBUsers).</summary>
    public class TzFormDBUsers : TzForm
    {
        protected readonly TzGrid grid = new TzGrid();

        public TzFormDBUsers()
        {
            Width = 600;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            Controls.Add(grid);
        }

        public void FillData(DataTable users)
        {
            TzQueryListControl.Fill(grid, users);
        }
    }
}
