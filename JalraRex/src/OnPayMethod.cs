/*
 * Reads and saves the pay methods attached to a party in its debtor or creditor role, scoped to
 * the connected client. The two bll entry points take their arguments from the first row of a
 * named table in the client's input DataSet and delegate to GetPayMethods and SavePayMethods.
 * Results leave through TZ_CI.AddOutTable rather than return values, and each method returns a
 * TzCommandError, stopping at the first one that is not None. SavePayMethods ends by calling
 * GetPayMethods, so a save hands back the refreshed pay method list. Each method builds its own
 * TzDBManager and reassigns its table and filters between successive queries.
 */
namespace JalraRex
{
  using System;
  using System.Data;
  using System.Collections.Generic;
  using IxtaVik;

  internal class OnPayMethod : JalraRex.SQLTransaction
  {
    #region bllGetPayMethods

    /// <summary>
    /// Entry point for reading: takes partyFID, personRoleFID and withAddons from the first row of
    /// the input table PayMethod and passes them to GetPayMethods, whose output tables become the
    /// reply.
    /// </summary>
    internal static TzCommandError bllGetPayMethods(TzNetClient TZ_CI)
    {
      DataSet dsInp = TZ_CI.ds_in;

      // Eingabe prüfen
      TzCommandError ret = CheckInputValues(dsInp, "PayMethod", 1, new[] {
        new TzParameter("partyFID", typeof(int)),
        new TzParameter("personRoleFID", typeof(int)),
        new TzParameter("withAddons", typeof(bool)),
      });
      if (ret != TzCommandError.None)
        return ret;

      // Eingabedaten auslesen
      DataTable dt_in = dsInp.Tables["PayMethod"];
      int partyFID = (int)dt_in.Rows[0]["partyFID"];
      // The integer is cast without a range check. A value that is neither Debtor nor Creditor
      // still selects pay methods by that role ID, and with addons it just yields no default pay
      // method column.
      TzPersonRole personRole = (TzPersonRole)(int)dt_in.Rows[0]["personRoleFID"];
      bool withAddons = (bool)dt_in.Rows[0]["withAddons"];

      // Sendebezogene Aktionen ausführen
      ret = GetPayMethods(TZ_CI, partyFID, personRole, withAddons);

      return ret;
    }

    #endregion // bllGetPayMethods

    #region bllSavePayMethods

