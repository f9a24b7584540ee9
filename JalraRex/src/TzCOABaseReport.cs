using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using IxtaVik;
using LanviRa;

namespace JalraRex
{
    /// <summary>
    /// The overridable members default to no extra amount fields, no cost-center slots, no budget
    /// months, hooks that do nothing and ResetBudget true. A subclass that overrides nothing
    /// therefore reports balances, debit and credit amounts and the tree layout, with the filter's
    /// budget set aside.
    /// </summary>
    internal abstract class TzCOABaseReport : TzReportBase
    {
        #region private members

        /// <summary>
        /// GetDataMember creates the columns groupLevel1 to groupLevel5, because its loops stop
        /// before 6. It also lowers any level of 6 or more to 5, so a row at level 8 is treated as
        /// level 5.
        /// </summary>
        private static readonly int intGroupCount = 6;
        /// <summary>
        /// In each column-name mask the '#' is replaced by a number to form a column name:
        /// costCenter# with slot 3 becomes costCenter3, and prevCostCenter# becomes
        /// prevCostCenter3. Cost-center slots are numbered from 1 up to CostCenterFieldCount. The
        /// same slot number links the filter's selection column costCenter{i} to the result columns
        /// of that slot in the row tables.
        /// </summary>
        private static readonly string costCenterFiledMask = "costCenter#";
        private static readonly string costCenterBudgetFiledMask = "costCenterBudget#";
        /// <summary>
        /// BudgetMonthColumnName and BudgetQuaterColumnName fill these masks from a zero-based
        /// month index i, giving budgetMonth(i+1) and budgetQuarter(i/3+1). Month indexes 0, 1 and
        /// 2 therefore share budgetQuarter1, and index 7 maps to budgetMonth8 and budgetQuarter3.
        /// </summary>
        private static readonly string budgetMonthFieldMask = "budgetMonth#";
        private static readonly string budgetQuaterFieldMask = "budgetQuarter#";
        /// <summary>
        /// Columns from this mask exist when CostCenterWithPrevYear is true. When
        /// GetCostCenterBalance is called with isPrev, it writes the previous-year posting sums
        /// into them instead of into the costCenter columns.
        /// </summary>
        private static readonly string prevCostCenterFiledMask = "prevCostCenter#";
        private static readonly string filedMaskSymbol = "#";

        #endregion

        #region protected let-get

        /// <summary>
        /// Names the decimal column whose sign picks the label at the end of GetDataMember for
        /// Result rows and for rows flagged name2usage. The value is read after the reporting-sign
        /// pass, so it is the signed value that decides.
        /// </summary>
        protected virtual string Name2DependentFieldName
        {
            get { return "balance"; }
        }

        /// <summary>
        /// Extra decimal columns that a subclass wants carried through the tree. CreateAmountSchema
        /// adds them, and AddAmountValues, ResetAmounts, SetAmountsMirror,
        /// SetSignInReportingAmounts and SetCompareAmount loop over them, so each name must be a
        /// column those helpers can cast to decimal. Each helper reads the getter anew, so the
        /// names it returns must stay the same between calls.
        /// </summary>
        protected virtual string[] AmountFields
        {
            get { return new string[] { }; }
        }

        /// <summary>
        /// Hook for a subclass to fill its AmountFields for one account. GetDataMember calls it for
        /// each Account-type tree row right after FillBudgetFields. At that point the row already
        /// holds balance, debit, credit, budget and, when the previous year is used, prevBalance.
        /// The call comes before the cost-center values are added and before the budget is reversed
        /// for Liability and Revenue types.
        /// </summary>
        protected virtual TzCommandError OnFillAmountFields(
            int accountFID, DataRow drAccount)
        {
            return TzCommandError.Ok;
        }

        /// <summary>
        /// Maps an amount field to the column that receives its comparison percentage.
        /// SetCompareAmount skips a field when this returns string.Empty, which is the default.
        /// </summary>
        protected virtual string OnGetCompareField(string fieldName)
        {
            return string.Empty;
        }

        #endregion

        #region amount actions

        /// <summary>
        /// When false, GetDataMember skips the balance queries, the amount filling, the group and
        /// counter sums, the zero checks, and the sign, label and comparison pass. Rows that are
        /// not invisible then pass the visibility test unless ShowOnlyAccounts excludes them.
        /// </summary>
        protected virtual bool WithAmounts
        {
            get { return true; }
        }

        /// <summary>
        /// Number of budget month columns. Zero means no budgetMonth or budgetQuarter columns, no
        /// quarterBudget flag in the filter and no month dates. A value of 12 gives budgetMonth1 to
        /// budgetMonth12 and budgetQuarter1 to budgetQuarter4.
        /// </summary>
        protected virtual int MaxBudgetMonthCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Считает разницу периодов
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="compareRow"></param>
        protected void SetCompareAmount(DataRow dr, DataRow compareRow)
        {
            // For each amount field that has a compare column, stores the row's value as a
            // percentage of the compare row's value, so 250 against 1000 gives 25. A null compare
            // row or a zero compare value gives 0 instead of a division by zero. Both values are
            // cast to decimal, so neither may be DBNull.
            foreach (string fieldName in AmountFields)
            {
                string resultFieldName = OnGetCompareField(fieldName);
                if (resultFieldName == string.Empty)
                    continue;
                // The compare column is created on first use, which adds it to the row's whole
                // table. Rows not yet processed hold DBNull there until their turn.
                if (!dr.Table.Columns.Contains(resultFieldName))
                    dr.Table.Columns.Add(resultFieldName, typeof(decimal));

                if (compareRow != null && (decimal)compareRow[fieldName] != 0)
                    dr[resultFieldName] = (decimal)dr[fieldName] / (decimal)compareRow[fieldName] * 100;
                else
                    dr[resultFieldName] = 0;
            }
        }

        /// <summary>
        /// Создает структура таблицы с суммами
        /// </summary>
        private void CreateAmountSchema(DataTable dt)
        {
            // Adds one decimal column per amount field with no default value, so rows hold DBNull
            // until AddAmountValues or ResetAmounts writes them. A second call on the same table
            // throws, because the columns already exist.
            foreach (string fieldName in AmountFields)
                dt.Columns.Add(fieldName, typeof(decimal));
        }

        /// <summary>
        /// Прибавляет суммы из одной строки к другой
        /// </summary>
        protected void AddAmountValues(
            DataRow targetRow, DataRow sourceRow, bool addValue)
        {
            // Adds each amount field of sourceRow into targetRow when addValue is true, or
            // subtracts it when false. The sum is rounded to two decimals with Decimal.Round's
            // default midpoint-to-even rule, so 10.005 plus 2 gives 12.00 while 10.015 plus 2
            // gives 12.02. DBNull on either row is first replaced by 0, and this also writes into
            // sourceRow.
            foreach (string fieldName in AmountFields)
            {
                if (Convert.IsDBNull(targetRow[fieldName]))
                    targetRow[fieldName] = 0;
                if (Convert.IsDBNull(sourceRow[fieldName]))
                    sourceRow[fieldName] = 0;

                targetRow[fieldName] = Decimal.Round((decimal)targetRow[fieldName] + (addValue ?
                    (decimal)sourceRow[fieldName] : -(decimal)sourceRow[fieldName]), 2);
            }
        }

        /// <summary>
        /// Per-row hook in GetDataMember's final pass, for rows whose type byte is not 7. It runs
        /// after the reporting signs are applied (for rows whose type byte is not 3) and after name
        /// and name2 are merged, and before the comparison percentages are computed.
        /// </summary>
        protected virtual void PostAmountCalculation(DataRow targetRow)
        {
        }

        /// <summary>
        /// Устанавливает суммы для дочерней строки, производит проверку 
        /// активной и пассивной групп счетов (для типов Активы/Расходы,
        /// Обязательства/Доходы)
        /// </summary>
        /// <param name="drAccountRow">Строка счета</param>
        /// <param name="drMirrorRow">Дочерняя строка</param>
        /// <param name="AssetsAndCosts">Флаг, указывающий на необходимость
        /// проверки активной части счетов (конструкцию Активы/Расходы, 
        /// если false, то Обязательства/Доходы)</param>
        /// <returns>-1, 0, 1 или NULL, если нельзя определить</returns>
        private int? SetAmountsMirror(
            DataRow drAccountRow, DataRow drMirrorRow, bool AssetsAndCosts)
        {
            // Splits each amount field between the account row and its mirror row, and votes on
            // where the amounts belong. With AssetsAndCosts true, a value of 0 or more stays on
            // the account (vote +1) and a negative value moves to the mirror (vote -1); with
            // false, the test is 0 or less. The first vote sets the result, a later opposite vote
            // turns it into 0, and 0 then stays. So fields of +5 and -3 give 0, and no amount
            // fields at all gives null.
            int? tmpResult = null;
            foreach (string fieldName in AmountFields)
            {
                int currResult = 0;
                if (AssetsAndCosts)
                {
                    if ((decimal)drAccountRow[fieldName] >= 0)
                    {
                        currResult = 1;
                        drMirrorRow[fieldName] = 0;
                    }
                    else
                    {
                        drMirrorRow[fieldName] = (decimal)drAccountRow[fieldName];
                        drAccountRow[fieldName] = 0;
                        currResult = -1;
                    }
                }
                else
                {
                    if ((decimal)drAccountRow[fieldName] <= 0)
                    {
                        drMirrorRow[fieldName] = 0;
                        currResult = 1;
                    }
                    else
                    {
                        drMirrorRow[fieldName] = (decimal)drAccountRow[fieldName];
                        drAccountRow[fieldName] = 0;
                        currResult = -1;
                    }
                }

                if (!(tmpResult == 0))
                {
                    if (tmpResult == null)
                        tmpResult = currResult;
                    else if ((tmpResult > 0 && currResult < 0)
                        || (tmpResult < 0 && currResult > 0))
                        tmpResult = 0;
                }
            }
            // The subclass hook runs after every amount field has been split, so it sees the final
            // values on both rows.
            OnSetAmountsMirror(drAccountRow, drMirrorRow);
            return tmpResult;
        }

        /// <summary>
        /// Lets a subclass move its own columns between an account row and its mirror.
        /// GetDataMember reaches it through SetAmountsMirror for each Mirror row it processes while
        /// ShowOnlyAccounts is false.
        /// </summary>
        protected virtual void OnSetAmountsMirror(DataRow drAccountRow, DataRow drMirrorRow)
        {
        }

        /// <summary>
        /// Меняет знак сумм в отчетной строке
        /// </summary>
        /// <param name="dr"></param>
        private void SetSignInReportingAmounts(DataRow dr, bool isCredit)
        {
            // Applies GetSignInReportingAmount's rule to each amount field in place. For a credit
            // row the value is negated (100 becomes -100 and -40 becomes 40); for a debit row it
            // is left unchanged. The cast needs a non-null value in each field.
            foreach (string fieldName in AmountFields)
            {
                decimal value = (decimal)dr[fieldName];

                if (isCredit)
                {
                    if (value > 0)
                        dr[fieldName] = -Math.Abs(value);
                    else
                        dr[fieldName] = Math.Abs(value);
                }
                else
                {
                    if (value < 0)
                        dr[fieldName] = -Math.Abs(value);
                    else
                        dr[fieldName] = Math.Abs(value);
                }
            }
        }

        /// <summary>
        /// Проверка, пустая ли строка (сумма не распространяется на группы счетов)
        /// </summary>
        /// <param name="dr">Строка</param>
        /// <returns></returns>
        private bool? IsAmountNotEmpty(DataRow dr)
        {
            // Gives a three-way answer over those candidate columns from GetAllRespectAmountFileds
            // that exist in the row's table. It returns true as soon as one holds a non-zero
            // value, false when some exist and all are zero, and null when none exist. The callers
            // act only on a true answer. With no amount fields, no cost centers and no budget
            // months the candidate list is empty, and the answer is null.
            bool? isFieldExists = null;
            foreach (string fieldName in GetAllRespectAmountFileds())
            {
                if (dr.Table.Columns.Contains(fieldName))
                {
                    isFieldExists = false;
                    if ((decimal)dr[fieldName] != 0)
                        return true;
                }
            }
            return isFieldExists;
        }

        private string[] GetAllRespectAmountFileds()
        {
            List<string> result = new List<string>();
            result.AddRange(AmountFields);
            // The candidates for each cost-center slot are its budget, current and previous-year
            // columns. Previous-year names are listed even when those columns are absent, and
            // IsAmountNotEmpty skips names that are not columns.
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterBudgetFieldName(i);
                result.Add(fieldName);
                fieldName = GetCostCenterFieldName(i, false);
                result.Add(fieldName);
                fieldName = GetCostCenterFieldName(i, true);
                result.Add(fieldName);
            }

            // Quarter names are listed at month indexes 0, 3, 6 and so on, ahead of that month,
            // matching CreateBudgetSchema's column order. With 4 months the list continues
            // budgetQuarter1, budgetMonth1, budgetMonth2, budgetMonth3, budgetQuarter2,
            // budgetMonth4. The budget total column is not a candidate.
            for (int i = 0; i < MaxBudgetMonthCount; i++)
            {
                if (i % 3 == 0)
                    result.Add(BudgetQuaterColumnName(i));
                result.Add(BudgetMonthColumnName(i));
            }
             
            return result.ToArray();
        }

        /// <summary>
        /// Обнуляет суммы (группы)
        /// </summary>
        /// <param name="dr">Строка</param>
        private void ResetAmounts(DataRow dr)
        {
            // Zeroes only the AmountFields columns; the budget, month, quarter and cost-center
            // columns keep their values.
            foreach (string fieldName in AmountFields)
            {
                dr[fieldName] = 0;
            }
        }

        #region budget extensions
        /// <summary>
        /// Adds the budget total and, when MaxBudgetMonthCount is above zero, the month and quarter
        /// columns, each with default 0, so rows added afterwards start at zero. For 12 months the
        /// order is budgetQuarter1, budgetMonth1 to 3, budgetQuarter2, budgetMonth4 to 6, and so
        /// on. Columns are added without a Contains check, so this runs once per table.
        /// </summary>
        private void CreateBudgetSchema(DataTable dt)
        {
            dt.Columns.Add("budget", typeof(decimal));
            dt.Columns["budget"].DefaultValue = 0;
            for (int i = 0; i < MaxBudgetMonthCount; i++)
            {
                if (i % 3 == 0)
                {
                    dt.Columns.Add(BudgetQuaterColumnName(i), typeof(decimal));
                    dt.Columns[BudgetQuaterColumnName(i)].DefaultValue = 0;
                }
                dt.Columns.Add(BudgetMonthColumnName(i), typeof(decimal));
                dt.Columns[BudgetMonthColumnName(i)].DefaultValue = 0;
            }
        }

        /// <summary>
        /// Adds the budget total and each month and quarter column of sourceRow into targetRow, or
        /// subtracts them, without rounding. DBNull on either row is first replaced with 0. A
        /// quarter is handled once, at its first month index (0, 3, 6 and so on), so its value
        /// enters the target a single time per call.
        /// </summary>
        private void AddBudgetValues(DataRow targetRow, DataRow sourceRow, bool addValue)
        {
            string fieldName = "budget";
            if (Convert.IsDBNull(targetRow[fieldName]))
                targetRow[fieldName] = 0;
            if (Convert.IsDBNull(sourceRow[fieldName]))
                sourceRow[fieldName] = 0;
            targetRow[fieldName] = (decimal)targetRow[fieldName] + (addValue ?
                (decimal)sourceRow[fieldName] : -(decimal)sourceRow[fieldName]);

            for (int i = 0; i < MaxBudgetMonthCount; i++)
            {
                fieldName = BudgetMonthColumnName(i);
                if (Convert.IsDBNull(targetRow[fieldName]))
                    targetRow[fieldName] = 0;
                if (Convert.IsDBNull(sourceRow[fieldName]))
                    sourceRow[fieldName] = 0;

                targetRow[fieldName] = (decimal)targetRow[fieldName]
                    + (addValue ? (decimal)sourceRow[fieldName] : -(decimal)sourceRow[fieldName]);

                if (i % 3 == 0)
                {
                    fieldName = BudgetQuaterColumnName(i);
                    if (Convert.IsDBNull(sourceRow[fieldName]))
                        sourceRow[fieldName] = 0;
                    if (Convert.IsDBNull(targetRow[fieldName]))
                        targetRow[fieldName] = 0;
                    targetRow[fieldName] = (decimal)targetRow[fieldName]
                        + (addValue ? (decimal)sourceRow[fieldName] : -(decimal)sourceRow[fieldName]);
                }
            }
        }

        /// <summary>
        /// Applies GetSignInReportingAmount's rule to the budget, month and quarter columns; a
        /// credit budget of 80 becomes -80. A DBNull value is read as 0 and written back as 0.
        /// </summary>
        private void ApplyBudgetSignInReporting(DataRow row, bool isCredit)
        {
            row["budget"] = GetSignInReportingAmount(
                row.IsNull("budget") ? 0 : (decimal)row["budget"], isCredit);

            for (int i = 0; i < MaxBudgetMonthCount; i++)
            {
                row[BudgetMonthColumnName(i)] = GetSignInReportingAmount(
                    row.IsNull(BudgetMonthColumnName(i)) ? 0 : (decimal)row[BudgetMonthColumnName(i)], isCredit);

                if (i % 3 == 0)
                    row[BudgetQuaterColumnName(i)] = GetSignInReportingAmount(
                        row.IsNull(BudgetQuaterColumnName(i)) ? 0 : (decimal)row[BudgetQuaterColumnName(i)], isCredit);
            }
        }

