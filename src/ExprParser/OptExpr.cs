using System;
using System.Collections.Generic;
using System.Globalization;

using PABCSystem;

#region base classes
namespace ExprParser
{
	/// <summary>
	/// What the optimizer calls on any node, whatever its result type.
	/// </summary>
	public interface IOptExpr
	{
		IEnumerable<string> GetVarNames(string[] nn,string[] ns,string[] no);
		IOptExpr FixVarExprs(double[] sn,string[] ss,object[] so,string[] nn,string[] ns,string[] no);
		IOptExpr UnFixVarExprs(string[] nn,string[] ns,string[] no);
		IOptExpr FinalFixVarExprs(double[] sn,string[] ss,object[] so,string[] nn,string[] ns,string[] no);
		IOptExpr Openup();
		IOptExpr Optimize();
		Action GetCalc();
	}
	
	/// <summary>
	/// A sum whose added and subtracted operands can be spliced into another sum.
	/// </summary>
	public interface IOptPlusExpr
	{
		IEnumerable<OptExprBase> GetPositive();
		IEnumerable<OptExprBase> GetNegative();
	}
	
	/// <summary>
	/// Marks a node whose res is known without calculating.
	/// </summary>
	public interface IOptLiteralExpr
	{
	}
	
	/// <summary>
	/// determines method ToString() for all the type optimized-expressions
	/// NOTE: all optimized expressions should be derived from one of:
	/// OptNExprBase,OptSExprBase and OptOExprBase 
	/// </summary>
	public abstract class OptExprBase : IOptExpr
	{
		
		/// <summary>
		/// One shared format for every literal so output does not depend on the current culture.
		/// </summary>
		protected internal static NumberFormatInfo NumberFormat = new NumberFormatInfo();
		public abstract object GetRes();
		public abstract Type GetResType();
		
		public void InitOptExpr()
		{
		}
		internal Type GetRuntimeType()
		{
			return this.GetType();
		}
		/// <summary>
		/// Wraps o in a string-conversion node instead of converting it in place.
		/// </summary>
		public static OptExprBase AsStrExpr(OptExprBase o)
		{
			return new ExprParser_implementation______.OptFunc_Str(
			new OptExprBase[] {o}
			);
		}
		/// <summary>
		/// A null ifnot is passed on as null rather than wrapped.
		/// </summary>
		public static OptExprBase AsDefinitelyNumExpr(OptExprBase o,Action ifnot)
		{
			return new ExprParser_implementation______.OptFunc_DeflyNum(
			new OptExprBase[] {o}
			,(ifnot!=null)? new ExprParser_implementation______.ActionWrapper(ifnot.Invoke) : null
			);
		}
		
		/// <summary>
		/// Leaf nodes report no variables; nodes holding variables must override this.
		/// </summary>
		public virtual IEnumerable<string> GetVarNames(string[] nn,string[] ns,string[] no)
		{
			return new string[0];
		}
		
		/// <summary>
		/// Default for nodes without variables: each fix step returns the same node unchanged.
		/// </summary>
		public virtual IOptExpr FixVarExprs(double[] sn,string[] ss,object[] so,string[] nn,string[] ns,string[] no) {return this;}
		public virtual IOptExpr UnFixVarExprs(string[] nn,string[] ns,string[] no) {return this;}
		public virtual IOptExpr FinalFixVarExprs(double[] sn,string[] ss,object[] so,string[] nn,string[] ns,string[] no) {return this;}
		
		/// <summary>
		/// expand impossible FuncExprs
		/// del impossible _empty_ Plus/Mlt/Pow Exprs
		/// </summary>
		/// <returns></returns>
		#region Openup() : this extern intC -> intC
		public virtual IOptExpr Openup() {return this;}
		#endregion
		
		/// <summary>
		/// maximum combining args of Plus/Mlt and 
		/// simplifying FuncExprs (evaluating constantable parts)
		/// note:when meeting the OptPlusExpr positives[0] as the LiteralExpr, we will understand that this expr is OptExpr already optimized
		/// </summary>
		/// <returns></returns>
		public virtual IOptExpr Optimize()
		{
			return this;
		}
		