    /// <summary>
    /// Entry point for saving: the Party input row names the party, its role and the pay method to
    /// use as its default, while the PayMethod table of the same input DataSet carries the full
    /// list to store.
    /// </summary>
    internal static TzCommandError bllSavePayMethods(TzNetClient TZ_CI)
    {
      DataSet dsInp = TZ_CI.ds_in;
      DataSet dsOut = TZ_CI.ds_out;

      TzCommandError ret = TzCommandError.None;

      TzDBManager dbMgr = new TzDBManager(TZ_CI);

      // Eingabe prüfen
      if ((ret = CheckInputValues(dsInp, "Party", 1, new[] {
        new TzParameter("partyID", typeof(int)),
        new TzParameter("personRoleFID", typeof(int)),
        new TzParameter("payMethodFID", typeof(int)),
      })) != TzCommandError.None)
        return ret;

      // Eingabedaten auslesen
      DataTable dtIn = dsInp.Tables["Party"];

      TzDataTable dtPayMethod = new TzDataTable(TzTable.PayMethod, dsInp);

      int partyID = (int)dtIn.Rows[0]["partyID"];
      int personRoleFID = (int)dtIn.Rows[0]["personRoleFID"];
      int payMethodFID = (int)dtIn.Rows[0]["payMethodFID"];
      TzPersonRole personRole = (TzPersonRole)personRoleFID;

      TzTable prsTable;
      Enum partyIDFldEnum;
      Enum payMethodFIDFldEnum;
      Enum cltIDFldEnum;
      // Maps the role to its person table and to the field enums for the party, the default pay
      // method and the client in that table. Any other role is rejected before the database is
      // touched.
      switch (personRole)
      {
        case TzPersonRole.Debtor:
          prsTable = TzTable.Debtor;
          partyIDFldEnum = TzDebtorFilter.PartyID;
          payMethodFIDFldEnum = TzDebtorFilter.PayMethodFID;
          cltIDFldEnum = TzDebtorFrnFilter.CltID;
          break;
        case TzPersonRole.Creditor:
          prsTable = TzTable.Creditor;
          partyIDFldEnum = TzCreditorFilter.PartyID;
          payMethodFIDFldEnum = TzCreditorFilter.PayMethodFID;
          cltIDFldEnum = TzCreditorFrnFilter.CltID;
          break;
        default:
          return cErrEnumOutOfRange;
      }

      dbMgr.Table = prsTable;
      dbMgr.SelFlt = dbMgr.SelFlt.All;
      // Looks up the debtor or creditor record of this party within the connected client; finding
      // no match is answered with cErrEnumOutOfRange.
      dbMgr.Criteria.Add(cltIDFldEnum, TzSQLOperator.EQ, TZ_CI.ClientID);
      dbMgr.Criteria.Add(partyIDFldEnum, TzSQLOperator.EQ, partyID);
      TzDataTable dtLUPP = null;
      if ((ret = dbMgr.dbSelect(out dtLUPP)) != TzCommandError.None)
        return ret;
      if (dtLUPP.Rows.Count == 0)
        return cErrEnumOutOfRange;
      TzDataRow dr = dtLUPP.Rows[0];
      // The submitted default is written into the loaded record before SavePayMethods runs. Since
      // the value there is no longer -1, SavePayMethods keeps it instead of picking the first list
      // row. No separate person row is passed, so only the role record and the pay methods are
      // imported.
      dr[payMethodFIDFldEnum].Value = payMethodFID;
      ret = SavePayMethods(TZ_CI, personRole, dr, null, dtPayMethod);
      return ret;
    }

    #endregion // bllSavePayMethods

    #region GetPayMethods