        /// <summary>
        /// Negates the budget total and every month and quarter column. Month and quarter DBNull
        /// values become 0 first, but the total is cast directly, so budget must already hold a
        /// value. GetDataMember sets it to 0 at the start of its account pass.
        /// </summary>
        private void ReverseBudgetValues(DataRow row)
        {
            string fieldName = "budget";
            row[fieldName] = -(decimal)row[fieldName];
            for (int i = 0; i < MaxBudgetMonthCount; i++)
            {
                fieldName = BudgetMonthColumnName(i);
                if (Convert.IsDBNull(row[fieldName]))
                    row[fieldName] = 0;
                row[fieldName] = -(decimal)row[fieldName];

                if (i % 3 == 0)
                {
                    fieldName = BudgetQuaterColumnName(i);
                    if (Convert.IsDBNull(row[fieldName]))
                        row[fieldName] = 0;
                    row[fieldName] = -(decimal)row[fieldName];
                }
            }
        }

        /// <summary>
        /// Adds budgetMonth{n}_date columns to the filter table and sets them on its first row to
        /// dateFrom plus n-1 months, capped at dateUntil. Once dateFrom.AddMonths(i) is no longer
        /// before dateUntil, that slot and all later ones show dateUntil. The columns are added
        /// without a Contains check, so a second call on the same table throws.
        /// </summary>
        private void AssignBudgetDates(DataTable dt, DateTime dateFrom, DateTime dateUntil)
        {
            for (int i = 0; i < MaxBudgetMonthCount; i++)
            {
                dt.Columns.Add(BudgetMonthColumnName(i) + "_date", typeof(DateTime));
                if (dateFrom.AddMonths(i) < dateUntil)
                    dt.Rows[0][BudgetMonthColumnName(i) + "_date"] = dateFrom.AddMonths(i);
                else
                    dt.Rows[0][BudgetMonthColumnName(i) + "_date"] = dateUntil;

            }
        }

        private void FillBudgetFields(
                DataRow dr, int accountFID, DateTime dateBudgetFrom, DateTime dateBudgetUntil, DataTable dtBudget)
        {
            // Widens the window to whole months. budgetFrom is the first day of dateBudgetFrom's
            // month, and budgetUntil is the last day of dateBudgetUntil's month, built as the
            // first of the next month minus one day; December rolls into January of the next year.
            DateTime budgetFrom = new DateTime(dateBudgetFrom.Year, dateBudgetFrom.Month, 1);
            DateTime budgetUntil = new DateTime(
                dateBudgetUntil.Month == 12 ? dateBudgetUntil.Year + 1 : dateBudgetUntil.Year,
                dateBudgetUntil.Month == 12 ? 1 : dateBudgetUntil.Month + 1, 1).AddDays(-1);

            string filter = string.Empty;
            // Selected cost-center slots, meaning filter values other than -1, become an OR list
            // such as " AND (costCenterFID = 5 OR costCenterFID = 8)". With no slot selected, the
            // account's budget rows for every cost center are used.
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
                if ((int)m_reportFilter.Rows[0][GetCostCenterFieldName(i)] != -1)
                {
                    filter += (filter == string.Empty ? string.Empty : " OR ")
                        + "costCenterFID = " + (int)m_reportFilter.Rows[0][GetCostCenterFieldName(i)];
                }
            if (filter != string.Empty)
                filter = " AND (" + filter + ")";

            // Rows come back sorted by periodDate, so rows of the same period sit next to each
            // other for the merge below.
            DataRow[] rows = dtBudget.Select("accountFID = " + accountFID + filter, "periodDate");

            List<DataRow> respectedRows = new List<DataRow>();
            DataRow firstRow = null;
            // Rows sharing a periodDate are merged into the first of them by adding their amounts,
            // which leaves one row per period in respectedRows. The sum is written into that first
            // row's amount inside dtBudget itself.
            foreach (DataRow tmp in rows)
            {
                if (firstRow == null || (DateTime)firstRow["periodDate"] != (DateTime)tmp["periodDate"])
                {
                    firstRow = tmp;
                    respectedRows.Add(firstRow);
                }
                else
                {
                    firstRow["amount"] = (decimal)firstRow["amount"] + (decimal)tmp["amount"];
                }
            }

            // rowPos indexes the month columns by position in the sorted period list, not by
            // calendar month. It advances after each period, including periods outside the window,
            // and stops at MaxBudgetMonthCount - 1, so surplus periods inside the window add to
            // the last slot. Example with 12 slots, periods in four consecutive months and a
            // window over the second and third: slot 0 gets nothing, slots 1 and 2 get their
            // amounts, slot 3 gets nothing, and budget is the sum of those two amounts.
            int rowPos = 0;
            foreach (DataRow dr2 in respectedRows)
            {
                if (MaxBudgetMonthCount > 0)
                {
                    if (Convert.IsDBNull(dr[BudgetMonthColumnName(rowPos)]))
                        dr[BudgetMonthColumnName(rowPos)] = 0;
                    if (Convert.IsDBNull(dr[BudgetQuaterColumnName(rowPos)]))
                        dr[BudgetQuaterColumnName(rowPos)] = 0;
                }
                // The window is inclusive at both ends. dr["budget"] is cast without a null check,
                // and GetDataMember sets it to 0 before calling.
                if ((DateTime)dr2["periodDate"] >= budgetFrom
                    && (DateTime)dr2["periodDate"] <= budgetUntil)
                {
                    dr["budget"] = (decimal)dr["budget"] + (decimal)dr2["amount"];
                    if (MaxBudgetMonthCount > 0)
                    {
                        dr[BudgetMonthColumnName(rowPos)] = (decimal)dr[BudgetMonthColumnName(rowPos)]
                            + (decimal)dr2["amount"];

                        dr[BudgetQuaterColumnName(rowPos)] = (decimal)dr[BudgetQuaterColumnName(rowPos)]
                            + (decimal)dr2["amount"];
                    }
                }
                if (rowPos + 1 < MaxBudgetMonthCount)
                    rowPos++;
            }
        }

        private string BudgetMonthColumnName(int currentMoth)
        {
            return budgetMonthFieldMask.Replace(filedMaskSymbol, (currentMoth + 1).ToString());
        }

        private string BudgetQuaterColumnName(int currentMoth)
        {
            return budgetQuaterFieldMask.Replace(filedMaskSymbol, ((currentMoth / 3) + 1).ToString());
        }


        #endregion
        #endregion

        #region constant stuff

        /// <summary>
        /// When true, Mirror rows are not filled from their accounts. Also, rows that reach the
        /// zero test in GetDataMember are dropped unless their type byte is 1.
        /// </summary>
        protected virtual bool ShowOnlyAccounts
        {
            get { return false; }
        }

        /// <summary>
        /// When true, an account row that is not empty is re-marked empty when all its current-year
        /// cost-center columns are zero. Its place in the emptiness gate then depends on
        /// cost-center activity.
        /// </summary>
        protected virtual bool UseCCIsEmpty
        {
            get { return false; }
        }

        /// <summary>
        /// When true, balanceCF replaces balance both in the mirror split and in CheckIsZeroAmount.
        /// The previous-year adjustments between an account and its mirror are also skipped.
        /// </summary>
        protected virtual bool RespectToBalanceCF
        {
            get { return false; }
        }

        /// <summary>
        /// When false, CheckIsZeroAmount ignores balance, prevBalance and budget. Unless the
        /// include-zero flag is set, it keeps a row only when IsAmountNotEmpty returns true.
        /// </summary>
        protected virtual bool RespectToBalance
        {
            get { return true; }
        }

        /// <summary>
        /// Number of cost-center slots. Slot i has a selection column costCenter{i} in the filter,
        /// where -1 skips the slot. In the row tables it has the result columns costCenter{i},
        /// costCenterBudget{i} and, with CostCenterWithPrevYear, prevCostCenter{i}. Zero turns off
        /// all cost-center work.
        /// </summary>
        protected virtual int CostCenterFieldCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Passed to TZ_CI.GetCostCenterTable in GetFilter. When true, GetCostCenterBalance also
        /// drops the fiscal-year condition on postings.
        /// </summary>
        protected virtual bool IsProjectCostCenters
        {
            get { return false; }
        }

        /// <summary>
        /// When true, GetCostCenterBalance drops the date range on postings, so the cost-center
        /// sums are not limited by posting date.
        /// </summary>
        protected virtual bool IsProjectWhole
        {
            get { return false; }
        }

        /// <summary>
        /// Adds prevCostCenter{i} columns and fills them from the previous fiscal year. The add,
        /// reset, reverse and sign helpers then handle those columns alongside the current ones.
        /// </summary>
        protected virtual bool CostCenterWithPrevYear
        {
            get { return false; }
        }

        /// <summary>
        /// Passed unchanged to both TzReportCalculator.GetAccountsBalance calls in GetDataMember.
        /// </summary>
        protected virtual bool CalculateNominalCF
        {
            get { return false; }
        }
        #endregion

        #region Cost Center stuff

        private void CheckForCostCenterField(DataTable dt, Type columnType, object defValue)
        {
            CheckForCostCenterField(dt, columnType, defValue, true);
        }

        private void CheckForCostCenterBudgetField(DataTable dt, Type columnType, object defValue)
        {
            CheckForCostCenterBudgetField(dt, columnType, defValue, true);
        }

