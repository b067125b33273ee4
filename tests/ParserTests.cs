/*
 * Checks the printed shape of parsed trees, nesting through groups, texts and calls, error
 * positions, and that a parsed tree cannot calculate.
 */
using System;
using ExprParser;
using Xunit;

public class ParserTests
{
	[Theory]
	[InlineData("1+2*3-4/2", "(+[1+(*[2*3]/[])]-[(*[4]/[2])])")]
	[InlineData("2^3^2*5", "(*[PowExpr(2^[3,2])*5]/[])")]
	[InlineData("-2*3", "(+[]-[(*[2*3]/[])])")]
	[InlineData("a-b-c", "(+[a]-[b+c])")]
	public void OperatorsBindByPrecedence(string text, string tree)
	{
		// A leading minus puts its whole term in the negative list and leaves the positive list
		// empty.
		Assert.Equal(tree, Expr.FromString(text).ToString());
	}

	[Theory]
	[InlineData("((1+2)*(3-4))", "(*[(+[1+2]-[])*(+[3]-[4])]/[])")]
	[InlineData("\"a+(b\"+f(x,(y+1),\"c,d\")", "(+[\"a+(b\"+f(x,(+[y+1]-[]),\"c,d\")]-[])")]
	[InlineData("g()", "g()")]
	public void GroupsTextsAndFunctionsNest(string text, string tree)
	{
		Assert.Equal(tree, Expr.FromString(text).ToString());
	}

	[Theory]
	[InlineData("", typeof(EmptyExprException), 1)]
	[InlineData("1+", typeof(EmptyExprException), 3)]
	[InlineData("#1", typeof(InvalidCharException), 1)]
	[InlineData("(1+2", typeof(ReadingOutOfRangeException), 6)]
	[InlineData("\"abc", typeof(ReadingOutOfRangeException), 6)]
	[InlineData("(1+2)3", typeof(InvalidCharException), 6)]
	[InlineData("1 +2", typeof(InvalidCharException), 2)]
	public void BadTextThrows(string text, Type exception, int position)
	{
		var e = Assert.Throws(exception, () => Expr.FromString(text));
		// The message gives the 1-based position between " at " and a space.
		Assert.Contains($" at {position} ", e.Message);
	}

	[Fact]
	public void ParsedTreeCannotCalc()
	{
		// Only the compiled wrapper calculates.
		Assert.Throws<CannotCalcLoadedExpr>(() => Expr.FromString("1+2").Calc(null, null));
	}
}