    /// <summary>
    /// Selects every pay method of the party in the given role for the connected client, ordered by
    /// PaySeq, adjusts the special check flags and adds the table to the output. With withAddons it
    /// also outputs the client's banks, the referenced bank accounts, the account table, the pay
    /// types usable for the role and the client's default pay method options.
    /// </summary>
    internal static TzCommandError GetPayMethods(TzNetClient TZ_CI, int partyFID, TzPersonRole personRole, bool withAddons)
    {
      TzCommandError ret = TzCommandError.None;

      TzDBManager dbMgr = new TzDBManager(TZ_CI);

      DataTable dtResult = null;
      dbMgr.Table = TzTable.PayMethod;
      dbMgr.SelFlt = dbMgr.SelFlt.All;
      dbMgr.FrnFlt = dbMgr.FrnFlt.All;

      dbMgr.Criteria.Add(TzPayMethodFilter.PartyID, TzSQLOperator.EQ, partyFID);
      dbMgr.Criteria.Add(TzPayMethodFrnFilter.CltID, TzSQLOperator.EQ, TZ_CI.ClientID);
      dbMgr.Criteria.Add(TzPayMethodFilter.PersonRoleFID, TzSQLOperator.EQ, (int)personRole);

      dbMgr.Order.Add(TzPayMethodFrnFilter.PaySeq);

      dbMgr.SetParam(TzFieldParam.FY_ID, TZ_CI.FiscalYearID);
      dbMgr.SetParam(TzFieldParam.LOC_ID, TZ_CI.LocLanguageID); // -Language
      
      ret = dbMgr.dbSelect(out dtResult);
      if (ret != TzCommandError.None) return ret;

      foreach (DataRow drRes in dtResult.Rows)
      {
        TzDataRow drLUPP = new TzDataRow(drRes);
        // After this loop IsSpecialCheck is true only on special check rows whose caller lacks
        // write access to bank transactions, and those rows also get PayType 0. For example, a
        // special check row read by a user with AccBankTrans write access goes out with
        // IsSpecialCheck false and its PayType unchanged.
        if (drLUPP[TzPayMethodFrnFilter.IsSpecialCheck].BooleanValue
          && (!TZ_CI.Access(TzAccessArea.AccBankTrans, TzAccessMethod.Write)))
        {
          drLUPP[TzPayMethodFrnFilter.IsSpecialCheck].Value = true;
          drLUPP[TzPayMethodFrnFilter.PayType].Value = 0;
        }
        else
          drLUPP[TzPayMethodFrnFilter.IsSpecialCheck].Value = false;
        // Copies the changed values back into the DataRow, because the table sent to the output is
        // dtResult itself, not the wrapper.
        drLUPP.ExportToDataRow(drRes);
      }

      TZ_CI.AddOutTable(dtResult);

      if (withAddons)
      {
        dbMgr.Table = TzTable.Bank;
        dbMgr.SelFlt = dbMgr.SelFlt.All;
        dbMgr.Criteria.Add(TzBankFilter.CltID, TzSQLOperator.EQ, TZ_CI.ClientID);
        dbMgr.Order.Add(TzBankFilter.BnkCode);

        DataTable dtAccount = null;
        if ((ret = dbMgr.dbSelect(out dtAccount)) != TzCommandError.None)
          return ret;
        TZ_CI.AddOutTable(dtAccount);

        DataTable dtBankAcc = null;
        List<int> lstResult = new List<int>();
        // Collects each distinct bank account referenced by the pay methods and skips -1. Rows
        // pointing to 5, -1, 5 and 7 give the list [5, 7] for bllGetBankAccountTable.
        foreach (DataRow drRes in dtResult.Rows)
          if (((int)drRes["bankAccountFID"] != -1)
            && (!lstResult.Contains((int)drRes["bankAccountFID"])))
            lstResult.Add((int)drRes["bankAccountFID"]);
        
        ret = TZ_CI.bllGetBankAccountTable(true, lstResult, ref dtBankAcc);

        if(ret!= TzCommandError.None)
          return ret;

        TZ_CI.AddOutTable(dtBankAcc);

        DataTable dtPayType = null;

        // AccountTable
        DataTable dtAccountTable = null;
        ret = OnAT.GetAccountTable(TZ_CI, ref dtAccountTable);
        if (ret != TzCommandError.None)
          return ret;

        // Zahlungsarten
        dbMgr.Table = TzTable.PayType;
        dbMgr.SelFlt = dbMgr.SelFlt.All; 
        dbMgr.FrnFlt = dbMgr.FrnFlt.Empty
          | TzPayTypeFrnFilter.IsUsedAsStandard;
        // The OR group selects the pay types bound to this role together with those bound to
        // TzPersonRole.All.
        dbMgr.Criteria.Add(TzPayTypeFilter.PersonRoleFID, TzSQLOperator.EQ, (int)personRole);
        dbMgr.Criteria.GroupOperator(TzSQLGroupOperator.OR);
        dbMgr.Criteria.Add(TzPayTypeFilter.PersonRoleFID, TzSQLOperator.EQ, (int)TzPersonRole.All);
        dbMgr.SetParam(TzFieldParam.LOC_ID, TZ_CI.LocLanguageID); // -Language

        if((ret = dbMgr.dbSelect(out dtPayType))!=TzCommandError.None)
          return ret;

        int paMeFid = -1;

        DataTable dtPrs = null;
        dbMgr.Table = TzTable.ClientOptions;
        // Reads only the listed default pay method fields of the client options for the connected
        // client.
        dbMgr.SelFlt = dbMgr.SelFlt.Empty |
          TzIsDefaultFilter.SalaryPayMethodFID |
          TzIsDefaultFilter.ChargedFeesPayMethodFID |
          TzIsDefaultFilter.FeeSuppPayMethodSAFID |
          TzIsDefaultFilter.FeeSuppPayMethodCAFID |
          TzIsDefaultFilter.ChargedExpensesPayMethodFID |
          TzIsDefaultFilter.ChargedRefundsPayMethodFID |
          TzIsDefaultFilter.ChargedAllowancesPayMethodFID;
        dbMgr.Criteria.Add(TzIsDefaultFilter.CltID, TzSQLOperator.EQ, TZ_CI.ClientID);
        if ((ret = dbMgr.dbSelect(out dtPrs)) != TzCommandError.None)
          return ret;

        DataTable dtPersonRole = null;

        if(personRole== TzPersonRole.Debtor)
        {
          // Reset comes before the person-role query because the manager still carries the table,
          // filters and criteria set for the earlier lookups.
          dbMgr.Reset();
          dbMgr.Table = TzTable.Debtor;
          dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzDebtorFilter.PayMethodFID;
          dbMgr.Criteria.Add(TzDebtorFilter.PartyID, TzSQLOperator.EQ, partyFID);
          if ((ret = dbMgr.dbSelect(out dtPersonRole)) != TzCommandError.None)
            return ret;
        }
        else if (personRole == TzPersonRole.Creditor)
        {
          dbMgr.Reset();
          dbMgr.Table = TzTable.Creditor;
          dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCreditorFilter.PayMethodFID;
          dbMgr.Criteria.Add(TzCreditorFilter.PartyID, TzSQLOperator.EQ, partyFID);
          if ((ret = dbMgr.dbSelect(out dtPersonRole)) != TzCommandError.None)
            return ret;
        }

        // The party's current default is attached as column defPayMethodFID of the first client
        // options row only when exactly one role record was found. For any other role dtPersonRole
        // stays null and the column is not added.
        if(dtPersonRole!=null && dtPersonRole.Rows.Count==1)
        {
          paMeFid = (int)dtPersonRole.Rows[0]["payMethodFID"];
          dtPrs.Columns.Add("defPayMethodFID", typeof(int));
          dtPrs.Rows[0]["defPayMethodFID"] = paMeFid;
        }

        // These three are added after the banks and bank accounts, so the output order is pay
        // methods, banks, bank accounts, account table, pay types, then options.
        TZ_CI.AddOutTable(dtAccountTable);
        TZ_CI.AddOutTable(dtPayType);
        TZ_CI.AddOutTable(dtPrs);
      }

      return TzCommandError.None;
    }

