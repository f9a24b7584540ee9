using System.Collections.Generic;
using System.Windows.Forms;
using PelriDor;
using Xunit;

namespace Obbenix.Tests.PelriDor
{
    public class TzGridTests
    {
        [Fact]
        public void RemovingRowsAsksBeforeRowsDeletedWhichCanCancel()
        {
            using (TzGrid grid = new TzGrid())
            {
                grid.BeginUpdate();
                grid.Columns.Add(new TzColumn("name", "Name") { CaptionID = 0, Width = 80 });
                grid.EndUpdate();
                var rows = new List<TzRow>();
                foreach (string name in new[] { "a", "b", "c" })
                {
                    TzRow row = grid.NewRow();
                    row["name"].Value = name;
                    row.Tag = name;
                    rows.Add(row);
                }
                grid.Rows.AddRange(rows);

                bool cancel = true;
                var asked = new List<string>();
                var deleted = new List<string>();
                grid.BeforeRowsDeleted += (args, r) => { foreach (TzRow x in r) asked.Add((string)x.Tag); args.Cancel = cancel; };
                grid.AfterRowsDeleted += r => { foreach (TzRow x in r) deleted.Add(x["name"].StringTrimValue); };

                Assert.False(grid.Rows.Remove(rows[1]));
                Assert.Equal(3, grid.Rows.Count);
                Assert.Empty(deleted);

                cancel = false;
                Assert.True(grid.Rows.Remove(new[] { rows[1] }));
                Assert.Equal(new[] { "b", "b" }, asked);
                Assert.Equal(new[] { "b" }, deleted);
                Assert.Equal(new[] { "a", "c" }, new[] { grid.Rows[0]["name"].StringValue, grid.Rows[1]["name"].StringValue });
            }
        }

        [Fact]
        public void CancellingBeforeRowEditedRestoresTheOldValue()
        {
            using (TzGrid grid = new TzGrid())
            {
                grid.Columns.Add(new TzColumn("active", "Active") { EditControl = new TzGridCheckBox() });
                TzRow row = grid.NewRow();
                row["active"].Value = false;
                grid.Rows.Add(row);
                bool seen = false, after = false;
                grid.BeforeRowEdited += (args, r, column) => { seen = r[column].BoolValue; args.Cancel = true; };
                grid.AfterRowEdited += (r, column) => after = true;

                ((DataGridView)grid.Controls[0]).Rows[0].Cells["active"].Value = true;

                Assert.True(seen);
                Assert.False(after);
                Assert.False(row["active"].BoolValue);
            }
        }

        /// <summary>
        /// A column made a check box once it is in the grid (as the bank synchronization wizard's
        /// "Synchronize") shows check boxes, and a tick sets the row's value.
        /// </summary>
        [Fact]
        public void ColumnMadeACheckBoxInTheGridTicks()
        {
            using (TzGrid grid = new TzGrid())
            {
                grid.Columns.AddRange(new[] { new TzColumn("process", "Synchronize"), new TzColumn("code", "Client#") });
                grid.Columns["process"].EditControl = new TzGridCheckBox();
                TzRow row = grid.NewRow();
                row["process"].Value = false;
                row["code"].Value = "Demo";
                grid.Rows.Add(row);

                DataGridView view = (DataGridView)grid.Controls[0];
                Assert.IsType<DataGridViewCheckBoxCell>(view.Rows[0].Cells[0]);
                view.Rows[0].Cells["process"].Value = true;
                Assert.True(row["process"].BoolValue);
                Assert.Equal("Demo", view.Rows[0].Cells[1].Value);
            }
        }
    }
}
