using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// What a formula can read: functions (name(arguments)) and plain names.
    /// </summary>
    internal abstract class TzMethodsProvider
    {
        /// <summary>The value of function name for the arguments; false when there is no such function.</summary>
        internal virtual bool TryInvoke(string name, object[] args, out object value, out string error)
        {
            value = null;
            error = String.Empty;
            return false;
        }

        /// <summary>The value of a plain name; false when there is no such name.</summary>
        internal virtual bool TryGetVariable(string name, out object value)
        {
            value = null;
            return false;
        }
    }

    /// <summary>
    /// The functions of the financial report formulas over the monthly account balances
    /// (GetMonthlyAccountBalances): a function named like one of the table's amount columns
    /// (balance, balanceCF, average, average2, difference) takes an account or group code and
    /// gives that column of its row, e.g. balance("1000") - balanceCF("1000").
    /// </summary>
    internal class MethodsProvider_FCR : TzMethodsProvider
    {
        private readonly DataTable monthlyAccountBalances;

        internal MethodsProvider_FCR(DataTable monthlyAccountBalances)
        {
            this.monthlyAccountBalances = monthlyAccountBalances;
        }

        internal override bool TryInvoke(string name, object[] args, out object value, out string error)
        {
            value = null;
            error = String.Empty;
            if (monthlyAccountBalances == null || !monthlyAccountBalances.Columns.Contains(name) ||
                monthlyAccountBalances.Columns[name].DataType != typeof(decimal))
                return false;
            if (args.Length != 1)
            {
                error = String.Format("{0} takes one account code", name);
                return true;
            }
            string code = Convert.ToString(args[0], CultureInfo.InvariantCulture).Trim();
            foreach (DataRow row in monthlyAccountBalances.Rows)
            {
                if (String.Equals(Convert.ToString(row["code"]).Trim(), code, StringComparison.OrdinalIgnoreCase))
                {
                    value = row.IsNull(name) ? 0m : (decimal)row[name];
                    return true;
                }
            }
            error = String.Format("Unknown account code {0}", code);
            return true;
        }
    }

    /// <summary>
    /// Evaluates arithmetic formulas: numbers, "texts", + - * / with the usual precedence,
    /// unary minus, parentheses, functions and names of the MethodsProvider. Convert turns a
    /// formula into reverse Polish notation (postfix), Execute evaluates that.
    /// </summary>
    internal class TzScriptManagerPolish
    {
        private enum TokenKind { Number, Text, Name, Function, Operator, Open, Close, Comma }

        private class Token
        {
            internal TokenKind Kind;
            internal string Text;
            internal object Value;
            internal int ArgCount;

            public override string ToString()
            {
                switch (Kind)
                {
                    case TokenKind.Number: return ((decimal)Value).ToString(CultureInfo.InvariantCulture);
                    case TokenKind.Text: return "\"" + Text + "\"";
                    case TokenKind.Function: return Text + "/" + ArgCount;
                    default: return Text;
                }
            }
        }

        internal TzMethodsProvider MethodsProvider { get; set; }

        /// <summary>The formula in reverse Polish notation (null with an error).</summary>
        internal object Convert(string script, out string error)
        {
            List<Token> postfix = ToPostfix(script, out error);
            if (postfix == null)
                return null;
            StringBuilder text = new StringBuilder();
            foreach (Token token in postfix)
                text.Append(text.Length > 0 ? " " : String.Empty).Append(token);
            return text.ToString();
        }

        /// <summary>The value of the formula (null with an error, or for an empty formula).</summary>
        internal object Execute(string script, out string error)
        {
            List<Token> postfix = ToPostfix(script, out error);
            if (postfix == null || postfix.Count == 0)
                return null;

            Stack<object> stack = new Stack<object>();
            foreach (Token token in postfix)
            {
                switch (token.Kind)
                {
                    case TokenKind.Number:
                    case TokenKind.Text:
                        stack.Push(token.Value);
                        break;
                    case TokenKind.Name:
                        object variable = null;
                        if (MethodsProvider == null || !MethodsProvider.TryGetVariable(token.Text, out variable))
                            return Fail(String.Format("Unknown name {0}", token.Text), out error);
                        stack.Push(variable);
                        break;
                    case TokenKind.Function:
                        object[] args = new object[token.ArgCount];
                        for (int i = args.Length - 1; i >= 0; i--)
                            args[i] = stack.Pop();
                        object result = null;
                        if (MethodsProvider == null || !MethodsProvider.TryInvoke(token.Text, args, out result, out error))
                            return Fail(String.Format("Unknown function {0}", token.Text), out error);
                        if (error != String.Empty)
                            return null;
                        stack.Push(result);
                        break;
                    case TokenKind.Operator:
                        decimal right, left = 0;
                        if (!ToDecimal(stack.Pop(), out right) || (token.Text != "~" && !ToDecimal(stack.Pop(), out left)))
                            return Fail(String.Format("Operator {0} needs numbers", token.Text == "~" ? "-" : token.Text), out error);
                        switch (token.Text)
                        {
                            case "~": stack.Push(-right); break;
                            case "+": stack.Push(left + right); break;
                            case "-": stack.Push(left - right); break;
                            case "*": stack.Push(left * right); break;
                            default:
                                if (right == 0)
                                    return Fail("Division by zero", out error);
                                stack.Push(left / right);
                                break;
                        }
                        break;
                }
            }
            decimal value;
            if (!ToDecimal(stack.Pop(), out value))
                return Fail("The formula gives no number", out error);
            return value;
        }

        private static object Fail(string message, out string error)
        {
            error = message;
            return null;
        }

        private static bool ToDecimal(object value, out decimal result)
        {
            result = 0;
            if (value == null || value is DBNull)
                return true;
            if (value is string)
                return Decimal.TryParse((string)value, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
            try
            {
                result = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static int Precedence(string op)
        {
            return op == "~" ? 3 : op == "*" || op == "/" ? 2 : 1;
        }

        /// <summary>
        /// The tokens in postfix order by the shunting-yard algorithm (null with an error). A
        /// function token knows its argument count.
        /// </summary>
        private static List<Token> ToPostfix(string script, out string error)
        {
            List<Token> tokens = Tokenize(script ?? String.Empty, out error);
            if (tokens == null)
                return null;

            List<Token> output = new List<Token>();
            Stack<Token> operators = new Stack<Token>();
            Stack<bool> isCall = new Stack<bool>();
            Stack<int> argCounts = new Stack<int>();
            bool expectOperand = true;

            for (int i = 0; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                switch (token.Kind)
                {
                    case TokenKind.Number:
                    case TokenKind.Text:
                    case TokenKind.Name:
                        if (!expectOperand)
                            return Fail2(String.Format("Operator missing before {0}", token.Text), out error);
                        if (token.Kind == TokenKind.Name && i + 1 < tokens.Count && tokens[i + 1].Kind == TokenKind.Open)
                        {
                            token.Kind = TokenKind.Function;
                            operators.Push(token);
                            break;
                        }
                        output.Add(token);
                        expectOperand = false;
                        break;
                    case TokenKind.Operator:
                        if (expectOperand)
                        {
                            if (token.Text == "+")
                                break;
                            if (token.Text != "-")
                                return Fail2(String.Format("Operand missing before {0}", token.Text), out error);
                            token.Text = "~";
                            operators.Push(token);
                            break;
                        }
                        while (operators.Count > 0 && operators.Peek().Kind == TokenKind.Operator &&
                               Precedence(operators.Peek().Text) >= Precedence(token.Text))
                            output.Add(operators.Pop());
                        operators.Push(token);
                        expectOperand = true;
                        break;
                    case TokenKind.Open:
                        if (!expectOperand)
                            return Fail2("Operator missing before (", out error);
                        bool call = i > 0 && tokens[i - 1].Kind == TokenKind.Function;
                        operators.Push(token);
                        isCall.Push(call);
                        if (call)
                            argCounts.Push(0);
                        break;
                    case TokenKind.Comma:
                        if (isCall.Count == 0 || !isCall.Peek())
                            return Fail2("Comma outside a function", out error);
                        if (expectOperand)
                            return Fail2("Argument missing", out error);
                        while (operators.Peek().Kind != TokenKind.Open)
                            output.Add(operators.Pop());
                        argCounts.Push(argCounts.Pop() + 1);
                        expectOperand = true;
                        break;
                    case TokenKind.Close:
                        if (isCall.Count == 0)
                            return Fail2("Too many )", out error);
                        bool closesCall = isCall.Pop();
                        bool empty = tokens[i - 1].Kind == TokenKind.Open;
                        if (expectOperand && !(closesCall && empty))
                            return Fail2("Operand missing before )", out error);
                        while (operators.Peek().Kind != TokenKind.Open)
                            output.Add(operators.Pop());
                        operators.Pop();
                        if (closesCall)
                        {
                            Token function = operators.Pop();
                            function.ArgCount = argCounts.Pop() + (empty ? 0 : 1);
                            output.Add(function);
                        }
                        expectOperand = false;
                        break;
                }
            }
            if (isCall.Count > 0)
                return Fail2("Missing )", out error);
            if (expectOperand && tokens.Count > 0)
                return Fail2("The formula ends with an operator", out error);
            while (operators.Count > 0)
                output.Add(operators.Pop());
            error = String.Empty;
            return output;
        }

        private static List<Token> Fail2(string message, out string error)
        {
            error = message;
            return null;
        }

        private static List<Token> Tokenize(string script, out string error)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < script.Length)
            {
                char c = script[i];
                if (Char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (Char.IsDigit(c) || (c == '.' && i + 1 < script.Length && Char.IsDigit(script[i + 1])))
                {
                    int start = i;
                    while (i < script.Length && (Char.IsDigit(script[i]) || script[i] == '.'))
                        i++;
                    decimal number;
                    if (!Decimal.TryParse(script.Substring(start, i - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                        return Fail2(String.Format("Invalid number {0}", script.Substring(start, i - start)), out error);
                    tokens.Add(new Token { Kind = TokenKind.Number, Text = script.Substring(start, i - start), Value = number });
                }
                else if (c == '"' || c == '\'')
                {
                    int end = script.IndexOf(c, i + 1);
                    if (end < 0)
                        return Fail2("Text without end quote", out error);
                    string text = script.Substring(i + 1, end - i - 1);
                    tokens.Add(new Token { Kind = TokenKind.Text, Text = text, Value = text });
                    i = end + 1;
                }
                else if (Char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < script.Length && (Char.IsLetterOrDigit(script[i]) || script[i] == '_' || script[i] == '.'))
                        i++;
                    tokens.Add(new Token { Kind = TokenKind.Name, Text = script.Substring(start, i - start) });
                }
                else if ("+-*/".IndexOf(c) >= 0)
                {
                    tokens.Add(new Token { Kind = TokenKind.Operator, Text = c.ToString() });
                    i++;
                }
                else if (c == '(' || c == ')' || c == ',' || c == ';')
                {
                    tokens.Add(new Token { Kind = c == '(' ? TokenKind.Open : c == ')' ? TokenKind.Close : TokenKind.Comma, Text = c.ToString() });
                    i++;
                }
                else
                {
                    return Fail2(String.Format("Unexpected character {0}", c), out error);
                }
            }
            error = String.Empty;
            return tokens;
        }
    }

    /// <summary>
    /// Formulas of the calculated amount columns of a chart of accounts: a plain name is a column
    /// of the account row (amount1, amount2, balance, ...), e.g. amount1 - amount2.
    /// </summary>
    internal class TzScriptManagerPolish_CoaAmount : TzScriptManagerPolish
    {
        private class RowProvider : TzMethodsProvider
        {
            internal DataRow Row;

            internal override bool TryGetVariable(string name, out object value)
            {
                value = null;
                if (!Row.Table.Columns.Contains(name))
                    return false;
                value = Row[name];
                return true;
            }
        }

        /// <summary>The formula's value on the row (0 with an error).</summary>
        internal decimal GetAmount(DataRow row, string formula, out string error)
        {
            MethodsProvider = new RowProvider { Row = row };
            object value = Execute(formula, out error);
            return error == String.Empty && value != null ? (decimal)value : 0m;
        }
    }
}
