/*
 * Turns a parsed Expr tree into an OptExprBase tree and wraps it for calculation. GetOptExpr walks
 * the tree recursively, and GetOptFunc handles function calls by name. GetOptExprWrapper first
 * optimizes inside a general OptOExprWrapper. If the optimized root is numeric or text, it moves
 * that root, the bound variable tables and the calc procedure into an OptNExprWrapper or
 * OptSExprWrapper. The wrapper type therefore follows the optimized result, so "2*3+x" with x
 * numeric gives OptNExprWrapper, while "a-b" with no names stays OptOExprWrapper.
 */
using PABCSystem_implementation______;
using ExprParser;
using System;
using System.Collections.Generic;

namespace ExprParser_implementation______
{
//Превращает разобранное дерево в оптимизированное выражение и обёртку нужного типа
public static class OptConverter
        {
        /// <summary>
        /// Converts e, applies conv to the whole when it is not null, then binds and optimizes it;
        /// the wrapper returned has the type of the optimized result.
        /// </summary>
        public static OptExprWrapper GetOptExprWrapper(Expr e, List<string> nvn, List<string> svn, Func<OptExprBase, OptExprBase> conv)
            {
            var main = GetOptExpr(e);
            if (conv != null) main = conv(main);
            // The general wrapper comes first because the result type is only known after Optimize
            // has run.
            var w = new OptOExprWrapper();
            w.Main = main;
            w.Optimize(nvn, svn);
            OptExprWrapper res;
            // This tests w.Main as Optimize left it, not the root passed in before the call.
            if (w.Main is OptNExprBase) res = new OptNExprWrapper(w.Main as OptNExprBase);
            else if (w.Main is OptSExprBase) res = new OptSExprWrapper(w.Main as OptSExprBase);
            else return w;
            // These copies let the typed wrapper reuse the tables and procedure bound by Optimize,
            // without optimizing a second time.
            res.n_vars_names = w.n_vars_names;
            res.n_vars = w.n_vars;
            res.s_vars_names = w.s_vars_names;
            res.s_vars = w.s_vars;
            res.o_vars_names = w.o_vars_names;
            res.o_vars = w.o_vars;
            res.MainCalcProc = w.MainCalcProc;
            return res;
            }
        
        /// <summary>
        /// Leaf nodes map one to one. Any complex node that is neither PowExpr nor MltExpr becomes
        /// an OptOPlusExpr.
        /// </summary>
        public static OptExprBase GetOptExpr(Expr e)
            {
            if (e is NLiteralExpr) return new OptNLiteralExpr((e as NLiteralExpr).val);
            if (e is SLiteralExpr) return new OptSLiteralExpr((e as SLiteralExpr).val);
            if (e is VarExpr) return new OptVarExpr((e as VarExpr).name);
            if (e is FuncExpr) return GetOptFunc(e as FuncExpr);
            var c = e as ComplexExpr;
            if (e is PowExpr) return new OptNPowExpr { Positive = c.Positive.ConvertAll(GetOptExpr) };
            if (e is MltExpr) return new OptOMltExpr { Positive = c.Positive.ConvertAll(GetOptExpr), Negative = c.Negative.ConvertAll(GetOptExpr) };
            return new OptOPlusExpr { Positive = c.Positive.ConvertAll(GetOptExpr), Negative = c.Negative.ConvertAll(GetOptExpr) };
            }
        
        /// <summary>
        /// Arguments are converted before the name is matched. Names are matched exactly, and any
        /// other name throws UnknownFunctionNameException.
        /// </summary>
        public static OptExprBase GetOptFunc(FuncExpr f)
            {
            var par = f.Args.ConvertAll(GetOptExpr);
            switch (f.name)
                {
                case "Length": return new OptFunc_Length(par);
                case "Num": return new OptFunc_Num(par);
                case "Ord": return new OptFunc_Ord(par);
                case "DeflyNum": return new OptFunc_DeflyNum(par, null);
                case "Str": return new OptFunc_Str(par);
                default: throw new UnknownFunctionNameException(f, f.name);
                }
            }
        }
}
