using PABCSystem;
using ExprParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExprParser
{
	//Главная оптимизированная операция вычисляется через этот делегат
public delegate void CalcProc();

	//Базовый класс для оптимизированных выражений, возвращающих значения разных типов
public abstract class OptExprWrapper : IExpr
	{
		//Сюда разбиваем переменные, используемые в выражении, по типам
public string[] n_vars_names;//Имена переменных числовых типов
public double[] n_vars;//значения переменных числовых типов
//Имена переменных строкового типа
public string[] s_vars_names;
//Значения переменных строкового типа.
public string[] s_vars;
//Имена переменных не числового и не строкового типа.
public string[] o_vars_names;
public object[] o_vars;

//Главная оптимизированная операция
public CalcProc MainCalcProc;

public abstract OptExprBase GetMain();
public abstract void Optimize(List<string> nvn, List<string> svn);
public abstract void FinalOptimize(List<string> nvn, List<string> svn);
public abstract object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars);

//Раскладываем переменные по типам, фиксируем их и оптимизируем выражение
protected internal OptExprBase OptBase(OptExprBase me, List<string> nvn, List<string> svn)
    {
        // Undoes the fixing from any earlier pass using the current name arrays, so the expression
        // can be re-sorted and re-fixed; on the first pass these arrays may still be null.
        var e = me.UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
        var tnvn = new List<string>();//Имена присутствующих в этом выражении переменных
        var tsvn = new List<string>();
        var tovn = new List<string>();
        // Null filters are passed so every variable name in the expression is returned. A name
        // found in both nvn and svn is treated as numeric, because nvn is checked first.
        foreach (string vn in e.GetVarNames(null, null, null))
        {
            if (nvn.Contains(vn))
                tnvn.Add(vn);
            else if (svn.Contains(vn))
                tsvn.Add(vn);
            else
                tovn.Add(vn);
        }
        // Slots start at 0, "" and null; StartCalc overwrites them before each evaluation. Only
        // names actually used get a slot, so three used names out of ten declared give arrays of
        // length three.
        var nv = PABCSystem.PABCSystem.ArrFill<double>(tnvn.Count, 0);
        var sv = PABCSystem.PABCSystem.ArrFill<string>(tsvn.Count, "");
        var ov = PABCSystem.PABCSystem.ArrFill<object>(tovn.Count, null);
        var nn = tnvn.ToArray();
        var sn = tsvn.ToArray();
        var on = tovn.ToArray();
        //Фиксируем переменные.
        e = e.FixVarExprs(nv, sv, ov, nn, sn, on);
        //Оптимизируем до "полного усвоения".
        e = e.Optimize().Openup().Optimize();
        // The fields are assigned only after fixing succeeds, so an exception above leaves the
        // previous names and values in place.
        n_vars_names = nn;
        s_vars_names = sn;
        o_vars_names = on;
        n_vars = nv;
        s_vars = sv;
        o_vars = ov;
        //Получаем оптимизированную функцию
        var calc = e.GetCalc();
        // A null calc means nothing is left to compute at run time, for example a folded literal,
        // and StartCalc then skips the call.
        MainCalcProc = calc != null ? new CalcProc(calc.Invoke) : null;
        return (OptExprBase)e;
    }

//То же, но с окончательной фиксацией переменных
protected internal OptExprBase FinalOptBase(OptExprBase me, List<string> nvn, List<string> svn)
    {
        // Same steps as OptBase, but FinalFixVarExprs is used instead of FixVarExprs. The two
        // bodies must be kept in step by hand.
        var e = me.UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
        var tnvn = new List<string>();//Имена присутствующих в этом выражении переменных
        var tsvn = new List<string>();
        var tovn = new List<string>();
        foreach (string vn in e.GetVarNames(null, null, null))
        {
            if (nvn.Contains(vn))
                tnvn.Add(vn);
            else if (svn.Contains(vn))
                tsvn.Add(vn);
            else
                tovn.Add(vn);
        }
        var nv = PABCSystem.PABCSystem.ArrFill<double>(tnvn.Count, 0);
        var sv = PABCSystem.PABCSystem.ArrFill<string>(tsvn.Count, "");
        var ov = PABCSystem.PABCSystem.ArrFill<object>(tovn.Count, null);
        var nn = tnvn.ToArray();
        var sn = tsvn.ToArray();
        var on = tovn.ToArray();
        //Фиксируем переменные.
        e = e.FinalFixVarExprs(nv, sv, ov, nn, sn, on);
        //Оптимизируем до "полного усвоения".
        e = e.Optimize().Openup().Optimize();
        n_vars_names = nn;
        s_vars_names = sn;
        o_vars_names = on;
        n_vars = nv;
        s_vars = sv;
        o_vars = ov;
        //Получаем оптимизированную функцию
        var calc = e.GetCalc();
        MainCalcProc = calc != null ? new CalcProc(calc.Invoke) : null;
        return (OptExprBase)e;
    }

//Процедура вычисления
protected internal void StartCalc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
    {
        //Заполняем массивы переменных значениями
        for (var i = 0; i < n_vars_names.Length; i++)
        {
            // A numeric variable missing from the dictionary evaluates as 0 rather than failing.
            var s = n_vars_names[i];
            if (n_vars.ContainsKey(s))
                this.n_vars[i] = n_vars[s];
            else
                this.n_vars[i] = 0;
        }

        for (var i = 0; i < s_vars_names.Length; i++)
        {
            var s = s_vars_names[i];
            // A missing string variable evaluates as the empty string.
            if (s_vars.ContainsKey(s))
                this.s_vars[i] = s_vars[s];
            else
                this.s_vars[i] = "";
        }

        // Variables of other types take a value from the numeric dictionary first, then from the
        // string dictionary, and are null if the name is in neither.
        for (var i = 0; i < o_vars_names.Length; i++)
        {
            var s = o_vars_names[i];
            if (n_vars.ContainsKey(s))
                o_vars[i] = n_vars[s];
            else if (s_vars.ContainsKey(s))
                o_vars[i] = s_vars[s];
            else
                o_vars[i] = null;
        }
        // The result is read afterwards from Main's res, so Calc is not reentrant: concurrent
        // calls share these arrays.
        if (MainCalcProc != null) MainCalcProc();//Вычисляем
    }

public static OptExprWrapper FromExpr(Expr e, List<string> n_vars_names, List<string> s_vars_names, Func<OptExprBase, OptExprBase> conv)
    {
        return ExprParser_implementation______.OptConverter.GetOptExprWrapper(e, n_vars_names, s_vars_names, conv);
    }

}

