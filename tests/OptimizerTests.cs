/*
 * Compiles texts with lists of numeric and text variable names. It then checks the wrapper type,
 * the literals folded at compile time, the calculated results, re-optimizing, and which misuse
 * throws at compile time versus at calculation time.
 */
using System;
using System.Collections.Generic;
using ExprParser;
using Xunit;

public class OptimizerTests
{
	static OptExprWrapper Compile(string text, string[] numNames, string[] strNames, Func<OptExprBase, OptExprBase> conv = null)
	{
		return OptExprWrapper.FromExpr(Expr.FromString(text), new List<string>(numNames), new List<string>(strNames), conv);
	}

	static readonly string[] None = new string[0];

	[Fact]
	public void CompilingFoldsLiteralsAndTypesTheWrapper()
	{
		var sum = Compile("2*3+x", new[] { "x" }, None);
		Assert.IsType<OptNExprWrapper>(sum);
		// 2*3 folds to 6, and x is bound as n_vars[0] because it is the first numeric name.
		Assert.Equal("( [6+n_vars[0]]-[] )", sum.ToString());

		var text = Compile("\"a\"+1", None, None);
		Assert.IsType<OptSExprWrapper>(text);
		// A text plus a number folds to the text "a1".
		Assert.Equal("\"a1\"", text.ToString());

		Assert.Equal("3", Assert.IsType<OptSExprWrapper>(Compile("1+2", None, None, OptExprBase.AsStrExpr)).CalcS(null, null));
		var num = Assert.IsType<OptNExprWrapper>(Compile("x", None, None, o => OptExprBase.AsDefinitelyNumExpr(o, null)));
		Assert.Equal(4, num.CalcN(new Dictionary<string, double> { ["x"] = 4 }, new Dictionary<string, string>()));
		// a and b are in neither list, so their type stays open and the wrapper stays general.
		Assert.IsType<OptOExprWrapper>(Compile("a-b", None, None));
	}

	[Fact]
	public void CalculatesNumbersTextsAndFunctionsWithVariables()
	{
		var n = new Dictionary<string, double> { ["x"] = 8, ["y"] = 2, ["o"] = 4 };
		var s = new Dictionary<string, string> { ["s"] = "abc", ["t"] = "2.5", ["c"] = "A" };
		string[] numNames = { "x", "y" }, strNames = { "s", "t", "c" };
		// 8+2*2-8/4^2 = 8+4-0.5 = 11.5.
		Assert.Equal(11.5, ((OptNExprWrapper)Compile("x+y*2-x/4^y", numNames, strNames)).CalcN(n, s));
		// The number y becomes "2", and "-"*2 repeats the text, giving "abc2--".
		Assert.Equal("abc2--", Compile("s+y+\"-\"*y", numNames, strNames).Calc(n, s));
		// Length("abc")=3, Num("2.5")=2.5, Ord("A")=65, and o is read untyped as 4, so
		// 3+2.5+65+4=74.5.
		Assert.Equal(74.5, ((OptNExprWrapper)Compile("Length(s)+Num(t)+Ord(c)+DeflyNum(o)", numNames, strNames)).CalcN(n, s));
		Assert.Equal("8!", ((OptSExprWrapper)Compile("Str(x)+\"!\"", numNames, strNames)).CalcS(n, s));
	}

	[Fact]
	public void ReoptimizingBindsVariablesAgain()
	{
		var any = Compile("a+b", None, None);
		Assert.Equal(3.0, any.Calc(new Dictionary<string, double> { ["a"] = 1, ["b"] = 2 }, new Dictionary<string, string>()));
		// Binding a and b as text switches the same tree from a sum of 3 to the concatenation
		// "xy".
		any.Optimize(new List<string>(), new List<string> { "a", "b" });
		Assert.Equal("xy", any.Calc(new Dictionary<string, double>(), new Dictionary<string, string> { ["a"] = "x", ["b"] = "y" }));

		var num = (OptNExprWrapper)Compile("x*2+1", new[] { "x" }, None);
		num.Optimize(new List<string> { "x" }, new List<string>());
		Assert.Equal(7, num.CalcN(new Dictionary<string, double> { ["x"] = 3 }, null));
		// After FinalOptimize, x is still read at calculation time: 4*2+1=9.
		num.FinalOptimize(new List<string> { "x" }, new List<string>());
		Assert.Equal(9, num.CalcN(new Dictionary<string, double> { ["x"] = 4 }, null));

		var text = (OptSExprWrapper)Compile("s+\"!\"", None, new[] { "s" });
		text.Optimize(new List<string>(), new List<string> { "s" });
		Assert.Equal("a!", text.CalcS(null, new Dictionary<string, string> { ["s"] = "a" }));
	}

	[Theory]
	[InlineData("f(1)", typeof(UnknownFunctionNameException))]
	[InlineData("Length(\"a\",\"b\")", typeof(InvalidFuncParamCountException))]
	[InlineData("Length(1)", typeof(InvalidFuncParamTypesException))]
	[InlineData("Num(\"x\")", typeof(InvalidFuncParamTypesException))]
	[InlineData("DeflyNum(s)", typeof(ExpectedNumValueException))]
	[InlineData("\"a\"-1", typeof(CannotSubStringExprException))]
	[InlineData("\"a\"/2", typeof(CannotDivStringExprException))]
	[InlineData("\"a\"^2", typeof(CannotPowStringException))]
	[InlineData("\"a\"*s", typeof(CannotMltALotStringsException))]
	[InlineData("\"a\"*(0-2)", typeof(CanNotMltNegStringException))]
	[InlineData("\"a\"*1.5", typeof(CannotConvertToIntException))]
	[InlineData("\"ab\"*1000000000", typeof(TooBigStringException))]
	public void MisuseThrowsWhileCompiling(string text, Type exception)
	{
		// Each case has s as a text name and fails while compiling, before any calculation.
		Assert.Throws(exception, () => Compile(text, None, new[] { "s" }));
	}

	[Theory]
	[InlineData("a-b", typeof(CannotSubStringExprException))]
	[InlineData("a*b", typeof(CannotConvertToIntException))]
	[InlineData("a^b", typeof(CannotPowStringException))]
	[InlineData("DeflyNum(a)", typeof(ExpectedNumValueException))]
	public void MisuseOfUntypedVariablesThrowsWhenCalculating(string text, Type exception)
	{
		// With a and b untyped, the error shows only at Calc. There a is the text "x" and b is
		// 1.5, so "x"*1.5 cannot take 1.5 as a count.
		var wrapper = Compile(text, None, None);
		Assert.Throws(exception, () => wrapper.Calc(new Dictionary<string, double> { ["b"] = 1.5 }, new Dictionary<string, string> { ["a"] = "x" }));
	}
}
