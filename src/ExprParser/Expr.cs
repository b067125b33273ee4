/*
 * Parses expression text into a tree of Expr nodes. FromString reads an optional leading sign or
 * quoted literal, then walks the text, skipping parenthesised groups and quoted strings. At each
 * top-level +, -, *, / or ^ it calls globalData.AddCoord, which records operand ranges. The ranges
 * then go to ParseOrderedOps, or to GetSimpleExpr when there is only one operand. The resulting
 * trees can only be printed, because Calc always throws.
 */
using System.Collections.Generic;
using System.Linq;

using PABCSystem;
using PABCSystem_implementation______;


using ExprParser_implementation______;
namespace ExprParser
{
	/// <summary>
	/// Any expression that can be asked for its result with numeric and text variables.
	/// </summary>
	public interface IExpr
	{
		/// <summary>
		/// Gets a result from the number variables in n_vars and the text variables in s_vars.
		/// </summary>
		object Calc(Dictionary<string, double> n_vars,Dictionary<string, string> s_vars);
	}
	
	/// <summary>
	/// base (abstract) expression, unable to Calc (compute result) - e.g. contains var defs.
	/// 
	/// </summary>
	public abstract class Expr : IExpr
	{
		
		#region public funcs
		/// <summary>
		/// Indices are 1-based and inclusive, so 1..Length covers the whole text; an empty text
		/// gives i2 = 0 and throws EmptyExprException.
		/// </summary>
		public static Expr FromString(string text)
		{
			return Expr.FromString(text, 1, text.Length);
		}
		/// <summary>
		/// i1 and i2 are 1-based inclusive bounds, which is why each character is read at
		/// Counter.Current - 1.
		/// </summary>
		public static Expr FromString(string text, int i1, int i2)
		{
			var globalData = new CoordRecorder();
			globalData.Counter = new IndexCounter(i1);
			globalData.Coords = new List<ExprCoord>();
			if (globalData.Counter.Current > i2) throw new EmptyExprException(text, globalData.Counter.Current);
			switch (text[globalData.Counter.Current - 1])
			{
				case '+':
				{
					// A leading '+' is unary and is dropped; the operand starts after it.
					globalData.curr.Op = ArithOp.none;
					globalData.Counter.Current++;
					globalData.curr.FirstIndex = globalData.Counter.Current;
					break;
				}
				case '-':
				{
					// A leading '-' marks the first operand as negated.
					globalData.curr.Op = ArithOp.minus;
					globalData.Counter.Current++;
					globalData.curr.FirstIndex = globalData.Counter.Current;
					break;
				}
				case '"':
				{
					// FirstIndex stays on the opening quote so the literal keeps its quotes, and
					// the counter moves past the closing one.
					globalData.curr.Op = ArithOp.none;
					globalData.curr.FirstIndex = globalData.Counter.Current;
					globalData.Counter.Current = text.FindNext(globalData.Counter.Current + 1,'"') + 1;
					break;
				}
				
				default:
				{
					// The counter is not advanced here, so the main loop handles this character
					// too, letting a leading '(' be skipped as a group.
					if (text[globalData.Counter.Current - 1].IsDigit() || text[globalData.Counter.Current - 1].IsLetter() || text[globalData.Counter.Current - 1] == '_' || text[globalData.Counter.Current - 1] == '(' || text[globalData.Counter.Current - 1] == ')') // ops can follow in new expressions
					{
						globalData.curr.Op = ArithOp.none;
						globalData.curr.FirstIndex = globalData.Counter.Current;
					}
					else throw new InvalidCharException(text, globalData.Counter.Current);
					
					break;
				}
				
			}
			// The operator cases below do not move the counter themselves, so AddCoord must move
			// it or the loop never ends.
			OpInvoker OrderCoord = new OpInvoker(globalData.AddCoord);
			while (true)
			{
				if (globalData.Counter.Current == i2 + 1) break;
				// Passing i2 + 1 can only come from a skip jumping too far, such as an unclosed
				// quote.
				if (globalData.Counter.Current > i2 + 1) 
				throw new ReadingOutOfRangeException(text, globalData.Counter.Current);
				switch (text[globalData.Counter.Current - 1])
				{
					case '(':
					{
						// Skips to the ')' that closes this one, stepping over nested groups, so
						// operators inside it stay with the current operand.
						globalData.Counter.Current = text.FindNext(globalData.Counter.Current + 1,')') + 1;
						break;
					}
					case '"':
					{
						// Skipping quoted text keeps operator characters inside a string from
						// splitting the expression.
						globalData.Counter.Current = text.FindNext(globalData.Counter.Current + 1,'"') + 1;
						break;
					}
					case '+':
					{
						OrderCoord.Invoke(ArithOp.plus);
						break;
					}
					case '-':
					{
						OrderCoord.Invoke(ArithOp.minus);
						break;
					}
					case '*':
					{
						OrderCoord.Invoke(ArithOp.mlt);
						break;
					}
					case '/':
					{
						OrderCoord.Invoke(ArithOp.divide);
						break;
					}
					case '^':
					{
						OrderCoord.Invoke(ArithOp.pow);
						break;
					}
					
					default:
					{
						// Any other character is part of the current operand.
						globalData.Counter.Current++;
						break;
					}
					
				}
			}
			// The last operand runs to the end of the range.
			globalData.curr.SecondIndex = i2;
			globalData.Coords.Add(globalData.curr);
			if (globalData.Coords.Count > 1) return text.ParseOrderedOps(globalData.Coords);
			else if (globalData.Coords[0].Op == ArithOp.minus)
			{
				var e = new PlusExpr();
				// A lone negated operand becomes a sum with nothing added and one term subtracted,
				// so "-x" prints as (+[]-[x]).
				e.Negative.Add(text.GetSimpleExpr(globalData.Coords[0]));
				return e;
			}
			else return text.GetSimpleExpr(globalData.Coords[0]);
		}
		
