/*
 * Builds the data for payment reports. CreateFilter and GetFilter set up the one-row filter table
 * m_reportFilter. GetDataMember then loads the payments into m_dataMember, either the single
 * payment named by paymentFID or the list from the subclass's OnGetPaymentList. For each payment
 * it loads the postings, the linked invoices and the open-item detail, and adds the recapitulation
 * tables. It publishes these as related output tables keyed on paymentRel and writes the summed
 * total back into the filter row. Subclasses choose the person role, the transaction type and how
 * the payment list is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
	internal abstract class TzPaymentBaseReport : TzReportBase
	{
		#region Abstract
		/// <summary>
		/// Fills dtPayment with the payments the report covers when no single payment is chosen;
		/// the table must have paymentID and docDate columns, which GetDataMember reads.
		/// </summary>
		protected abstract TzCommandError OnGetPaymentList(TzNetClient TZ_CI, ref DataTable dtPayment);
		/// <summary>
		/// When true, postings are grouped per payment through OnPayment.PreparePostings, and the
		/// open items are sorted by the resulting invoice groups.
		/// </summary>
		protected virtual bool CombinePayments {  get { return false; } }

		protected abstract TzPersonRole PersonRole { get; }
		protected abstract TzPaymentTransactionType PaymentTransactionType { get; }

		internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
		{
			TzCommandError Result = base.CreateFilter(TZ_CI);
			if (Result != TzCommandError.None) return Result;

			// Adds the payment filter columns to the row the base created; Rows[0] is assumed to
			// exist after base.CreateFilter.
			m_reportFilter.Columns.Add("withDetails", typeof(bool));
			m_reportFilter.Columns.Add("paymentFID", typeof(Guid));
			m_reportFilter.Columns.Add("onlyNotConfirmed", typeof(bool));
			m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
			m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));

			m_reportFilter.Rows[0]["withDetails"] = true;
			m_reportFilter.Rows[0]["paymentFID"] = Guid.Empty;
			// A Guid.Empty paymentFID means "no single payment", so GetDataMember asks the
			// subclass for the list.
			m_reportFilter.Rows[0]["onlyNotConfirmed"] = true;

			DateTime dateFrom = DateTime.Today;
			DateTime dateUntil = DateTime.Today;

			// The range starts at today and is then replaced by whatever SQLTransaction.GetDates
			// supplies for this client.
			Result = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
			if (Result != TzCommandError.None) return Result;

			FilterRow["dateFrom"] = dateFrom;
			FilterRow["dateUntil"] = dateUntil;

			return Result;
		}

		internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
		{
			TzCommandError Result = TzCommandError.None;

			TzDBManager dbm = new TzDBManager(TZ_CI, false);

			// A set paymentFID limits the report to that payment, as long as it is not a draft.
			if ((Guid)m_reportFilter.Rows[0]["paymentFID"] != Guid.Empty)
			{
				dbm.Table = TzTable.Payment;
				dbm.SelFlt = TzPaymentFilter.All;
				dbm.FrnFlt = TzPaymentFrnFilter.All;

				dbm.Criteria.Add(TzPaymentFilter.paymentID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(m_reportFilter, "paymentFID"), true);
				dbm.Criteria.Add(TzPaymentFrnFilter.IsDraft, TzSQLOperator.EqualTo, false, true);


				Result = dbm.dbSelect(out m_dataMember);
				if (Result != TzCommandError.None) return Result;
			}
			else
			{
				Result = OnGetPaymentList(TZ_CI, ref m_dataMember);
				if (Result != TzCommandError.None) return Result;
			}			
			
			// dtPayment collects the open-item detail rows of every payment, each tagged with its
			// paymentID so it can be related back to m_dataMember.
			DataTable dtPayment = OnPayment.CreateSpecialPaymentDetailSchema();
			dtPayment.Columns.Add("paymentID", typeof(Guid));

			// An empty posting row is exported only to get the full posting schema. The clone adds
			// detailRel and receives the per-detail postings filled by GetPaymentDetail.
			DataTable dtPayPostings = new TzDataRow(TzTable.Posting).ExportToFullDataTable();
			dtPayPostings.Rows.Clear();

			DataTable dtPayPostingsClone = dtPayPostings.Clone();
			dtPayPostingsClone.Columns.Add("detailRel", typeof(Guid));

			dtPayPostings = null;

			dbm.Table = TzTable.Posting;
			dbm.SelFlt = TzPostingFilter.All;
			dbm.FrnFlt = TzFilter.EmptyFilter | TzPostingFrnFilter.None
						| TzPostingFrnFilter.AdvisorFID
						| TzPostingFrnFilter.costCenterFID
						| TzPostingFrnFilter.chargeBackFID
						| TzPostingFrnFilter.EffectCount
						| TzPostingFrnFilter.sysComp
						| TzPostingFrnFilter.sysRecLocked
						| TzPostingFrnFilter.sysVersion
						| TzPostingFrnFilter.vatCorrectionRelID
						| TzPostingFrnFilter.oppCostCenterFID
						| TzPostingFrnFilter.inflowApportionment
						| TzPostingFrnFilter.outflowApportionment
						| TzPostingFrnFilter.changerPersRelID
						| TzPostingFrnFilter.changeDate
						| TzPostingFrnFilter.changerFiscalID
						| TzPostingFrnFilter.creatorPersRelID
						| TzPostingFrnFilter.creationDate
						| TzPostingFrnFilter.creatorFiscalID
						| TzPostingFrnFilter.woBValue
						| TzPostingFrnFilter.woBValueForControl
						| TzPostingFrnFilter.woBAccountNumber
						| TzPostingFrnFilter.woBSubAccount
						| TzPostingFrnFilter.woBInterestSum
						| TzPostingFrnFilter.woBWithholdingtaxBase
						| TzPostingFrnFilter.woBWithholdingtax
						| TzPostingFrnFilter.woBTransactionRelID
						| TzPostingFrnFilter.woBPostingRelID
						| TzPostingFrnFilter.woBDetailRelID
						| TzPostingFrnFilter.woBCurrencySymbol
						| TzPostingFrnFilter.woBNumOfMonth
						| TzPostingFrnFilter.woBStartDate
						| TzPostingFrnFilter.woBEndDate
						| TzPostingFrnFilter.woBDebInvoiceSum
						| TzPostingFrnFilter.woBDebPaymentSum
						| TzPostingFrnFilter.woBCredInvoiceSum
						| TzPostingFrnFilter.woBCredPaymentSum
						| TzPostingFrnFilter.woBWriteOffSum
						| TzPostingFrnFilter.woBApportionmentAmount;

			// With no payments, the criterion becomes linkID = Guid.Empty rather than an empty IN
			// list.
			if (m_dataMember.Rows.Count > 0) dbm.Criteria.Add(TzPostingFilter.linkID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(m_dataMember, "paymentID"), true);
			else dbm.Criteria.Add(TzPostingFilter.linkID, TzSQLOperator.EqualTo, Guid.Empty, true);

			Result = dbm.dbSelect(out dtPayPostings);
			if (Result != TzCommandError.None) return Result;

			// Payments are walked in docDate order, so payments on the same day come one after
			// another and can share one invoice query.
			DataRow[] transactions = m_dataMember.Select("", "docDate");
			DataTable dtOpenItem;
			DataTable dtOpenItemPostings;
			DataTable dtSettlement;

			DateTime lastDocDate = DateTime.MinValue.Date;
			DataTable dtInvLinked = null;

			foreach (DataRow dr in transactions)
			{
				Dictionary<Guid, Guid> dicInvoiceGroup = null;

				// Only this payment's postings are copied into a separate table. PreparePostings
				// then maps each invoiceFID to an invoice group in dicInvoiceGroup.
				if (CombinePayments)
				{
					DataRow[] postingRows = dtPayPostings.Select("transactionFID = '" + (Guid)(dr["paymentID"]) + "'");
					DataTable postings = dtPayPostings.Clone();
					foreach (DataRow postRow in postingRows)
					{
						postings.ImportRow(postRow);
					}

					Result = OnPayment.PreparePostings(TZ_CI, postings, TzPersonRole.Creditor, (bool)m_reportFilter.Rows[0]["combineRoterES"], (bool)m_reportFilter.Rows[0]["combineFremdwahrung"], (bool)m_reportFilter.Rows[0]["combineIBAN"], ref dicInvoiceGroup);
					if (Result != TzCommandError.None) return Result;
				}

				// Get valuta for open item postings
				if (dtInvLinked == null || ((DateTime)dr["docDate"]).Date != lastDocDate)
				{
					lastDocDate = ((DateTime)dr["docDate"]).Date;

					ArrayList linkedInvoices = new ArrayList();

					foreach (DataRow linkRow in dtPayPostings.Rows)
					{
						// Collects distinct non-empty invoiceFIDs from the postings dated on this
						// day, across all payments.
						if (((DateTime)linkRow["docDate"]).Date == lastDocDate && (Guid)linkRow["invoiceFID"] != Guid.Empty && !linkedInvoices.Contains((Guid)linkRow["invoiceFID"])) linkedInvoices.Add((Guid)linkRow["invoiceFID"]);
					}

					dbm.Table = TzTable.Invoice;
					dbm.SelFlt = TzFilter.EmptyFilter | TzInvoiceFilter.None
							   | TzInvoiceFilter.invoiceID
							   | TzInvoiceFilter.valueOfSettlementValuta
							   | TzInvoiceFilter.ExchangeRate;

					dbm.FrnFlt = TzFilter.EmptyFilter | TzInvoiceFrnFilter.None
							   | TzInvoiceFrnFilter.TotalOpenAmount
							   | TzInvoiceFrnFilter.TotalEncashmentDiscountAmount
							   | TzInvoiceFrnFilter.TotalPaidAmount
							   | TzInvoiceFrnFilter.TotalDueAmount
							   | TzInvoiceFrnFilter.DueDate
							   | TzInvoiceFrnFilter.DaysPastDue
							   // GetPaymentDetail recalculates the linked invoices' balances from these.
							   | TzInvoiceFrnFilter.currencyUnit | TzInvoiceFrnFilter.discountPercent
							   | TzInvoiceFrnFilter.balance | TzInvoiceFrnFilter.balanceFC
							   | TzInvoiceFrnFilter.notConfirmedBalance | TzInvoiceFrnFilter.notConfirmedBalanceFC;

					dbm.Criteria.Add(TzInvoiceFilter.invoiceID, TzSQLOperator.In, linkedInvoices, true);
					dbm.SetParam(TzFieldParam.ReferenceDate, lastDocDate);
					dbm.SetParam(TzFieldParam.AccYearID, TZ_CI.FiscalYearID);

					Result = dbm.dbSelect(out dtInvLinked);
					if (Result != TzCommandError.None) return Result;
				}

				// Reset so that a null after the call means this payment produced no open-item
				// rows.
				dtOpenItem = null;

				// GetPaymentDetail receives the shared tables by reference, including the
				// detail-posting clone it appends to.
				Result = OnPayment.GetPaymentDetail(
					TZ_CI, 
					(Guid)dr["paymentID"], false, 
					ref m_dataMember, 
					ref dtOpenItem, 
					ref dtInvLinked, 
					ref dtPayPostings, 
					ref dtPayPostingsClone);

				if (Result != TzCommandError.None) return Result;

				if (dtOpenItem != null)
				{
					dtOpenItem.Columns.Add("paymentID", typeof(Guid));

					foreach (DataRow row in dtOpenItem.Rows)
					{
						row["paymentID"] = (Guid)dr["paymentID"];

						// With combining, rows of the same invoice share that invoice's group.
						// Without it, each row gets a fresh Guid and forms a group of its own.
						if (dicInvoiceGroup != null)
						{
							row["invoiceGroup"] = dicInvoiceGroup[(Guid)row["invoiceFID"]];
						}
						else
						{
							row["invoiceGroup"] = Guid.NewGuid();
						}

						dtPayment.ImportRow(row);
					}
				}
			}

			// Both tables are renamed to paymentRel so the relations below join on matching column
			// names.
			m_dataMember.Columns["paymentID"].ColumnName = "paymentRel";
			dtPayment.Columns["paymentID"].ColumnName = "paymentRel";

			if (CombinePayments)
			{
				// Rebuilds dtPayment with rows sorted by invoiceGroup, since Select only returns
				// the rows in that order.
				DataRow[] openItem = dtPayment.Select("", "invoiceGroup");
				DataTable dtTemp = dtPayment.Clone();
				foreach (DataRow dr in openItem)
				{
					dtTemp.ImportRow(dr);
				}

				dtPayment = dtTemp;
			}


			// Only the first payment's id is passed to the recapitulation, or Guid.Empty when
			// there are no payments. dtOpenItem is replaced here by the calculator's output.
			Guid paymentRel = Guid.Empty;

			if (m_dataMember.Rows.Count > 0)
			{
				paymentRel = (Guid)m_dataMember.Rows[0]["paymentRel"];
			}
			Result = TzReportCalculator.CalculateRecapitualtion(TZ_CI, paymentRel, dtPayPostings, out dtSettlement, out dtOpenItem, out dtOpenItemPostings);
			if (Result != TzCommandError.None) return Result;

			// Without details, the detail table is still output, but it is empty.
			if (!((bool)m_reportFilter.Rows[0]["withDetails"])) dtPayPostingsClone.Rows.Clear();

			dtPayPostingsClone.TableName = "PaymentDetailPosting";
			dtPayPostings.Columns["transactionFID"].ColumnName = "paymentRel";
			dtPayPostingsClone.Columns["postingTypeFID"].ColumnName = "postingType";

			AddRelation(m_dataMember.Columns["paymentRel"], dtPayment.Columns["paymentRel"]);
			AddRelation(m_dataMember.Columns["paymentRel"], dtPayPostings.Columns["paymentRel"]);
			// Links each open-item row to its detail postings via detailRel, while the relations
			// above hang everything under the payment.
			AddRelation(dtPayment.Columns["detailRel"], dtPayPostingsClone.Columns["detailRel"]);

			AddOutReportTable(TZ_CI, dtPayment);
			AddOutReportTable(TZ_CI, dtPayPostings);
			AddOutReportTable(TZ_CI, dtPayPostingsClone);

			// The recapitulation tables key on relID and are renamed to paymentRel so they can
			// relate to the payments.
			dtSettlement.Columns["relID"].ColumnName = "paymentRel";
			dtOpenItem.Columns["relID"].ColumnName = "paymentRel";
			dtOpenItemPostings.Columns["relID"].ColumnName = "paymentRel";

			AddRelation(m_dataMember.Columns["paymentRel"], dtSettlement.Columns["paymentRel"]);
			AddRelation(m_dataMember.Columns["paymentRel"], dtOpenItem.Columns["paymentRel"]);
			AddRelation(m_dataMember.Columns["paymentRel"], dtOpenItemPostings.Columns["paymentRel"]);

			AddOutReportTable(TZ_CI, dtSettlement);
			AddOutReportTable(TZ_CI, dtOpenItem);
			AddOutReportTable(TZ_CI, dtOpenItemPostings);

			if (!m_reportFilter.Columns.Contains("totalAmount"))  m_reportFilter.Columns.Add("totalAmount", typeof(decimal));

			m_reportFilter.Rows[0]["totalAmount"] = 0.0M;

			// Sums creditAmount for the Creditor role and debitAmount otherwise. For example,
			// settlement rows of 100 and 50 give a totalAmount of 150.
			foreach (DataRow dr in dtSettlement.Rows) m_reportFilter.Rows[0]["totalAmount"] = (decimal)m_reportFilter.Rows[0]["totalAmount"] + (PersonRole == TzPersonRole.Creditor ? (decimal)dr["creditAmount"] : (decimal)dr["debitAmount"]);

			return TzCommandError.None;
		}

		internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
		{
			// Lists the client's non-draft payments of this report's person role for selection,
			// narrowed to the transaction type unless it is None.
			TzCommandError Result = base.GetFilter(TZ_CI, dtFilter);
			if (Result != TzCommandError.None) return Result;

			DataTable dtFiscalYear = null;

			TzDBManager dbm = new TzDBManager(TZ_CI, false);
			dbm.Table = TzTable.Payment;
			dbm.SelFlt = TzPaymentFilter.All;
			dbm.FrnFlt = TzPaymentFrnFilter.All;
			dbm.Criteria.Add(TzPaymentFrnFilter.debFID, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);
			dbm.Criteria.Add(TzPaymentFrnFilter.IsDraft, TzSQLOperator.EqualTo, false, true);
			dbm.Criteria.Add(TzPaymentFilter.PersonRole, TzSQLOperator.EqualTo, (int)PersonRole, true);
			if (PaymentTransactionType != TzPaymentTransactionType.None) dbm.Criteria.Add(TzPaymentFilter.TransactionType, TzSQLOperator.EqualTo, (int)PaymentTransactionType, true);

			Result = dbm.dbSelect(out dtFiscalYear);
			if (Result != TzCommandError.None) return Result;

			AddOutReportFilterTable(TZ_CI, dtFiscalYear);

			// Adds filter columns only where the filter row lacks them, with the same defaults
			// CreateFilter uses.
			if (!m_reportFilter.Columns.Contains("withDetails"))
			{
				m_reportFilter.Columns.Add("withDetails", typeof(bool));
				m_reportFilter.Rows[0]["withDetails"] = true;
			}
			if (!m_reportFilter.Columns.Contains("paymentFID"))
			{
				m_reportFilter.Columns.Add("paymentFID", typeof(Guid));
				m_reportFilter.Rows[0]["paymentFID"] = Guid.Empty;
			}
			if (!m_reportFilter.Columns.Contains("onlyNotConfirmed"))
			{
				m_reportFilter.Columns.Add("onlyNotConfirmed", typeof(bool));
				m_reportFilter.Rows[0]["onlyNotConfirmed"] = true;
			}

			return Result;
		}
		#endregion
	}
}