    #endregion // GetPayMethods

    /// <summary>
    /// Selects all creditor pay methods of the connected client with a reduced set of own and
    /// foreign fields, runs OnPartyCommon.GetPartiesForInvoice for creditors, and only then adds
    /// the pay method table to the output.
    /// </summary>
    internal static TzCommandError GetAllPayMethodsForPayslip(TzNetClient TZ_CI)
    {
      TzCommandError ret = TzCommandError.None;
      TzDBManager dbMgr = new TzDBManager(TZ_CI);

      DataTable dtResult = null;
      
      dbMgr.Table = TzTable.PayMethod;
      dbMgr.SelFlt = dbMgr.SelFlt.Empty 
        | TzPayMethodFilter.PartyID | TzPayMethodFilter.PayMethodID |TzPayMethodFilter.Secure;
      dbMgr.FrnFlt = TzFilter.EmptyFilter 
        | TzPayMethodFrnFilter.PayTxt | TzPayMethodFrnFilter.PayTypeFID | TzPayMethodFrnFilter.PayFee;

      dbMgr.Criteria.Add(TzPayMethodFilter.PersonRoleFID, TzSQLOperator.EQ, (int)TzPersonRole.Creditor);
      dbMgr.Criteria.Add(TzPayMethodFrnFilter.CltID, TzSQLOperator.EQ, TZ_CI.ClientID);
      dbMgr.SetParam(TzFieldParam.LOC_ID, TZ_CI.LocLanguageID);
      dbMgr.SetParam(TzFieldParam.FY_ID, TZ_CI.FiscalYearID);

      ret = dbMgr.dbSelect(out dtResult);
      if (ret != TzCommandError.None) return ret;

      ret = OnPartyCommon.GetPartiesForInvoice(TZ_CI, TzPersonRole.Creditor);
      if (ret != cErrNoError)
        return ret;

      TZ_CI.AddOutTable(dtResult);

      return TzCommandError.None;
    }

