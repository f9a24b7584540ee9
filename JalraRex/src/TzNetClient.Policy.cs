using System;
using IxtaVik;
using JalraRex.MasterDB;

namespace JalraRex
{
	public sealed partial class TzNetClient
	{
		/// <summary>
		/// The password rule of user accounts: a password is set and is not the login itself.
		/// At login a password that breaks it is only told to the user (TzNetClient.Login.cs); a new
		/// or changed password that breaks it is refused.
		/// </summary>
		private TzCommandError CheckPasswordPolicy(UserAccount user, string password)
		{
			if (string.IsNullOrEmpty(password) || string.Equals(password.Trim(), (user.login ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
				return TzCommandError.InvPassword;
			return TzCommandError.None;
		}

		/// <summary>
		/// Deletes a localization group (LocTreeItem without string) with its entries: remove
		/// takes the rows out of the table, else they are only marked Deleted (an entry that a
		/// successor still names as its predecessor keeps its place in the chain).
		/// </summary>
		private TzCommandError DeleteLocGroup(TzDBManager dbManager, TzDataRow group, bool remove = true)
		{
			TzDataTable children;
			dbManager.Table = TzTable.LocTreeItem;
			dbManager.SelFlt = dbManager.SelFlt.All;
			dbManager.Criteria.Add(TzLocTreeItemFilter.parentFID, TzSQLOperator.EqualTo, group.ID);
			TzCommandError err = dbManager.dbSelect(out children);
			if (err != TzCommandError.NoError)
				return err;
			foreach (TzDataRow child in children.Rows)
			{
				err = child[TzLocTreeItemFilter.StringID].IntValue == -1 ? DeleteLocGroup(dbManager, child, remove) : DeleteLocItem(dbManager, child, remove);
				if (err != TzCommandError.NoError)
					return err;
			}
			return DeleteLocItem(dbManager, group, remove);
		}

		/// <summary>Deletes one LocTreeItem row (remove: see DeleteLocGroup).</summary>
		private TzCommandError DeleteLocItem(TzDBManager dbManager, TzDataRow item, bool remove = true)
		{
			dbManager.Table = TzTable.LocTreeItem;
			if (remove)
			{
				dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, item.ID);
				return dbManager.dbDelete();
			}
			item[TzLocTreeItemFilter.Deleted].Value = true;
			dbManager.DataRow = item;
			dbManager.UpdFlt = TzFilter.EmptyFilter | TzLocTreeItemFilter.Deleted;
			dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, item.ID);
			return dbManager.dbUpdate();
		}
	}
}
