using PABCSystem;
using PABCSystem_implementation______;
using ExprParser;
using System;
using System.Collections.Generic;

namespace ExprParser_implementation______
{
//Разбор текста выражения; все индексы 1-based и включительные, как в Expr.FromString
public static class ExprParser_implementation______
        {
        /// <summary>
        /// The position of the next ch at or after from. Looking for '"', the first one ends the text;
        /// looking for anything else, whole "…" texts and (…) groups are stepped over. Past the end of
        /// the text when there is none.
        /// </summary>
        public static int FindNext(this string text, int from, char ch)
            {
            var i = from;
            while (i <= text.Length)
                {
                var c = text[i - 1];
                if (c == ch) return i;
                if (ch != '"' && c == '"') i = text.FindNext(i + 1, '"');
                else if (ch != '"' && c == '(') i = text.FindNext(i + 1, ')');
                i++;
                }
            return text.Length + 1;
            }
        
        /// <summary>
        /// One operand text[FirstIndex..SecondIndex]: (…), "…", a number, a name or name(…).
        /// </summary>
        public static Expr GetSimpleExpr(this string text, ExprCoord d)
            {
            var i1 = d.FirstIndex;
            var i2 = d.SecondIndex;
            if (i1 > i2) throw new EmptyExprException(text, i1);
            var c = text[i1 - 1];
            var i = i1;//Первый символ, который не подходит
            if (c == '(' || c == '"')
                {
                i = text.FindNext(i1 + 1, c == '(' ? ')' : '"');
                if (i == i2) return c == '(' ? Expr.FromString(text, i1 + 1, i2 - 1) : new SLiteralExpr(text.Substring(i1, i2 - i1 - 1));
                i++;
                }
            else if (c.IsDigit())
                {
                var dot = false;
                while (i <= i2 && (text[i - 1].IsDigit() || (text[i - 1] == '.' && !dot)))
                    {
                    dot = dot || text[i - 1] == '.';
                    i++;
                    }
                double val = 0;
                if (i > i2 && PABCSystem.PABCSystem.TryStrToFloat(text.Substring(i1 - 1, i2 - i1 + 1), ref val)) return new NLiteralExpr(val);
                }
            else if (c.IsLetter() || c == '_')
                {
                while (i <= i2 && (text[i - 1].IsLetter() || text[i - 1].IsDigit() || text[i - 1] == '_')) i++;
                var name = text.Substring(i1 - 1, i - i1);
                if (i > i2) return new VarExpr(name);
                if (text[i - 1] == '(')
                    {
                    var open = i;
                    i = text.FindNext(open + 1, ')');
                    if (i == i2) return new FuncExpr(name, SplitArgs(text, open, i2));
                    i++;
                    }
                }
            throw new InvalidCharException(text, i);
            }
        
        /// <summary>
        /// The texts between the parentheses at open and close, split at the commas that stand
        /// outside texts and nested groups.
        /// </summary>
        internal static string[] SplitArgs(string text, int open, int close)
            {
            var args = new List<string>();
            var start = open + 1;
            while (close > open + 1)
                {
                var comma = PABCSystem.PABCSystem.Min(text.FindNext(start, ','), close);
                args.Add(text.Substring(start - 1, comma - start));
                if (comma == close) break;
                start = comma + 1;
                }
            return args.ToArray();
            }
        
        /// <summary>
        /// '^' binds tighter than '*' and '/', which bind tighter than '+' and '-'. A run joined by
        /// '^' is one PowExpr, read left to right; a leading '-' stays on its whole term.
        /// </summary>
        public static Expr ParseOrderedOps(this string text, List<ExprCoord> coords)
            {
            var items = coords.ConvertAll(new SimpleExprFactory(text).CreateExpr);
            var sum = new PlusExpr();
            var i = 0;
            while (i < items.Count)
                {
                var termOp = items[i].Item1;
                var mlt = new MltExpr();
                var factorOp = ArithOp.mlt;
                while (true)
                    {
                    var pow = new PowExpr();
                    pow.Positive.Add(items[i].Item2);
                    for (i++; i < items.Count && items[i].Item1 == ArithOp.pow; i++) pow.Positive.Add(items[i].Item2);
                    (factorOp == ArithOp.divide ? mlt.Negative : mlt.Positive).Add(pow.Positive.Count == 1 ? pow.Positive[0] : pow);
                    if (i == items.Count || (items[i].Item1 != ArithOp.mlt && items[i].Item1 != ArithOp.divide)) break;
                    factorOp = items[i].Item1;
                    }
                (termOp == ArithOp.minus ? sum.Negative : sum.Positive).Add(mlt.Positive.Count + mlt.Negative.Count == 1 ? mlt.Positive[0] : mlt);
                }
            return (sum.Positive.Count == 1 && sum.Negative.Count == 0) ? sum.Positive[0] : sum;
            }
        }
}