    #region SavePayMethods

    internal static TzCommandError SavePayMethods(TzNetClient TZ_CI, TzPersonRole personRole,
       TzDataRow dr_Curr, TzDataRow dr_Person, TzDataTable dt_PayMethod)
    {
      // An empty or missing list is refused with a role-specific error before anything is read or
      // written, so this method never saves a party without pay methods.
      if (dt_PayMethod == null || dt_PayMethod.Rows.Count == 0)
      {
        switch (personRole)
        {
          case TzPersonRole.Debtor:
            return TzCommandError.NoPayMethodForDebtor;
          case TzPersonRole.Creditor:
            return TzCommandError.NoPayMethodForCreditor;
          default:
            return TzCommandError.Unknown;
        }
      }

      TzCommandError ret = TzCommandError.None;
      TzDBManager dbMgr = new TzDBManager(TZ_CI);

      TzTable prsTable;
      Enum partyIDFldEnum;
      Enum payMethodFIDFldEnum;
      Enum payChgDateFldEnum;
      Enum payChgUserFldEnum;

      switch (personRole)
      {
        case TzPersonRole.Debtor:
          prsTable = TzTable.Debtor;
          partyIDFldEnum = TzDebtorFilter.PartyID;
          payMethodFIDFldEnum = TzDebtorFilter.PayMethodFID;
          payChgDateFldEnum = TzDebtorFilter.PayChgDate;
          payChgUserFldEnum = TzDebtorFilter.PayChgUser;
          break;
        case TzPersonRole.Creditor:
          prsTable = TzTable.Creditor;
          partyIDFldEnum = TzCreditorFilter.PartyID;
          payMethodFIDFldEnum = TzCreditorFilter.PayMethodFID;
          payChgDateFldEnum = TzCreditorFilter.PayChgDate;
          payChgUserFldEnum = TzCreditorFilter.PayChgUser;
          break;
        default:
          return cErrEnumOutOfRange;
      }

      // The party is taken from the role record, not from the pay method rows, which are later
      // overwritten with it.
      int partyFID = dr_Curr[partyIDFldEnum].IntValue;

      #region Fetch current data

      // Loads the stored pay methods of the party in this role; whatever remains in dtCurr after
      // the next loop is deleted.
      dbMgr.Table = TzTable.PayMethod;
      dbMgr.SelFlt = dbMgr.SelFlt.All;
      dbMgr.Criteria.Add(TzPayMethodFrnFilter.CltID, TzSQLOperator.EQ, TZ_CI.ClientID);
      dbMgr.Criteria.Add(TzPayMethodFilter.PartyID, TzSQLOperator.EQ, partyFID);
      dbMgr.Criteria.Add(TzPayMethodFilter.PersonRoleFID, TzSQLOperator.EQ, (int)personRole);
      DataTable dtCurr = null;
      ret = dbMgr.dbSelect(out dtCurr);
      if (ret != TzCommandError.None)
        return ret;

      #endregion // Fetch current data

      // The first submitted row, the default of a party without one even if it is kept as stored.
      int firstPayMethodID = dt_PayMethod.Rows[0].ID;

      #region Entfernen von "identischen" Datensätzen aus der Liste, die beibehalten werden können!

      // Matches submitted rows that have a positive ID against stored ones. An identical row is
      // dropped from the submission, with i-- keeping the index on the next row, and the stored
      // row leaves dtCurr either way. For example, stored 10, 11 and 12 with 10 submitted
      // unchanged, 11 edited and one new row leave 11 and the new row to save and 12 to delete.
      for (int i = 0; i < dt_PayMethod.Rows.Count; i++)
      {
        TzDataRow dr_PayMethod = dt_PayMethod.Rows[i];
        int intPayMethodID = dr_PayMethod.ID;
        if (intPayMethodID > 0)
        {
          DataRow[] drE = dtCurr.Select("payMethodID = '" + intPayMethodID + "'");
          if (drE.Length > 0)
          {
            DataRow curDR = drE[0];
            // Entfernen (wenn identisch)
            bool differ = false;
            foreach (DataColumn dc in dtCurr.Columns)
            {
              // Compares every stored column with the submitted field of the same name; the first
              // mismatch marks the row as changed.
              if (!Object.Equals(curDR[dc], dr_PayMethod[dc.ColumnName].Value))
              {
                differ = true;
                break;
              }
            }
            if (!differ)
            {
              dt_PayMethod.Rows.RemoveAt(i);
              i--;
            }            
            dtCurr.Rows.Remove(curDR);
          }
        }
      }

      #endregion // Entfernen von "identischen" Datensätzen aus der Liste, die beibehalten werden können!

      #region Entfernen von Datensätzen, die aktuell nicht mehr zur Person gehören

      if (dtCurr.Rows.Count > 0)
      {
        // Deleting stored pay methods that were not resubmitted needs delete access on
        // Organization. Without it the whole save stops before any change is made.
        if (!TZ_CI.Access(TzAccessArea.Organization, TzAccessMethod.DEL))
          return cErrNoAccess;
        ret = new TzRemover(dtCurr).Remove(TZ_CI, TZ_CI.ds_out);
        if (ret != TzCommandError.None)
          return ret;
      }
      #endregion // Entfernen von Datensätzen, die aktuell nicht mehr zur Person gehören

      #region IDs generieren, wo sie fehlen

      foreach (TzDataRow dr in dt_PayMethod.Rows)
      {
        // Rows still carrying cIDUndefined get a new ID from their table info, and every remaining
        // row is stamped with this party and role so all saved rows belong to them.
        if (dr.ID == cIDUndefined)
          dr.ID = dr.TableInfo.NewID();
        dr[TzPayMethodFilter.PartyID].Value = partyFID;
        dr[TzPayMethodFilter.PersonRoleFID].Value = (int)personRole;
      }

      #endregion // IDs generieren, wo sie fehlen

      #region Update current PayMethod of Client

      // A party without a current pay method (-1) gets the first submitted row as its default. If
      // every submitted row was identical and removed above, the list is empty here and the first
      // submitted row is a stored one.
      if (dr_Curr[payMethodFIDFldEnum].IntValue == -1)
        dr_Curr[payMethodFIDFldEnum].Value = dt_PayMethod.Rows.Count > 0 ? dt_PayMethod.Rows[0].ID : firstPayMethodID;

      // The change date and user are stamped on every save, even when all submitted rows were
      // identical and nothing else changed.
      dr_Curr[payChgDateFldEnum].Value = DateTime.Now;
      dr_Curr[payChgUserFldEnum].Value = TZ_CI.UserID;

      #endregion // Update current PayMethod of Client

      // Bundles the role record, the optional person row and the remaining pay methods into one
      // DataSet and imports them in a single SaveOnePage call covering the role table, Person and
      // PayMethod.
      using (System.Data.DataSet ds = new System.Data.DataSet())
      {
        ds.Tables.Add(dr_Curr.ExportToDataTable());
        if (dr_Person != null)
          ds.Tables.Add(dr_Person.ExportToDataTable());
        dt_PayMethod.ExportToDataSet(ds);

        TzDataManager db = new TzDataManager(TZ_CI, true);
        ret = db.Import(TzImportKind.SaveOnePage,
          TzFilter.EmptyFilter | prsTable | TzTable.Person | TzTable.PayMethod,
          ds, false);
        if (ret != TzCommandError.None)
          return ret;
      }

      // Rereads the saved list without addons so the reply holds the stored state after the
      // import.
      return GetPayMethods(TZ_CI, partyFID, personRole, false);
    }

    #endregion // SavePayMethods
  }
}
