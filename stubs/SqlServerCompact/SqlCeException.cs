// Stand-in for System.Data.SqlServerCe (SQL Server Compact), which no registry serves: only the
// exception type the server's master database code catches. The master database runs on SQL
// Server through Entity Framework (JalraRex.MasterDB.MasterDBContextFactory), which reports a master
// database it cannot open as this exception.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	/// <summary>An error of the master database engine.</summary>
	public class SqlCeException : DbException
	{
		public SqlCeException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}
}