		/// <summary>
		/// Null means no calculation step is needed; the stored res is already final.
		/// </summary>
		public virtual Action GetCalc()
		{
			return null;
		}
		
		internal Type DebugType {get
		{
			return this.GetRuntimeType();
		}}
				public OptExprBase() => InitOptExpr();
	}
	
	/// <summary>
	/// number result type optimized expression
	/// </summary>
	public abstract class OptNExprBase : OptExprBase
	{
		
		public double res;
		
		public void InitOptNExpr()
		{
		}
		public override object GetRes()
		{
			return res;
		}
		public override Type GetResType()
		{
			return typeof(double);
		}
		public OptNExprBase() => InitOptNExpr();
	}
	
	/// <summary>
	/// string result type optimized expression
	/// </summary>
	public abstract class OptSExprBase : OptExprBase
	{
		
		public string res;
		
		public void InitOptSExpr()
		{
			if (string.IsNullOrEmpty(res)) res = "";
		}
		public override object GetRes()
		{
			return res;
		}
		public override Type GetResType()
		{
			return typeof(string);
		}
		public OptSExprBase() => InitOptSExpr();
	}
	
	/// <summary>
	/// universal result type optimized expression
	/// </summary>
	public abstract class OptOExprBase : OptExprBase
	{
		
		public object res;
		
		public void InitOptOExpr()
		{
		}
		public override object GetRes()
		{
			return res;
		}
		public override Type GetResType()
		{
			return typeof(object);
		}
		public OptOExprBase() => InitOptOExpr();
	}
}
#endregion

#region literal expressions
namespace ExprParser
{
	/// <summary>
	/// number literal expession
	/// </summary>
	public class OptNLiteralExpr : OptNExprBase, IOptLiteralExpr
	{
		
		public void InitOptNLiteral()
		{
		}
		public OptNLiteralExpr(double val)
		{
			InitOptNLiteral();
			base.res = val;
		}
		public override string ToString()
		{
			return base.res.ToString(OptExprBase.NumberFormat);
		}
		protected internal OptNLiteralExpr() => InitOptNLiteral();
	}
	
	/// <summary>
	/// string literal expression
	/// </summary>
	public class OptSLiteralExpr : OptSExprBase, IOptLiteralExpr
	{
		
		public void InitOptSLiteral()
		{
		}
		public OptSLiteralExpr(string val)
		{
			InitOptSLiteral();
			base.res = val;
		}
		public override string ToString()
		{
			// Strings of 100 characters or more are cut to 100 and their full length appended,
			// e.g. "aaa…"[250].
			return (base.res.Length >= 100) ? $"\"{base.res.Substring(0, 100)}...\"[{base.res.Length}]" : $"\"{base.res}\"";
		}
				protected internal OptSLiteralExpr() => InitOptSLiteral();
	}
	
	/// <summary>
	/// null literal
	/// </summary>
	public class OptNullLiteralExpr : OptOExprBase, IOptLiteralExpr
	{
		
		public void InitOptNullLiteral()
		{
		}
		/// <summary>
		/// res is set to null explicitly, so GetRes always returns null here.
		/// </summary>
		public OptNullLiteralExpr()
		{
			InitOptNullLiteral();
			res = null;
		}
		public override string ToString()
		{
			return "null";
		}
	}
}
#endregion // literal expressions
#region variable expressions
namespace ExprParser
{
	/// <summary>
	/// variable not bound yet: it holds only its name
	/// </summary>
	public class OptVarExpr : OptOExprBase
	{
		
		public string name;
		
