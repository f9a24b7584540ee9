using System.IO;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.IxtaVik
{
	public class TzQueryTests
	{
		[Fact]
		public void QueryWrittenByClientIsReadByServer()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "attached file");
			MemoryStream stream = new MemoryStream();
			using (TzQuery sent = new TzQuery(TzCommand.AutomationAddTask))
			{
				sent.DS.Tables.Add("Tasks").Columns.Add("task", typeof(string));
				sent.DS.Tables["Tasks"].Rows.Add("backup");
				sent.Attachments.Add(new TzQueryAttachment("log", file, true));
				new TzQueryStreamer().Write(sent, stream);

				stream.Position = 0;
				using (TzQuery read = new TzQuery(new TzQuery(), false))
				{
					Assert.True(read.Read(stream));
					Assert.Equal(sent.ID, read.ID);
					Assert.Equal(TzCommand.AutomationAddTask, read.Cmd);
					Assert.Equal("backup", read.DS.Tables["Tasks"].Rows[0]["task"]);
					Assert.Equal("attached file", File.ReadAllText(read.Attachments["log"].filePath));
				}
			}
			File.Delete(file);

			// A query cut off on the way is a read error, not a query.
			TzQuery cut = new TzQuery();
			Assert.False(cut.Read(new MemoryStream(stream.ToArray(), 0, (int)stream.Length - 3)));
			Assert.Equal(TzQueryStateEnum.readError, cut.state);
			Assert.NotNull(cut.exception);
		}
	}
}
