/*
 * Keeps balance rows, each tied to an account and a fiscal year, and writes them back to the
 * database. Each Data value is loaded through its Init setters, which fill both the starting and
 * the working fields, so later edits to the working fields show up as Changed values.
 * UpdateBalance goes through the stored keys and writes each row by its ID. It hands asset and
 * liability rows whose debit or credit amount moved to a TzResultManager, and that manager's
 * UpdateBalances runs once, after every row has been written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxtaVik;
namespace JalraRex
{
	internal partial class TzTransactionManager:TzBaseManager
	{
		internal partial class BalanceManager:IEnumerable
		{
			internal struct Data:IData ,IComparable<Data>
			{
				internal int balanceID;
				internal int fiscalYearFID;
				internal int accountFID;
				internal int accTypeFID;

				internal decimal amountDebit;
				internal decimal amountDebitFC;

				internal decimal amountCredit;
				internal decimal amountCreditFC;
				internal int numDebit;
				internal int numCredit;
				/// <summary>
				/// The starting values are kept so that the Changed properties can measure how far
				/// the working fields have moved since loading.
				/// </summary>
				private decimal initAmountDebit;
				private decimal initAmountCredit;
				private int initNumDebit;
				private int initNumCredit;
				internal string accCode; 
				internal string accName;
				internal DateTime fyDateFrom;

				// Properties
				internal decimal InitAmountDebit
				{
					get{return initAmountDebit;}
					// Setting the starting value also resets the working value, so right after
					// loading ChangedAmountDebit is 0. For example, with InitAmountDebit set to
					// 100 and amountDebit later raised to 150, ChangedAmountDebit returns 50.
					set
					{
						amountDebit=value;
						initAmountDebit=value;
					}
				}
				internal decimal InitAmountCredit
				{
					get{return initAmountCredit;}
					set
					{
						amountCredit=value;
						initAmountCredit=value;
					}
				}
				internal int InitNumDebit
				{
					get{return initNumDebit;}
					set
					{
						numDebit=value;
						initNumDebit=value;
					}
				}
				internal int InitNumCredit
				{
					get{return initNumCredit;}
					set
					{
						numCredit=value;
						initNumCredit=value;
					}
				}
				public decimal ChangedAmountDebit
				{
					get{return amountDebit-initAmountDebit;}
				}
				public decimal ChangedAmountCredit
				{
					get{return amountCredit-initAmountCredit;}
				}
				public int ChangedNumDebit
				{
					get{return numDebit-initNumDebit;}
				}
				public int ChangedNumCredit
				{
					get{return numCredit-initNumCredit;}
				}
				public int FiscalYearFID
				{
					get{return fiscalYearFID;}
				}
				public int AccTypeFID
				{
					get{return accTypeFID;}
				}


				/// <summary>
				/// Sorts by account code first and then by fiscal-year start date. For example, two
				/// rows with the same code sort with the earlier fiscal year first.
				/// </summary>
				public int CompareTo(Data other)
				{
					if(accCode!=other.accCode)
					{
						return String.Compare(accCode,other.accCode);
					}
					return DateTime.Compare(fyDateFrom,other.fyDateFrom);
				}
			}

			internal class Record
			{
				internal ArrayList fiscalYears;
				internal int accountFID;
				internal decimal decAmount;
				internal decimal decAmountFC;
				internal bool DebitOrCredit;
				internal bool IncOrDec;

				/// <summary>
				/// Copies its arguments as given and checks none of them.
				/// </summary>
				internal Record(ArrayList fiscalYears,
					int accountFID, 
					decimal decAmount,decimal decAmountFC,
					bool DebitOrCredit,
					bool IncOrDec)
				{
					this.fiscalYears=fiscalYears;
					this.accountFID=accountFID;
					this.decAmount=decAmount;
					this.decAmountFC=decAmountFC;
					this.DebitOrCredit=DebitOrCredit;
					this.IncOrDec=IncOrDec;
				}
			}

			#region UpdateBalance
			#region Method
			internal TzCommandError UpdateBalance(TzDBManager dbm)
			{
				TzCommandError result=TzCommandError.None;
				TzResultManager resultManager=new TzResultManager(dbm.DBInfo);


				// Each key looks up one boxed Data value in hash_Balance. The cast yields a copy
				// of the struct, which is only read here.
				foreach(long key in keys)
				{
					Data data=(Data)hash_Balance[key];
					dbm.DataRow=new TzDataRow(TzTable.Balance);
					dbm.DataRow[TzBalanceFilter.AmountDebit].Value=data.amountDebit;
					dbm.DataRow[TzBalanceFilter.AmountDebitFC].Value=data.amountDebitFC;
					dbm.DataRow[TzBalanceFilter.AmountCredit].Value=data.amountCredit;
					dbm.DataRow[TzBalanceFilter.AmountCreditFC].Value=data.amountCreditFC;
					dbm.DataRow[TzBalanceFilter.NumDebit].Value=data.numDebit;
					dbm.DataRow[TzBalanceFilter.NumCredit].Value=data.numCredit;

					// The update filter names just the four amount columns and the two count
					// columns, so only these six are written.
					dbm.UpdFlt=dbm.UpdFlt.Empty|
						TzBalanceFilter.AmountDebit|
						TzBalanceFilter.AmountDebitFC|
						TzBalanceFilter.AmountCredit|
						TzBalanceFilter.AmountCreditFC|
						TzBalanceFilter.NumCredit|
						TzBalanceFilter.NumDebit;

					// The row ID limits the update to this one balance row.
					dbm.Criteria.Add(TzBalanceFilter.BalanceID,TzSQLOperator.Equal,data.balanceID,true);
					Int32 num=0;
 					result=dbm.dbUpdate(out num); 
					// On the first failure the method returns at once, so UpdateBalances is not
					// run for any row, not even rows already written.
					if(result!=TzCommandError.None)
					{
						return result;
					}
					// Only asset and liability accounts are passed on, and only when a debit or credit
					// amount changed. A change in counts or in foreign-currency amounts alone does
					// not pass the balance on.
					if(data.accTypeFID==(int)TzAccountTypeEnum.Asset || data.accTypeFID==(int)TzAccountTypeEnum.Liability  )
					{
						if(data.ChangedAmountDebit!=0||data.ChangedAmountCredit!=0)
						{
							resultManager.AddSequenceData(data);
						}
					}


				}
				// Runs after the loop, so it sees every row queued above. Its error code becomes
				// the method's result.
				result=resultManager.UpdateBalances();
				return result;

			}

			#endregion Method      

			#endregion UpdateBalance
			#region IEnumerable Members

			/// <summary>
			/// Enumerates the Data values themselves, boxed, not their keys.
			/// </summary>
			public System.Collections.IEnumerator GetEnumerator()
			{
				return hash_Balance.Values.GetEnumerator();
			}

			#endregion
		}

	}
}