        /// <summary>
        /// Adds each missing cost-center column with the given type and default, and writes the
        /// default into rows already in the table, so later direct casts on those rows succeed.
        /// Columns already present are left alone, so the method can be called again on the same
        /// table. The filter gets int columns holding -1, while row tables get decimal columns
        /// holding 0. CreateFilter passes withPrev false, so the filter has no previous-year
        /// selection columns.
        /// </summary>
        private void CheckForCostCenterField(DataTable dt, Type columnType, object defValue, bool withPrev)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterFieldName(i);
                if (!dt.Columns.Contains(fieldName))
                {
                    dt.Columns.Add(fieldName, columnType).DefaultValue = defValue;
                    foreach (DataRow dr in dt.Rows)
                        dr[fieldName] = defValue;
                }
                if (withPrev && CostCenterWithPrevYear)
                {
                    string fieldName2 = GetCostCenterFieldName(i, true);
                    if (!dt.Columns.Contains(fieldName2))
                    {
                        dt.Columns.Add(fieldName2, columnType).DefaultValue = defValue;
                        foreach (DataRow dr in dt.Rows)
                            dr[fieldName2] = defValue;
                    }
                }
            }
            CheckForCostCenterBudgetField(dt, columnType, defValue, withPrev);
        }

        private void CheckForCostCenterBudgetField(DataTable dt, Type columnType, object defValue, bool withPrev)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterBudgetFieldName(i);
                if (!dt.Columns.Contains(fieldName))
                {
                    dt.Columns.Add(fieldName, columnType).DefaultValue = defValue;
                    foreach (DataRow dr in dt.Rows)
                        dr[fieldName] = defValue;
                }
            }
        }

        private void AddCostCenterValues(DataRow targetRow, DataRow sourceRow)
        {
            AddCostCenterValues(targetRow, sourceRow, false);
        }

        private void AddCostCenterBudgetValues(DataRow targetRow, DataRow sourceRow)
        {
            AddCostCenterBudgetValues(targetRow, sourceRow, false);
        }

        /// <summary>
        /// Adds sourceRow's current, previous-year (when enabled) and budget cost-center columns to
        /// targetRow, or subtracts them when isOpposite is set. There is no DBNull handling, so
        /// both rows need these columns filled. sourceRow must not be null; lookups into
        /// htCostCenterBalance rely on GetCostCenterBalance having created an entry for each
        /// account passed to it.
        /// </summary>
        private void AddCostCenterValues(DataRow targetRow, DataRow sourceRow, bool isOpposite)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterFieldName(i);

                decimal sourceAmount = isOpposite ? -(decimal)sourceRow[fieldName]
                    : (decimal)sourceRow[fieldName];
                targetRow[fieldName] = (decimal)targetRow[fieldName] + sourceAmount;

                if (CostCenterWithPrevYear)
                {
                    fieldName = GetCostCenterFieldName(i, true);
                    sourceAmount = isOpposite ? -(decimal)sourceRow[fieldName]
                        : (decimal)sourceRow[fieldName];
                    targetRow[fieldName] = (decimal)targetRow[fieldName] + sourceAmount;
                }
            }
            AddCostCenterBudgetValues(targetRow, sourceRow, isOpposite);
        }

        /// <summary>
        /// Returns true when every current-year cost-center column is zero, and also when there are
        /// no slots. Previous-year and budget columns are not checked.
        /// </summary>
        private bool IsCostCenterEmpty(DataRow dataRow)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterFieldName(i);
                if ((decimal)dataRow[fieldName] != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The budget-slot part of AddCostCenterValues; it adds or subtracts only the
        /// costCenterBudget{i} columns.
        /// </summary>
        private void AddCostCenterBudgetValues(DataRow targetRow, DataRow sourceRow, bool isOpposite)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterBudgetFieldName(i);
                decimal sourceAmount = isOpposite ? -(decimal)sourceRow[fieldName]
                    : (decimal)sourceRow[fieldName];
                targetRow[fieldName] = (decimal)targetRow[fieldName] + sourceAmount;
            }
        }

        /// <summary>
        /// Распространяет значения МВЗ из строки в новую строку (такие значения как сальдо, кредит и пр.)
        /// </summary>
        /// <param name="targetRow"></param>
        /// <param name="sourceRow"></param>
        private void AddCounterCostCenterValues(DataRow targetRow, DataRow sourceRow)
        {
            // Adds each cost-center value of sourceRow to targetRow after applying the reporting
            // sign for sourceRow's isCredit. A credit source of 50 lowers the target by 50, a
            // credit source of -20 raises it by 20, and a debit source is added as it is. Counter
            // items therefore sum their cost centers under the same sign rule as their balances.
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterFieldName(i);
                decimal sourceAmount = (decimal)sourceRow[fieldName];
                // isCredit is cast to bool directly, so the source row must carry a non-null
                // value.
                if ((bool)sourceRow["isCredit"])
                {
                    if (sourceAmount > 0)
                        targetRow[fieldName] = (decimal)targetRow[fieldName] - Math.Abs(sourceAmount);
                    else
                        targetRow[fieldName] = (decimal)targetRow[fieldName] + Math.Abs(sourceAmount);
                }
                else
                {
                    if (sourceAmount < 0)
                        targetRow[fieldName] = (decimal)targetRow[fieldName] - Math.Abs(sourceAmount);
                    else
                        targetRow[fieldName] = (decimal)targetRow[fieldName] + Math.Abs(sourceAmount);
                }
                if (CostCenterWithPrevYear)
                {
                    fieldName = GetCostCenterFieldName(i, true);
                    sourceAmount = (decimal)sourceRow[fieldName];
                    if ((bool)sourceRow["isCredit"])
                    {
                        if (sourceAmount > 0)
                            targetRow[fieldName] = (decimal)targetRow[fieldName] - Math.Abs(sourceAmount);
                        else
                            targetRow[fieldName] = (decimal)targetRow[fieldName] + Math.Abs(sourceAmount);
                    }
                    else
                    {
                        if (sourceAmount < 0)
                            targetRow[fieldName] = (decimal)targetRow[fieldName] - Math.Abs(sourceAmount);
                        else
                            targetRow[fieldName] = (decimal)targetRow[fieldName] + Math.Abs(sourceAmount);
                    }
                }
            }
            AddCounterCostCenterBudgetValues(targetRow, sourceRow);
        }

        private void AddCounterCostCenterBudgetValues(DataRow targetRow, DataRow sourceRow)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterBudgetFieldName(i);
                decimal sourceAmount = (decimal)sourceRow[fieldName];
                if ((bool)sourceRow["isCredit"])
                {
                    if (sourceAmount > 0)
                        targetRow[fieldName] = (decimal)targetRow[fieldName] - Math.Abs(sourceAmount);
                    else
                        targetRow[fieldName] = (decimal)targetRow[fieldName] + Math.Abs(sourceAmount);
                }
                else
                {
                    if (sourceAmount < 0)
                        targetRow[fieldName] = (decimal)targetRow[fieldName] - Math.Abs(sourceAmount);
                    else
                        targetRow[fieldName] = (decimal)targetRow[fieldName] + Math.Abs(sourceAmount);
                }
            }
        }

        /// <summary>
        /// Negates the current, previous-year (when enabled) and budget cost-center columns of a
        /// row in place.
        /// </summary>
        private void ReverseCounterCostCenterValues(DataRow row)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterFieldName(i);
                row[fieldName] = -(decimal)row[fieldName];
                if (CostCenterWithPrevYear)
                {
                    fieldName = GetCostCenterFieldName(i, true);
                    row[fieldName] = -(decimal)row[fieldName];
                }
            }
            ReverseCounterCostCenterBudgetValues(row);
        }

        private void ReverseCounterCostCenterBudgetValues(DataRow row)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterBudgetFieldName(i);
                row[fieldName] = -(decimal)row[fieldName];
            }
        }

        /// <summary>
        /// Zeroes the current, previous-year and budget cost-center columns of a row. GetDataMember
        /// applies it to an account whose amounts have moved to its mirror, so that those
        /// cost-center values appear on the mirror.
        /// </summary>
        private void ResetCostCenterValues(DataRow row)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                row[GetCostCenterFieldName(i)] = 0;
                if (CostCenterWithPrevYear)
                    row[GetCostCenterFieldName(i, true)] = 0;
            }
            ResetCostCenterBudgetValues(row);
        }

        private void ResetCostCenterBudgetValues(DataRow row)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                row[GetCostCenterBudgetFieldName(i)] = 0;
            }
        }

        /// <summary>
        /// Applies GetSignInReportingAmount's rule to the current, previous-year and budget
        /// cost-center columns, using the row's own isCredit.
        /// </summary>
        private void ApplyCostCenterSignInReporting(DataRow row)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                if ((bool)row["isCredit"])
                {
                    if ((decimal)row[GetCostCenterFieldName(i)] > 0)
                        row[GetCostCenterFieldName(i)] = -Math.Abs((decimal)row[GetCostCenterFieldName(i)]);
                    else
                        row[GetCostCenterFieldName(i)] = Math.Abs((decimal)row[GetCostCenterFieldName(i)]);
                }
                else
                {
                    if ((decimal)row[GetCostCenterFieldName(i)] < 0)
                        row[GetCostCenterFieldName(i)] = -Math.Abs((decimal)row[GetCostCenterFieldName(i)]);
                    else
                        row[GetCostCenterFieldName(i)] = Math.Abs((decimal)row[GetCostCenterFieldName(i)]);
                }
                if (CostCenterWithPrevYear)
                {
                    if ((bool)row["isCredit"])
                    {
                        if ((decimal)row[GetCostCenterFieldName(i, true)] > 0)
                            row[GetCostCenterFieldName(i, true)] = -Math.Abs((decimal)row[GetCostCenterFieldName(i, true)]);
                        else
                            row[GetCostCenterFieldName(i, true)] = Math.Abs((decimal)row[GetCostCenterFieldName(i, true)]);
                    }
                    else
                    {
                        if ((decimal)row[GetCostCenterFieldName(i, true)] < 0)
                            row[GetCostCenterFieldName(i, true)] = -Math.Abs((decimal)row[GetCostCenterFieldName(i, true)]);
                        else
                            row[GetCostCenterFieldName(i, true)] = Math.Abs((decimal)row[GetCostCenterFieldName(i, true)]);
                    }
                }
            }
            ApplyCostCenterBudgetSignInReporting(row);
        }

        private void ApplyCostCenterBudgetSignInReporting(DataRow row)
        {
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                if ((bool)row["isCredit"])
                {
                    if ((decimal)row[GetCostCenterBudgetFieldName(i)] > 0)
                        row[GetCostCenterBudgetFieldName(i)] = -Math.Abs((decimal)row[GetCostCenterBudgetFieldName(i)]);
                    else
                        row[GetCostCenterBudgetFieldName(i)] = Math.Abs((decimal)row[GetCostCenterBudgetFieldName(i)]);
                }
                else
                {
                    if ((decimal)row[GetCostCenterBudgetFieldName(i)] < 0)
                        row[GetCostCenterBudgetFieldName(i)] = -Math.Abs((decimal)row[GetCostCenterBudgetFieldName(i)]);
                    else
                        row[GetCostCenterBudgetFieldName(i)] = Math.Abs((decimal)row[GetCostCenterBudgetFieldName(i)]);
                }
            }
        }

        private string GetCostCenterFieldName(int index)
        {
            return GetCostCenterFieldName(index, false);
        }

        /// <summary>
        /// Turns a slot index into a column name: (3, false) gives costCenter3, (3, true) gives
        /// prevCostCenter3, and GetCostCenterBudgetFieldName(3) gives costCenterBudget3.
        /// </summary>
        protected string GetCostCenterFieldName(int index, bool isPrev)
        {
            if (isPrev)
                return prevCostCenterFiledMask.Replace(filedMaskSymbol, index.ToString());
            else
                return costCenterFiledMask.Replace(filedMaskSymbol, index.ToString());
        }

        private string GetCostCenterBudgetFieldName(int index)
        {
            return costCenterBudgetFiledMask.Replace(filedMaskSymbol, index.ToString());
        }

        #endregion

        /// <summary>
        /// Extends the base list with the chart, account-area and view keys of the filter row.
        /// </summary>
        protected override List<string> GetAutoCopiedCoumns()
        {
            List<string> result = base.GetAutoCopiedCoumns();
            result.Add("coaFID");
            result.Add("accAreaFID");
            result.Add("coaViewFID");
            return result;
        }


        /// <summary>
        /// Adds the report's filter columns to m_reportFilter and fills its first row with
        /// defaults. These are the first chart of the client whose accounting flag equals 1, no
        /// view and no account area (-1), the dates from SQLTransaction.GetDates for both the
        /// report and budget window, the previous fiscal year's dates, and the first budget of the
        /// fiscal year or -1. It needs base.CreateFilter to have left a first row in
        /// m_reportFilter. It returns Nothing when no chart matches; the columns are then added but
        /// left unset.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError t5_err = base.CreateFilter(TZ_CI);
            if (t5_err != TzCommandError.Ok)
                return t5_err;

            DateTime dat_dateBegin = DateTime.Now, dat_dateEnd = DateTime.Now;
            // Both ranges come back through the ref arguments; the second call asks for the range
            // of TZ_CI.PreviousFiscalYearID.
            if ((t5_err = SQLTransaction.GetDates(TZ_CI, 
                ref dat_dateBegin, ref dat_dateEnd)) != TzCommandError.Ok)
                return t5_err;

            DateTime dat_dateBeginPrev = DateTime.Now, dat_dateEndPrev = DateTime.Now;
            if ((t5_err = SQLTransaction.GetDates(TZ_CI,
                ref dat_dateBeginPrev, ref dat_dateEndPrev, 
                TZ_CI.PreviousFiscalYearID)) != TzCommandError.Ok)
                return t5_err;

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            DataTable t5_budget = null;

            // The budget list is limited to the current fiscal year, and only its ID column is
            // read. Row 0 becomes the default budgetFID.
            dbm.Reset();
            dbm.Table = TzTable.Budget;
            dbm.SelFlt = dbm.SelFlt.Empty | TzBudgetFilter.ID;
            dbm.Criteria.Add(
                TzBudgetFilter.FiscalYearFID
                , TzSQLOperator.Equal, TZ_CI.FiscalYearID);

            if ((t5_err = dbm.dbSelect(out t5_budget)) != TzCommandError.Ok)
                return t5_err;

            m_reportFilter.Columns.Add("coaFID", typeof(int));
            m_reportFilter.Columns.Add("coaViewFID", typeof(int));
            m_reportFilter.Columns.Add("accAreaFID", typeof(int));
            m_reportFilter.Columns.Add("fiscalYearFID", typeof(int));
            m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("prevDateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("prevDateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("budgetFID", typeof(int));
            m_reportFilter.Columns.Add("budgetDateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("budgetDateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("inclEmptyItem", typeof(bool));
            m_reportFilter.Columns.Add("inclZeroAccount", typeof(bool));
            m_reportFilter.Columns.Add("inclZeroGroup", typeof(bool));
            m_reportFilter.Columns.Add("inclZeroCounterResult", typeof(bool));
            m_reportFilter.Columns.Add("inclInvisibleItem", typeof(bool));
            m_reportFilter.Columns.Add("useForPreviousYear", typeof(bool));
            m_reportFilter.Columns.Add("inclAccountCode", typeof(bool));
            m_reportFilter.Columns.Add("includeInactive", typeof(bool));
            m_reportFilter.Columns.Add("showAccPercentage", typeof(bool));
            m_reportFilter.Columns.Add("titleBefore1", typeof(bool));
            m_reportFilter.Columns.Add("titleBefore2", typeof(bool));
            m_reportFilter.Columns.Add("titleBefore3", typeof(bool));
            m_reportFilter.Columns.Add("titleBefore4", typeof(bool));
            m_reportFilter.Columns.Add("titleBefore5", typeof(bool));
            m_reportFilter.Columns.Add("titleAfter1", typeof(bool));
            m_reportFilter.Columns.Add("titleAfter2", typeof(bool));
            m_reportFilter.Columns.Add("titleAfter3", typeof(bool));
            m_reportFilter.Columns.Add("titleAfter4", typeof(bool));
            m_reportFilter.Columns.Add("titleAfter5", typeof(bool));
            m_reportFilter.Columns.Add("fiscalYearName", typeof(string));
            m_reportFilter.Columns.Add("prevFiscalYearName", typeof(string));
            m_reportFilter.Columns.Add("additionalTitle", typeof(string));
            
            DataRow dataRowFilter = m_reportFilter.Rows[0];
            dbm.Reset();
            dbm.Table = TzTable.COA;
            dbm.SelFlt = dbm.SelFlt.Empty | TzCOAFilter.ID;
            dbm.Criteria.Add(TzCOAFilter.Client
                , TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Criteria.Add(TzCOAFilter.AccountingFlag
                , TzSQLOperator.Equal, 1);
            DataTable t5_ClientDT = null;
            t5_err = dbm.dbSelect(out t5_ClientDT);
            if (t5_err != TzCommandError.Ok)
                return t5_err;
            if (t5_ClientDT.Rows.Count == 0)
                return TzCommandError.Nothing;

            int intCOAFID = new TzDataRow(t5_ClientDT.Rows[0])[TzCOAFilter.ID].IntValue;
            dataRowFilter["coaFID"] = intCOAFID;
            dataRowFilter["coaViewFID"] = -1;
            dataRowFilter["accAreaFID"] = -1;
            dataRowFilter["dateFrom"] = dat_dateBegin;
            dataRowFilter["dateUntil"] = dat_dateEnd;
            if (t5_budget.Rows.Count > 0)
                dataRowFilter["budgetFID"] = t5_budget.Rows[0]["budgetID"];
            else
                dataRowFilter["budgetFID"] = -1;
            dataRowFilter["budgetDateFrom"] = dat_dateBegin;
            dataRowFilter["budgetDateUntil"] = dat_dateEnd;
            dataRowFilter["prevDateFrom"] = dat_dateBeginPrev;
            dataRowFilter["prevdateUntil"] = dat_dateEndPrev;
            // GetDataMember reads the first six of these flags. By default it therefore drops
            // empty, zero-balance account and invisible rows, keeps zero groups, counters and
            // results, and fills previous-year balances.
            dataRowFilter["inclEmptyItem"] = false;
            dataRowFilter["inclZeroAccount"] = false;
            dataRowFilter["inclZeroGroup"] = true;
            dataRowFilter["inclZeroCounterResult"] = true;
            dataRowFilter["inclInvisibleItem"] = false;
            dataRowFilter["useForPreviousYear"] = true;
            dataRowFilter["inclAccountCode"] = true;
            dataRowFilter["includeInactive"] = false;
            dataRowFilter["showAccPercentage"] = true;
            dataRowFilter["titleBefore1"] = true;
            dataRowFilter["titleBefore2"] = false;
            dataRowFilter["titleBefore3"] = false;
            dataRowFilter["titleBefore4"] = false;
            dataRowFilter["titleBefore5"] = false;
            dataRowFilter["titleAfter1"] = true;
            dataRowFilter["titleAfter2"] = true;
            dataRowFilter["titleAfter3"] = true;
            dataRowFilter["titleAfter4"] = true;
            dataRowFilter["titleAfter5"] = true;
            // Cost-center selection columns are int, with -1 for no cost center chosen;
            // previous-year selection columns are not added here.
            if (CostCenterFieldCount > 0)
                CheckForCostCenterField(m_reportFilter, typeof(int), -1, false);
            if (MaxBudgetMonthCount > 0)
            {
                m_reportFilter.Columns.Add("quarterBudget", typeof(bool));
                dataRowFilter["quarterBudget"] = false;
            }
            return TzCommandError.Ok;
        }

        /// <summary>
        /// Publishes the lookup tables a filter editor needs through AddOutReportFilterTable. These
        /// are the charts, views and account areas queried by the client ID, the budgets of the
        /// current fiscal year, a default-budget table extended with the fiscal year's
        /// defBudgetFID, the previous fiscal year as PreviousFY and, when there are cost-center
        /// slots, the cost-center list. It also writes the year names into FilterRow and adds
        /// inclAccountCode, includeInactive and quarterBudget when the incoming filter lacks them.
        /// For report types outside the listed set it turns useForPreviousYear off.
        /// </summary>
        internal override TzCommandError GetFilter(
            TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError t5_err = base.GetFilter(TZ_CI, dtFilter);
            if (t5_err != TzCommandError.Ok)
                return t5_err;

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.COA;
            dbm.SelFlt = dbm.SelFlt.All ^ TzCOAFilter.Client;
            dbm.Criteria.Add(TzCOAFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID);
            DataTable dtCOAList = null;
            t5_err = dbm.dbSelect(out dtCOAList);
            if (t5_err != TzCommandError.Ok)
                return t5_err;
            AddOutReportFilterTable(TZ_CI, dtCOAList);

            dbm.Table = TzTable.COAView;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzCOAViewFrnFilter.COA, TzSQLOperator.Equal, TZ_CI.ClientID);
            DataTable dtCOAViewList = null;
            t5_err = dbm.dbSelect(out dtCOAViewList);
            if (t5_err != TzCommandError.Ok)
                return t5_err;
            AddOutReportFilterTable(TZ_CI, dtCOAViewList);

            dbm.Table = TzTable.AccountArea;
            dbm.SelFlt = dbm.SelFlt.Empty
                | TzAccountAreaFilter.ID
                | TzAccountAreaFilter.Name
                | TzAccountAreaFilter.IsMainArea;
            dbm.Criteria.Add(TzAccountAreaFilter.COA, TzSQLOperator.Equal, TZ_CI.ClientID);
            DataTable dtAccAreaList = null;

            t5_err = dbm.dbSelect(out dtAccAreaList);
            if (t5_err != TzCommandError.Ok)
                return t5_err;
            AddOutReportFilterTable(TZ_CI, dtAccAreaList);

            //BudgetTable
            DataTable dtBudgetList = null;
            dbm.Table = TzTable.Budget;
            dbm.SelFlt = dbm.SelFlt.Empty | TzBudgetFilter.ID | TzBudgetFilter.Name
                | TzBudgetFilter.IsDefault;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzBudgetFrnFilter.FiscalYearFID;
            dbm.Criteria.Add(
                TzBudgetFilter.FiscalYearFID
                , TzSQLOperator.Equal, TZ_CI.FiscalYearID);

            t5_err = dbm.dbSelect(out dtBudgetList);
            if (t5_err != TzCommandError.Ok)
                return t5_err;
            AddOutReportFilterTable(TZ_CI, dtBudgetList);


            //Default budget fiscalYears String
            DataTable dtYearBudget = null;

            dbm.Table = TzTable.IsDefault;
            dbm.SelFlt = dbm.SelFlt.Empty | TzIsDefaultFilter.DefaultBudget;
            dbm.Criteria.Add(TzIsDefaultFilter.COAFID
                , TzSQLOperator.Equal, TZ_CI.ClientID);

            t5_err = dbm.dbSelect(out dtYearBudget);
            if (t5_err != TzCommandError.Ok)
                return t5_err;
            dtYearBudget.Columns.Add("defBudgetFID", typeof(int));
            dbm.Reset();
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.Name
                | TzFiscalYearFilter.DefBudgetFID;
            dbm.Criteria.Add(TzFiscalYearFilter.ID
                , TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            DataTable dtFiscalYear = null;
            t5_err = dbm.dbSelect(out dtFiscalYear);
            if (t5_err != TzCommandError.Ok)
                return t5_err;

            // Row 0 of both dtYearBudget and dtFiscalYear is read here, so each query must return
            // at least one row.
            dtYearBudget.Rows[0]["defBudgetFID"]
                = dtFiscalYear.Rows[0]["defBudgetFID"];
            AddOutReportFilterTable(TZ_CI, dtYearBudget);


            dtYearBudget = null;
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty
                | TzFiscalYearFilter.Name
                | TzFiscalYearFilter.PreviousFiscalYear
                | TzFiscalYearFilter.DefPreyearBudgetFID
                | TzFiscalYearFilter.DefBudgetFID;
            dbm.Criteria.Add(TzFiscalYearFilter.ID
                , TzSQLOperator.Equal, TZ_CI.PreviousFiscalYearID);
            t5_err = dbm.dbSelect(out dtYearBudget);
            if (t5_err != TzCommandError.Ok)
                return t5_err;

            // Renamed so that this second fiscal-year table is published under PreviousFY.
            dtYearBudget.TableName = "PreviousFY";
            AddOutReportFilterTable(TZ_CI, dtYearBudget);

            if (dtFiscalYear.Rows.Count > 0)
                FilterRow["fiscalYearName"] = dtFiscalYear.Rows[0]["name"];

            // The previous year's name is set only when the query found that year and TZ_CI
            // reports that a previous year exists.
            if (dtYearBudget.Rows.Count > 0 && TZ_CI.IsPrevFYExists)
                FilterRow["prevFiscalYearName"] = dtYearBudget.Rows[0]["name"];

            if (CostCenterFieldCount > 0)
            {
                DataTable l_costCenter = null;
                t5_err = TZ_CI.GetCostCenterTable(true, IsProjectCostCenters, true, false, ref l_costCenter);

                if (t5_err != TzCommandError.Ok)
                    return t5_err;

                AddOutReportFilterTable(TZ_CI, l_costCenter);
            }
            // A filter lacking these columns gets them here, with the same defaults CreateFilter
            // uses, so GetDataMember can read them.
            if (!m_reportFilter.Columns.Contains("inclAccountCode"))
            {
                m_reportFilter.Columns.Add("inclAccountCode", typeof(bool));
                m_reportFilter.Rows[0]["inclAccountCode"] = true;
            }
            if (!m_reportFilter.Columns.Contains("includeInactive"))
            {
                m_reportFilter.Columns.Add("includeInactive", typeof(bool));
                m_reportFilter.Rows[0]["includeInactive"] = false;
            }
            if (MaxBudgetMonthCount > 0 && !m_reportFilter.Columns.Contains("quarterBudget"))
            {
                m_reportFilter.Columns.Add("quarterBudget", typeof(bool));
                m_reportFilter.Rows[0]["quarterBudget"] = false;
            }

            // Only the listed report types may keep the previous-year comparison; for any other
            // type, useForPreviousYear is forced to false after the filter is loaded.
            if (Type != TzReportType.COABalance
                && Type != TzReportType.BS
                && Type != TzReportType.PandL
                && Type != TzReportType.BSOrig
                && Type != TzReportType.PandLOrig
                && Type != TzReportType.SimpleBS
                && Type != TzReportType.DynamicBalance
                && Type != TzReportType.PrCoBP
                && Type != TzReportType.BSN)
                m_reportFilter.Rows[0]["useForPreviousYear"] = false;
            
            return t5_err;
        }

        /// <summary>
        /// Searches linearly for a tree item's view state; an item with no state row counts as
        /// true.
        /// </summary>
        private static bool GetTreeItemState(DataTable dtItemState, int intItemID)
        {
            foreach (DataRow dr in dtItemState.Rows)
            {
                if ((int)dr["coaTreeViewFID"] == intItemID)
                {
                    return (bool)dr["state"];
                }
            }
            return true;
        }

        /// <summary>
        /// Computes a Counter item's totals from its counter details, the COATreeViewCounter rows
        /// for intCounterFID. Each detail names a tree item in dtCOATreeView. The item's balances,
        /// converted by the reporting sign rule, are added when the detail's state is true and
        /// subtracted when it is false. Its cost-center, budget and amount columns go into
        /// drCostCenter, a one-row scratch table that the caller adds to the counter row. Nested
        /// counters are computed by recursion; a Result item aborts with ResultCounterState, and an
        /// item that cannot be found aborts with Nothing.
        /// </summary>
        private TzCommandError CalculateCounterBalance(
            TzNetClient TZ_CI, 
            List<int> alUsedCounters,
            DataTable dtCOATreeView,
            int intCounterFID, 
            out decimal balance, out decimal prevBalance, 
            out decimal debitAmount, out decimal creditAmount,
            out decimal balanceCF, out DataRow drCostCenter)
        {
            // drCostCenter is added to its table before the schema helpers run, so
            // CheckForCostCenterField writes 0 into its cost-center columns. AddCostCenterValues
            // needs this, because it has no DBNull handling.
            DataTable dtBudget = new DataTable();
            drCostCenter = dtBudget.NewRow();
            dtBudget.Rows.Add(drCostCenter);
            CheckForCostCenterField(dtBudget, typeof (decimal), 0);
            CreateBudgetSchema(dtBudget);
            CreateAmountSchema(dtBudget);
            balance = 0;
            prevBalance = 0;
            debitAmount = 0;
            creditAmount = 0;
            balanceCF = 0;
            TzCommandError t5_err = TzCommandError.NotDefined;

            TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.COATreeViewCounter);
            dbm.SelFlt |= TzFilter.EmptyFilter | TzCounterDetailFilter.CounterLevel
                | TzCounterDetailFilter.State;
            dbm.Criteria.Add(TzCounterDetailFilter.COATreeViewFID
                , TzSQLOperator.Equal, intCounterFID);

            DataTable dtCounterDetails = null;
            t5_err = dbm.dbSelect(out dtCounterDetails);
            if (t5_err != TzCommandError.Ok)
                return t5_err;

            // Top-level calls pass null. alUsedCounters holds the counters on the current
            // recursion path, not every counter visited.
            if (alUsedCounters == null) 
                alUsedCounters = new List<int>();

            // A counter already on the path means a cycle. If A lists B and B lists A, A's call
            // passes [A] to B, B passes [A, B] back to A, and A finds itself here. The counter's
            // tree row is logged as CounterTreeLoop to TZ_CI's output before the error is
            // returned.
            if (alUsedCounters.Contains(intCounterFID))
            {
                dbm.Table = TzTable.COATreeView;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzCOATreeViewFilter.ID
                    , TzSQLOperator.Equal, intCounterFID);
                TzDataTable dtTempResult = null;
                if ((t5_err = dbm.dbSelect(out dtTempResult)) != TzCommandError.Ok)
                    return t5_err;

                if (dtTempResult.Rows.Count > 0)
                {
                    TzErrorProtocol t5_logList = new TzErrorProtocol(TzTable.COATreeView);
                    t5_logList.Add(new TzErrorItem(TzCommandError.CounterTreeLoop
                        , dtTempResult.Rows[0]));
                    TZ_CI.AddOutTable(t5_logList.ToDataTable(), null, true);
                }
                return TzCommandError.CounterTreeLoop;
            }
            // htRows stops a non-counter item from being read twice, and htSelf stops any item
            // from being added to the totals twice, so a detail list that names the same item two
            // times counts it once.
            Hashtable htRows = new Hashtable();
            Hashtable htSelf = new Hashtable();
            foreach (DataRow drCounterDetail in dtCounterDetails.Rows)
            {
                int intRow = SQLTransaction.FindRowByFieldNameAndValue(
                    dtCOATreeView, "coaTreeViewID", 
                    (int)drCounterDetail["coaTreeViewFID"]);
                if (intRow == -1)
                    return TzCommandError.Nothing;

                DataRow drItem = dtCOATreeView.Rows[intRow];

                DataTable dtTempBudget = new DataTable();
                DataRow drTempBudget = dtTempBudget.NewRow();
                dtTempBudget.Rows.Add(drTempBudget);
                CheckForCostCenterField(dtTempBudget, typeof (decimal), 0);
                CreateBudgetSchema(dtTempBudget);
                CreateAmountSchema(dtTempBudget);

                decimal currentBalance, currentPrevBalance, currentDebitAmount, currentCreditAmount, currentBalanceCF;

                // The item's type byte chooses the source: Counter items recurse, Result items are
                // refused, and other types are read from their own row.
                switch ((TzTreeItemType)(byte)drItem["type"])
                {
                    case TzTreeItemType.Counter:
                        {
                            DataRow drCostCenterTemp;

                            // A counter that lists itself is caught here directly, before any
                            // recursion.
                            if ((int)drCounterDetail["coaTreeViewFID"] == intCounterFID)
                            {
                                dbm.Table = TzTable.COATreeView;
                                dbm.SelFlt = dbm.SelFlt.All;
                                dbm.Criteria.Add(TzCOATreeViewFilter.ID
                                    , TzSQLOperator.Equal, intCounterFID);
                                TzDataTable dtTempResult = null;
                                if ((t5_err = dbm.dbSelect(out dtTempResult)) != TzCommandError.Ok)
                                    return t5_err;

                                if (dtTempResult.Rows.Count > 0)
                                {
                                    TzErrorProtocol t5_logList = new TzErrorProtocol(TzTable.COATreeView);
                                    t5_logList.Add(new TzErrorItem(TzCommandError.CounterTreeLoop
                                        , dtTempResult.Rows[0]));
                                    TZ_CI.AddOutTable(t5_logList.ToDataTable(), null, true);
                                }
                                return TzCommandError.CounterTreeLoop;
                            }

                            // Each branch of the recursion gets its own copy of the path, so two
                            // sibling counters that both list the same nested counter are not
                            // taken for a loop.
                            List<int> alNewUsedCounters = new List<int>(alUsedCounters);
                            alNewUsedCounters.Add(intCounterFID);
                            if ((t5_err = CalculateCounterBalance(TZ_CI, alNewUsedCounters, dtCOATreeView,
                                (int)drItem["coaTreeViewID"], out currentBalance,
                                out currentPrevBalance, out currentDebitAmount,
                                out currentCreditAmount, out currentBalanceCF, out drCostCenterTemp)) != TzCommandError.Ok)
                                return t5_err;

                            // The nested counter's scratch row already carries its signed values,
                            // so it is added without further conversion.
                            AddCostCenterValues(drTempBudget, drCostCenterTemp);
                            AddBudgetValues(drTempBudget, drCostCenterTemp, true);
                            AddAmountValues(drTempBudget, drCostCenterTemp, true);
                        }
                        break;
                    case TzTreeItemType.Result:
                        return TzCommandError.ResultCounterState;
                    default:
                        if (htRows.ContainsKey(drItem["coaTreeViewID"]))
                            continue;

                        // For non-counter items the balances are taken from the row and then
                        // converted by the row's isCredit, so a credit item with balance 200
                        // contributes -200. Debit and credit amounts are taken as stored.
                        currentBalance = (decimal)drItem["balance"];
                        currentPrevBalance = (decimal)drItem["prevBalance"];
                        currentDebitAmount = (decimal)drItem["debitAmount"];
                        currentCreditAmount = (decimal)drItem["creditAmount"];
                        currentBalanceCF = (decimal)drItem["balanceCF"];
                        // The item's amount fields are copied into a detached row and
                        // sign-converted there, so the amount values on the tree row stay
                        // unchanged.
                        DataTable dtTempAmount = new DataTable();
                        CreateAmountSchema(dtTempAmount);
                        DataRow drTempAmount = dtTempAmount.NewRow();
                        AddAmountValues(drTempAmount, drItem, true);

                        htRows.Add(drItem["coaTreeViewID"], drItem);
                        currentBalance = GetSignInReportingAmount(
                            currentBalance,
                            (bool)drItem["isCredit"]);
                        currentBalanceCF = GetSignInReportingAmount(
                            currentBalanceCF,
                            (bool)drItem["isCredit"]);
                        currentPrevBalance = GetSignInReportingAmount(
                            currentPrevBalance,
                            (bool)drItem["isCredit"]);

                        SetSignInReportingAmounts(drTempAmount, (bool)drItem["isCredit"]);

                        // Cost centers are added under the item's sign rule. The budget is added
                        // raw, and the scratch row's budget is then sign-converted by the item's
                        // isCredit; because the scratch row is new for each detail, this touches
                        // only this item's budget.
                        AddCounterCostCenterValues(drTempBudget, drItem);
                        AddBudgetValues(drTempBudget, drItem, true);
                        AddAmountValues(drTempBudget, drTempAmount, true);
                        ApplyBudgetSignInReporting(drTempBudget, (bool)drItem["isCredit"]);
                        break;
                }
                if (htSelf.ContainsKey(drItem["coaTreeViewID"]))
                    continue;

                htSelf.Add(drItem["coaTreeViewID"], drItem);
                // A detail state of false subtracts the item, so state false with a balance of 300
                // lowers the counter by 300. Debit and credit amounts follow the same
                // add-or-subtract rule.
                if ((bool)drCounterDetail["state"])
                {
                    balance += currentBalance;
                    prevBalance += currentPrevBalance;
                    debitAmount += currentDebitAmount;
                    creditAmount += currentCreditAmount;
                    balanceCF += currentBalanceCF;
                }
                else
                {
                    balance -= currentBalance;
                    prevBalance -= currentPrevBalance;
                    debitAmount -= currentDebitAmount;
                    creditAmount -= currentCreditAmount;
                    balanceCF -= currentBalanceCF;
                }
                // Cost centers use isOpposite = !state, while budget and amounts use addValue =
                // state; both forms subtract when the state is false.
                AddCostCenterValues(drCostCenter, drTempBudget,
                    !(bool)drCounterDetail["state"]);
                AddBudgetValues(drCostCenter, drTempBudget,
                    (bool)drCounterDetail["state"]);
                AddAmountValues(drCostCenter, drTempBudget,
                    (bool)drCounterDetail["state"]);
            }
            return TzCommandError.Ok;
        }

        /// <summary>
        /// Sums the rows of a group into it. It expects the group's opening row to be followed,
        /// after its members, by a closing row with the same coaTreeViewID. Each row in between is
        /// added into the opening row; for a nested group, its closing row, which holds that
        /// group's sum, is added instead. On reaching its own closing row, the opening totals are
        /// added there and drCurrentRow moves to it, which tells the caller where to resume. Only
        /// budget, AmountFields and, with calcCostCenter, cost-center columns are summed.
        /// </summary>
        private void CalculateGroupCostCenterBalanceWithBudget(
            bool calcCostCenter, 
            DataTable dtCoaTreeView, ref DataRow drCurrentRow)
        {
            int intCurrentRow = dtCoaTreeView.Rows.IndexOf(drCurrentRow);

            for (int i = intCurrentRow + 1; i < dtCoaTreeView.Rows.Count; i++)
            {
                DataRow drTempRow = dtCoaTreeView.Rows[i];

                if ((int)drTempRow["coaTreeViewID"] == (int)drCurrentRow["coaTreeViewID"])
                {
                    AddBudgetValues(drTempRow, drCurrentRow, true); 
                    AddAmountValues(drTempRow, drCurrentRow, true);
                    if (calcCostCenter)
                        AddCostCenterValues(drTempRow, drCurrentRow);
                    drCurrentRow = dtCoaTreeView.Rows[i];
                    return;
                }
                // After a nested group returns, i jumps to that group's closing row. Its members
                // are then not added a second time, and the closing row's sum is added below.
                if ((byte)drTempRow["type"] == (byte)TzTreeItemType.Group)
                {
                    CalculateGroupCostCenterBalanceWithBudget(
                        calcCostCenter,
                        dtCoaTreeView, ref drTempRow);
                    i = dtCoaTreeView.Rows.IndexOf(drTempRow);
                }
                AddBudgetValues(drCurrentRow, drTempRow, true);
                if ((int)drCurrentRow["accountType"] != -1)
                {
                    AddAmountValues(drCurrentRow, drTempRow, true);
                    if (calcCostCenter)
                        AddCostCenterValues(drCurrentRow, drTempRow);
                }
                else
                {
                    AddAmountValues(drCurrentRow, drTempRow, true);
                    if (calcCostCenter)
                        AddCostCenterValues(drCurrentRow, drTempRow);
                }
            }
        }

        /// <summary>
        /// Builds one row per account in accountList holding each cost-center slot's posting total,
        /// and keeps it in htResultHash under the account ID. A slot's total sums the postings
        /// whose cost center appears in the list TZ_CI.GetCostCenterGroupItems returns for the
        /// slot's selected ID, with debits positive and credits negative. With isPrev, the totals
        /// go into the prevCostCenter columns. Rows already in the hash are reused, so
        /// GetDataMember's balance, budget and previous-year calls all fill one row per account.
        /// </summary>
        private TzCommandError GetCostCenterBalance(
            TzNetClient TZ_CI, TzDBManager dbm,
            TzDBDataViewManager dvm, IList accountList, int fiscalYearFID,
            DateTime dateFrom, DateTime dateUntil, bool isPrev, 
            ref Hashtable htResultHash)
        {
            TzCommandError res = TzCommandError.Ok;
            if (htResultHash == null)
                htResultHash = new Hashtable();

            List<int> respectedCostCenterFID = new List<int>();

            for (int i = 1; i < CostCenterFieldCount + 1; i++)
                if ((int)m_reportFilter.Rows[0][GetCostCenterFieldName(i)] != -1)
                    respectedCostCenterFID.Add((int)m_reportFilter.Rows[0][GetCostCenterFieldName(i)]);

            Dictionary<int, List<int>> groupsFIDs;
            if ((res = TZ_CI.GetCostCenterGroupItems(respectedCostCenterFID,
                out groupsFIDs)) != TzCommandError.Ok)
                return res;

            // With no accounts, no selected slot or a fiscal year of -1, nothing is queried.
            // Accounts missing from the hash get a row of zeros, so later lookups still find a row
            // for them.
            if (accountList.Count == 0 || respectedCostCenterFID.Count == 0
                || fiscalYearFID == -1)
            {
                foreach (int accountFID in accountList)
                {
                    if (!htResultHash.ContainsKey(accountFID))
                    {
                        DataTable dtTemp = new DataTable();
                        dtTemp.Columns.Add("accountFID", typeof(int));
                        DataRow drTemp = dtTemp.NewRow();
                        dtTemp.Rows.Add(drTemp);
                        CheckForCostCenterField(dtTemp, typeof (decimal), 0);
                        drTemp["accountFID"] = accountFID;
                        htResultHash.Add(accountFID, drTemp);
                    }
                }

                return TzCommandError.Ok;
            }
            // The query covers the union of all selected slots' cost-center lists, with each ID
            // listed once.
            List<int> costCenterFIDs = new List<int>();
            foreach (List<int> respGr in groupsFIDs.Values)
                foreach (int costCenterFID in respGr)
                    if (!costCenterFIDs.Contains(costCenterFID))
                        costCenterFIDs.Add(costCenterFID);

            DataTable postings = null;
            dbm.Table = TzTable.Posting;
            dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.Amount
                | TzPostingFilter.IsDebit | TzPostingFilter.AccountFID | TzPostingFilter.CostCenterFID;
            if (!IsProjectCostCenters)
                dbm.Criteria.Add(TzPostingFrnFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearFID);

            if (!IsProjectWhole)
            {
                dbm.Criteria.Add(TzPostingFrnFilter.Date, TzSQLOperator.GreaterEqual, dateFrom);
                dbm.Criteria.Add(TzPostingFrnFilter.Date, TzSQLOperator.LessEqual, dateUntil);
            }

            dbm.Criteria.Add(TzPostingFilter.AccountFID, TzSQLOperator.ContainedIn, accountList);
            dbm.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.ContainedIn, costCenterFIDs);
            // Only postings without splits are read; dvm, when given, adds its own criteria.
            dbm.Criteria.Add(TzPostingFrnFilter.HasSplits, TzSQLOperator.Equal, false);
            if (dvm != null)
                if ((res = dvm.FillDBManagerCriteria(dbm)) != TzCommandError.Ok)
                    return res;

            if ((res = dbm.dbSelect(out postings)) != TzCommandError.Ok)
                return res;

            // New result rows share one table whose cost-center columns exist before any row is
            // added. These rows therefore start at the column default 0, including previous-year
            // and budget slots that this call does not write.
            DataTable dtTemp2 = new DataTable();
            dtTemp2.Columns.Add("accountFID", typeof(int));
            CheckForCostCenterField(dtTemp2, typeof (decimal), 0);
            foreach (int accountFID in accountList)
            {
                Hashtable htCostCenter = new Hashtable();
                foreach (DataRow drPosting in postings.Select("accountFID = " + accountFID))
                {
                    int costCenterFID = (int)drPosting["costCenterFID"];
                    // Example: slot 1 selects cost center 10, whose list is {10, 11}. Postings on
                    // account 200 of debit 100 at 10, credit 30 at 11 and debit 5 at 12 give slot
                    // 1 a total of 70; cost center 12 counts only for slots whose list holds it.
                    decimal amount = (bool)drPosting["isDebit"] ? 
                        (decimal)drPosting["amount"]
                        : -(decimal)drPosting["amount"];
                    if (!htCostCenter.Contains(costCenterFID))
                    {
                        htCostCenter.Add(costCenterFID, (decimal)0);
                    }
                    htCostCenter[costCenterFID] = (decimal)htCostCenter[costCenterFID] + amount;
                }

                DataRow drRes = null;
                if (htResultHash.ContainsKey(accountFID))
                    drRes = (DataRow)htResultHash[accountFID];
                else
                {
                    drRes = dtTemp2.NewRow();
                    dtTemp2.Rows.Add(drRes);
                    drRes["accountFID"] = accountFID;
                    htResultHash.Add(accountFID, drRes);
                }
                for (int i = 1; i < CostCenterFieldCount + 1; i++)
                {
                    string respectedFiledName = GetCostCenterFieldName(i);
                    string destinationFieldName = GetCostCenterFieldName(i, isPrev);
                    int costCenterFilterFID = (int)m_reportFilter
                        .Rows[0][respectedFiledName];
                    decimal result = default(decimal);
                    if (costCenterFilterFID != -1)
                    {
                        // The dictionary is indexed by the selected ID directly, so
                        // GetCostCenterGroupItems must return a list for each ID it was given. A
                        // slot holding -1 gets 0.
                        foreach (int costCenterFID in groupsFIDs[costCenterFilterFID])
                        {
                            if (htCostCenter.Contains(costCenterFID))
                                result += (decimal)htCostCenter[costCenterFID];
                        }
                    }
                    drRes[destinationFieldName] = result;
                }
            }

            return TzCommandError.Ok;
        }

        /// <summary>
        /// Follows the same flow as GetCostCenterBalance, but for budget periods of budgetFID dated
        /// within the range, inclusive. Amounts on the credit side are sign-converted, summed per
        /// selected slot's cost-center list, and written into the costCenterBudget columns of the
        /// rows in htResultHash.
        /// </summary>
        private TzCommandError GetCostCenterBudget(TzNetClient TZ_CI,
            TzDBManager dbm, IList accountList, int budgetFID, DateTime dateFrom,
            DateTime dateUntil, ref Hashtable htResultHash)
        {
            TzCommandError res = TzCommandError.Ok;
            if (htResultHash == null)
                htResultHash = new Hashtable();

            List<int> respectedCostCenterFID = new List<int>();

            for (int i = 1; i < CostCenterFieldCount + 1; i++)
                if ((int)m_reportFilter.Rows[0][GetCostCenterFieldName(i)] != -1)
                    respectedCostCenterFID.Add((int)m_reportFilter.Rows[0][GetCostCenterFieldName(i)]);

            Dictionary<int, List<int>> groupsFIDs;
            if ((res = TZ_CI.GetCostCenterGroupItems(respectedCostCenterFID,
                out groupsFIDs)) != TzCommandError.Ok)
                return res;


            // budgetFID -1, which GetDataMember passes while ResetBudget is true, takes this path,
            // so the budget slots keep their zero default.
            if (accountList.Count == 0 || respectedCostCenterFID.Count == 0
                || budgetFID == -1)
            {
                foreach (int accountFID in accountList)
                {
                    if (!htResultHash.ContainsKey(accountFID))
                    {
                        DataTable dtTemp = new DataTable();
                        dtTemp.Columns.Add("accountFID", typeof(int));
                        DataRow drTemp = dtTemp.NewRow();
                        dtTemp.Rows.Add(drTemp);
                        CheckForCostCenterField(dtTemp, typeof (decimal), 0);
                        drTemp["accountFID"] = accountFID;
                        htResultHash.Add(accountFID, drTemp);
                    }
                }

                return TzCommandError.Ok;
            }

            List<int> costCenterFIDs = new List<int>();
            foreach (List<int> respGr in groupsFIDs.Values)
                foreach (int costCenterFID in respGr)
                    if (!costCenterFIDs.Contains(costCenterFID))
                        costCenterFIDs.Add(costCenterFID);


            DataTable amountsData = null;
            dbm.Table = TzTable.BudgetPeriod;
            dbm.SelFlt = dbm.SelFlt.Empty | 
                TzBudgetPeriodFilter.Amount |
                TzBudgetPeriodFilter.PeriodDate |
                TzBudgetPeriodFilter.AccountFID |
                TzBudgetPeriodFilter.CostCenterFID;

            dbm.FrnFlt = dbm.FrnFlt.Empty |
                TzBudgetPeriodFrnFilter.IsCredit |
                TzBudgetPeriodFrnFilter.Budget;

            dbm.Criteria.Add(TzBudgetPeriodFilter.BudgetFID, TzSQLOperator.Equal, budgetFID);
            dbm.Criteria.Add(TzBudgetPeriodFilter.PeriodDate, TzSQLOperator.GreaterEqual, dateFrom);
            dbm.Criteria.Add(TzBudgetPeriodFilter.PeriodDate, TzSQLOperator.LessEqual, dateUntil);
            dbm.Criteria.Add(TzBudgetPeriodFilter.AccountFID, TzSQLOperator.ContainedIn, accountList);
            dbm.Criteria.Add(TzBudgetPeriodFilter.CostCenterFID, TzSQLOperator.ContainedIn, costCenterFIDs);

            if ((res = dbm.dbSelect(out amountsData)) != TzCommandError.Ok)
                return res;

            // Rows created here carry only accountFID and the budget slots. GetDataMember calls
            // GetCostCenterBalance first with the same accounts, so the hash already holds a full
            // row for each of them.
            DataTable dtTemp2 = new DataTable();
            dtTemp2.Columns.Add("accountFID", typeof(int));
            CheckForCostCenterBudgetField(dtTemp2, typeof (decimal), 0);
            foreach (int accountFID in accountList)
            {
                Hashtable htCostCenter = new Hashtable();
                foreach (DataRow drBudget in amountsData.Select("accountFID = " + accountFID))
                {
                    int costCenterFID = (int)drBudget["costCenterFID"];
                    decimal amount = (decimal)drBudget["amount"];
                    // Budget amounts on the credit side are negated, so 60 becomes -60 and -60
                    // becomes 60; debit-side amounts are unchanged.
                    if ((bool)drBudget["isCredit"])
                    {
                        if (amount > 0)
                            amount = -Math.Abs(amount);
                        else
                            amount = Math.Abs(amount);
                    }
                    if (!htCostCenter.Contains(costCenterFID))
                    {
                        htCostCenter.Add(costCenterFID, (decimal)0);
                    }
                    htCostCenter[costCenterFID] = (decimal)htCostCenter[costCenterFID] + amount;
                }

                DataRow drRes = null;
                if (htResultHash.ContainsKey(accountFID))
                    drRes = (DataRow)htResultHash[accountFID];
                else
                {
                    drRes = dtTemp2.NewRow();
                    dtTemp2.Rows.Add(drRes);
                    drRes["accountFID"] = accountFID;
                    htResultHash.Add(accountFID, drRes);
                }
                for (int i = 1; i < CostCenterFieldCount + 1; i++)
                {
                    string destinationFieldName = GetCostCenterBudgetFieldName(i);
                    int costCenterFilterFID = (int)m_reportFilter
                        .Rows[0][GetCostCenterFieldName(i)];
                    decimal result = default(decimal);
                    if (costCenterFilterFID != -1)
                    {
                        foreach (int costCenterFID in groupsFIDs[costCenterFilterFID])
                        {
                            if (htCostCenter.Contains(costCenterFID))
                                result += (decimal)htCostCenter[costCenterFID];
                        }
                    }
                    drRes[destinationFieldName] = result;
                }
            }

            return TzCommandError.Ok;
        }

        /// <summary>
        /// Adds code, name and comment caption columns for each cost-center slot to the filter, and
        /// fills them from the CostCenter table for the selected IDs. A slot holding -1, or an ID
        /// that is not found, gets empty strings. The columns are added without a Contains check,
        /// so this runs once per filter.
        /// </summary>
        private TzCommandError SetCostCenterFilter(TzDBManager dbm)
        {
            TzCommandError res = TzCommandError.Ok;

            ArrayList costCentersFID = new ArrayList();

            for (int i = 1; i < CostCenterFieldCount + 1; i++)
                if ((int)m_reportFilter.Rows[0][GetCostCenterFieldName(i)] != -1)
                    costCentersFID.Add(m_reportFilter.Rows[0][GetCostCenterFieldName(i)]);

            DataTable dtCostCenter = null;
            if (costCentersFID.Count > 0)
            {
                dbm.Table = TzTable.CostCenter;
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzCostCenterFilter.Name
                    | TzCostCenterFilter.Code
                    | TzCostCenterFilter.Comment
                    | TzCostCenterFilter.ID;
                dbm.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.ContainedIn,
                    costCentersFID);
                if ((res = dbm.dbSelect(out dtCostCenter)) != TzCommandError.Ok)
                    return res;
            }
            for (int i = 1; i < CostCenterFieldCount + 1; i++)
            {
                string fieldName = GetCostCenterFieldName(i);
                int costCenterFID = (int)m_reportFilter.Rows[0][GetCostCenterFieldName(i)];

                m_reportFilter.Columns.Add(fieldName + "_code", typeof(string));
                m_reportFilter.Columns.Add(fieldName + "_name", typeof(string));
                m_reportFilter.Columns.Add(fieldName + "_comment", typeof(string));
                DataRow[] drCostCenter = null;
                if (dtCostCenter != null)
                    drCostCenter = dtCostCenter.Select("costcenterID = " + costCenterFID);

                if (drCostCenter != null && drCostCenter.Length != 0)
                {
                    m_reportFilter.Rows[0][fieldName + "_code"] = drCostCenter[0]["code"];
                    m_reportFilter.Rows[0][fieldName + "_name"] = drCostCenter[0]["name"];
                    m_reportFilter.Rows[0][fieldName + "_comment"] = drCostCenter[0]["comment"];
                }
                else
                {
                    m_reportFilter.Rows[0][fieldName + "_code"] = string.Empty;
                    m_reportFilter.Rows[0][fieldName + "_name"] = string.Empty;
                    m_reportFilter.Rows[0][fieldName + "_comment"] = string.Empty;
                }
            }

            return TzCommandError.Ok;
        }
        /// <summary>
        /// The reporting sign rule used throughout this class: an amount on the credit side is
        /// negated, and an amount on the debit side is returned as it is. Traced: credit 120 gives
        /// -120, credit -15 gives 15, debit -15 gives -15, and zero stays zero either way.
        /// </summary>
        private decimal GetSignInReportingAmount(decimal amount, bool isCredit)
        {
            if (isCredit)
            {
                if (amount > 0)
                    return -Math.Abs(amount);
                else
                    return Math.Abs(amount);
            }
            else
            {
                if (amount < 0)
                    return -Math.Abs(amount);
                else
                    return Math.Abs(amount);
            }
        }

        /// <summary>
        /// True by default, which makes GetDataMember replace the filter's budgetFID with -1 before
        /// any query. Budget periods are then requested for budget -1, GetCostCenterBudget takes
        /// its empty path, and the budget checks in the emptiness and zero tests are switched off.
        /// </summary>
        protected virtual bool ResetBudget
        {
            get { return true; }
        }
        
        /// <summary>
        /// Builds m_dataMember from m_reportFilter, reading the columns CreateFilter adds. For each
        /// account area it loads the tree items in their stored order and adds working columns.
        /// With WithAmounts, it fills the rows in passes: account rows from balance, posting,
        /// budget and cost-center queries, then copy and mirror rows from their accounts, then
        /// result rows from the area totals. It then sorts the tree, sums groups, computes
        /// counters, copies rows that pass the visibility test into the collected table and, when
        /// inclZeroGroup is off, removes zero groups. After the area loop come the reporting signs,
        /// merged labels and comparison percentages.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError C5tmp_err = TzCommandError.NotDefined;
            DataTable show_empty_ACC_napl = null; 
            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            int intCOAFID = (int)m_reportFilter.Rows[0]["coaFID"];
            int intAccAreaFID = (int)m_reportFilter.Rows[0]["accAreaFID"];
            int intCOAViewFID = (int)m_reportFilter.Rows[0]["coaViewFID"];
            int intBudgetFID = (int)m_reportFilter.Rows[0]["budgetFID"];
            bool boolInclEmptyItem = (bool)m_reportFilter.Rows[0]["inclEmptyItem"];
            bool boolInclZeroAccount = (bool)m_reportFilter.Rows[0]["inclZeroAccount"];
            bool boolInclZeroGroup = (bool)m_reportFilter.Rows[0]["inclZeroGroup"];
            bool boolInclZeroCounterResult = (bool)m_reportFilter.Rows[0]["inclZeroCounterResult"];
            bool boolInclInvisibleItem = (bool)m_reportFilter.Rows[0]["inclInvisibleItem"];
            bool boolUseForPreviousYear = (bool)m_reportFilter.Rows[0]["useForPreviousYear"];
            if (ResetBudget)
                intBudgetFID = -1;

            DateTime dat_dateBegin = (DateTime)m_reportFilter.Rows[0]["dateFrom"];
            DateTime dat_dateEnd = (DateTime)m_reportFilter.Rows[0]["dateUntil"];

            DateTime prevDateFrom = (DateTime)m_reportFilter.Rows[0]["prevDateFrom"];
            DateTime prevDateUntil = (DateTime)m_reportFilter.Rows[0]["prevDateUntil"];
            // For the first fiscal year, or when the previous year is switched off, both
            // previous-year dates become DateTime.MinValue. That range is what the previous-year
            // balance and cost-center queries receive.
            if (TZ_CI.IsFirstFiscalYear || !boolUseForPreviousYear)
            {
                prevDateFrom = DateTime.MinValue;
                prevDateUntil = DateTime.MinValue;
            }

            DateTime dateBudgetFrom = (DateTime)m_reportFilter.Rows[0]["budgetDateFrom"];
            DateTime dateBudgetUntil = (DateTime)m_reportFilter.Rows[0]["budgetDateUntil"];
            // The budget window is clamped into the report period, so a budget window wider than
            // the period is cut back to dateFrom through dateUntil.
            if (dateBudgetFrom < dat_dateBegin)
                dateBudgetFrom = dat_dateBegin;
            if (dateBudgetUntil > dat_dateEnd)
                dateBudgetUntil = dat_dateEnd;

            // Holds all budget periods of the budget, ordered by account and date;
            // FillBudgetFields later selects from it per account.
            DataTable dtBudget = null;

            dbm.Table = TzTable.BudgetPeriod;
            dbm.SelFlt = dbm.SelFlt.Empty
                | TzBudgetPeriodFilter.PeriodDate
                | TzBudgetPeriodFilter.AccountFID
                | TzBudgetPeriodFilter.Amount
                | TzBudgetPeriodFilter.CostCenterFID;

            dbm.Criteria.Add(TzBudgetPeriodFilter.BudgetFID
                , TzSQLOperator.Equal, intBudgetFID);
            dbm.Order.Add(TzBudgetPeriodFilter.AccountFID);
            dbm.Order.Add(TzBudgetPeriodFilter.PeriodDate);

            if ((C5tmp_err = dbm.dbSelect(out dtBudget)) != TzCommandError.Ok)
                return C5tmp_err;

            // Only the first row's defCurrencyFID is used, as the default currencyFID of the tree
            // rows.
            dbm.Table = TzTable.IsDefault;
            dbm.SelFlt = dbm.SelFlt.Empty
                | TzIsDefaultFilter.IsDefault;
            dbm.FrnFlt = dbm.FrnFlt.Empty
                | TzIsDefaultFrnFilter.IsDefaultFlag;
            dbm.Criteria.Add(TzIsDefaultFilter.COAFID
                , TzSQLOperator.Equal, TZ_CI.ClientID);
            TzDataTable t5_fiscalYear;
            if ((C5tmp_err = dbm.dbSelect(out t5_fiscalYear)) != TzCommandError.Ok)
                return C5tmp_err;
            DataTable dtAccAreaList = null;
            dbm.Table = TzTable.AccountArea;
            dbm.SelFlt = dbm.SelFlt.Empty
                | TzAccountAreaFilter.ID
                | TzAccountAreaFilter.Name
                | TzAccountAreaFilter.IsMainArea;
            // An accAreaFID of -1 loads the areas whose COA equals the client ID; otherwise only
            // the chosen area is loaded.
            if (intAccAreaFID == -1)
                dbm.Criteria.Add(TzAccountAreaFilter.COA, 
                    TzSQLOperator.Equal, TZ_CI.ClientID);
            else
                dbm.Criteria.Add(TzAccountAreaFilter.ID, 
                    TzSQLOperator.Equal, intAccAreaFID);

            C5tmp_err = dbm.dbSelect(out dtAccAreaList);
            if (C5tmp_err != TzCommandError.Ok)
                return C5tmp_err;
            // When no area is found, one row with accAreaID -1 is added, so the loop below still
            // runs once.
            if (dtAccAreaList.Rows.Count == 0)
            {
                dtAccAreaList.Rows.Add(dtAccAreaList.NewRow());
                dtAccAreaList.Rows[0]["accAreaID"] = -1;
            }
            TzDataTable t5_dtFiscalYear2;
            if (TZ_CI.FiscalYearID != TZ_CI.PreviousFiscalYearID)
            {
                t5_dtFiscalYear2 = null;
                dbm.Table = TzTable.FiscalYear;
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzFiscalYearFilter.ID
                    | TzFiscalYearFilter.IsDefault;
                dbm.Criteria.Add(TzFiscalYearFilter.ID,
                    TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                if (TZ_CI.PreviousFiscalYearID
                    != TZ_CI.PrePreviousFiscalYearID)
                {
                    dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                    dbm.Criteria.Add(TzFiscalYearFilter.ID,
                        TzSQLOperator.Equal
                        , TZ_CI.PreviousFiscalYearID);
                }
                if ((C5tmp_err = dbm.dbSelect(
                    out t5_dtFiscalYear2)) != TzCommandError.Ok)
                    return C5tmp_err;
            }
            Hashtable htAccountList;
            
            // m_dataMember is reloaded for each area, while the rows kept from earlier areas live
            // in show_empty_ACC_napl.
            foreach (DataRow dr in dtAccAreaList.Rows)
            {
                intAccAreaFID = (int)dr["accAreaID"];
                m_dataMember = null;

                DataTable dtTreeViewState = null;
                dbm.Table = TzTable.COATreeView;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.Empty
                    | TzCOATreeViewFrnFilter.Account
                    | TzCOATreeViewFrnFilter.COAView
                    | TzCOATreeViewFrnFilter.AccArea
                    | TzCOATreeViewFrnFilter.IsInvisibleWhele;

                dbm.Criteria.Add(TzCOATreeViewFilter.COA
                    , TzSQLOperator.Equal, intCOAFID);
                dbm.Criteria.Add(TzCOATreeViewFilter.AccountArea
                    , TzSQLOperator.Equal, intAccAreaFID);
                dbm.Order.Add(TzCOATreeViewFilter.Order, System.Windows.Forms.SortOrder.Ascending);
               
                if ((C5tmp_err = dbm.dbSelect(out m_dataMember)) != TzCommandError.Ok)
                    return C5tmp_err;

                // Working columns added to the loaded tree rows. The defaults set below make a row
                // report zero amounts, no group names and an unknown type name until it is filled.
                m_dataMember.Columns.Add("level", typeof(int));
                m_dataMember.Columns.Add("state", typeof(bool));
                m_dataMember.Columns.Add("balance", typeof(decimal));
                m_dataMember.Columns.Add("prevBalance", typeof(decimal));
                m_dataMember.Columns.Add("balanceFC", typeof(decimal));
                m_dataMember.Columns.Add("prevBalanceFC", typeof(decimal));
                m_dataMember.Columns.Add("balanceCFFC", typeof(decimal));
                m_dataMember.Columns.Add("compareBalance", typeof(decimal));
                m_dataMember.Columns.Add("comparePrevBalance", typeof(decimal));
                m_dataMember.Columns.Add("compareBudget", typeof(decimal));
                m_dataMember.Columns.Add("balanceCF", typeof(decimal));
                m_dataMember.Columns.Add("debitAmount", typeof(decimal));
                m_dataMember.Columns.Add("creditAmount", typeof(decimal));
                m_dataMember.Columns.Add("accountType", typeof(int));
                m_dataMember.Columns.Add("accAreaName", typeof(string));
                m_dataMember.Columns.Add("isEmpty", typeof(bool));
                m_dataMember.Columns.Add("doubledGroup", typeof(bool));
                m_dataMember.Columns.Add("currencyCode", typeof(string));
                m_dataMember.Columns.Add("currencyFID", typeof(int));
                m_dataMember.Columns.Add("isInvisibleByFlag", typeof(bool));
                m_dataMember.Columns.Add("isInvisible_tmp", typeof(bool));

                for (int i = 1; i < intGroupCount; i++)
                {
                    m_dataMember.Columns.Add("groupLevel" + i, typeof(string));
                }

                m_dataMember.Columns.Add("typeName", typeof(string));
                m_dataMember.Columns["state"].DefaultValue = true;
                m_dataMember.Columns["balance"].DefaultValue = 0;
                m_dataMember.Columns["prevBalance"].DefaultValue = 0;
                m_dataMember.Columns["balanceCF"].DefaultValue = 0;
                m_dataMember.Columns["balanceFC"].DefaultValue = 0;
                m_dataMember.Columns["prevBalanceFC"].DefaultValue = 0;
                m_dataMember.Columns["balanceCFFC"].DefaultValue = 0;
                m_dataMember.Columns["debitAmount"].DefaultValue = 0;
                m_dataMember.Columns["creditAmount"].DefaultValue = 0;
                m_dataMember.Columns["doubledGroup"].DefaultValue = false;
                m_dataMember.Columns["isInvisibleByFlag"].DefaultValue = false;
                for (int i = 1; i < intGroupCount; i++)
                {
                    m_dataMember.Columns["groupLevel" + i].DefaultValue = string.Empty;
                }
                m_dataMember.Columns["accountType"].DefaultValue = 0;
                m_dataMember.Columns["typeName"].DefaultValue = "unknown";
                m_dataMember.Columns["isEmpty"].DefaultValue = true;
                m_dataMember.Columns["currencyCode"].DefaultValue = string.Empty;
                m_dataMember.Columns["currencyFID"].DefaultValue = t5_fiscalYear.Rows[0]["defCurrencyFID"].IntValue;

                TzUtils.SetDefaultValues(m_dataMember);
                CheckForCostCenterField(m_dataMember, typeof(decimal), 0);
                CreateBudgetSchema(m_dataMember);
                CreateAmountSchema(m_dataMember);

                // An area with no tree items adds nothing. m_dataMember is pointed back at the
                // collected table when one exists, so an empty last area still leaves the
                // collected rows as the result.
                if (m_dataMember.Rows.Count == 0)
                {
                    if (show_empty_ACC_napl != null)
                        m_dataMember = show_empty_ACC_napl;
                    continue;
                }

                if (intCOAViewFID != -1)
                {
                    dbm.Table = TzTable.COATreeViewState;
                    dbm.SelFlt = dbm.SelFlt.Empty
                        | TzCOATreeViewStateFilter.COATreeViewFID
                        | TzCOATreeViewStateFilter.State;
                    dbm.Criteria.Add(TzCOATreeViewStateFilter.COAView
                        , TzSQLOperator.Equal, intCOAViewFID);
                    if ((C5tmp_err = dbm.dbSelect(out dtTreeViewState)) != TzCommandError.Ok)
                        return C5tmp_err;
                }
                // isInvisible_tmp keeps the stored flag so that it can be restored on output. For
                // a stored-invisible item the working isInvisible becomes !inclInvisibleItem, so
                // including invisible items lets them take part. isInvisibleByFlag remembers the
                // working value, and the mirror step's visibility changes do not show rows flagged
                // this way.
                foreach (DataRow drDist in m_dataMember.Rows)
                {
                    drDist["isInvisible_tmp"] = (bool)drDist["isInvisible"];
                    if ((bool)drDist["isInvisible"])
                    {
                        drDist["isInvisible"] = !boolInclInvisibleItem;
                    }
                    drDist["isInvisibleByFlag"] = (bool)drDist["isInvisible"];
                    // Only group rows take their state from the chosen view; every other row, and
                    // every row when no view is chosen, has state true.
                    if (intCOAViewFID != -1 && (byte)drDist["type"] == (byte)TzTreeItemType.Group) // group
                    {
                        drDist["state"] = GetTreeItemState(dtTreeViewState,
                            (int)drDist["coaTreeViewID"]);
                    }
                    else
                        drDist["state"] = true;
                }
                if (WithAmounts)
                {
                    // The account list for the queries is the accountFID of the rows whose type
                    // byte is 1.
                    IList accountListCopy = new ArrayList();
                    foreach (DataRow dr1 in m_dataMember.Rows)
                    {
                        if ((byte)dr1["type"] == 1)  //account
                        {
                            accountListCopy.Add((int)dr1["accountFID"]);
                        }
                    }
                    // When there are no such rows, the list holds -1, so the balance and IN
                    // queries still receive one value.
                    if (accountListCopy.Count == 0)
                    {
                        accountListCopy.Add(-1);
                    }

                    DataTable dtResult = new DataTable();
                    DataTable dtResult2 = new DataTable();

                    htAccountList = new Hashtable();

                    if ((C5tmp_err = TzReportCalculator.GetAccountsBalance(TZ_CI, accountListCopy
                        , dat_dateBegin, dat_dateEnd,
                        (bool)dr["balanceOrNominal"], CalculateNominalCF, ref dtResult))
                        != TzCommandError.Ok)
                        return C5tmp_err;
                    // The previous-year table is later read at the row index found in dtResult, so
                    // both calls must return the accounts in the same order.
                    if ((C5tmp_err = TzReportCalculator.GetAccountsBalance(TZ_CI, accountListCopy,
                        prevDateFrom, prevDateUntil,
                        (bool)dr["balanceOrNominal"], CalculateNominalCF, ref dtResult2))
                        != TzCommandError.Ok)
                        return C5tmp_err;

                    dbm.Table = TzTable.Account;
                    dbm.FrnFlt = dbm.FrnFlt.Empty
                        | TzAccountFrnFilter.IsEmptyFromCashRegister;
                    dbm.SelFlt = 
                        dbm.SelFlt.Empty
                        | TzAccountFilter.ID | 
                        TzAccountFilter.Name |
                        TzAccountFilter.Name2 |
                        TzAccountFilter.AccountTypeFID;
                    dbm.Criteria.Add(TzAccountFilter.ID,
                        TzSQLOperator.ContainedIn, accountListCopy);
                    DataTable dtAccList = null;


                    if ((C5tmp_err = dbm.dbSelect(out dtAccList)) 
                        != TzCommandError.Ok)
                        return C5tmp_err;

                    OnAT.CheckAccountBalance(TZ_CI, dtAccList);
                    TzDBDataViewManager dvm = null;
                    // dvm is created only when the current data view is SelectLastCostCenter and
                    // is neither being edited nor inserted. It narrows the current-year
                    // cost-center query and is not used for the previous-year one.
                    if (TZ_CI.CurrentView != null
                        && TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.SelectLastCostCenter
                            && TZ_CI.CurrentView.State != TzDataViewState.Edit
                            && TZ_CI.CurrentView.State != TzDataViewState.Insert)
                    {
                        if ((C5tmp_err = TzDBDataViewManager.GetInstance(
                            TZ_CI, TzDataViewEnum.SelectLastCostCenter, false,
                            ref dvm)) != TzCommandError.Ok)
                            return C5tmp_err;
                    }

                    // All three cost-center calls share htCostCenterBalance, keyed by account ID.
                    // The balance call creates one row per account, the budget call adds the
                    // budget slots to it, and the previous-year call adds the prevCostCenter
                    // values.
                    Hashtable htCostCenterBalance = null;
                    if ((C5tmp_err = GetCostCenterBalance(TZ_CI, dbm, dvm, accountListCopy,
                        TZ_CI.FiscalYearID, dat_dateBegin, dat_dateEnd, 
                        false, ref htCostCenterBalance)) != TzCommandError.Ok)
                        return C5tmp_err;
                    if ((C5tmp_err = GetCostCenterBudget(TZ_CI, dbm, accountListCopy,
                        intBudgetFID, dat_dateBegin, dat_dateEnd, ref htCostCenterBalance))
                        != TzCommandError.Ok)
                        return C5tmp_err;
                    if (CostCenterWithPrevYear)
                    {
                        // Without a distinct previous fiscal year the ID stays -1, which sends
                        // GetCostCenterBalance down its empty path.
                        int prevFiscalYearID = -1;
                        if (TZ_CI.FiscalYearID != TZ_CI.PreviousFiscalYearID)
                            prevFiscalYearID = TZ_CI.PreviousFiscalYearID;
                        if ((C5tmp_err = GetCostCenterBalance(TZ_CI, dbm, null, accountListCopy,
                            prevFiscalYearID, prevDateFrom, prevDateUntil, 
                            true, ref htCostCenterBalance)) != TzCommandError.Ok)
                            return C5tmp_err;
                    }
                    
                    // get account balance by coaTreeViewID
                    decimal SumDistBalance = 0;
                    // Area totals for Result rows. SumDistBalance and prevSumDistBalance sum the
                    // balances of the four listed account types from the two balance tables, while
                    // sumDistDebit and sumDistCredit sum debit and credit over the rows of
                    // dtResult. sumDistBalanceCF is summed later from the account rows, and
                    // drBudget collects cost-center, budget and amount values for the same
                    // purpose.
                    decimal prevSumDistBalance = 0;
                    decimal sumDistDebit = 0;
                    decimal sumDistCredit = 0;
                    decimal sumDistBalanceCF = 0;
                    DataTable dtBudgetTotal = new DataTable();
                    CreateBudgetSchema(dtBudgetTotal);
                    CreateAmountSchema(dtBudgetTotal);
                    DataRow drBudget = dtBudgetTotal.NewRow();
                    dtBudgetTotal.Rows.Add(drBudget);
                    CheckForCostCenterField(dtBudgetTotal, typeof(decimal), 0);
                    foreach (DataRow drRes in dtResult.Rows)
                    {
                        TzAccountTypeEnum FID = (TzAccountTypeEnum)(int)drRes["accTypeFID"];
                        switch (FID)
                        {
                            case TzAccountTypeEnum.Aktiv:
                            case TzAccountTypeEnum.Aufwand:
                                SumDistBalance += (decimal)drRes["balance"];
                                break;
                            case TzAccountTypeEnum.Ertrag:
                                SumDistBalance += (decimal)drRes["balance"];
                                break;
                            case TzAccountTypeEnum.Passiv:
                                SumDistBalance += (decimal)drRes["balance"];
                                break;
                        }
                        sumDistDebit += (decimal)drRes["debitAmount"];
                        sumDistCredit += (decimal)drRes["creditAmount"];

                        // Each dtResult row needs an entry in htCostCenterBalance for its
                        // accountID; that entry's current, previous-year and budget cost-center
                        // values go into drBudget.
                        AddCostCenterValues(drBudget, 
                            (DataRow)htCostCenterBalance[(int)drRes["accountID"]]);
                    }
                    foreach (DataRow drRes in dtResult2.Rows)
                    {
                        switch ((TzAccountTypeEnum)(int)drRes["accTypeFID"])
                        {
                            case TzAccountTypeEnum.Aktiv:
                            case TzAccountTypeEnum.Aufwand:
                                prevSumDistBalance += (decimal)drRes["balance"];
                                break;
                            case TzAccountTypeEnum.Ertrag:
                                prevSumDistBalance += (decimal)drRes["balance"];
                                break;
                            case TzAccountTypeEnum.Passiv:
                                prevSumDistBalance += (decimal)drRes["balance"];
                                break;
                        }
                        
                    }

                    DataTable dtTempPostings = null;
                    bool boolForCheck = false;
                    // Per-account isEmpty flags derived from postings in the current and in the
                    // previous fiscal year, used when the account rows are filled.
                    if ((C5tmp_err = TransactionCommon.Posting.dbIsAccountsUsedInPostings(TZ_CI, 
                        ref dtTempPostings, ref boolForCheck,
                        accountListCopy, TZ_CI.FiscalYearID.ToString())) != TzCommandError.Ok)
                        return C5tmp_err;
                    
                    DataTable dtTempPostings2 = null;
                    if ((C5tmp_err = TransactionCommon.Posting.dbIsAccountsUsedInPostings(TZ_CI,
                        ref dtTempPostings2, ref boolForCheck,
                        accountListCopy, TZ_CI.PreviousFiscalYearID.ToString())) != TzCommandError.Ok)
                        return C5tmp_err;

                    DataTable dtBalance = null;
                    dbm.Table = TzTable.Balance;
                    dbm.SelFlt = dbm.SelFlt.Empty
                        | TzBalanceFilter.IsEmpty
                        | TzBalanceFilter.FiscalYear
                        | TzBalanceFilter.Balance
                        | TzBalanceFilter.BalanceCF
                        | TzBalanceFilter.DebitAmount
                        | TzBalanceFilter.CreditAmount
                        | TzBalanceFilter.AccountFID
                        | TzBalanceFilter.BalanceFC;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;
                    dbm.Criteria.Add(TzBalanceFrnFilter.AccAreaFID,
                        TzSQLOperator.Equal, intAccAreaFID);

                    dbm.Criteria.BeginGroup();
                    dbm.Criteria.Add(TzBalanceFilter.FiscalYear,
                        TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                    dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                    dbm.Criteria.Add(TzBalanceFilter.FiscalYear,
                        TzSQLOperator.Equal, TZ_CI.PreviousFiscalYearID);
                    dbm.Criteria.EndGroup();
                    if ((C5tmp_err = dbm.dbSelect(out dtBalance)) != TzCommandError.Ok)
                        return C5tmp_err;

                    // First pass: resets the working values on every row, fills the Account rows
                    // and zeroes the others, so the copy, mirror and result passes start from
                    // known values.
                    foreach (DataRow drTemp in m_dataMember.Rows)
                    {
                        drTemp["isEmpty"] = true;
                        drTemp["budget"] = 0;
                        drTemp["accAreaName"] = dr["name"];
                        drTemp["doubledGroup"] = false;
                        ResetAmounts(drTemp);
                        switch ((TzTreeItemType)(byte)drTemp["type"])
                        {
                            case TzTreeItemType.Account:
                                // The account is located in dtResult by accountID, and the same
                                // row index is reused for dtResult2 below.
                                int intRow = SQLTransaction.FindRowByFieldNameAndValue(dtResult, 
                                    "accountID", (int)drTemp["accountFID"]);

                                drTemp["typeName"] = "account";
                                drTemp["currencyCode"] = dtResult.Rows[intRow]["currencyCode"];
                                drTemp["currencyFID"] = dtResult.Rows[intRow]["currencyFID"];
                                drTemp["debitAmount"] = dtResult.Rows[intRow]["debitAmount"];
                                drTemp["creditAmount"] = dtResult.Rows[intRow]["creditAmount"];
                                drTemp["balance"] = dtResult.Rows[intRow]["balance"];
                                drTemp["balanceCF"] = dtResult.Rows[intRow]["balanceCF"];
                                drTemp["balanceCFFC"] = dtResult.Rows[intRow]["balanceCFFC"];
                                

                                // prevBalance and prevBalanceFC stay at their default 0 when the
                                // previous year is not used.
                                if (boolUseForPreviousYear)
                                {
                                    drTemp["prevBalance"] = dtResult2.Rows[intRow]["balance"];
                                }

                                drTemp["balanceFC"] = dtResult.Rows[intRow]["balanceFC"];
                                if (boolUseForPreviousYear)
                                {
                                    drTemp["prevBalanceFC"] = dtResult2.Rows[intRow]["balanceFC"];
                                }
                                drTemp["accountType"] = dtResult.Rows[intRow]["accTypeFID"];


                                int tempRow = SQLTransaction.FindRowByFieldNameAndValue(
                                    dtTempPostings,
                                    "accountID", (int)drTemp["accountFID"]);

                                // An account is empty when its balance is zero and the postings
                                // lookup flags it empty. If it is empty and the previous year is
                                // used, the previous year decides instead. Example: balance 0,
                                // postings flag empty this year and prevBalance 300 gives isEmpty
                                // false.
                                drTemp["isEmpty"] = (decimal)drTemp["balance"] == 0 && Convert.ToBoolean(dtTempPostings.Rows[tempRow]["isEmpty"]);
                                
                                if ((bool)drTemp["isEmpty"] && boolUseForPreviousYear)
                                {
                                    int tempRow2 = SQLTransaction.FindRowByFieldNameAndValue(
                                        dtTempPostings2,
                                        "accountID", (int)drTemp["accountFID"]);

                                    drTemp["isEmpty"] = (decimal)drTemp["prevBalance"] == 0 && Convert.ToBoolean(dtTempPostings2.Rows[tempRow2]["isEmpty"]);
                                }

                                FillBudgetFields(drTemp, (int)drTemp["accountFID"], dateBudgetFrom, dateBudgetUntil, dtBudget);
                                OnFillAmountFields((int)drTemp["accountFID"], drTemp);

                                // A non-zero budget makes the row non-empty only when a budget is
                                // in use, that is, when budgetFID is not -1.
                                if (intBudgetFID != -1 && (decimal)drTemp["budget"] != 0)
                                    drTemp["isEmpty"] = false;

                                AddCostCenterValues(drTemp, 
                                    (DataRow)htCostCenterBalance[(int)drTemp["accountFID"]]);

                                // htAccountList maps accountFID to its Account row for the copy
                                // and mirror passes. Hashtable.Add throws if the same account
                                // appears as two Account rows in one area.
                                htAccountList.Add((int)drTemp["accountFID"], drTemp);
                                // For liability and revenue accounts the budget is negated after it is
                                // filled, before it is added to the totals.
                                if ((int)drTemp["accountType"] == (int)TzAccountTypeEnum.Liability || (int)drTemp["accountType"] == (int)TzAccountTypeEnum.Revenue)
                                {
                                    ReverseBudgetValues(drTemp);
                                }

                                sumDistBalanceCF += (decimal)drTemp["balanceCF"];

                                // drBudget receives the budget after the Liability/Revenue
                                // reversal, plus the row's amount fields; the Result rows later
                                // subtract these.
                                AddBudgetValues(drBudget, drTemp, true);
                                AddAmountValues(drBudget, drTemp, true);

                                if (UseCCIsEmpty && !(bool)drTemp["isEmpty"])
                                    drTemp["isEmpty"] = IsCostCenterEmpty(drTemp);
                                break;
                            // Non-account rows get zero balances, budget and type code here; their
                            // amount fields were already zeroed above.
                            default:
                                drTemp["budget"] = 0;
                                drTemp["balance"] = 0;
                                drTemp["prevBalance"] = 0;
                                drTemp["creditAmount"] = 0;
                                drTemp["debitAmount"] = 0;
                                drTemp["balanceCF"] = 0;
                                drTemp["accountType"] = 0;
                                drTemp["balanceFC"] = 0;
                                drTemp["prevBalanceFC"] = 0;
                                drTemp["balanceCFFC"] = 0;
                                break;
                        }
                    }

                    // Second pass: Copy and Mirror rows take values from the Account rows filled
                    // in the first pass, and an account missing from htAccountList aborts with
                    // Nothing. Rows are handled in table order, so a Copy placed after a Mirror of
                    // the same account reads the account's values after the mirror has taken them.
                    foreach (DataRow drTemp in m_dataMember.Rows)
                    {
                        switch ((TzTreeItemType)(byte)drTemp["type"])
                        {
                            case TzTreeItemType.Copy:
                                int intCopyRow = (int)drTemp["accountFID"];
                                if (!htAccountList.ContainsKey(intCopyRow))
                                    return TzCommandError.Nothing;
                                drTemp["balance"] = ((DataRow)htAccountList[intCopyRow])["balance"];
                                drTemp["prevBalance"] = ((DataRow)htAccountList[intCopyRow])["prevBalance"];
                                drTemp["accountType"] = ((DataRow)htAccountList[intCopyRow])["accountType"];
                                drTemp["debitAmount"] = ((DataRow)htAccountList[intCopyRow])["debitAmount"];
                                drTemp["creditAmount"] = ((DataRow)htAccountList[intCopyRow])["creditAmount"];
                                drTemp["balanceCF"] = ((DataRow)htAccountList[intCopyRow])["balanceCF"];
                                drTemp["isEmpty"] = ((DataRow)htAccountList[intCopyRow])["isEmpty"];
                                drTemp["balanceFC"] = ((DataRow)htAccountList[intCopyRow])["balanceFC"];
                                drTemp["prevBalanceFC"] = ((DataRow)htAccountList[intCopyRow])["prevBalanceFC"];
                                drTemp["balanceCFFC"] = ((DataRow)htAccountList[intCopyRow])["balanceCFFC"];
                                drTemp["currencyCode"] = ((DataRow)htAccountList[intCopyRow])["currencyCode"];
                                AddBudgetValues(drTemp, (DataRow)htAccountList[intCopyRow], true);
                                AddAmountValues(drTemp, (DataRow)htAccountList[intCopyRow], true);
                                // The copy's cost-center values come from htCostCenterBalance
                                // rather than from the account row, so they are unaffected when a
                                // mirror resets the account's cost centers.
                                AddCostCenterValues(drTemp,
                                    (DataRow)htCostCenterBalance[intCopyRow]);
                                break;
                            // asset covers Aktiv and Aufwand, liability covers Passiv and Ertrag,
                            // and the mirror gets the type code from the switch below. When the
                            // account's balance (or balanceCF) is 0 or more for asset, or 0 or
                            // less for liability, the mirror is hidden and zeroed. Otherwise the
                            // mirror takes the balances, the budget and negated cost-center
                            // values, and the account is zeroed and hidden. Example: an Aktiv
                            // account with balance -500 moves -500 to its mirror.
                            case TzTreeItemType.Mirror:
                                if (!ShowOnlyAccounts)
                                {
                                    int intRow = (int)drTemp["accountFID"];
                                    if (!htAccountList.ContainsKey(intRow))
                                        return TzCommandError.Nothing;
                                    drTemp["isEmpty"] = ((DataRow)htAccountList[intRow])["isEmpty"];
                                    drTemp["currencyCode"] = ((DataRow)htAccountList[intRow])["currencyCode"];
                                    TzAccountTypeEnum accountType =
                                        (TzAccountTypeEnum)(int)((DataRow)htAccountList[intRow])["accountType"];
                                    bool asset = accountType == TzAccountTypeEnum.Aktiv
                                        || accountType == TzAccountTypeEnum.Aufwand;
                                    bool liability = accountType == TzAccountTypeEnum.Passiv
                                        || accountType == TzAccountTypeEnum.Ertrag;
                                    switch (accountType)
                                    {
                                        case TzAccountTypeEnum.Aktiv:
                                            drTemp["accountType"] = 2;
                                            break;
                                        case TzAccountTypeEnum.Passiv:
                                            drTemp["accountType"] = 1;
                                            break;
                                        case TzAccountTypeEnum.Ertrag:
                                            drTemp["accountType"] = 4;
                                            break;
                                        case TzAccountTypeEnum.Aufwand:
                                            drTemp["accountType"] = 3;
                                            break;
                                    }
                                    // The account's previous-year values are read before either
                                    // branch can zero them, because both branches may move them
                                    // between the two rows.
                                    decimal decPrevBalanceCondition = (decimal)((DataRow)htAccountList[intRow])["prevBalance"];
                                    decimal decPrevBalanceCFFC = (decimal)((DataRow)htAccountList[intRow])["prevBalanceFC"];
                                    decimal currentAmountCondition;
                                    if (RespectToBalanceCF)
                                    {
                                        currentAmountCondition = (decimal)((DataRow)htAccountList[intRow])["balanceCF"];
                                    }
                                    else
                                    {
                                        currentAmountCondition = (decimal)((DataRow)htAccountList[intRow])["balance"];
                                    }
                                    if ((currentAmountCondition >= 0 && asset)
                                        || (currentAmountCondition <= 0 && liability))
                                    {
                                        drTemp["isInvisible"] = true;
                                        drTemp["balance"] = 0;
                                        drTemp["prevBalance"] = 0;
                                        drTemp["debitAmount"] = 0;
                                        drTemp["creditAmount"] = 0;
                                        drTemp["balanceCF"] = 0;
                                        drTemp["budget"] = 0;
                                        drTemp["balanceFC"] = 0;
                                        drTemp["prevBalanceFC"] = 0;
                                        drTemp["balanceCFFC"] = 0;
                                        // Previous-year case while the current balance stays on
                                        // the account: if prevBalance lies on the other side
                                        // (negative for asset, positive for liability), the mirror
                                        // becomes visible and takes prevBalance and prevBalanceFC,
                                        // which are then zeroed on the account.
                                        if (boolUseForPreviousYear && !RespectToBalanceCF)
                                        {
                                            if ((decPrevBalanceCondition < 0 && asset)
                                                || (decPrevBalanceCondition > 0 && liability))
                                            {
                                                drTemp["isInvisible"] = false;
                                                drTemp["prevBalance"] = decPrevBalanceCondition;
                                                ((DataRow)htAccountList[intRow])["prevBalance"] = 0;
                                                drTemp["prevBalanceFC"] = decPrevBalanceCFFC;
                                                ((DataRow)htAccountList[intRow])["prevBalanceFC"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        drTemp["balance"] = (decimal)
                                            ((DataRow)htAccountList[intRow])["balance"];
                                        drTemp["prevBalance"] = (decimal)
                                            ((DataRow)htAccountList[intRow])["prevBalance"];
                                        drTemp["debitAmount"] = (decimal)
                                            ((DataRow)htAccountList[intRow])["debitAmount"];
                                        drTemp["creditAmount"] = (decimal)
                                            ((DataRow)htAccountList[intRow])["creditAmount"];
                                        drTemp["balanceCF"] = (decimal)
                                            ((DataRow)htAccountList[intRow])["balanceCF"];
                                        drTemp["balanceFC"] = (decimal)
                                            ((DataRow)htAccountList[intRow])["balanceFC"];
                                        drTemp["prevBalanceFC"] = (decimal)
                                            ((DataRow)htAccountList[intRow])["prevBalanceFC"];
                                        drTemp["balanceCFFC"] = (decimal)
                                            ((DataRow)htAccountList[intRow])["balanceCFFC"];

                                        // The budget is added into the mirror, while the
                                        // cost-center values are subtracted from the mirror's zero
                                        // start, so the mirror shows them negated. The account's
                                        // own cost centers are reset after the previous-year step.
                                        AddBudgetValues(drTemp, (DataRow)htAccountList[intRow], true);
                                        AddCostCenterValues(drTemp, 
                                            (DataRow)htAccountList[intRow], true);

                                        ((DataRow)htAccountList[intRow])["isInvisible"] = true;
                                        ((DataRow)htAccountList[intRow])["balance"] = 0;
                                        ((DataRow)htAccountList[intRow])["prevBalance"] = 0;
                                        ((DataRow)htAccountList[intRow])["debitAmount"] = 0;
                                        ((DataRow)htAccountList[intRow])["creditAmount"] = 0;
                                        ((DataRow)htAccountList[intRow])["balanceCF"] = 0;
                                        ((DataRow)htAccountList[intRow])["budget"] = 0;
                                        ((DataRow)htAccountList[intRow])["balanceFC"] = 0;
                                        ((DataRow)htAccountList[intRow])["prevBalanceFC"] = 0;
                                        ((DataRow)htAccountList[intRow])["balanceCFFC"] = 0;


                                        // Mirror-side case: if prevBalance lies on the account's
                                        // own side (0 or more for asset, 0 or less for liability),
                                        // the account becomes visible again and gets back
                                        // prevBalance and prevBalanceFC, while those values on the
                                        // mirror are zeroed.
                                        if (boolUseForPreviousYear  && !RespectToBalanceCF)
                                        {
                                            if ((decPrevBalanceCondition >= 0 && asset)
                                                || (decPrevBalanceCondition <= 0 && liability))
                                            {
                                                ((DataRow)htAccountList[intRow])["isInvisible"] = false;
                                                drTemp["prevBalance"] = 0;
                                                ((DataRow)htAccountList[intRow])["prevBalance"] = decPrevBalanceCondition;
                                                drTemp["prevBalanceFC"] = 0;
                                                ((DataRow)htAccountList[intRow])["prevBalanceFC"] = decPrevBalanceCFFC;
                                            }
                                        }
                                        ResetCostCenterValues((DataRow)htAccountList[intRow]);
                                    }

                                    // SetAmountsMirror then splits the AmountFields, and its vote
                                    // overrides the visibility chosen above. +1 shows the account
                                    // and hides the mirror, -1 does the reverse, and 0 shows both;
                                    // in each case a row is shown only when isInvisibleByFlag is
                                    // false. null, returned when there are no amount fields,
                                    // leaves the balance-based choice in place.
                                    int? result = SetAmountsMirror(((DataRow)htAccountList[intRow]),
                                        drTemp, asset);
                                    if (result != null)
                                    {
                                        if (result.Value > 0)
                                        {
                                            if (!(bool)((DataRow)htAccountList[intRow])["isInvisibleByFlag"])
                                                ((DataRow)htAccountList[intRow])["isInvisible"] = false;
                                            drTemp["isInvisible"] = true;
                                        }
                                        if (result.Value < 0)
                                        {
                                            ((DataRow)htAccountList[intRow])["isInvisible"] = true;
                                            if (!(bool)drTemp["isInvisibleByFlag"])
                                                drTemp["isInvisible"] = false;
                                        }
                                        if (result.Value == 0)
                                        {
                                            if (!(bool)((DataRow)htAccountList[intRow])["isInvisibleByFlag"])
                                                ((DataRow)htAccountList[intRow])["isInvisible"] = false;
                                            if (!(bool)drTemp["isInvisibleByFlag"])
                                                drTemp["isInvisible"] = false;
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // Third pass: Result rows get the negated area totals, so balances summing to
                    // 1200 give -1200, while debit and credit totals are copied unchanged. The
                    // cost centers, budget and amount fields from drBudget are subtracted, because
                    // multiply is -1, which makes isOpposite true and addValue false. Counter rows
                    // are marked non-empty so that they pass the emptiness gate.
                    foreach (DataRow drTemp in m_dataMember.Rows)
                    {
                        switch ((TzTreeItemType)(byte)drTemp["type"])
                        {
                            case TzTreeItemType.Result:
                                int multiply = -1;
                                drTemp["balance"] = multiply * SumDistBalance;
                                drTemp["prevBalance"] = multiply * prevSumDistBalance;
                                drTemp["debitAmount"] = sumDistDebit;
                                drTemp["creditAmount"] = sumDistCredit;
                                drTemp["balanceCF"] = multiply * sumDistBalanceCF;
                                drTemp["isEmpty"] = false;
                                
                                AddCostCenterValues(drTemp, drBudget, multiply < 0);
                                AddBudgetValues(drTemp, drBudget, multiply > 0);
                                AddAmountValues(drTemp, drBudget, multiply > 0);
                                break;
                            case TzTreeItemType.Counter:
                                drTemp["isEmpty"] = false;
                                break;
                        }
                        // Balance, prevBalance, budget, debit, credit and balanceCF of every row
                        // are rounded to two decimals; the foreign-currency columns are not
                        // rounded here.
                        drTemp["balance"] = Decimal.Round((decimal)drTemp["balance"], 2);
                        drTemp["prevBalance"] = Decimal.Round((decimal)drTemp["prevBalance"], 2);
                        drTemp["budget"] = Decimal.Round((decimal)drTemp["budget"], 2);
                        drTemp["debitAmount"] = Decimal.Round((decimal)drTemp["debitAmount"], 2);
                        drTemp["creditAmount"] = Decimal.Round((decimal)drTemp["creditAmount"], 2);
                        drTemp["balanceCF"] = Decimal.Round((decimal)drTemp["balanceCF"], 2);
                    }
                }
                DataTable dtAccountBalances;

                // All accounts are read with their currency code. A row whose accountFID is not -1
                // must match one of them, because the first Select result is taken.
                dbm.Table = TzTable.Account;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzAccountFrnFilter.CurrencyCode;
                if ((C5tmp_err = dbm.dbSelect(out dtAccountBalances)) != TzCommandError.Ok)
                    return C5tmp_err;

                foreach (DataRow drTemp in m_dataMember.Rows)
                {
                    drTemp["accAreaName"] = dr["name"];
                    int intAccountFID = (int)drTemp["accountFID"];
                    TzDataRow drAccountBalance = null;
                    if (intAccountFID != -1)
                    {
                        drAccountBalance = new TzDataRow(dtAccountBalances.Select("accountID = " + intAccountFID)[0]);
                    }
                    switch ((TzTreeItemType)(byte)drTemp["type"])
                    {
                        case TzTreeItemType.Account:
                            drTemp["currencyCode"] = drAccountBalance[TzAccountFrnFilter.CurrencyCode].StringTrimValue;
                            break;
                        case TzTreeItemType.Copy:
                            drTemp["currencyCode"] = drAccountBalance[TzAccountFrnFilter.CurrencyCode].StringTrimValue;
                            break;
                        case TzTreeItemType.Mirror:
                            drTemp["currencyCode"] = drAccountBalance[TzAccountFrnFilter.CurrencyCode].StringTrimValue;
                            break;
                    }
                }
                // m_dataMember is replaced by TzTreeBuilder.Sort's result. The group-sum pass
                // below looks for each group's closing row, with the same coaTreeViewID, after its
                // members in this order.
                m_dataMember = TzTreeBuilder.Sort(m_dataMember);

                if (WithAmounts)
                {
                    // The call moves drDist to the group's closing row and i resumes after it, so
                    // nested groups, already summed by the recursion, are not summed again.
                    for (int i = 0; i < m_dataMember.Rows.Count; i++)
                    {
                        DataRow drDist = m_dataMember.Rows[i];
                        if ((byte)drDist["type"] == (byte)TzTreeItemType.Group) //group - Sum for Groups
                        {
                            CalculateGroupCostCenterBalanceWithBudget((CostCenterFieldCount > 0),
                                m_dataMember, ref drDist);
                        }
                        i = m_dataMember.Rows.IndexOf(drDist);
                    }
                }
                
                // The first area that has rows provides the schema for the collected output, and
                // later areas append to the same table.
                if (show_empty_ACC_napl == null)
                    show_empty_ACC_napl = m_dataMember.Clone();
                Hashtable htItems = new Hashtable();
                for (int i = 0; i < m_dataMember.Rows.Count; i++)
                {
                    // Levels of 6 or more become 5, which matches the deepest groupLevel column.
                    if ((int)m_dataMember.Rows[i]["level"] >= intGroupCount)
                        m_dataMember.Rows[i]["level"] = intGroupCount - 1;
                    // Создать поля с названиями групп
                    if (i > 0)
                    {
                        // The groupLevel columns carry group names down the rows. Columns up to
                        // the row's level are copied from the previous row, then the row's own
                        // level and deeper are cleared, and a group row then writes its name into
                        // its level. Example: after a group row at level 2 named B whose
                        // groupLevel1 is A, a following level-2 account row gets groupLevel1 A and
                        // an empty groupLevel2.
                        for (int j = 1; j <= (int)m_dataMember.Rows[i]["level"]; j++)
                        {
                            m_dataMember.Rows[i]["groupLevel" + j] =
                                m_dataMember.Rows[i - 1]["groupLevel" + j];
                        }
                        for (int j = (int)m_dataMember.Rows[i]["level"]; j < intGroupCount; j++)
                        {
                            m_dataMember.Rows[i]["groupLevel" + j] = string.Empty;
                        }
                    }

                    DataRow drCOATree = m_dataMember.Rows[i];

                    if ((int)drCOATree["level"] > intGroupCount)
                        drCOATree["level"] = intGroupCount;

                    switch ((TzTreeItemType)(byte)drCOATree["type"])
                    {
                        case TzTreeItemType.Account:
                            drCOATree["typeName"] = "account";
                            // Inactive accounts are hidden here unless includeInactive is set, so
                            // the visibility test below drops them.
                            if ((bool)drCOATree["isInactiv"] 
                                && !(bool)m_reportFilter.Rows[0]["includeInactive"])
                                drCOATree["isInvisible"] = true;
                            break;
                        case TzTreeItemType.Group:
                            drCOATree["groupLevel"
                                + drCOATree["level"].ToString()] = drCOATree["name"];
                            // The second row seen with a given coaTreeViewID is marked
                            // doubledGroup. The zero-group loop and RemoveZeroGroup use that mark
                            // to tell a group's closing row from its opening row.
                            if (htItems.ContainsKey((int)drCOATree["coaTreeViewID"]))
                                drCOATree["doubledGroup"] = true;
                            else
                                htItems.Add((int)drCOATree["coaTreeViewID"], drCOATree);
                            drCOATree["typeName"] = "group";
                            break;
                        case TzTreeItemType.Copy:
                            drCOATree["typeName"] = "copy";
                            break;
                        case TzTreeItemType.Mirror:
                            drCOATree["typeName"] = "mirror";
                            break;
                        case TzTreeItemType.Comment:
                            drCOATree["typeName"] = "comment";
                            break;
                        case TzTreeItemType.Counter:
                            drCOATree["typeName"] = "counter";
                            if (WithAmounts)
                            {
                                decimal localSumDistBalance;
                                decimal localPrevSumDistBalance;
                                decimal localSumDistDebit;
                                decimal localSumDistCredit;
                                decimal localSumDistCF;
                                DataRow drCostCenterTemp;
                                // Counters are computed after sorting and group sums, from the
                                // rows of m_dataMember, and nested counters are recomputed through
                                // the recursion rather than read from their rows. With result
                                // fixed at 1, the totals are stored unchanged and the scratch
                                // row's values are added.
                                if ((C5tmp_err = CalculateCounterBalance(TZ_CI, null, m_dataMember,
                                    (int)drCOATree["coaTreeViewID"],
                                    out localSumDistBalance, out localPrevSumDistBalance, 
                                    out localSumDistDebit,
                                    out localSumDistCredit, out localSumDistCF, 
                                    out drCostCenterTemp)) !=
                                                                     TzCommandError.Ok)
                                    return C5tmp_err;
                                int result = 1;
                                drCOATree["balance"] = result * localSumDistBalance;
                                drCOATree["prevBalance"] = result * localPrevSumDistBalance;
                                drCOATree["debitAmount"] = localSumDistDebit;
                                drCOATree["creditAmount"] = localSumDistCredit;
                                drCOATree["balanceCF"] = result * localSumDistCF;

                                AddCostCenterValues(drCOATree, drCostCenterTemp, result < 0);
                                AddBudgetValues(drCOATree, drCostCenterTemp, true);
                                AddAmountValues(drCOATree, drCostCenterTemp, result > 0);
                            }
                            break;
                        case TzTreeItemType.Result:
                            drCOATree["typeName"] = "result";
                            break;
                    }
                    // Visibility test: rows hidden by isInvisible are dropped. Other rows pass the
                    // first gate when amounts are off, empty items are included, the row is not
                    // empty, or an amount column is non-zero. Rows that fail the gate are still
                    // kept when their type byte is 7 or they are groups.
                    bool visibleCond = false;
                    if (!(bool)drCOATree["isInvisible"])
                    {
                        bool? hasAmounts = IsAmountNotEmpty(drCOATree);
                        if (!WithAmounts
                            || boolInclEmptyItem
                            || !(bool)drCOATree["isEmpty"]
                            || (hasAmounts.HasValue && hasAmounts.Value))
                        {
                            // Rows of type 7 that pass the gate are kept without the zero test.
                            // For other types the zero test depends on the type: inclZeroAccount
                            // applies to Account, Mirror and Copy, inclZeroCounterResult applies
                            // to Counter and Result, and other types pass. A non-zero amount
                            // column, or a type byte other than 1 under ShowOnlyAccounts, then
                            // adjusts the outcome.
                            if ((byte)drCOATree["type"] != 7)
                            {
                                if (WithAmounts)
                                    switch ((TzTreeItemType)(byte)drCOATree["type"])
                                    {
                                        case TzTreeItemType.Account:
                                        case TzTreeItemType.Mirror:
                                        case TzTreeItemType.Copy:
                                            visibleCond = CheckIsZeroAmount(intBudgetFID, boolInclZeroAccount,
                                                boolUseForPreviousYear, drCOATree);
                                            break;
                                        case TzTreeItemType.Counter:
                                        case TzTreeItemType.Result:
                                            visibleCond = CheckIsZeroAmount(intBudgetFID, boolInclZeroCounterResult,
                                                boolUseForPreviousYear, drCOATree);
                                            break;
                                        default:
                                            visibleCond = true;
                                            break;
                                    }
                                else
                                    visibleCond = true;
                                if (hasAmounts.HasValue)
                                {
                                    visibleCond = visibleCond || hasAmounts.Value;
                                }
                                if ((byte)drCOATree["type"] != 1 && ShowOnlyAccounts)
                                    visibleCond = false;
                                if (visibleCond)
                                    show_empty_ACC_napl.ImportRow(drCOATree);
                            }
                            else
                                show_empty_ACC_napl.ImportRow(drCOATree);
                        }
                        else
                            if ((byte)drCOATree["type"] == 7 || (byte)drCOATree["type"] == (byte)TzTreeItemType.Group)
                                show_empty_ACC_napl.ImportRow(drCOATree);
                    }
                }
                // m_dataMember now holds the kept rows of this area and of earlier ones.
                m_dataMember = show_empty_ACC_napl;
                //Delete group if its empty
                if (WithAmounts && !boolInclZeroGroup)
                {
                    // Zero-group removal: for a group opening row that fails CheckIsZeroAmount,
                    // RemoveZeroGroup may delete it together with its closing row. After a
                    // removal, i moves back two and the loop's increment resumes one row before
                    // the removed group, so the preceding row, possibly an enclosing group, is
                    // tested again. A removal at row 4 resumes at row 3, and the clamp to -1 makes
                    // a removal at row 0 or 1 resume at row 0.
                    for (int i = 0; i < m_dataMember.Rows.Count; i++)
                    {
                        DataRow drDist = m_dataMember.Rows[i];
                        if ((byte)drDist["type"] == (byte)TzTreeItemType.Group && !(bool)drDist["doubledGroup"]
                            && !CheckIsZeroAmount(intBudgetFID, boolInclZeroGroup,
                            boolUseForPreviousYear, drDist)) //group
                        {
                            if (RemoveZeroGroup(i, m_dataMember, intBudgetFID,
                                boolUseForPreviousYear,
                                boolInclZeroGroup))
                                i = i - 2;
                            if (i < 0) i = -1;
                        }
                    }
                }
            }
            
            // Final pass over m_dataMember after the area loop, for rows whose type byte is not 7.
            // The reporting sign rule is applied to the balances, foreign-currency columns, amount
            // fields, cost centers and budget, except on rows whose type byte is 3. The labels are
            // merged on all these rows.
            if (WithAmounts)
            {
                foreach (DataRow drTemp in m_dataMember.Rows)
                {
                    if ((byte)drTemp["type"] != 7)
                    {
                        if ((byte)drTemp["type"] != 3)
                        {
                            drTemp["balance"] = GetSignInReportingAmount((decimal)drTemp["balance"],
                                (bool)drTemp["isCredit"]);
                            drTemp["balanceFC"] = GetSignInReportingAmount((decimal)drTemp["balanceFC"],
                                (bool)drTemp["isCredit"]);
                            drTemp["balanceCF"] = GetSignInReportingAmount((decimal)drTemp["balanceCF"],
                                (bool)drTemp["isCredit"]);
                            drTemp["balanceCFFC"] = GetSignInReportingAmount((decimal)drTemp["balanceCFFC"],
                                (bool)drTemp["isCredit"]);
                            drTemp["prevBalance"] = GetSignInReportingAmount((decimal)drTemp["prevBalance"],
                                (bool)drTemp["isCredit"]);
                            drTemp["prevBalanceFC"] = GetSignInReportingAmount((decimal)drTemp["prevBalanceFC"],
                                (bool)drTemp["isCredit"]);
                            SetSignInReportingAmounts(drTemp, (bool)drTemp["isCredit"]);
                            ApplyCostCenterSignInReporting(drTemp);
                            ApplyBudgetSignInReporting(drTemp, (bool)drTemp["isCredit"]);
                        }

                        // For result rows, or rows using name2, the sign of the
                        // Name2DependentFieldName column chooses the label. A negative value keeps
                        // name2 and a zero or positive value keeps name. The two are then joined
                        // into name, so a space is always added.
                        if ((byte)drTemp["type"] == (byte)TzTreeItemType.Result
                            || (bool)drTemp["name2usage"])
                        {
                            if ((decimal)drTemp[Name2DependentFieldName] < 0)
                                drTemp["name"] = string.Empty;
                            else
                                drTemp["name2"] = string.Empty;
                        }

                        drTemp["name"] = drTemp["name"].ToString() + " " + drTemp["name2"].ToString();
                        drTemp["name2"] = string.Empty;
                        PostAmountCalculation(drTemp);
                    }
                }
                // Each amount field's compare column is created up front, so every row has it,
                // including rows without a compare target.
                foreach (string fieldName in AmountFields)
                {
                    string resField = OnGetCompareField(fieldName);
                    if (!m_dataMember.Columns.Contains(resField))
                        m_dataMember.Columns.Add(resField, typeof(decimal));
                }

                // compareFID names another tree item by its coaTreeViewID, and the percentages use
                // that row's signed output values: a balance of 250 against a target balance of
                // 1000 gives 25. When compareFID is -1, or the target row was filtered out, all
                // comparison values stay 0.
                foreach (DataRow drFiltr in m_dataMember.Rows)
                {
                    decimal decCompareBalance = 0;
                    decimal decCompareBalanceFY = 0;
                    decimal decCompareBudget = 0;
                    DataRow drCompareRow = null;
                    if ((int)drFiltr["compareFID"] != -1)
                    {
                        int intRow = SQLTransaction.FindRowByFieldNameAndValue(m_dataMember, 
                            "coaTreeViewID", (int)drFiltr["compareFID"]);
                        if (intRow != -1)
                        {
                            if ((decimal)m_dataMember.Rows[intRow]["balance"] != 0)
                                decCompareBalance = (decimal)drFiltr["balance"] /
                                                     (decimal)m_dataMember.Rows[intRow]["balance"] * 100;
                            if ((decimal)m_dataMember.Rows[intRow]["prevBalance"] != 0)
                                decCompareBalanceFY = (decimal)drFiltr["prevBalance"] /
                                                     (decimal)m_dataMember.Rows[intRow]["prevBalance"] * 100;
                            if ((decimal)m_dataMember.Rows[intRow]["budget"] != 0)
                                decCompareBudget = (decimal)drFiltr["budget"] /
                                                   (decimal)m_dataMember.Rows[intRow]["budget"] * 100;
                            drCompareRow = m_dataMember.Rows[intRow];    
                        }
                        
                    }
                    SetCompareAmount(drFiltr, drCompareRow);
                    drFiltr["compareBalance"] = decCompareBalance;
                    drFiltr["comparePrevBalance"] = decCompareBalanceFY;
                    drFiltr["compareBudget"] = decCompareBudget;
                }
            }
            if (TZ_CI.ds_out.Tables.Contains("AccountArea"))
                TZ_CI.ds_out.Tables.Remove("AccountArea");

            // The key column is renamed for the output, so any lookup by coaTreeViewID on
            // m_dataMember has to happen before this line.
            m_dataMember.Columns["coaTreeViewID"].ColumnName = "uniqueIdetnificator";
            if (CostCenterFieldCount > 0)
                if ((C5tmp_err = SetCostCenterFilter(dbm)) != TzCommandError.Ok)
                    return C5tmp_err;

            // The month date columns go on the filter and use the clamped budget window.
            if (MaxBudgetMonthCount > 0)
                AssignBudgetDates(m_reportFilter, dateBudgetFrom, dateBudgetUntil);

            // The stored invisibility flag is restored on the rows that remain; rows hidden by the
            // working flag were already left out.
            foreach (DataRow drFiltr in m_dataMember.Rows)
                drFiltr["isInvisible"] = (bool)drFiltr["isInvisible_tmp"];
            m_dataMember.Columns.Remove("isInvisible_tmp");
            return C5tmp_err;
        }

        /// <summary>
        /// Returns true to keep a row. The checks run in this order: the include flag is set; or,
        /// with RespectToBalance false, IsAmountNotEmpty returns true; otherwise balance (or
        /// balanceCF) is non-zero, or prevBalance is non-zero with the previous year in use, or
        /// budget is non-zero with a budget in use, or an amount column is non-zero. Example:
        /// balance 0 and prevBalance 40 with the previous year on gives true.
        /// </summary>
        private bool CheckIsZeroAmount (int intBudgetFID, bool boolInclZeroItem,
            bool boolUseForPreviousYear, DataRow dr)
        {
            if (boolInclZeroItem)
                return true;

            bool? hasAmounts = IsAmountNotEmpty(dr);

            if (!RespectToBalance)
                return hasAmounts.HasValue && hasAmounts.Value;

            decimal compareField = (decimal)dr["balance"];
            if (RespectToBalanceCF)
                compareField = (decimal)dr["balanceCF"];
            if (RespectToBalance && compareField != 0)
                return true;

            if (boolUseForPreviousYear && (decimal)dr["prevBalance"] != 0)
                return true;
            
            if (intBudgetFID != -1 && (decimal)dr["budget"] != 0)
                return true;

            return hasAmounts.HasValue && hasAmounts.Value;
        }

        /// <summary>
        /// Starting at a group's opening row, deletes it together with its closing row when the
        /// next row is that closing row (same coaTreeViewID, doubledGroup set) and
        /// CheckIsZeroAmount returns false for it. When the next row is another group, it first
        /// tries the same on that row, and after a removal there it looks again at whatever row
        /// moved into place. A non-group row ends the attempt with false, so a group holding any
        /// non-group row is kept.
        /// </summary>
        private bool RemoveZeroGroup(int currentRow, DataTable dt,
            int intBudgetFID, bool boolUseForPreviousYear,
            bool boolInclZeroGroup)
        {
            DataRow drTemp = dt.Rows[currentRow];

            for (int i = currentRow + 1; i < dt.Rows.Count; i++)
            {
                DataRow drTemp2 = dt.Rows[i];
                if ((byte)drTemp["type"] == (byte)TzTreeItemType.Group) // group
                {
                    if ((int)drTemp["coaTreeViewID"] == (int)drTemp2["coaTreeViewID"]
                        && (bool)drTemp2["doubledGroup"]
                        && !CheckIsZeroAmount(intBudgetFID, boolInclZeroGroup,
                            boolUseForPreviousYear, drTemp2)) //group pair
                    {
                        dt.Rows.Remove(drTemp);
                        dt.Rows.Remove(drTemp2);
                        return true; // removed;
                    }
                    if (RemoveZeroGroup(i, dt, intBudgetFID,
                        boolUseForPreviousYear,
                        boolInclZeroGroup))
                        i--;
                    else
                        return false; //nothing was removed
                }
                else return false;
            }
            return false; //nothing was removed;
        }
    }

}