		/// <summary>
		/// causes exception always
		/// </summary>
		public object Calc(Dictionary<string, double> n_vars,Dictionary<string, string> s_vars)
		{
			throw new CannotCalcLoadedExpr();
		}
		#endregion
		
						public void InitExprDefaults()
		{
		}
						public Expr() => InitExprDefaults();
	}
	
	public class NLiteralExpr : Expr //N = number
	{
		internal double val;
		public void InitNumLiteral()
		{
		}
		internal NLiteralExpr(double val)
		{
			InitNumLiteral();
			this.val = val;
		}
		public override string ToString()
		{
			// Uses the current culture's number format.
			return val.ToString();
		}
				protected internal NLiteralExpr() => InitNumLiteral();
	}
	
	public class SLiteralExpr : Expr
	{
		internal string val;
		
		public void InitStrLiteral()
		{
			// In the constructor this runs before val is assigned, so the value passed in is kept
			// as given.
			if (string.IsNullOrEmpty(val)) val = "";
		}
		internal SLiteralExpr(string val)
		{
			InitStrLiteral();
			this.val = val;
		}
		public override string ToString()
		{
			return $"\"{val}\"";
		}
				protected internal SLiteralExpr() => InitStrLiteral();
	}
	
	/// <summary>
	/// base (abstract) class of any complex expression which can be evaluated
	/// </summary>
	public abstract class ComplexExpr : Expr
	{
		
		/// <summary>
		/// For PlusExpr these hold added and subtracted terms, and for MltExpr factors and
		/// divisors. PowExpr uses only Positive: the base first, then the exponents.
		/// </summary>
		internal List<Expr> Positive;
		internal List<Expr> Negative;
		
		public void InitExprLists()
		{
			Positive = new List<Expr>();
			Negative = new List<Expr>();
		}
		public ComplexExpr() => InitExprLists();
	}
	
	public class PlusExpr : ComplexExpr
	{
		
		public void InitPlusExpr()
		{
		}
		public override string ToString()
		{
			return $"(+[{Positive.JoinIntoString("+")}]-[{Negative.JoinIntoString("+")}])";
		}
		public PlusExpr() => InitPlusExpr();
	}
	
	public class MltExpr : ComplexExpr
	{
		
		public void InitMltExpr()
		{
		}
		public override string ToString()
		{
			return $"(*[{Positive.JoinIntoString("*")}]/[{Negative.JoinIntoString("*")}])";
		}
		public MltExpr() => InitMltExpr();
	}
	
	public class PowExpr : ComplexExpr
	{
		
		public void InitPowExpr()
		{
		}
		public override string ToString()
		{
			// First() throws if Positive is empty.
			return $"PowExpr({Positive.First()}^[{Positive.Skip(1).JoinIntoString(",")}])";
		}
		public PowExpr() => InitPowExpr();
	}
	
	public class FuncExpr : Expr
	{
		
		internal string name;
		internal Expr[] Args;
		
		public void InitFuncExpr()
		{
			if (string.IsNullOrEmpty(name)) name = "";
		}
		internal FuncExpr(string name, string[] par)
		{
			InitFuncExpr();
			this.name = name;
			// Each argument text is parsed by its own FromString call, so a faulty argument throws
			// while the FuncExpr is built.
			this.Args = par.ConvertAll(a => Expr.FromString(a));
		}
		public override string ToString()
		{
			return $"{name}({Args.JoinIntoString(",")})";
		}
				protected internal FuncExpr() => InitFuncExpr();
	}
	
	public class VarExpr : Expr
	{
		
		internal string name;
		
		public void InitVarExpr()
		{
			if (string.IsNullOrEmpty(name)) name = "";
		}
		internal VarExpr(string name)
		{
			InitVarExpr();
			this.name = name;
		}
		public override string ToString()
		{
			return $"{name}";
		}
				protected internal VarExpr() => InitVarExpr();
	}
}
