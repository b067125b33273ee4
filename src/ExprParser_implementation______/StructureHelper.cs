/*
 * Supports parsing and optimizing expressions. ExprCoord records where one operand lies in the
 * text and which operator joins it to its left neighbour. CoordRecorder builds the ordered list of
 * those records as a shared IndexCounter moves across the text, and SimpleExprFactory turns each
 * record into an operator and sub-expression pair. The rest defines function nodes for the
 * optimized tree, with one base for numeric results and one for string results; each node passes
 * the tree passes down to its parameters in place, folds itself into a literal once all parameters
 * are literals, and builds a calculation chain that runs the parameters before the function
 * itself.
 */
using PABCSystem;
using ExprParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExprParser_implementation______
{
//Операция, связывающая выражение с предыдущим
public enum ArithOp { none, plus, minus, mlt, divide, pow }

/// <summary>
/// Takes an operator; its signature matches CoordRecorder.AddCoord.
/// </summary>
public delegate void OpInvoker(ArithOp a);

/// <summary>
/// Parameterless callback; OptFunc_DeflyNum takes one as its handler for values that are not
/// numbers.
/// </summary>
public delegate void ActionWrapper();

/// <summary>
/// A value type, so a copy added to a list is not changed by later writes to the original.
/// </summary>
public struct ExprCoord
{
	public ArithOp Op;//Операция, с которой было связано выражение(слева)
	/// <summary>
	/// FirstIndex and SecondIndex are the first and last positions of one operand in the text,
	/// 1-based and inclusive, and Op joins it to the operand on its left.
	/// </summary>
	public int FirstIndex;//Индекс первого символа выражения
	public int SecondIndex;//Индекс последнего символа выражения

/// <summary>
/// Two coords are equal only when the operator and both indices all match.
/// </summary>
public static bool operator==(ExprCoord a, ExprCoord b)
            {
            if (a.Op!=b.Op) return false;
            if (a.FirstIndex!=b.FirstIndex) return false;
            if (a.SecondIndex!=b.SecondIndex) return false;
            return true;
            }
/// <summary>
/// The exact negation of ==: true as soon as any one of the three fields differs.
/// </summary>
public static bool operator!=(ExprCoord a, ExprCoord b)
            {
            if (a.Op!=b.Op) return true;
            if (a.FirstIndex!=b.FirstIndex) return true;
            if (a.SecondIndex!=b.SecondIndex) return true;
            return false;
            }
}

public class SimpleExprFactory
        {
        /// <summary>
        /// The source text that every ExprCoord passed to CreateExpr indexes into.
        /// </summary>
        public string text = "";
        
        public SimpleExprFactory(string _text)
        {
        text = _text;
        }
        
        protected internal SimpleExprFactory()
        {
        }
        
        public Tuple<ArithOp, Expr> CreateExpr(ExprCoord d)
        {
        // GetSimpleExpr cuts the piece of text that d describes.
        return Tuple.Create(d.Op, ExprParser_implementation______.GetSimpleExpr(text, d));
        }
        }
/// <summary>
/// As a reference type, one instance can be held by several objects that all see changes to
/// Current.
/// </summary>
public class IndexCounter
        {
        public int Current;
        
        public IndexCounter(int _i1)
        {
        Current = _i1;
        }
        
        protected internal IndexCounter()
        {
        }
        
        }
        //Вспомогательный класс, при разборе выражений
public class CoordRecorder
        {
        public IndexCounter Counter;//позиция
        public List<ExprCoord> Coords;//результирующий СЕКВЕНЦИАЛЬНЫЙ список(т.е. каждое следующее решается с учетом предыдущего)
        /// <summary>
        /// Operand being built: its FirstIndex and Op are set when it starts, and its SecondIndex
        /// only when the next operator closes it.
        /// </summary>
        public ExprCoord curr;//Текущий coord
        
        /// <summary>
        /// Expects Counter.Current on a one-character operator. It closes curr just before that
        /// character, stores a copy, and starts the next operand just after it with Op a. For
        /// "ab+cd" with curr.FirstIndex 1 and Current 3 at '+', the stored coord spans 1..2 and the
        /// new one starts at 4 with Op plus. The operand after the last operator stays in curr and
        /// is not added here. Coords must already be a list.
        /// </summary>
        public void AddCoord(ArithOp a)
                    {
                    curr.SecondIndex = Counter.Current - 1;
                    Coords.Add(curr);
                    Counter.Current = Counter.Current + 1;
                    curr.FirstIndex = Counter.Current;
                    curr.Op = a;
                    }
        }
        
        
//Базовый класс функций с числовым результатом
public abstract class OptNFuncExpr:OptNExprBase
        {
        /// <summary>
        /// Parameters, replaced slot by slot by TransformPars, so the children change while this
        /// node object itself is kept.
        /// </summary>
        public OptExprBase[] par;//Параметры
        public string name;//Имя функции
        
        /// <summary>
        /// Run by the constructors and after each Optimize pass, because optimizing a parameter can
        /// change its result type.
        /// </summary>
        public abstract void CheckParams();
        public abstract Type[] GetTps();
        
        /// <summary>
        /// The count must be GetTps' count, and each parameter's result type the expected one or
        /// object, which is only known when calculating.
        /// </summary>
        public void CheckParamsBase()
            {
            CheckParamsOf(this, name, par, GetTps());
            }
        
        internal static void CheckParamsOf(OptExprBase sender, string name, OptExprBase[] par, Type[] tps)
            {
            // The count is checked first, so the type loop below can index tps by parameter
            // position.
            if (par.Length != tps.Length) throw new InvalidFuncParamCountException(sender, name, tps.Length, par.Length);
            for (var i = 0; i < par.Length; i++)
                {
                var t = par[i].GetResType();
                if (t != tps[i] && t != typeof (object)) throw new InvalidFuncParamTypesException(sender, name, i, tps[i], t);
                }
            }
        
        /// <summary>
        /// Writes each result back into the same slot, so the caller's array itself is changed.
        /// </summary>
        internal static void TransformPars(OptExprBase[] par, Func<IOptExpr, IOptExpr> f)
            {
            for (var i = 0; i < par.Length; i++)
                par[i] = f(par[i]) as OptExprBase;
            }
        
        /// <summary>
        /// Optimizes the parameters and tells whether all of them became literals.
        /// </summary>
        internal static bool OptimizePars(OptExprBase[] par)
            {
            // Each parameter gets optimize, open up, optimize again, the same sequence
            // OptExprWrapper applies to a whole expression.
            TransformPars(par, p => p.Optimize().Openup().Optimize());
            return par.All(p => p is IOptLiteralExpr);
            }
        
        /// <summary>
        /// Names are gathered parameter by parameter in order, and no duplicates are removed here.
        /// </summary>
        public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
            {
            return par.SelectMany(new VarNameFinder(nn, ns, no).CollectPositiveVarNames);
            }
        /// <summary>
        /// This pass, like unfixing, final fixing and opening up, replaces only the parameters and
        /// returns this node unchanged.
        /// </summary>
        public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
            {
            TransformPars(par, new VarFixer(sn, ss, so, nn, ns, no).ApplyFixVarExprs);
            return this;
            }
        public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
            {
            TransformPars(par, new VarUnfixer(nn, ns, no).ApplyUnFixVarExprs);
            return this;
            }
        public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
            {
            TransformPars(par, new FinalVarFixer(sn, ss, so, nn, ns, no).ApplyFinalFixVarExprs);
            return this;
            }
        public override IOptExpr Openup()
            {
            TransformPars(par, p => p.Openup());
            return this;
            }
        
        /// <summary>
        /// With only literal parameters the function is run once and its result kept as a literal.
        /// </summary>
        public override IOptExpr Optimize()
            {
            // Parameters are optimized before CheckParams so that the check sees their final
            // result types. With only literal parameters, such as Length("abc"), the chain runs
            // once, res becomes 3, and a numeric literal replaces this node.
            var literal = OptimizePars(par);
            this.CheckParams();
            if (!literal) return this;
            GetCalc()?.Invoke();
            return new OptNLiteralExpr(res);
            }
        
        //Сначала вычисляются параметры, свой Calc добавляет наследник
        public override Action GetCalc()
            {
            // Starting from null, += joins the parameters' calculations left to right. If none
            // adds one, the result stays null, which Optimize handles with ?.Invoke.
            Action res = null;
            foreach (var p in par)
                res += p.GetCalc();
            return res;
            }
        
        public override string ToString()
            {
            return $"{name}({string.Join<OptExprBase>(",", par)})";
            }
        }
//Базовый класс функций со строковым результатом
public abstract class OptSFuncExpr:OptSExprBase
        {
        public OptExprBase[] par;//Параметры
        public string name;//Имя функции
        
        public abstract void CheckParams();
        public abstract Type[] GetTps();
        
        /// <summary>
        /// Uses OptNFuncExpr's static helpers, so both bases check and transform parameters the
        /// same way.
        /// </summary>
        public void CheckParamsBase()
            {
            OptNFuncExpr.CheckParamsOf(this, name, par, GetTps());
            }
        
        public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
            {
            return par.SelectMany(new VarNameFinder(nn, ns, no).CollectPositiveVarNames);
            }
        public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
            {
            OptNFuncExpr.TransformPars(par, new VarFixer(sn, ss, so, nn, ns, no).ApplyFixVarExprs);
            return this;
            }
        public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
            {
            OptNFuncExpr.TransformPars(par, new VarUnfixer(nn, ns, no).ApplyUnFixVarExprs);
            return this;
            }
        public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
            {
            OptNFuncExpr.TransformPars(par, new FinalVarFixer(sn, ss, so, nn, ns, no).ApplyFinalFixVarExprs);
            return this;
            }
        public override IOptExpr Openup()
            {
            OptNFuncExpr.TransformPars(par, p => p.Openup());
            return this;
            }
        /// <summary>
        /// The same folding as the numeric base, except that the literal produced holds a string.
        /// </summary>
        public override IOptExpr Optimize()
            {
            var literal = OptNFuncExpr.OptimizePars(par);
            this.CheckParams();
            if (!literal) return this;
            GetCalc()?.Invoke();
            return new OptSLiteralExpr(res);
            }
        public override Action GetCalc()
            {
            Action res = null;
            foreach (var p in par)
                res += p.GetCalc();
            return res;
            }
        
        public override string ToString()
            {
            return $"{name}({string.Join<OptExprBase>(",", par)})";
            }
        }
        
//Это функции для типичных строковых операций
public class OptFunc_Length:OptNFuncExpr
        {
        public override void CheckParams()
            {
            this.CheckParamsBase();
            }
        public override Type[] GetTps()
            {
            return new Type[] { typeof (string) };
            }
        /// <summary>
        /// A parameter with an object result passes CheckParams, so the value is checked again here
        /// when calculating. A null result is reported with a null type.
        /// </summary>
        public void Calc()
            {
            var r = par[0].GetRes();
            if (r is string)
                res = (r as string).Length;
            else
                throw new InvalidFuncParamTypesException(this, name, 0, typeof (string), r != null ? r.GetType() : null);
            }
        
        public override Action GetCalc()
            {
            // The parameters' calculations come first in the chain, so par[0].GetRes() already
            // holds the current value when Calc runs.
            return base.GetCalc()+Calc;
            }
        
        public OptFunc_Length(OptExprBase[] par)
            {
            this.par = par;
            name="Length";
            // Checking here makes a wrong argument count or type fail as soon as the node is
            // built.
            this.CheckParams();
            }
        
        protected internal OptFunc_Length()
            {
            }
            }
public class OptFunc_Num:OptNFuncExpr
        {
        public override void CheckParams()
            {
            this.CheckParamsBase();
            }
        public override Type[] GetTps()
            {
            return new Type[] { typeof (string) };
            }
        public void Calc()
            {
            var r = par[0].GetRes();
            // TryStrToFloat writes straight into res. A non-string or an unparseable string both
            // raise the same parameter-type exception.
            if (!(r is string && PABCSystem.PABCSystem.TryStrToFloat(r as string ,ref res))) throw new InvalidFuncParamTypesException(this, name, 0, typeof (string), r != null ? r.GetType() : null);
            }
        
        public override Action GetCalc()
            {
            return base.GetCalc()+Calc;
            }
        
        public OptFunc_Num(OptExprBase[] par)
            {
            this.par = par;
            name="Num";
            this.CheckParams();
            }
        
        protected internal OptFunc_Num()
            {
            }
            }
public class OptFunc_Ord:OptNFuncExpr
        {
        public override void CheckParams()
            {
            this.CheckParamsBase();
            }
        public override Type[] GetTps()
            {
            return new Type[] { typeof (string) };
            }
        public void Calc()
            {
            var r = par[0].GetRes();
            // Only a one-character string passes, and its UTF-16 code becomes the result, e.g. "A"
            // gives 65. An empty or longer string raises the parameter-type exception.
            if (r is string a && a.Length == 1)
                res = (uint)a[0];
            else
                throw new InvalidFuncParamTypesException(this, name, 0, typeof (string), r != null ? r.GetType() : null);
            }
        
        public override Action GetCalc()
            {
            return base.GetCalc()+Calc;
            }
        
        public OptFunc_Ord(OptExprBase[] par)
            {
            this.par = par;
            name="Ord";
            this.CheckParams();
            }
        
        protected internal OptFunc_Ord()
            {
            }
            }
public class OptFunc_DeflyNum:OptNFuncExpr
        {
        /// <summary>
        /// Invoked on a value that is not a number; unless the constructor gets another handler, it
        /// is DefaultIfNot, which throws.
        /// </summary>
        internal Action NotNumHandler;
        public override void CheckParams()
            {
            // The count is checked by hand instead of through CheckParamsBase, so any parameter
            // type is accepted except one with a string result, which goes to the handler.
            if (!(par.Length == 1)) throw new InvalidFuncParamCountException(this, name, 1, par.Length);
            if (par[0] is OptSExprBase) NotNumHandler();
            }
        public override Type[] GetTps()
            {
            return new Type[] { typeof (object) };
            }
        public void Calc()
            {
            var r = par[0].GetRes();
            // Doubles pass through and null counts as 0. Anything else goes to the handler, and if
            // the handler returns, res keeps its previous value.
            if (r is double)
                res = (double)r;
            else if (r == null) res = 0;
            else NotNumHandler();
            }
        
        internal void DefaultIfNot()
            {
            throw new ExpectedNumValueException(this);
            }
        
        public override IOptExpr Optimize()
            {
            // The parameter is checked before and after it is optimized, because optimizing can
            // show that it yields a string. A parameter that is already numeric replaces this
            // node. Any other literal folds to a numeric literal, which is 0 unless the literal's
            // value is a double.
            this.CheckParams();
            par[0] = par[0].Optimize().Openup().Optimize() as OptExprBase;
            this.CheckParams();
            if (par[0] is OptNExprBase) return par[0];
            else if (par[0] is IOptLiteralExpr) {
                var res = par[0].GetRes();
                if (res is double)
                    return new OptNLiteralExpr((double)res);
                else
                    return new OptNLiteralExpr(0);
            }
            return this;
            }
        
        public override Action GetCalc()
            {
            return base.GetCalc()+Calc;
            }
        
        public OptFunc_DeflyNum(OptExprBase[] par, ActionWrapper ifnot)
            {
            this.par = par;
            name="DeflyNum";
            // A null ifnot selects DefaultIfNot, and the chosen callback is wrapped as a plain
            // Action.
            var handler = ifnot != null ? ifnot : new ActionWrapper(this.DefaultIfNot);
            this.NotNumHandler = new Action(handler.Invoke);
            this.CheckParams();
            }
        
        protected internal OptFunc_DeflyNum()
            {
            }
            }
public class OptFunc_Str:OptSFuncExpr
        {
        public override void CheckParams()
            {
            // Only the count is checked; a parameter of any type is accepted and converted in
            // Calc.
            if (!(par.Length == 1)) throw new InvalidFuncParamCountException(this, name, 1, par.Length);
            }
        public override Type[] GetTps()
            {
            return new Type[] { typeof (object) };
            }
        public void Calc()
            {
            var r = par[0].GetRes();
            // Doubles are formatted with NumberFormat and null becomes an empty string. Any other
            // value goes through the as string cast, which gives null for a value that is not a
            // string.
            if (r is double a)
                res = a.ToString(NumberFormat);
            else if (r == null) res = "";
            else res = r as string;
            }
        
        public override IOptExpr Optimize()
            {
            this.CheckParams();
            // A parameter that already yields a string replaces this node. A literal folds to a
            // string literal: the formatted number for a double, and an empty string otherwise.
            par[0] = par[0].Optimize().Openup().Optimize() as OptExprBase;
            if (par[0] is OptSExprBase) return par[0];
            else if (par[0] is IOptLiteralExpr) {
                var res = par[0].GetRes();
                if (res is double v)
                    return new OptSLiteralExpr(v.ToString(NumberFormat));
                else return new OptSLiteralExpr("");
            }
            return this;
            }
        
        public override Action GetCalc()
            {
            return base.GetCalc()+Calc;
            }
        
        public OptFunc_Str(OptExprBase[] par)
            {
            this.par = par;
            name="Str";
            this.CheckParams();
            }
        
        protected internal OptFunc_Str()
            {
            }
        }
}
