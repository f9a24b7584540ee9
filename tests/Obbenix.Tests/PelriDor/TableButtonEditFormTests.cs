using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PelriDor;
using Xunit;

namespace Obbenix.Tests.PelriDor
{
    public class TableButtonEditFormTests
    {
        [Fact]
        public void ShownFormListsTheRowsAndClosingGivesTheColumnWidthsBack()
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Rows.Add(1, "Alpha");
            table.Rows.Add(2, "Beta");
            var edit = new TableButtonEdit { IDColumn = "id", SortedColumn = "name", DataTable = table };
            edit.Columns.Add(new TableButtonEdit.Column("name", "Name") { Width = 50 });

            var form = new TableButtonEditForm(edit);
            form.Show();
            for (int i = 0; i < 20; i++)
                Application.DoEvents();
            Assert.Equal("2 Rows", form.Controls.OfType<StatusStrip>().Single().Items[0].Text);
            // Typing the start of a name completes it and makes its row the one OK gives back.
            var find = (TextBox)typeof(TableButtonEditForm).GetField("m_Edit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            find.Text = "Be";
            Assert.Equal(("Beta", 2), (find.Text, (int)form.SelectedID));
            form.Close();

            Assert.True(form.IsDisposed);
            Assert.NotEqual(50, edit.Columns["name"].Width);
        }
    }
}
