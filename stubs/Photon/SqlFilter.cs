// Stands in for the Photon server's SQL-lobby matchmaking filter (in-process, one local client): evaluates a filter such as
// "C0 = 1 AND C1 = 'x' AND C8 NOT LIKE '%7%'" over a room's lobby-listed custom properties, with SQL's NULL logic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    internal class SqlFilter
    {
        private readonly List<string> tokens = new List<string>();
        private readonly Hashtable row;
        private int pos;

        private SqlFilter(string filter, Hashtable row)
        {
            this.row = row;
            int i = 0;
            while (i < filter.Length)
            {
                char c = filter[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    var text = new StringBuilder().Append('\'');
                    for (i++; ; i++)
                    {
                        if (i >= filter.Length) throw new FormatException("Unterminated string in SQL filter: " + filter);
                        if (filter[i] == c && (i + 1 >= filter.Length || filter[i + 1] != c)) break;
                        if (filter[i] == c) i++;
                        text.Append(filter[i]);
                    }
                    i++;
                    tokens.Add(text.ToString());
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '.' || (c == '-' && i + 1 < filter.Length && char.IsDigit(filter[i + 1])))
                {
                    int start = i++;
                    while (i < filter.Length && (char.IsLetterOrDigit(filter[i]) || filter[i] == '_' || filter[i] == '.')) i++;
                    tokens.Add(filter.Substring(start, i - start));
                }
                else
                {
                    int len = i + 1 < filter.Length && "<>=!".IndexOf(c) >= 0 && "<>=".IndexOf(filter[i + 1]) >= 0 ? 2 : 1;
                    tokens.Add(filter.Substring(i, len));
                    i += len;
                }
            }
        }

        /// <summary>
        /// Photon evaluates a lobby filter on its server and the client library only sends the
        /// filter text; here it is evaluated on the spot against one room's property table.
        /// </summary>
        internal static bool Matches(string filter, Hashtable row)
        {
            if (string.IsNullOrWhiteSpace(filter)) return true;
            var parser = new SqlFilter(filter, row);
            bool? result = parser.Or();
            if (parser.pos != parser.tokens.Count) throw new FormatException("Unexpected '" + parser.tokens[parser.pos] + "' in SQL filter: " + filter);
            return result == true;
        }

        private string Peek => pos < tokens.Count ? tokens[pos] : null;

        private bool Accept(string word)
        {
            if (!string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase)) return false;
            pos++;
            return true;
        }

        private bool? Or()
        {
            bool? left = And();
            while (Accept("OR"))
            {
                bool? right = And();
                left = left == true || right == true ? true : left == null || right == null ? (bool?)null : false;
            }
            return left;
        }

        private bool? And()
        {
            bool? left = Not();
            while (Accept("AND"))
            {
                bool? right = Not();
                left = left == false || right == false ? false : left == null || right == null ? (bool?)null : true;
            }
            return left;
        }

        private bool? Not()
        {
            if (Accept("NOT")) return !Not();
            return Comparison();
        }

        private bool? Comparison()
        {
            if (Accept("("))
            {
                bool? inner = Or();
                if (!Accept(")")) throw new FormatException("Missing ')' in SQL filter");
                return inner;
            }
            object left = Value();
            bool negate = Accept("NOT");
            if (Accept("LIKE"))
            {
                object pattern = Value();
                if (left == null || pattern == null) return null;
                string regex = "^" + Regex.Escape(Text(pattern)).Replace("%", ".*").Replace("_", ".") + "$";
                return Regex.IsMatch(Text(left), regex, RegexOptions.IgnoreCase | RegexOptions.Singleline) != negate;
            }
            if (negate) throw new FormatException("Expected LIKE after NOT in SQL filter");
            string op = Peek;
            pos++;
            object right = Value();
            if (left == null || right == null) return null;
            int order = Compare(left, right);
            switch (op)
            {
                case "=": case "==": return order == 0;
                case "<>": case "!=": return order != 0;
                case "<": return order < 0;
                case "<=": return order <= 0;
                case ">": return order > 0;
                case ">=": return order >= 0;
                default: throw new FormatException("Unknown operator '" + op + "' in SQL filter");
            }
        }

        private object Value()
        {
            string token = Peek ?? throw new FormatException("SQL filter ends early");
            pos++;
            if (token[0] == '\'') return token.Substring(1);
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) return number;
            if (token.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
            object value = row[token];
            if (value == null || value is string) return value;
            if (value is bool flag) return flag ? 1d : 0d;
            TypeCode code = Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : (object)value.ToString();
        }

        private static string Text(object value) => value is double d ? d.ToString(CultureInfo.InvariantCulture) : (string)value;

        private static int Compare(object left, object right)
        {
            if (left is double a && right is double b) return a.CompareTo(b);
            if (left is double x && double.TryParse((string)right, NumberStyles.Float, CultureInfo.InvariantCulture, out double y)) return x.CompareTo(y);
            if (right is double v && double.TryParse((string)left, NumberStyles.Float, CultureInfo.InvariantCulture, out double u)) return u.CompareTo(v);
            return string.CompareOrdinal(Text(left), Text(right));
        }
    }
}
