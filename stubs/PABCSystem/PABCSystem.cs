// Stand-in for the outside runtime library PABCSystem (and its namespace
// PABCSystem_implementation______), which no registry serves: only the members ExprParser calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PABCSystem
{
	public static class PABCSystem
	{
		public static int Min(int a, int b) => Math.Min(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static IEnumerable<T> Seq<T>(params T[] a) => a;
		public static T[] ArrFill<T>(int n, T x)
		{
			var a = new T[n];
			Array.Fill(a, x);
			return a;
		}
		/// <summary>
		/// '.' is the decimal point whatever the culture; res is left as it is when s is no number.
		/// </summary>
		public static bool TryStrToFloat(string s, ref double res)
		{
			if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return false;
			res = v;
			return true;
		}
	}
}

namespace PABCSystem_implementation______
{
	public static class PABCSystem_implementation______
	{
		public static bool IsDigit(this char c) => char.IsDigit(c);
		public static bool IsLetter(this char c) => char.IsLetter(c);
		public static string JoinIntoString<T>(this IEnumerable<T> a, string delim) => string.Join(delim, a);
		public static TOut[] ConvertAll<T, TOut>(this T[] a, Func<T, TOut> f) => Array.ConvertAll(a, new Converter<T, TOut>(f));
	}
}