public class OptNExprWrapper:OptExprWrapper
{
	//Главная оптимизированная операция(она вычисляется, когда аназируется выражение
public OptNExprBase Main;
    public override OptExprBase GetMain() { return Main; }
    
//Процедура, на которую всё оптимизирует
public override void Optimize(List<string> nvn, List<string> svn) { 
        // The cast assumes optimization keeps a numeric expression numeric, and throws
        // InvalidCastException if it does not.
        Main = (OptNExprBase)OptBase(Main, nvn, svn);
    }
//Процедура, на которую всё оптимизирует
public override void FinalOptimize(List<string> nvn, List<string> svn) { 
        Main = (OptNExprBase)FinalOptBase(Main, nvn, svn);
    }
    
//Метод вычисления
public double CalcN(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
    {
        StartCalc(n_vars, s_vars);
        // res holds whatever the last evaluation wrote; when MainCalcProc is null it is the value
        // left by folding.
        return Main.res;
    }
public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
    {
        return CalcN(n_vars,s_vars);
    }
	public OptNExprWrapper(OptNExprBase Main)
	{
	this.Main = Main;
	}
	protected internal OptNExprWrapper()
	{
	}
//Вернуть строку, "описывающую" выражение
public override string ToString() {
        return Main.ToString();
    }

}

public class OptSExprWrapper:OptExprWrapper
{
//Главная оптимизированная операция(она вычисляется, когда аназируется выражение
public OptSExprBase Main;
    public override OptExprBase GetMain() { return Main; }
//Процедура, на которую всё оптимизирует
public override void Optimize(List<string> nvn, List<string> svn) { 
        Main = (OptSExprBase)OptBase(Main, nvn, svn);
    }
//Процедура, на которую всё оптимизирует
public override void FinalOptimize(List<string> nvn, List<string> svn) { 
        Main = (OptSExprBase)FinalOptBase(Main, nvn, svn);
    }
//Метод вычисления
public string CalcS(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
    {
        StartCalc(n_vars, s_vars);
        // The result comes from res, which StartCalc's call has just filled.
        return Main.res;
    }
public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
    {
        return CalcS(n_vars,s_vars);
    }
	public OptSExprWrapper(OptSExprBase Main)
	{
	this.Main = Main;
	}
	protected internal OptSExprWrapper()
	{
	}
//Вернуть строку, "описывающую" выражение
public override string ToString() {
        return Main.ToString();
    }

}

public class OptOExprWrapper:OptExprWrapper
{
//Главная оптимизированная операция(она вычисляется, когда аназируется выражение
public OptExprBase Main;
    public override OptExprBase GetMain() { return Main; }
//Процедура, на которую всё оптимизирует
public override void Optimize(List<string> nvn, List<string> svn) { 
        Main = OptBase(Main, nvn, svn);
        }
//Процедура, на которую всё оптимизирует
public override void FinalOptimize(List<string> nvn, List<string> svn) { 
        Main =  FinalOptBase(Main, nvn, svn);
        }
//Метод вычисления
public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
    {
    StartCalc(n_vars, s_vars);
    // GetRes is used because the result type is not known here.
    return Main.GetRes();
    }
	public OptOExprWrapper(OptOExprBase Main)
	{
	this.Main = Main;
	}
	protected internal OptOExprWrapper()
	{
	}
//Вернуть строку, "описывающую" выражение
public override string ToString() {
        return Main.ToString();
    }

}
}
