using System;
using System.Data;
using IxtaVik;
using JalraRex.Utils;

namespace JalraRex
{
	public sealed partial class TzNetClient
	{
		/// <summary>
		/// Saves the config of the open ledger that the client sent with the command (table "User",
		/// column "clientConfigString", beside the "userClientConfigString" SaveUserClientConfig
		/// saves); nothing when no ledger is open or the command carries none.
		/// </summary>
		internal TzCommandError SaveClientConfig()
		{
			if (clientGUID == Guid.Empty || CheckOnInputValues(ds_in, "User", 1, "clientConfigString", "System.String", -1) != TzCommandError.bllNoError)
				return TzCommandError.bllNoError;
			return ConfigHelper.SaveClientConfig(this, (string)ds_in.Tables["User"].Rows[0]["clientConfigString"], ClientID);
		}
	}
}
