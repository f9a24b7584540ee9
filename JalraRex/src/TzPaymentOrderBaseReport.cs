/*
 * Provides the base for single-instance payment-order reports. It adds string settings for
 * creator, sender and file path to the filter and reads the payments named by paymentFID, ordered
 * by document number.
 */
using System.Data;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
	internal abstract class TzPaymentOrderBaseReport : TzPaymentBaseReport
	{
		#region Singelton
		internal override bool Singleton { get { return true; } }
		#endregion

		#region Constructor
		internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
		{
			TzCommandError Result = base.CreateFilter(TZ_CI);
			if (Result != TzCommandError.None) return Result;

			// These columns are added after the base payment columns and start empty.
			m_reportFilter.Columns.Add("creator", typeof(string));
			m_reportFilter.Columns.Add("sender", typeof(string));
			m_reportFilter.Columns.Add("filePath", typeof(string));

			DataRow rwFilter = m_reportFilter.Rows[0];

			rwFilter["creator"] = string.Empty;
			rwFilter["sender"] = string.Empty;
			rwFilter["filePath"] = string.Empty;

			return TzCommandError.None;
		}

		internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
		{
			TzCommandError Result = base.GetFilter(TZ_CI, dtFilter);
			if (Result != TzCommandError.None) return Result;

			// Each column is added only when missing, so existing values in the filter are kept.
			if (!m_reportFilter.Columns.Contains("creator"))
			{
				m_reportFilter.Columns.Add("creator", typeof(string));
				m_reportFilter.Rows[0]["creator"] = string.Empty;
			}

			if (!m_reportFilter.Columns.Contains("sender"))
			{
				m_reportFilter.Columns.Add("sender", typeof(string));
				m_reportFilter.Rows[0]["sender"] = string.Empty;
			}

			if (!m_reportFilter.Columns.Contains("filePath"))
			{
				m_reportFilter.Columns.Add("filePath", typeof(string));
				m_reportFilter.Rows[0]["filePath"] = string.Empty;
			}

			return Result;
		}
		#endregion

		#region Abstract
		protected override TzCommandError OnGetPaymentList(TzNetClient TZ_CI, ref DataTable dtPayment)
		{
			TzCommandError Result = TzCommandError.None;

			// With no filter row, dtPayment is left untouched and the call reports success.
			if (m_reportFilter.Rows.Count == 0) return Result;

			TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Payment);
			dbm.SelFlt = TzPaymentFilter.All;
			dbm.FrnFlt = TzPaymentFrnFilter.All;

			// The IN list is built from the paymentFID column of every filter row, and draft
			// payments are excluded.
			dbm.Criteria.Add(TzPaymentFilter.paymentID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(m_reportFilter, "paymentFID"), true);
			dbm.Criteria.Add(TzPaymentFrnFilter.IsDraft, TzSQLOperator.EqualTo, false, true);
			dbm.Order.Add(TzPaymentFrnFilter.docNumber);

			dbm.dbSelect(out dtPayment);

			return Result;
		}
		#endregion
	}
}
