/*
 * Defines the errors raised while parsing and compiling expressions. Compile errors derive from
 * ExprCompilingException, which puts the sender in the message and copies the key/value pairs
 * given to its constructor into ExtraInfo. Callers can then read details such as the function name
 * or the expected and found counts without parsing the text. Parsing errors derive directly from
 * Exception and carry only a message built from the expression text and a position. Every compile
 * error also has a protected internal parameterless constructor that still gives it an empty
 * ExtraInfo.
 */
using System;
using System.Collections.Generic;

namespace ExprParser
{
	#region ExprCompilingException

	
	/// <summary>
	/// Base of all compile errors; catch it to handle any of them at once.
	/// </summary>
	public abstract class ExprCompilingException : Exception
	{
		
				/// <summary>
				/// Detail values keyed by fixed names that the subclasses pass in, such as
				/// "FuncName", "Expected", "Found", "ParamIndex", "Length", "Count" and "Value".
				/// </summary>
				public Dictionary<string, object> ExtraInfo;
		/// <summary>
		/// Replaces the dictionary with an empty one, dropping any details already stored.
		/// </summary>
		public void ResetExtraInfo() => ExtraInfo = new Dictionary<string, object>();

		
		public Object Sender = null;
		
		/// <summary>
		/// The message reads "Compiling exception in [&gt; sender &lt;]: text", using the sender's
		/// ToString; a null sender prints as nothing between the markers.
		/// </summary>
		public ExprCompilingException(Object Sender, string text, params KeyValuePair<string, Object>[] d) : base($"Compiling exception in [> {Sender} <]: " + text)
		{
			// The dictionary must exist before the pairs are added below.
			ResetExtraInfo();
			this.Sender = Sender;
			foreach (var a in d)
			{
				// Dictionary.Add throws on a duplicate key, so each key may appear only once in d.
				ExtraInfo.Add(a.Key, a.Value);
			}
		}
				/// <summary>
				/// Leaves Sender null and the default Exception message, but ExtraInfo is still an
				/// empty dictionary, so readers need no null check.
				/// </summary>
				protected internal ExprCompilingException() => ResetExtraInfo();
	}
	#endregion
	#region specific exceptions

	public class UnknownFunctionNameException : ExprCompilingException
	{
		public void InitUnknownFunctionName()
		{
		}
		/// <summary>
		/// The name is both in the message and under "FuncName".
		/// </summary>
		public UnknownFunctionNameException(Object Sender, string name) : base(Sender, $"unknown function name {name}", KeyValuePair.Create<string, Object>("FuncName", name)) => InitUnknownFunctionName();
				protected internal UnknownFunctionNameException() => InitUnknownFunctionName();
	}
	


	public class InvalidFuncParamCountException : ExprCompilingException
	{
		public void InitInvalidParamCount()
		{
		}
		/// <summary>
		/// For example ("max", 2, 3) gives "function max takes 2 parameters, not 3", with FuncName
		/// "max", Expected 2 and Found 3 stored as boxed ints.
		/// </summary>
		public InvalidFuncParamCountException(Object Sender, string name, int expected, int found) : base(Sender, $"function {name} takes {expected} parameters, not {found}", KeyValuePair.Create<string, Object>("FuncName", name), KeyValuePair.Create<string, Object>("Expected", expected), KeyValuePair.Create<string, Object>("Found", found)) => InitInvalidParamCount();
				protected internal InvalidFuncParamCountException() => InitInvalidParamCount();
	}
	


	public class InvalidFuncParamTypesException : ExprCompilingException
	{
		public void InitInvalidParamTypes()
		{
		}
		/// <summary>
		/// Expected and Found are stored as Type objects, and the index is stored under
		/// "ParamIndex".
		/// </summary>
		public InvalidFuncParamTypesException(Object Sender, string name, int index, Type expected, Type found) : base(Sender, $"parameter {index} of function {name} must be {expected}, not {found}", KeyValuePair.Create<string, Object>("FuncName", name), KeyValuePair.Create<string, Object>("ParamIndex", index), KeyValuePair.Create<string, Object>("Expected", expected), KeyValuePair.Create<string, Object>("Found", found)) => InitInvalidParamTypes();
				protected internal InvalidFuncParamTypesException() => InitInvalidParamTypes();
	}
	


	
	public class CannotSubStringExprException : ExprCompilingException
	{
		public void InitCannotSubString()
		{
		}
		/// <summary>
		/// Each operand is printed through its own ToString and joined with "+", so operands
		/// printing 1 and x give "[1+x]"; the sequence itself is stored under "Subtracted".
		/// </summary>
		public CannotSubStringExprException(Object Sender, IEnumerable<OptExprBase> subtracted) : base(Sender, $"cannot subtract [{string.Join("+", subtracted)}] from a text", KeyValuePair.Create<string, Object>("Subtracted", subtracted)) => InitCannotSubString();
				protected internal CannotSubStringExprException() => InitCannotSubString();
	}
	


