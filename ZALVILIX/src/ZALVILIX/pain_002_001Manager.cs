using System.Collections.Generic;
using System.Linq;

namespace ZALVILIX
{
	public interface IPaymentDetailInformation
	{
		string OrgnlEndToEndId { get; }
		TransactionStatusCode TxSts { get; }
		string StatusReason { get; }
	}

	public interface IOriginalPaymentInformation
	{
		string OrgnlPmtInfId { get; }
		TransactionStatusCode PmtInfSts { get; }
		string StatusReason { get; }
		List<IPaymentDetailInformation> TxInfAndSts { get; }
	}

	public class PaymentDetailInformation : IPaymentDetailInformation
	{
		public string OrgnlEndToEndId { get; set; }
		public TransactionStatusCode TxSts { get; set; }
		public string StatusReason { get; set; }
	}

	public class OriginalPaymentInformation : IOriginalPaymentInformation
	{
		public string OrgnlPmtInfId { get; set; }
		public TransactionStatusCode PmtInfSts { get; set; }
		public string StatusReason { get; set; }
		public List<IPaymentDetailInformation> TxInfAndSts { get; } = new List<IPaymentDetailInformation>();
	}

	/// <summary>
	/// The report's statement on the original message as a whole. GlobalGrpSts is the group
	/// status the report states, GrpSts the one that applies: the stated one, else the one all
	/// payments share, else PartiallyAccepted for mixed payments or Received for none.
	/// </summary>
	public class OriginalGroupInformation
	{
		public string OrgnlMsgId { get; set; }
		public TransactionStatusCode GrpSts { get; set; }
		public TransactionStatusCode? GlobalGrpSts { get; set; }
		public string StatusReason { get; set; }
	}

	/// <summary>
	/// Reads a pain.002 payment status report into its group, payment and transaction statuses.
	/// A status a payment or transaction does not state is taken from the level above.
	/// </summary>
	public abstract class pain_002_001Manager : XmlDocumentManager
	{
		public pain_002_001Manager(object document)
			: base(document)
		{
			dynamic report = this.Document.CstmrPmtStsRpt;
			GroupInformation = new OriginalGroupInformation();
			GroupInformation.OrgnlMsgId = report.OrgnlGrpInfAndSts.OrgnlMsgId;
			GroupInformation.StatusReason = GetReason(report.OrgnlGrpInfAndSts.StsRsnInf);
			if (report.OrgnlGrpInfAndSts.GrpStsSpecified)
				GroupInformation.GlobalGrpSts = GetStatus(report.OrgnlGrpInfAndSts.GrpSts);

			PaymentsInformation = new List<IOriginalPaymentInformation>();
			foreach (dynamic payment in report.OrgnlPmtInfAndSts)
			{
				OriginalPaymentInformation information = new OriginalPaymentInformation();
				information.OrgnlPmtInfId = payment.OrgnlPmtInfId;
				information.StatusReason = GetReason(payment.StsRsnInf);
				foreach (dynamic transaction in payment.TxInfAndSts)
				{
					information.TxInfAndSts.Add(new PaymentDetailInformation()
					{
						OrgnlEndToEndId = transaction.OrgnlEndToEndId,
						StatusReason = GetReason(transaction.StsRsnInf),
						TxSts = transaction.TxStsSpecified ? GetStatus(transaction.TxSts) : payment.PmtInfStsSpecified ? GetStatus(payment.PmtInfSts) : GroupInformation.GlobalGrpSts ?? TransactionStatusCode.PendingProcessing
					});
				}
				information.PmtInfSts = payment.PmtInfStsSpecified ? GetStatus(payment.PmtInfSts) : GroupInformation.GlobalGrpSts ?? Combine(information.TxInfAndSts.Select(t => t.TxSts), TransactionStatusCode.PendingProcessing);
				PaymentsInformation.Add(information);
			}
			UpdateGroupStatus();
		}

		public OriginalGroupInformation GroupInformation { get; private set; }

		public List<IOriginalPaymentInformation> PaymentsInformation { get; private set; }

		/// <summary>
		/// Takes in a later report on the same original message: its stated group status and
		/// reason replace these, and its payments and transactions replace the ones with the same
		/// ids or are added; a payment reported again takes the status of all its transactions.
		/// </summary>
		public void Merge(pain_002_001Manager other)
		{
			if (other.GroupInformation.GlobalGrpSts.HasValue)
			{
				GroupInformation.GlobalGrpSts = other.GroupInformation.GlobalGrpSts;
				GroupInformation.StatusReason = other.GroupInformation.StatusReason;
			}
			foreach (IOriginalPaymentInformation payment in other.PaymentsInformation)
			{
				IOriginalPaymentInformation known = PaymentsInformation.FirstOrDefault(p => p.OrgnlPmtInfId == payment.OrgnlPmtInfId);
				if (known == null)
				{
					PaymentsInformation.Add(payment);
					continue;
				}
				OriginalPaymentInformation merged = new OriginalPaymentInformation() { OrgnlPmtInfId = payment.OrgnlPmtInfId, PmtInfSts = payment.PmtInfSts, StatusReason = payment.StatusReason };
				merged.TxInfAndSts.AddRange(known.TxInfAndSts.Where(t => !payment.TxInfAndSts.Any(n => n.OrgnlEndToEndId == t.OrgnlEndToEndId)));
				merged.TxInfAndSts.AddRange(payment.TxInfAndSts);
				// A later report that lists transactions gave the payment the status of those alone: it is
				// the status of all its transactions known now.
				if (payment.TxInfAndSts.Count > 0)
					merged.PmtInfSts = Combine(merged.TxInfAndSts.Select(t => t.TxSts), payment.PmtInfSts);
				PaymentsInformation[PaymentsInformation.IndexOf(known)] = merged;
			}
			UpdateGroupStatus();
		}

		private void UpdateGroupStatus()
		{
			GroupInformation.GrpSts = GroupInformation.GlobalGrpSts ?? Combine(PaymentsInformation.Select(p => p.PmtInfSts), TransactionStatusCode.Received);
		}

		private static TransactionStatusCode Combine(IEnumerable<TransactionStatusCode> states, TransactionStatusCode none)
		{
			List<TransactionStatusCode> distinct = states.Distinct().ToList();
			if (distinct.Count == 0)
				return none;
			return distinct.Count == 1 ? distinct[0] : TransactionStatusCode.PartiallyAccepted;
		}

		private TransactionStatusCode GetStatus(object isoStatus)
		{
			return GetEnumValue(TransactionStatusCode.PendingProcessing, isoStatus);
		}

		/// <summary>
		/// Reason code and additional texts of every reason, e.g. "AC01 Wrong IBAN; AM05".
		/// </summary>
		private static string GetReason(dynamic reasons)
		{
			List<string> texts = new List<string>();
			foreach (dynamic reason in reasons)
			{
				List<string> parts = new List<string>();
				if (reason.Rsn.Item != null)
					parts.Add((string)reason.Rsn.Item);
				foreach (string info in reason.AddtlInf)
					parts.Add(info);
				texts.Add(string.Join(" ", parts));
			}
			return texts.Count == 0 ? null : string.Join("; ", texts);
		}
	}
}
