/*
 * Builds the data for a party report. CreateFilter or GetFilter prepare a filter table with a
 * party id column and a person role column. GetDataMember reads row 0 of that table and selects
 * the client's parties through a data view. From the selected parties it collects id lists and
 * queries debtor, creditor, person and pay method rows for those ids. It then renames each table's
 * party key to one shared column name, links the tables with relations and adds them to the
 * client's output data set.
 */
using System;
using System.Data;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    internal abstract class TzPartyBaseReport : TzReportBase
    {
        /// <summary>
        /// GetDataMember uses this view only when the default data view lookup fails and the
        /// client's current view is not PartyAll, PartyVendor or PartyPerson. Subclasses override
        /// it to pick another fallback view.
        /// </summary>
        internal virtual TzDataViewEnum DataViewType { get { return TzDataViewEnum.PartyAll; } }

        /// <summary>
        /// Adds the two columns GetDataMember reads and seeds row 0 with partyFID -1, meaning no
        /// single-party restriction, and the Regular role, meaning no debtor or creditor
        /// restriction. It relies on the base call having created row 0.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError err = base.CreateFilter(TZ_CI);
            if (err != TzCommandError.None)
                return err;
            m_reportFilter.Columns.Add("partyFID", typeof(int));
            m_reportFilter.Columns.Add("personRoleFID", typeof(int)); 
            DataRow fltrow = m_reportFilter.Rows[0];
            fltrow["partyFID"] = -1;
            fltrow["personRoleFID"] = TzPersonRole.Regular;
            return TzCommandError.None;
        }
        /// <summary>
        /// Only makes sure the two columns exist and sets no values, so any DBNull left in them is
        /// mapped by GetDataMember to -1 and Regular. The Contains checks avoid the duplicate-name
        /// error that DataColumnCollection.Add raises for an existing column.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError err = base.GetFilter(TZ_CI, dtFilter);
            if (err != TzCommandError.None)
                return err;
            if (!m_reportFilter.Columns.Contains("partyFID"))
                m_reportFilter.Columns.Add("partyFID", typeof(int));
            if (!m_reportFilter.Columns.Contains("personRoleFID"))
                m_reportFilter.Columns.Add("personRoleFID", typeof(int));
            return err;
        }

        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError err = TzCommandError.Unknown;
            // A DBNull party id becomes -1, which skips the single-party criterion below. For
            // example, a filter with partyFID 57 adds FID = 57 to the party query.
            int partyFid = Convert.IsDBNull(m_reportFilter.Rows[0]["partyFID"]) ? -1 : (int)m_reportFilter.Rows[0]["partyFID"];
            int personRoleFid = Convert.IsDBNull(m_reportFilter.Rows[0]["personRoleFID"]) ? (int)TzPersonRole.Regular : (int)m_reportFilter.Rows[0]["personRoleFID"];
            TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Party);
            // The party query is limited to the connected client's parties.
            dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            TzDBDataViewManager dbv = null;
            // If the default data view cannot be obtained, another is chosen: the client's current
            // view when it is one of the three party views, otherwise DataViewType. A failure at
            // that point ends the method with that error.
            err = TzDBDataViewManager.GetInstance(TZ_CI, ref dbv);
            if (err != TzCommandError.None)
            {
                if (TZ_CI.CurrentView != null
                    && (TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.PartyAll
                    || TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.PartyVendor
                    || TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.PartyPerson))
                {
                    err = TzDBDataViewManager.GetInstance(TZ_CI, TZ_CI.CurrentView.DataViewEnum, false, ref dbv);
                    if (err != TzCommandError.None)
                        return err;
                }
                else
                {
                    err = TzDBDataViewManager.GetInstance(TZ_CI, DataViewType, ref dbv);
                    if (err != TzCommandError.None)
                        return err;
                }
            }
            // The view's settings are applied to the party query before the party and role
            // criteria are added.
            dbv.FillDBManager(dbm);
            if (partyFid != -1)
                dbm.Criteria.Add(TzPartyFilter.FID, TzSQLOperator.Equal, partyFid);
            // filter by person role
            switch ((TzPersonRole)personRoleFid)
            {
                // Debtor and Creditor narrow the parties to those having that role. Regular, or
                // any other value, adds no role criterion, so every party of the view is kept.
                case TzPersonRole.Debtor:
                    dbm.Criteria.Add(TzPartyFrnFilter.IsHaveDebtor, TzSQLOperator.Equal, true);
                    break;
                case TzPersonRole.Creditor:
                    dbm.Criteria.Add(TzPartyFrnFilter.IsHaveCreditor, TzSQLOperator.Equal, true);
                    break;
            }
            // select party
            err = dbm.dbSelect(out m_dataMember);
            if (err != TzCommandError.None)
                return err;
            // out
            DataTable dtDebtor = (new TzDataRow(TzTable.Debtor)).CreateFullTableSchema();
            DataTable dtCreditor = (new TzDataRow(TzTable.Creditor)).CreateFullTableSchema();
            DataTable dtPartyPerson = (new TzDataRow(TzTable.Person)).CreateFullTableSchema();
            DataTable dtDebtorPerson = (new TzDataRow(TzTable.Person)).CreateFullTableSchema();
            DataTable dtCreditorPerson = (new TzDataRow(TzTable.Person)).CreateFullTableSchema();
            DataTable dtDebtorPayMethod = (new TzDataRow(TzTable.PayMethod)).CreateFullTableSchema();
            DataTable dtCreditorPayMethod = (new TzDataRow(TzTable.PayMethod)).CreateFullTableSchema();

            // Gives the tables that share the Person and PayMethod schemas distinct names in the
            // output data set.
            dtPartyPerson.TableName = "PartyPerson";
            dtDebtorPerson.TableName = "DebtorPerson";
            dtCreditorPerson.TableName = "CreditorPerson";
            dtDebtorPayMethod.TableName = "DebtorPayMethod";
            dtCreditorPayMethod.TableName = "CreditorPayMethod";
            List<int> partyIds = new List<int>();
            List<int> debtorPartyIds = new List<int>();
            List<int> creditorPartyIds = new List<int>();

            // Splits the selected ids by role. With Regular, a party can go into both the debtor
            // and the creditor lists. With Debtor only the debtor list can fill, and with Creditor
            // only the creditor list. Every row goes into partyIds.
            foreach (DataRow r in m_dataMember.Rows)
            {
                if ((personRoleFid == (int)TzPersonRole.Debtor || personRoleFid == (int)TzPersonRole.Regular)
                    && ((bool)r["isHaveDebtor"]))
                    debtorPartyIds.Add((int)r["partyID"]);
                if ((personRoleFid == (int)TzPersonRole.Creditor || personRoleFid == (int)TzPersonRole.Regular)
                    && ((bool)r["isHaveCreditor"]))
                    creditorPartyIds.Add((int)r["partyID"]);
                partyIds.Add((int)r["partyID"]);
            }
            if (debtorPartyIds.Count > 0)
            {
                // GetInteravls turns the debtor ids into a list of int arrays, and GetCriteria
                // turns that list into one criteria item on the fully named PartyFID column. The
                // same intervals serve all three debtor-side queries.
                List<int[]> intervals = GetInteravls(debtorPartyIds);
                // debtor
                dbm.Table = TzTable.Debtor;
                // dbm is reused for every query, so the table, the select filter and the foreign
                // filter are reset before each select.
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All;
                dbm.Criteria.Add(new TzCriteriaItem(GetCriteria(TzAttributProvider.GetFullName(TzDebtorFilter.PartyFID), intervals)));
                err = dbm.dbSelect(out dtDebtor);
                if (err != TzCommandError.None)
                    return err;
                // party person
                dbm.Table = TzTable.Person;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All;
                dbm.Criteria.Add(new TzCriteriaItem(GetCriteria(TzAttributProvider.GetFullName(TzPersonFilter.PartyFID), intervals)));
                // Only persons in the Debtor role are taken here. The creditor block and the party
                // block below take Creditor and Regular persons.
                dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.Debtor);
                err = dbm.dbSelect(out dtDebtorPerson);
                if (err != TzCommandError.None)
                    return err;
                // pay method
                dbm.Table = TzTable.PayMethod;
                dbm.SelFlt = dbm.SelFlt.All;
                // XOR against All flips the IsMy and CompPartyName flags, which leaves them out
                // whenever All includes them.
                dbm.FrnFlt = dbm.FrnFlt.All ^ TzPayMethodFrnFilter.IsMy ^ TzPayMethodFrnFilter.CompPartyName;
                dbm.Criteria.Add(new TzCriteriaItem(GetCriteria(TzAttributProvider.GetFullName(TzPayMethodFilter.PartyFID), intervals)));
                dbm.Criteria.Add(TzPayMethodFilter.PayRole, TzSQLOperator.Equal, (int)TzPersonRole.Debtor);
                // Pay method rows are selected with the client's local language id as a parameter.
                dbm.SetParam(TzFieldParam.LngID, TZ_CI.LocLanguageID);
                err = dbm.dbSelect(out dtDebtorPayMethod);
                if (err != TzCommandError.None)
                    return err;
            }
            // creditor
            if (creditorPartyIds.Count > 0)
            {
                // Mirrors the debtor block for creditor ids, filling the creditor, creditor person
                // and creditor pay method tables.
                List<int[]> intervals = GetInteravls(creditorPartyIds);
                // creditor
                dbm.Table = TzTable.Creditor;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All;
                dbm.Criteria.Add(new TzCriteriaItem(GetCriteria(TzAttributProvider.GetFullName(TzCreditorFilter.PartyFID), intervals)));
                err = dbm.dbSelect(out dtCreditor);
                if (err != TzCommandError.None)
                    return err;
                // party person
                dbm.Table = TzTable.Person;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All;
                dbm.Criteria.Add(new TzCriteriaItem(GetCriteria(TzAttributProvider.GetFullName(TzPersonFilter.PartyFID), intervals)));
                dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.Creditor);
                err = dbm.dbSelect(out dtCreditorPerson);
                if (err != TzCommandError.None)
                    return err;
                // pay method
                dbm.Table = TzTable.PayMethod;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All ^ TzPayMethodFrnFilter.IsMy ^ TzPayMethodFrnFilter.CompPartyName;
                dbm.Criteria.Add(new TzCriteriaItem(GetCriteria(TzAttributProvider.GetFullName(TzPayMethodFilter.PartyFID), intervals)));
                dbm.Criteria.Add(TzPayMethodFilter.PayRole, TzSQLOperator.Equal, (int)TzPersonRole.Creditor);
                dbm.SetParam(TzFieldParam.LngID, TZ_CI.LocLanguageID);
                err = dbm.dbSelect(out dtCreditorPayMethod);
                if (err != TzCommandError.None)
                    return err;
            }
            // Skipped when no party was selected, so PartyPerson stays the empty schema table.
            if (partyIds.Count > 0)  
            {
                // party person
                List<int[]> intervals = GetInteravls(partyIds);
                dbm.Table = TzTable.Person;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All;
                dbm.Criteria.Add(new TzCriteriaItem(GetCriteria(TzAttributProvider.GetFullName(TzPersonFilter.PartyFID), intervals)));
                dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.Regular);
                err = dbm.dbSelect(out dtPartyPerson);
                if (err != TzCommandError.None)
                    return err;
            }
            DataTable oriPrtTbl = m_dataMember;
            
            // The names are set again because each dbSelect returns its own table through the out
            // parameter, which replaces the named schema table. The earlier names survive only for
            // queries that were skipped.
            dtPartyPerson.TableName = "PartyPerson";
            dtDebtorPerson.TableName = "DebtorPerson";
            dtCreditorPerson.TableName = "CreditorPerson";
            dtDebtorPayMethod.TableName = "DebtorPayMethod";
            dtCreditorPayMethod.TableName = "CreditorPayMethod";

            // The party table's key is partyID while the other tables use partyFID, so every key
            // is renamed to partyRel. This lets the relations below be built on one shared column
            // name.
            m_dataMember.Columns["partyID"].ColumnName = "partyRel";
            dtDebtor.Columns["partyFID"].ColumnName = "partyRel";
            dtCreditor.Columns["partyFID"].ColumnName = "partyRel";
            dtPartyPerson.Columns["partyFID"].ColumnName = "partyRel";
            dtCreditorPerson.Columns["partyFID"].ColumnName = "partyRel";
            dtDebtorPerson.Columns["partyFID"].ColumnName = "partyRel";
            dtCreditorPayMethod.Columns["partyFID"].ColumnName = "partyRel";
            dtDebtorPayMethod.Columns["partyFID"].ColumnName = "partyRel";
            m_dataMember = oriPrtTbl;
            
            // Links the tables as a tree. The party table links to party person, party person
            // links to debtor and to creditor, and each of those links to its own person and pay
            // method tables.
            AddRelation(oriPrtTbl.Columns["partyRel"], dtPartyPerson.Columns["partyRel"]);
            AddRelation(dtPartyPerson.Columns["partyRel"], dtDebtor.Columns["partyRel"]);
            AddRelation(dtDebtor.Columns["partyRel"], dtDebtorPerson.Columns["partyRel"]);
            AddRelation(dtDebtor.Columns["partyRel"], dtDebtorPayMethod.Columns["partyRel"]);
            AddRelation(dtPartyPerson.Columns["partyRel"], dtCreditor.Columns["partyRel"]);
            AddRelation(dtCreditor.Columns["partyRel"], dtCreditorPerson.Columns["partyRel"]);
            AddRelation(dtCreditor.Columns["partyRel"], dtCreditorPayMethod.Columns["partyRel"]);

            // Only the seven related tables are added to the output here; the party table itself
            // is not passed.
            TzReportBase.AddOutReportTable(TZ_CI, dtPartyPerson);
            TzReportBase.AddOutReportTable(TZ_CI, dtDebtor);
            TzReportBase.AddOutReportTable(TZ_CI, dtDebtorPerson);
            TzReportBase.AddOutReportTable(TZ_CI, dtDebtorPayMethod);
            TzReportBase.AddOutReportTable(TZ_CI, dtCreditor);
            TzReportBase.AddOutReportTable(TZ_CI, dtCreditorPerson);
            TzReportBase.AddOutReportTable(TZ_CI, dtCreditorPayMethod);

            // Any table named Party already in the output data set is removed before the method
            // reports success.
            if (TZ_CI.ds_out.Tables.Contains("Party"))
                TZ_CI.ds_out.Tables.Remove("Party");
            return TzCommandError.None;
        }
    }
}
