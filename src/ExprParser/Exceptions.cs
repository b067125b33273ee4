using System;
using System.Collections.Generic;

namespace ExprParser
{
	#region ExprCompilingException

	
	/// <summary>
	/// Base of every compile error; the message embeds Sender, and ExtraInfo carries named details
	/// for the caller.
	/// </summary>
	public abstract class ExprCompilingException : Exception
	{
		
				/// <summary>
				/// Keys are unique: adding a duplicate key through the constructor throws
				/// ArgumentException.
				/// </summary>
				public Dictionary<string, object> ExtraInfo;
		public void ResetExtraInfo() => ExtraInfo = new Dictionary<string, object>();

		
		public Object Sender = null;
		
		/// <summary>
		/// Each pair in d is copied into ExtraInfo in order; an empty params array leaves it empty
		/// but non-null.
		/// </summary>
		public ExprCompilingException(Object Sender, string text, params KeyValuePair<string, Object>[] d) : base($"Compiling exception in [> {Sender} <]: " + text)
		{
			// Must run before the loop below, or ExtraInfo.Add would hit a null dictionary.
			ResetExtraInfo();
			this.Sender = Sender;
			foreach (var a in d)
			{
				ExtraInfo.Add(a.Key, a.Value);
			}
		}
				/// <summary>
				/// Parameterless path used by subclasses; it still creates ExtraInfo so callers can
				/// always add to it.
				/// </summary>
				protected internal ExprCompilingException() => ResetExtraInfo();
	}
	#endregion
	#region specific exceptions

	/// <summary>
	/// The specific exceptions below only add a type to catch; all details go through ExtraInfo.
	/// </summary>
	public class UnknownFunctionNameException : ExprCompilingException
	{
		public void InitUnknownFunctionName()
		{
		}
				protected internal UnknownFunctionNameException() => InitUnknownFunctionName();
	}
	


	public class InvalidFuncParamCountException : ExprCompilingException
	{
		public void InitInvalidParamCount()
		{
		}
				protected internal InvalidFuncParamCountException() => InitInvalidParamCount();
	}
	


	public class InvalidFuncParamTypesException : ExprCompilingException
	{
		public void InitInvalidParamTypes()
		{
		}
				protected internal InvalidFuncParamTypesException() => InitInvalidParamTypes();
	}
	


	
	public class CannotSubStringExprException : ExprCompilingException
	{
		public void InitCannotSubString()
		{
		}
				protected internal CannotSubStringExprException() => InitCannotSubString();
	}
	


	public class CannotDivStringExprException : ExprCompilingException
	{
		public void InitCannotDivString()
		{
		}
				protected internal CannotDivStringExprException() => InitCannotDivString();
	}
	


	public class CannotMltALotStringsException : ExprCompilingException
	{
		public void InitCannotMultiplyManyStrings()
		{
		}
				protected internal CannotMltALotStringsException() => InitCannotMultiplyManyStrings();
	}
	


	public class CannotPowStringException : ExprCompilingException
	{
		public void InitCannotPowString()
		{
		}
				protected internal CannotPowStringException() => InitCannotPowString();
	}
	


	public class TooBigStringException : ExprCompilingException
	{
		public void InitTooBigString()
		{
		}
				protected internal TooBigStringException() => InitTooBigString();
	}
	


	public class CanNotMltNegStringException : ExprCompilingException
	{
		public void InitCannotMultiplyNegString()
		{
		}
				protected internal CanNotMltNegStringException() => InitCannotMultiplyNegString();
	}
	


		public class ExpectedNumValueException : ExprCompilingException
	{
		public void InitExpectedNumValue()
		{
		}
				protected internal ExpectedNumValueException() => InitExpectedNumValue();
	}
	


	public class CannotConvertToIntException : ExprCompilingException
	{
		public void InitCannotConvertToInt()
		{
		}
				protected internal CannotConvertToIntException() => InitCannotConvertToInt();
	}
	
	#endregion
}