		public void InitOptVar()
		{
			if (string.IsNullOrEmpty(name)) name = "";
		}
		public OptVarExpr(string name)
		{
			InitOptVar();
			this.name = name;
		}
		public override IEnumerable<string> GetVarNames(string[] nn,string[] ns,string[] no)
		{
			return new string[] {name};
		}
		/// <summary>
		/// Binds the name to its index in the first of nn, ns and no that holds it; a name found in
		/// none stays unbound.
		/// </summary>
		public override IOptExpr FixVarExprs(double[] sn,string[] ss,object[] so,string[] nn,string[] ns,string[] no)
		{
			var i = Array.IndexOf(nn, name);
			if (i >= 0) return new OptNVarExpr(sn, i);
			i = Array.IndexOf(ns, name);
			if (i >= 0) return new OptSVarExpr(ss, i);
			i = Array.IndexOf(no, name);
			if (i >= 0) return new OptOVarExpr(so, i);
			return this;
		}
		/// <summary>
		/// A name found in none of the lists can never get a value, so it becomes null.
		/// </summary>
		public override IOptExpr FinalFixVarExprs(double[] sn,string[] ss,object[] so,string[] nn,string[] ns,string[] no)
		{
			var result = FixVarExprs(sn, ss, so, nn, ns, no);
			return (result == this) ? new OptNullLiteralExpr() : result;
		}
		public override string ToString()
		{
			return name;
		}
				protected internal OptVarExpr() => InitOptVar();
	}

	/// <summary>
	/// number variable: its calc step reads its slot of the wrapper's n_vars
	/// </summary>
	public class OptNVarExpr : OptNExprBase
	{
		
		internal double[] vals;
		internal int index;
		
		public void InitOptNVar()
		{
		}
		public OptNVarExpr(double[] vals,int index)
		{
			InitOptNVar();
			this.vals = vals;
			this.index = index;
		}
		internal void Calc()
		{
			res = vals[index];
		}
		public override Action GetCalc()
		{
			return Calc;
		}
		public override IEnumerable<string> GetVarNames(string[] nn,string[] ns,string[] no)
		{
			return new string[] {nn[index]};
		}
		/// <summary>
		/// The unbound node keeps the number type, so the lists of number-typed nodes still hold it.
		/// </summary>
		public override IOptExpr UnFixVarExprs(string[] nn,string[] ns,string[] no)
		{
			return AsDefinitelyNumExpr(new OptVarExpr(nn[index]), null);
		}
		public override string ToString()
		{
			return $"n_vars[{index}]";
		}
				protected internal OptNVarExpr() => InitOptNVar();
	}

	/// <summary>
	/// text variable: its calc step reads its slot of the wrapper's s_vars
	/// </summary>
	public class OptSVarExpr : OptSExprBase
	{
		
		internal string[] vals;
		internal int index;
		
		public void InitOptSVar()
		{
		}
		public OptSVarExpr(string[] vals,int index)
		{
			InitOptSVar();
			this.vals = vals;
			this.index = index;
		}
		internal void Calc()
		{
			res = vals[index];
		}
		public override Action GetCalc()
		{
			return Calc;
		}
		public override IEnumerable<string> GetVarNames(string[] nn,string[] ns,string[] no)
		{
			return new string[] {ns[index]};
		}
		public override IOptExpr UnFixVarExprs(string[] nn,string[] ns,string[] no)
		{
			return AsStrExpr(new OptVarExpr(ns[index]));
		}
		public override string ToString()
		{
			return $"s_vars[{index}]";
		}
				protected internal OptSVarExpr() => InitOptSVar();
	}

	/// <summary>
	/// variable of any other type: its calc step reads its slot of the wrapper's o_vars
	/// </summary>
	public class OptOVarExpr : OptOExprBase
	{
		
		internal object[] vals;
		internal int index;
		
		public void InitOptOVar()
		{
		}
		public OptOVarExpr(object[] vals,int index)
		{
			InitOptOVar();
			this.vals = vals;
			this.index = index;
		}
		internal void Calc()
		{
			res = vals[index];
		}
		public override Action GetCalc()
		{
			return Calc;
		}
		public override IEnumerable<string> GetVarNames(string[] nn,string[] ns,string[] no)
		{
			return new string[] {no[index]};
		}
		public override IOptExpr UnFixVarExprs(string[] nn,string[] ns,string[] no)
		{
			return new OptVarExpr(no[index]);
		}
		public override string ToString()
		{
			return $"o_vars[{index}]";
		}
				protected internal OptOVarExpr() => InitOptOVar();
	}
}
#endregion // variable expressions
#region lambdas
namespace ExprParser
{
	/// <summary>
	/// Holds the three name lists so a name-collection call can be passed as a one-argument
	/// delegate.
	/// </summary>
	public class VarNameCollector
	{
		
