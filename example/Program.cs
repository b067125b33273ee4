// Parses, compiles and calculates the expression given on the command line, e.g.
//   dotnet run --project example -- "x*2+Length(s)" x=3 s=abc
// A value that reads as a number is a numeric variable, any other a text one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExprParser;

var numVars = new Dictionary<string, double>();
var strVars = new Dictionary<string, string>();
foreach (var arg in args.Skip(1))
{
	var name = arg.Substring(0, arg.IndexOf('='));
	var value = arg.Substring(name.Length + 1);
	if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) numVars[name] = number;
	else strVars[name] = value;
}
var expr = Expr.FromString(args[0]);
Console.WriteLine($"parsed:   {expr}");
var wrapper = OptExprWrapper.FromExpr(expr, numVars.Keys.ToList(), strVars.Keys.ToList(), null);
Console.WriteLine($"compiled: {wrapper.GetType().Name} {wrapper}");
Console.WriteLine($"result:   {Convert.ToString(wrapper.Calc(numVars, strVars), CultureInfo.InvariantCulture)}");