	public class CannotDivStringExprException : ExprCompilingException
	{
		public void InitCannotDivString()
		{
		}
		/// <summary>
		/// No details are passed, so ExtraInfo stays empty.
		/// </summary>
		public CannotDivStringExprException(Object Sender) : base(Sender, "cannot divide a text or divide by a text") => InitCannotDivString();
				protected internal CannotDivStringExprException() => InitCannotDivString();
	}
	


	public class CannotMltALotStringsException : ExprCompilingException
	{
		public void InitCannotMultiplyManyStrings()
		{
		}
		public CannotMltALotStringsException(Object Sender) : base(Sender, "cannot multiply a text by a text") => InitCannotMultiplyManyStrings();
				protected internal CannotMltALotStringsException() => InitCannotMultiplyManyStrings();
	}
	


	public class CannotPowStringException : ExprCompilingException
	{
		public void InitCannotPowString()
		{
		}
		public CannotPowStringException(Object Sender) : base(Sender, "cannot raise a text to a power or a number to a text") => InitCannotPowString();
				protected internal CannotPowStringException() => InitCannotPowString();
	}
	


	public class TooBigStringException : ExprCompilingException
	{
		public void InitTooBigString()
		{
		}
		/// <summary>
		/// The length is a double and is stored under "Length" as given.
		/// </summary>
		public TooBigStringException(Object Sender, double length) : base(Sender, $"a text of {length} chars is too long", KeyValuePair.Create<string, Object>("Length", length)) => InitTooBigString();
				protected internal TooBigStringException() => InitTooBigString();
	}
	


	public class CanNotMltNegStringException : ExprCompilingException
	{
		public void InitCannotMultiplyNegString()
		{
		}
		/// <summary>
		/// The repeat count is a double and is stored under "Count".
		/// </summary>
		public CanNotMltNegStringException(Object Sender, double count) : base(Sender, $"cannot repeat a text {count} times", KeyValuePair.Create<string, Object>("Count", count)) => InitCannotMultiplyNegString();
				protected internal CanNotMltNegStringException() => InitCannotMultiplyNegString();
	}
	


		public class ExpectedNumValueException : ExprCompilingException
	{
		public void InitExpectedNumValue()
		{
		}
		public ExpectedNumValueException(Object Sender) : base(Sender, "a number is expected") => InitExpectedNumValue();
				protected internal ExpectedNumValueException() => InitExpectedNumValue();
	}
	


	public class CannotConvertToIntException : ExprCompilingException
	{
		public void InitCannotConvertToInt()
		{
		}
		/// <summary>
		/// The rejected value is stored under "Value".
		/// </summary>
		public CannotConvertToIntException(Object Sender, double value) : base(Sender, $"{value} is not a whole number", KeyValuePair.Create<string, Object>("Value", value)) => InitCannotConvertToInt();
				protected internal CannotConvertToIntException() => InitCannotConvertToInt();
	}
	
	#endregion
	#region parsing exceptions

	/// <summary>
	/// Thrown by the parser; the message tells the 1-based position in the text.
	/// </summary>
	public class EmptyExprException : Exception
	{
		public void InitEmptyExpr()
		{
		}
		/// <summary>
		/// Raised by Expr.FromString when the range to parse holds no characters.
		/// </summary>
		public EmptyExprException(string text, int position) : base($"Empty expression at {position} in \"{text}\"") => InitEmptyExpr();
	}
	


	public class InvalidCharException : Exception
	{
		public void InitInvalidChar()
		{
		}
		/// <summary>
		/// Raised by Expr.FromString when the first character cannot start an operand.
		/// </summary>
		public InvalidCharException(string text, int position) : base($"Invalid char at {position} in \"{text}\"") => InitInvalidChar();
	}
	


	public class ReadingOutOfRangeException : Exception
	{
		public void InitReadingOutOfRange()
		{
		}
		/// <summary>
		/// Raised by Expr.FromString when skipping a quoted or parenthesised part jumps past the
		/// end of the range.
		/// </summary>
		public ReadingOutOfRangeException(string text, int position) : base($"Reading out of range at {position} in \"{text}\" (an unclosed quote or parenthesis)") => InitReadingOutOfRange();
	}
	


	public class CannotCalcLoadedExpr : Exception
	{
		public void InitCannotCalcLoaded()
		{
		}
		/// <summary>
		/// Raised by Expr.Calc; a parsed tree only describes the expression.
		/// </summary>
		public CannotCalcLoadedExpr() : base("A parsed expression cannot be calculated; compile it with OptExprWrapper.FromExpr") => InitCannotCalcLoaded();
	}
	


	public class UnexpectedExprContextDataException : Exception
	{
		public void InitUnexpectedContextData()
		{
		}
		/// <summary>
		/// The area's debug_name goes into the message; SimpleExprContextArea assigns it before
		/// throwing, so the message names the faulty area.
		/// </summary>
		public UnexpectedExprContextDataException(ExprContextArea area) : base($"Unexpected data in context area \"{area.debug_name}\"") => InitUnexpectedContextData();
	}
	
	#endregion
}