		public string[] NumVarNames;
		public string[] StrVarNames;
		public string[] ObjVarNames;
		
		public void InitVarNameCollector()
		{
		}
		public VarNameCollector(string[] _nn,string[] _ns,string[] _no)
		{
			InitVarNameCollector();
			NumVarNames = _nn;
			StrVarNames = _ns;
			ObjVarNames = _no;
		}
		public IEnumerable<string> CollectNumVarNames(OptNExprBase a)
		{
			return a.GetVarNames(NumVarNames,StrVarNames,ObjVarNames);
		}
		/// <summary>
		/// Does the same as CollectNumVarNames.
		/// </summary>
		public IEnumerable<string> CollectNumVarNamesAgain(OptNExprBase a)
		{
			return a.GetVarNames(NumVarNames,StrVarNames,ObjVarNames);
		}
				protected internal VarNameCollector() => InitVarNameCollector();
	}
	/// <summary>
	/// Values and names are matched by array position, so the paired arrays are meant to stay the
	/// same length.
	/// </summary>
	public class VarFixer
	{
		
		public double[] NumValues;
		public string[] StrValues;
		public object[] ObjValues;
		public string[] NumVarNames;
		public string[] StrVarNames;
		public string[] ObjVarNames;
		
		public void InitVarFixer()
		{
		}
		public VarFixer(double[] _sn,string[] _ss,object[] _so,string[] _nn,string[] _ns,string[] _no)
		{
			InitVarFixer();
			NumValues = _sn;
			StrValues = _ss;
			ObjValues = _so;
			NumVarNames = _nn;
			StrVarNames = _ns;
			ObjVarNames = _no;
		}
		/// <summary>
		/// Returns the node produced by FixVarExprs, which may not be the one passed in.
		/// </summary>
		public IOptExpr ApplyFixVarExprs(IOptExpr a)
		{
			return a.FixVarExprs(NumValues,StrValues,ObjValues,NumVarNames,StrVarNames,ObjVarNames);
		}
				protected internal VarFixer() => InitVarFixer();
	}
	/// <summary>
	/// Reverses a fix using only the name lists; no values are needed.
	/// </summary>
	public class VarUnfixer
	{
		
		public string[] NumVarNames;
		public string[] StrVarNames;
		public string[] ObjVarNames;
		
		public void InitVarUnfixer()
		{
		}
		public VarUnfixer(string[] _nn,string[] _ns,string[] _no)
		{
			InitVarUnfixer();
			NumVarNames = _nn;
			StrVarNames = _ns;
			ObjVarNames = _no;
		}
		public IOptExpr ApplyUnFixVarExprs(IOptExpr a)
		{
			return a.UnFixVarExprs(NumVarNames,StrVarNames,ObjVarNames);
		}
				protected internal VarUnfixer() => InitVarUnfixer();
	}
	/// <summary>
	/// Same inputs as VarFixer but applies FinalFixVarExprs, the last fixing pass.
	/// </summary>
	public class FinalVarFixer
	{
		
		public double[] NumValues;
		public string[] StrValues;
		public object[] ObjValues;
		public string[] NumVarNames;
		public string[] StrVarNames;
		public string[] ObjVarNames;
		
		public void InitFinalVarFixer()
		{
		}
		public FinalVarFixer(double[] _sn,string[] _ss,object[] _so,string[] _nn,string[] _ns,string[] _no)
		{
			InitFinalVarFixer();
			NumValues = _sn;
			StrValues = _ss;
			ObjValues = _so;
			NumVarNames = _nn;
			StrVarNames = _ns;
			ObjVarNames = _no;
		}
		public IOptExpr ApplyFinalFixVarExprs(IOptExpr a)
		{
			return a.FinalFixVarExprs(NumValues,StrValues,ObjValues,NumVarNames,StrVarNames,ObjVarNames);
		}
				protected internal FinalVarFixer() => InitFinalVarFixer();
	}
	#endregion // lambdas
}
