/*
 * Implements the addition, multiplication and power nodes of an expression tree that can be
 * optimized and then evaluated. Each node keeps its operands in a Positive list, and the addition
 * and multiplication nodes also keep a Negative list. TransformAllSubExprs rewrites those operands
 * in place for Openup and for the three fixing passes. Optimize replaces a node with a narrower
 * text-only or number-only node, or with a folded literal, when the operand kinds allow it.
 * GetCalc chains each operand's calc step ahead of the node's own Calc, which stores the value in
 * res for the parent to read. Small helper classes hold the name and value arrays, so their
 * methods can be passed to TransformAllSubExprs or SelectMany as method groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ExprParser
{
  /// <summary>
  /// Text addition node whose operands may be of any kind. Its calc step turns each operand's
  /// result into text and joins them. Optimize narrows it to a text-only sum or a single literal
  /// when the operands allow.
  /// </summary>
  public class OptSOPlusExpr : OptSExprBase, IOptPlusExpr, IOptExpr
  {
    /// <summary>
    /// Operands in joining order; the order decides the resulting text. Text has no subtracted
    /// side.
    /// </summary>
    public List<OptExprBase> Positive;
    
    public void InitializePositive()
    {
      Positive = new List<OptExprBase>();
    }
    
    /// <summary>
    /// Reads results the operands have already computed, so it must run after their calc steps, as
    /// GetCalc arranges. Null results are skipped, numbers are formatted with NumberFormat and
    /// anything else is appended as text. Example: results 'x', 2 and null give 'x' followed by 2
    /// in NumberFormat.
    /// </summary>
    internal void Calc()
    {
      StringBuilder s = new StringBuilder();
      for (int i = 0; i < Positive.Count; i++)
      {
        object db = Positive[i].GetRes();
        if (db != null) 
        {
          if (db is double) s.Append(((double)db).ToString(OptExprBase.NumberFormat));
          else s.Append(db as string);
        }
      }
      res = s.ToString();
    }
    
    /// <summary>
    /// Replaces each operand in place with f's result and returns this node, so a caller that needs
    /// a new node must build it. The result is cast with as, so f must return an OptExprBase for
    /// the slot to stay filled.
    /// </summary>
    internal IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
    {
      for (int i = 0; i < Positive.Count; i++)
        Positive[i] = f(Positive[i]) as OptExprBase;
      return this;
    }
    
    /// <summary>
    /// Returns the live list, not a copy; a parent's Openup splices these operands into its own
    /// list.
    /// </summary>
    public IEnumerable<OptExprBase> GetPositive()
    {
      return Positive;
    }
    
    /// <summary>
    /// Text sums subtract nothing, so an empty array keeps callers of IOptPlusExpr uniform.
    /// </summary>
    public IEnumerable<OptExprBase> GetNegative()
    {
      return new OptExprBase[0];
    }
    
    /// <summary>
    /// Names are gathered lazily in operand order, and a name found in several operands appears
    /// several times.
    /// </summary>
    public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
    {
      return Positive.SelectMany<OptExprBase, string>(e => e.GetVarNames(nn, ns, no));
    }
    
    /// <summary>
    /// The fixing passes only recurse into the operands and return this node; any replacing comes
    /// from what the operands return.
    /// </summary>
    public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(e => e.FixVarExprs(sn, ss, so, nn, ns, no));
    }
    
    public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(e => e.UnFixVarExprs(nn, ns, no));
    }
    
    public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(e => e.FinalFixVarExprs(sn, ss, so, nn, ns, no));
    }
    
    /// <summary>
    /// Flattens one level of nesting. A child that is both an addition node and a text node has its
    /// positive operands spliced into a new node in place of the child. Example: [a+[b+c]+d]
    /// becomes [a+b+c+d]. Children are opened up first, so deeper nesting is already flat.
    /// </summary>
    public override IOptExpr Openup()
    {
      TransformAllSubExprs(a => a.Openup());
      IOptExpr res;
      // Both tests are needed. Either text sum kind in this file qualifies, and both give an empty
      // negative side, so taking only their positives loses nothing.
      if (Positive.Any(a => (a is IOptPlusExpr) && (a is OptSExprBase)))
      {
        // A fresh node is built, and non-sum operands keep their places in it. This node's own
        // list keeps the opened-up children.
        OptSOPlusExpr result = new OptSOPlusExpr();
        foreach (OptExprBase e in Positive)
        {
          IOptPlusExpr sop = e as IOptPlusExpr;
          if (e is OptSExprBase && sop != null)
          {
            result.Positive.AddRange(sop.GetPositive());
            continue;
          }
          result.Positive.Add(e);
        }
        res = result;
      }
      else res = this;
      return res;
    }
    
    public override IOptExpr Optimize()
    {
      // Optimizing, opening up and then optimizing again lets a child that Openup has just
      // flattened fold once more.
      TransformAllSubExprs(a => a.Optimize().Openup().Optimize());
      IOptExpr res;
      // k counts literal operands and picks the case below: all literals, only text-typed nodes or
      // literals, fewer than two literals, or runs to merge.
      int k = Positive.Count(a => a is IOptLiteralExpr);
      // Also taken when there are no operands, which gives an empty text literal. Each literal's
      // result becomes text through its own ToString().
      if (k == Positive.Count) 
      {
        StringBuilder s = new StringBuilder();
        foreach (OptExprBase e in Positive)
        {
          s.Append(e.GetRes().ToString());
        }
        res = new OptSLiteralExpr(s.ToString());
      }
      else if (Positive.All(a => (a is OptSExprBase) || (a is IOptLiteralExpr)))
      {
        // Reached when every operand is a text-typed node or a literal, but not all are literals.
        // Number literals become text through NumberFormat, a literal with any other result
        // becomes the text 'null', and the text-only sum then folds further.
        OptSSPlusExpr ssPlus = new OptSSPlusExpr();
        ssPlus.Positive = Positive.ConvertAll<OptSExprBase>(a => 
        {
          if (a is OptSExprBase) return a as OptSExprBase;
          object o = a.GetRes();
          if (o is double) return new OptSLiteralExpr(((double)o).ToString(OptExprBase.NumberFormat));
          else return new OptSLiteralExpr("null");
        });
        res = ssPlus.Optimize();
      }
      else if (k < 2) res = this;
      else
      {
        // Two or more literals mixed with other nodes: each run of adjacent literals is joined
        // into one text literal, keeping order. Example: [x+'a'+'b'+y+'c'] becomes [x+'ab'+y+'c'].
        OptSOPlusExpr result = new OptSOPlusExpr();
        StringBuilder s = new StringBuilder();
        // lit is true while a run of literals is open, and s holds that run's joined text.
        bool lit = false;
        foreach (OptExprBase e in Positive)
        {
          if (e is IOptLiteralExpr) 
          {
            lit = true;
            s.Append(e.GetRes().ToString());
          }
          else
          {
            if (lit) 
            {
              lit = false;
              // A run whose joined text is empty is dropped, since it would add nothing to the
              // result.
              if (s.Length != 0) result.Positive.Add(new OptSLiteralExpr(s.ToString()));
              s.Clear();
            }
            result.Positive.Add(e);
          }
        }
        // Closes a run that reaches the end of the list, which the loop alone would lose.
        if (lit) 
        {
          if (s.Length != 0) result.Positive.Add(new OptSLiteralExpr(s.ToString()));
          s.Clear();
        }
        res = result;
      }
      return res;
    }
    
    /// <summary>
    /// Builds one multicast delegate that runs the operands' calc steps first, in list order, and
    /// this node's Calc last, so every result Calc reads is fresh. With no operands it is just
    /// Calc.
    /// </summary>
    public override Action GetCalc()
    {
      Action res = null;
      foreach (OptExprBase x in Positive)
      {
        res += x.GetCalc();
      }
      res += Calc;
      return res;
    }
    
    /// <summary>
    /// Debug form, e.g. '[ a+b ]', built from each operand's ToString.
    /// </summary>
    public override string ToString()
    {
      return string.Format("[ {0} ]", string.Join("+", Positive));
    }
    
    public OptSOPlusExpr()
    {
      InitializePositive();
    }
    
    /// <summary>
    /// The same three-step pass that Optimize applies to each operand.
    /// </summary>
    public IOptExpr OptimizeSubExpr(IOptExpr p)
    {
      return p.Optimize().Openup().Optimize();
    }
    
    public bool IsLiteral(OptExprBase p)
    {
      return p is IOptLiteralExpr;
    }
    
    public bool IsStringOrLiteral(OptExprBase p)
    {
      return (p is OptSExprBase) || (p is IOptLiteralExpr);
    }
    
    /// <summary>
    /// Matches the conversion inside Optimize: text-typed nodes pass through, a double result
    /// becomes formatted text, and any other result becomes the text 'null'.
    /// </summary>
    public OptSExprBase ConvertToSExpr(OptExprBase p)
    {
      if (p is OptSExprBase) return p as OptSExprBase;
      object o = p.GetRes();
      if (o is double) return new OptSLiteralExpr(((double)o).ToString(OptExprBase.NumberFormat));
      else return new OptSLiteralExpr("null");
    }
  }
  
  /// <summary>
  /// Holds the three name arrays so its methods can be passed to SelectMany as method groups. Both
  /// collect methods make the same call and differ only in which side of a node uses them.
  /// </summary>
  public class VarNameFinder
  {
    public string[] NumericNames;
    public string[] StringNames;
    public string[] ObjectNames;
    
    public void Initialize()
    {
    }
    
    public VarNameFinder(string[] _nn, string[] _ns, string[] _no)
    {
      Initialize();
      NumericNames = _nn;
      StringNames = _ns;
      ObjectNames = _no;
    }
    
    public IEnumerable<string> CollectNegativeVarNames(OptExprBase e)
    {
      return e.GetVarNames(NumericNames, StringNames, ObjectNames);
    }
    
    public IEnumerable<string> CollectPositiveVarNames(OptExprBase e)
    {
      return e.GetVarNames(NumericNames, StringNames, ObjectNames);
    }
    
    /// <summary>
    /// Leaves all three arrays null, so callers must fill the fields before collecting.
    /// </summary>
    protected internal VarNameFinder()
    {
      Initialize();
    }
  }
  
  /// <summary>
  /// Binds the value and name arrays of a fix pass so that FixSubExpr can be handed to
  /// TransformAllSubExprs, which takes a one-argument function.
  /// </summary>
  public class FixVarExprsMapper
  {
    public double[] NumericValues;
    public string[] StringValues;
    public object[] ObjectValues;
    public string[] NumericNames;
    public string[] StringNames;
    public string[] ObjectNames;
    
    public void Initialize()
    {
    }
    
    public FixVarExprsMapper(double[] _sn, string[] _ss, object[] _so, string[] _nn, string[] _ns, string[] _no)
    {
      Initialize();
      NumericValues = _sn;
      StringValues = _ss;
      ObjectValues = _so;
      NumericNames = _nn;
      StringNames = _ns;
      ObjectNames = _no;
    }
    
    public IOptExpr FixSubExpr(IOptExpr e)
    {
      return e.FixVarExprs(NumericValues, StringValues, ObjectValues, NumericNames, StringNames, ObjectNames);
    }
    
    /// <summary>
    /// Leaves every array null until the fields are set.
    /// </summary>
    protected internal FixVarExprsMapper()
    {
      Initialize();
    }
  }
  
  /// <summary>
  /// The same binding pattern for the unfix pass, which needs only the names.
  /// </summary>
  public class UnFixVarExprsMapper
  {
    public string[] NumericNames;
    public string[] StringNames;
    public string[] ObjectNames;
    
    public void Initialize()
    {
    }
    
    public UnFixVarExprsMapper(string[] _nn, string[] _ns, string[] _no)
    {
      Initialize();
      NumericNames = _nn;
      StringNames = _ns;
      ObjectNames = _no;
    }
    
    public IOptExpr UnFixSubExpr(IOptExpr e)
    {
      return e.UnFixVarExprs(NumericNames, StringNames, ObjectNames);
    }
    
    protected internal UnFixVarExprsMapper()
    {
      Initialize();
    }
  }
  
  /// <summary>
  /// The same binding pattern for the final fix pass, with both values and names.
  /// </summary>
  public class FinalFixVarExprsMapper
  {
    public double[] NumericValues;
    public string[] StringValues;
    public object[] ObjectValues;
    public string[] NumericNames;
    public string[] StringNames;
    public string[] ObjectNames;
    
    public void Initialize()
    {
    }
    
    public FinalFixVarExprsMapper(double[] _sn, string[] _ss, object[] _so, string[] _nn, string[] _ns, string[] _no)
    {
      Initialize();
      NumericValues = _sn;
      StringValues = _ss;
      ObjectValues = _so;
      NumericNames = _nn;
      StringNames = _ns;
      ObjectNames = _no;
    }
    
    public IOptExpr FinalFixSubExpr(IOptExpr e)
    {
      return e.FinalFixVarExprs(NumericValues, StringValues, ObjectValues, NumericNames, StringNames, ObjectNames);
    }
    
    protected internal FinalFixVarExprsMapper()
    {
      Initialize();
    }
  }
  
  /// <summary>
  /// General addition node with added and subtracted operands of any kind. Optimize narrows it to a
  /// text sum or a number sum when the operand node kinds allow. Calc chooses between joining text
  /// and summing numbers from the runtime results.
  /// </summary>
  public class OptOPlusExpr : OptOExprBase, IOptPlusExpr, IOptExpr
  {
    public List<OptExprBase> Positive;
    public List<OptExprBase> Negative;
    
    public void InitializeLists()
    {
      Positive = new List<OptExprBase>();
      Negative = new List<OptExprBase>();
    }
    
    /// <summary>
    /// A single text result anywhere switches the whole node to text joining, in which subtraction
    /// is not allowed. Example: Positive 'a' and 2 give 'a' followed by 2 in NumberFormat, while
    /// Positive 2 and 3 with Negative 1 give 4. Null results add nothing in either mode.
    /// </summary>
    internal void Calc()
    {
      if (Positive.Concat(Negative).Any(p => p.GetRes() is string)) 
      {
        // Checked before any joining, so no partial text is built when subtracted operands exist.
        if (Negative.Any()) throw new CannotSubStringExprException(this, Negative);
        StringBuilder s = new StringBuilder();
        for (int i = 0; i < Positive.Count; i++)
        {
          object o = Positive[i].GetRes();
          if (o != null) 
          {
            if (o is double) s.Append(((double)o).ToString(OptExprBase.NumberFormat));
            else s.Append(o as string);
          }
        }
        res = s.ToString();
      }
      else
      {
        // Every non-null result here must be a double, since the cast throws on any other type.
        double q = 0;
        for (int i = 0; i < Positive.Count; i++)
        {
          object o = Positive[i].GetRes();
          if (o != null) q += (double)o;
        }
        for (int i = 0; i < Negative.Count; i++)
        {
          object o = Negative[i].GetRes();
          if (o != null) q -= (double)o;
        }
        res = q;
      }
    }
    
    /// <summary>
    /// Rewrites the added side first and then the subtracted side, in place; the as cast means f
    /// must return an OptExprBase.
    /// </summary>
    internal IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
    {
      for (int i = 0; i < Positive.Count; i++)
        Positive[i] = f(Positive[i]) as OptExprBase;
      for (int i = 0; i < Negative.Count; i++)
        Negative[i] = f(Negative[i]) as OptExprBase;
      return this;
    }
    
    public IEnumerable<OptExprBase> GetPositive()
    {
      return Positive;
    }
    
    public IEnumerable<OptExprBase> GetNegative()
    {
      return Negative;
    }
    
    /// <summary>
    /// Names from the added side come before names from the subtracted side.
    /// </summary>
    public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
    {
      VarNameFinder finder = new VarNameFinder(nn, ns, no);
      return Positive.SelectMany<OptExprBase, string>(finder.CollectPositiveVarNames)
        .Concat(Negative.SelectMany<OptExprBase, string>(finder.CollectNegativeVarNames));
    }
    
    public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      // The mapper carries the arrays, so its method can stand in for a lambda.
      FixVarExprsMapper mapper = new FixVarExprsMapper(sn, ss, so, nn, ns, no);
      return TransformAllSubExprs(mapper.FixSubExpr);
    }
    
    public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
    {
      UnFixVarExprsMapper mapper = new UnFixVarExprsMapper(nn, ns, no);
      return TransformAllSubExprs(mapper.UnFixSubExpr);
    }
    
    public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      FinalFixVarExprsMapper mapper = new FinalFixVarExprsMapper(sn, ss, so, nn, ns, no);
      return TransformAllSubExprs(mapper.FinalFixSubExpr);
    }
    
    /// <summary>
    /// Unlike the text sums, this node does not splice nested sums; it only opens its operands.
    /// </summary>
    public override IOptExpr Openup()
    {
      return TransformAllSubExprs(a => a.Openup());
    }
    
    public override IOptExpr Optimize()
    {
      // Operands are narrowed first, so the type tests below see their optimized node kinds.
      TransformAllSubExprs(OptimizeSubExpr);
      // Node-kind tests reject text subtraction here, before any evaluation takes place.
      if (Negative.Any(IsNegativeSExpr)) throw new CannotSubStringExprException(this, Negative);
      if (Positive.Any(IsPositiveSExpr)) 
      {
        // Text joining allows no subtraction, even of number operands.
        if (Negative.Any()) throw new CannotSubStringExprException(this, Negative);
        OptSOPlusExpr res = new OptSOPlusExpr();
        // Literal operands become text literals, with a null result becoming empty text, and the
        // text sum then folds further.
        res.Positive = Positive.ConvertAll<OptExprBase>(LiteralToStringExpr);
        return res.Optimize();
      }
      else
      {
        IEnumerable<OptExprBase> e = Positive.Concat(Negative);
        // Only when every operand on both sides is number-typed can the number sum, which needs no
        // runtime type checks, take over. Mixed kinds keep this node.
        if (e.All(IsNExpr)) 
        {
          OptNNPlusExpr res = new OptNNPlusExpr();
          res.Positive = Positive.ConvertAll<OptNExprBase>(ConvertPositiveToNExpr);
          res.Negative = Negative.ConvertAll<OptNExprBase>(ConvertNegativeToNExpr);
          return res.Optimize();
        }
        else return this;
      }
    }
    
    /// <summary>
    /// Runs the calc steps of both sides, added side first, and then this node's Calc.
    /// </summary>
    public override Action GetCalc()
    {
      Action res = null;
      foreach (OptExprBase x in Positive.Concat(Negative))
      {
        res += x.GetCalc();
      }
      res += Calc;
      return res;
    }
    
    public override string ToString()
    {
      // Debug form, e.g. '( [a+b]-[c] )'.
      return string.Format("( [{0}]-[{1}] )", string.Join("+", Positive), string.Join("+", Negative));
    }
    
    public OptOPlusExpr()
    {
      InitializeLists();
    }
    
    /// <summary>
    /// Tests the current runtime result, unlike the node-kind tests below.
    /// </summary>
    public bool IsStringExpr(OptExprBase e)
    {
      return e.GetRes() is string;
    }
    
    public IOptExpr OptimizeSubExpr(IOptExpr p)
    {
      return p.Optimize().Openup().Optimize();
    }
    
    /// <summary>
    /// Both side tests check only the node kind, not the result.
    /// </summary>
    public bool IsNegativeSExpr(OptExprBase p)
    {
      return p is OptSExprBase;
    }
    
    public bool IsPositiveSExpr(OptExprBase p)
    {
      return p is OptSExprBase;
    }
    
    /// <summary>
    /// Turns a literal into a text literal: a double is formatted with NumberFormat and null
    /// becomes empty text. Other nodes pass through unchanged.
    /// </summary>
    public OptExprBase LiteralToStringExpr(OptExprBase p)
    {
      if (p is IOptLiteralExpr) 
      {
        object r = p.GetRes();
        if (r is double) r = ((double)r).ToString(OptExprBase.NumberFormat);
        else if (r == null) r = "";
        return new OptSLiteralExpr(r as string);
      }
      else return p;
    }
    
    public bool IsNExpr(OptExprBase p)
    {
      return p is OptNExprBase;
    }
    
    /// <summary>
    /// Casts with as, so it relies on the all-number check that Optimize makes before calling it.
    /// </summary>
    public OptNExprBase ConvertPositiveToNExpr(OptExprBase p)
    {
      return p as OptNExprBase;
    }
    
    public OptNExprBase ConvertNegativeToNExpr(OptExprBase p)
    {
      return p as OptNExprBase;
    }
  }
  
  /// <summary>
  /// Same role as VarNameFinder, but it takes number-typed nodes to match the typed lists of the
  /// number sum.
  /// </summary>
  public class NumericVarNameFinder
  {
    public string[] NumericNames;
    public string[] StringNames;
    public string[] ObjectNames;
    
    public void Initialize()
    {
    }
    
    public NumericVarNameFinder(string[] _nn, string[] _ns, string[] _no)
    {
      Initialize();
      NumericNames = _nn;
      StringNames = _ns;
      ObjectNames = _no;
    }
    
    public IEnumerable<string> CollectPositiveVarNames(OptNExprBase e)
    {
      return e.GetVarNames(NumericNames, StringNames, ObjectNames);
    }
    
    public IEnumerable<string> CollectNegativeVarNames(OptNExprBase e)
    {
      return e.GetVarNames(NumericNames, StringNames, ObjectNames);
    }
    
    protected internal NumericVarNameFinder()
    {
      Initialize();
    }
  }
  
  /// <summary>
  /// Same binding pattern as FixVarExprsMapper, used by the number sum.
  /// </summary>
  public class NumericFixVarExprsMapper
  {
    public double[] NumericValues;
    public string[] StringValues;
    public object[] ObjectValues;
    public string[] NumericNames;
    public string[] StringNames;
    public string[] ObjectNames;
    
    public void Initialize()
    {
    }
    
    public NumericFixVarExprsMapper(double[] _sn, string[] _ss, object[] _so, string[] _nn, string[] _ns, string[] _no)
    {
      Initialize();
      NumericValues = _sn;
      StringValues = _ss;
      ObjectValues = _so;
      NumericNames = _nn;
      StringNames = _ns;
      ObjectNames = _no;
    }
    
    public IOptExpr FixSubExpr(IOptExpr e)
    {
      return e.FixVarExprs(NumericValues, StringValues, ObjectValues, NumericNames, StringNames, ObjectNames);
    }
    
    protected internal NumericFixVarExprsMapper()
    {
      Initialize();
    }
  }
  
  /// <summary>
  /// Same binding pattern as UnFixVarExprsMapper, used by the number sum.
  /// </summary>
  public class NumericUnFixVarExprsMapper
  {
    public string[] NumericNames;
    public string[] StringNames;
    public string[] ObjectNames;
    
    public void Initialize()
    {
    }
    
    public NumericUnFixVarExprsMapper(string[] _nn, string[] _ns, string[] _no)
    {
      Initialize();
      NumericNames = _nn;
      StringNames = _ns;
      ObjectNames = _no;
    }
    
    public IOptExpr UnFixSubExpr(IOptExpr e)
    {
      return e.UnFixVarExprs(NumericNames, StringNames, ObjectNames);
    }
    
    protected internal NumericUnFixVarExprsMapper()
    {
      Initialize();
    }
  }
  
  /// <summary>
  /// Same binding pattern as FinalFixVarExprsMapper, used by the number sum.
  /// </summary>
  public class NumericFinalFixVarExprsMapper
  {
    public double[] NumericValues;
    public string[] StringValues;
    public object[] ObjectValues;
    public string[] NumericNames;
    public string[] StringNames;
    public string[] ObjectNames;
    
    public void Initialize()
    {
    }
    
    public NumericFinalFixVarExprsMapper(double[] _sn, string[] _ss, object[] _so, string[] _nn, string[] _ns, string[] _no)
    {
      Initialize();
      NumericValues = _sn;
      StringValues = _ss;
      ObjectValues = _so;
      NumericNames = _nn;
      StringNames = _ns;
      ObjectNames = _no;
    }
    
    public IOptExpr FinalFixSubExpr(IOptExpr e)
    {
      return e.FinalFixVarExprs(NumericValues, StringValues, ObjectValues, NumericNames, StringNames, ObjectNames);
    }
    
    protected internal NumericFinalFixVarExprsMapper()
    {
      Initialize();
    }
  }
  
  /// <summary>
  /// Text addition node whose operands are all text-typed; its calc step joins their results.
  /// </summary>
  public class OptSSPlusExpr : OptSExprBase, IOptPlusExpr, IOptExpr
  {
    /// <summary>
    /// Operands in joining order; every one is text-typed.
    /// </summary>
    public List<OptSExprBase> Positive;
    
    public void InitializePositive()
    {
      Positive = new List<OptSExprBase>();
    }
    
    /// <summary>
    /// Reads each operand's res field directly, so the operands' calc steps must run first.
    /// string.Concat treats a null res as empty text.
    /// </summary>
    internal void Calc()
    {
      res = string.Concat(Positive.Select(a => a.res));
    }
    
    /// <summary>
    /// The as cast means f must return a text-typed node for the slot to stay filled.
    /// </summary>
    internal IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
    {
      for (int i = 0; i < Positive.Count; i++)
        Positive[i] = f(Positive[i]) as OptSExprBase;
      return this;
    }
    
    public IEnumerable<OptExprBase> GetPositive()
    {
      return Positive;
    }
    
    public IEnumerable<OptExprBase> GetNegative()
    {
      return new OptExprBase[0];
    }
    
    public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
    {
      return Positive.SelectMany<OptSExprBase, string>(e => e.GetVarNames(nn, ns, no));
    }
    
    public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(e => e.FixVarExprs(sn, ss, so, nn, ns, no));
    }
    
    public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(e => e.UnFixVarExprs(nn, ns, no));
    }
    
    public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(e => e.FinalFixVarExprs(sn, ss, so, nn, ns, no));
    }
    
    /// <summary>
    /// Splices the operands of nested text sums of this kind in place of them.
    /// </summary>
    public override IOptExpr Openup()
    {
      TransformAllSubExprs(a => a.Openup());
      // Only sums of this exact kind are spliced, so an OptSOPlusExpr operand stays nested here.
      if (!Positive.Any(a => a is OptSSPlusExpr)) return this;
      OptSSPlusExpr result = new OptSSPlusExpr();
      foreach (OptSExprBase e in Positive)
      {
        if (e is OptSSPlusExpr) result.Positive.AddRange((e as OptSSPlusExpr).Positive);
        else result.Positive.Add(e);
      }
      return result;
    }
    
    /// <summary>
    /// Folds as OptSOPlusExpr does: all literals give one literal, and with two or more literals
    /// each run of adjacent ones is joined into one.
    /// </summary>
    public override IOptExpr Optimize()
    {
      TransformAllSubExprs(a => a.Optimize().Openup().Optimize());
      int k = Positive.Count(a => a is IOptLiteralExpr);
      // Also true with no operands, which gives an empty literal. Calc runs now, at optimize time,
      // and reads the literals' res fields as they stand.
      if (k == Positive.Count)
      {
        Calc();
        return new OptSLiteralExpr(res);
      }
      // A single literal has nothing to merge with.
      if (k < 2) return this;
      OptSSPlusExpr result = new OptSSPlusExpr();
      foreach (OptSExprBase e in Positive)
      {
        // Example: [x+'a'+'b'+y] becomes [x+'ab'+y], because each literal that follows a literal
        // already in the result is joined into it. Unlike in OptSOPlusExpr, a run that joins to
        // empty text is kept.
        int last = result.Positive.Count - 1;
        if (e is IOptLiteralExpr && last >= 0 && result.Positive[last] is IOptLiteralExpr)
          result.Positive[last] = new OptSLiteralExpr(result.Positive[last].res + e.res);
        else result.Positive.Add(e);
      }
      return result;
    }
    
    /// <summary>
    /// Runs the operands' calc steps in order, then Calc, so every res value it reads is current.
    /// </summary>
    public override Action GetCalc()
    {
      Action res = null;
      foreach (OptSExprBase x in Positive)
      {
        res += x.GetCalc();
      }
      res += Calc;
      return res;
    }
    
    public override string ToString()
    {
      return string.Format("[ {0} ]", string.Join("+", Positive));
    }
    
    public OptSSPlusExpr()
    {
      InitializePositive();
    }
  }
  
  /// <summary>
  /// Number addition node whose operands are all number-typed, so its calc step needs no type
  /// checks.
  /// </summary>
  public class OptNNPlusExpr : OptNExprBase, IOptPlusExpr, IOptExpr
  {
    public List<OptNExprBase> Positive;
    public List<OptNExprBase> Negative;
    
    public void InitializeLists()
    {
      Positive = new List<OptNExprBase>();
      Negative = new List<OptNExprBase>();
    }
    
    /// <summary>
    /// Sum of the added res values minus the subtracted ones; the operands' calc steps must have
    /// run. Example: [2+3]-[1] gives 4.
    /// </summary>
    internal void Calc()
    {
      double q = 0;
      for (int i = 0; i < Positive.Count; i++)
        q += Positive[i].res;
      for (int i = 0; i < Negative.Count; i++)
        q -= Negative[i].res;
      res = q;
    }
    
    /// <summary>
    /// The as cast means f must return a number-typed node for the slot to stay filled.
    /// </summary>
    internal IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
    {
      for (int i = 0; i < Positive.Count; i++)
        Positive[i] = f(Positive[i]) as OptNExprBase;
      for (int i = 0; i < Negative.Count; i++)
        Negative[i] = f(Negative[i]) as OptNExprBase;
      return this;
    }
    
    public IEnumerable<OptExprBase> GetPositive()
    {
      return Positive;
    }
    
    public IEnumerable<OptExprBase> GetNegative()
    {
      return Negative;
    }
    
    public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
    {
      // Names from the added side come before names from the subtracted side.
      NumericVarNameFinder finder = new NumericVarNameFinder(nn, ns, no);
      return Positive.SelectMany<OptNExprBase, string>(finder.CollectPositiveVarNames)
        .Concat(Negative.SelectMany<OptNExprBase, string>(finder.CollectNegativeVarNames));
    }
    
    public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      NumericFixVarExprsMapper mapper = new NumericFixVarExprsMapper(sn, ss, so, nn, ns, no);
      return TransformAllSubExprs(mapper.FixSubExpr);
    }
    
    public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
    {
      NumericUnFixVarExprsMapper mapper = new NumericUnFixVarExprsMapper(nn, ns, no);
      return TransformAllSubExprs(mapper.UnFixSubExpr);
    }
    
    public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      NumericFinalFixVarExprsMapper mapper = new NumericFinalFixVarExprsMapper(sn, ss, so, nn, ns, no);
      return TransformAllSubExprs(mapper.FinalFixSubExpr);
    }
    
    /// <summary>
    /// Splices nested number sums; one on the negative side adds its sides swapped, so
    /// [a]-[[b]-[c]] becomes [a+c]-[b].
    /// </summary>
    public override IOptExpr Openup()
    {
      TransformAllSubExprs(a => a.Openup());
      // Returns this unchanged when no operand on either side is a number sum, so no new node is
      // built.
      if (!Positive.Concat(Negative).Any(a => a is OptNNPlusExpr)) return this;
      OptNNPlusExpr result = new OptNNPlusExpr();
      foreach (OptNExprBase e in Positive) AddSpliced(e, result.Positive, result.Negative);
      foreach (OptNExprBase e in Negative) AddSpliced(e, result.Negative, result.Positive);
      return result;
    }
    
    /// <summary>
    /// same is the list the operand belongs to, and other is the opposite list. A nested sum's
    /// added operands go to same and its subtracted ones to other, which keeps each sign. Any other
    /// operand goes to same as it is.
    /// </summary>
    internal static void AddSpliced(OptNExprBase e, List<OptNExprBase> same, List<OptNExprBase> other)
    {
      OptNNPlusExpr sum = e as OptNNPlusExpr;
      if (sum == null) same.Add(e);
      else
      {
        same.AddRange(sum.Positive);
        other.AddRange(sum.Negative);
      }
    }
    
    /// <summary>
    /// All literals give one literal; with two or more literals they fold into one that leads the
    /// positive side.
    /// </summary>
    public override IOptExpr Optimize()
    {
      TransformAllSubExprs(a => a.Optimize().Openup().Optimize());
      // Example: [2+x+3]-[1] gives k = 3 and q = 2 + 3 - 1 = 4, and the result is [4+x]-[].
      int k = Positive.Concat(Negative).Count(IsLiteral);
      double q = Positive.Where(IsLiteral).Sum(a => a.res) - Negative.Where(IsLiteral).Sum(a => a.res);
      // Also taken when both sides are empty, which gives the literal 0.
      if (k == Positive.Count + Negative.Count) return new OptNLiteralExpr(q);
      if (k < 2) return this;
      OptNNPlusExpr result = new OptNNPlusExpr();
      // Putting the folded literal first reorders the operands, which addition allows;
      // non-literals keep their relative order.
      result.Positive.Add(new OptNLiteralExpr(q));
      result.Positive.AddRange(Positive.Where(a => !IsLiteral(a)));
      result.Negative.AddRange(Negative.Where(a => !IsLiteral(a)));
      return result;
    }
    
    public override Action GetCalc()
    {
      Action res = null;
      foreach (OptNExprBase x in Positive.Concat(Negative))
      {
        res += x.GetCalc();
      }
      res += Calc;
      return res;
    }
    
    public override string ToString()
    {
      return string.Format("( [{0}]-[{1}] )", string.Join("+", Positive), string.Join("+", Negative));
    }
    
    public OptNNPlusExpr()
    {
      InitializeLists();
    }
    
    public bool IsLiteral(OptNExprBase p)
    {
      return p is IOptLiteralExpr;
    }
  }
  
  /// <summary>
  /// General multiplication node: Positive factors, Negative divisors. Numbers multiply and divide
  /// (null counts as 0); one text factor is repeated as many times as the product of the others.
  /// </summary>
  public class OptOMltExpr : OptOExprBase, IOptExpr
  {
    public List<OptExprBase> Positive;
    public List<OptExprBase> Negative;
    
    /// <summary>
    /// The longest string .NET can hold.
    /// </summary>
    internal const int MaxStringLength = 0x3FFFFFDF;
    
    public void InitializeLists()
    {
      Positive = new List<OptExprBase>();
      Negative = new List<OptExprBase>();
    }
    
    /// <summary>
    /// Example: factors 'ab', 2 and 1.5 give q = 3 and the text 'ababab'. A null factor or divisor
    /// counts as 0, so dividing by one follows IEEE double rules and gives infinity or NaN rather
    /// than throwing.
    /// </summary>
    internal void Calc()
    {
      string s = null;
      double q = 1;
      for (int i = 0; i < Positive.Count; i++)
      {
        object o = Positive[i].GetRes();
        if (o is string)
        {
          // A second text factor throws.
          if (s != null) throw new CannotMltALotStringsException(this);
          s = o as string;
        }
        else q *= (o != null) ? (double)o : 0;
      }
      for (int i = 0; i < Negative.Count; i++)
      {
        object o = Negative[i].GetRes();
        // A text divisor always throws. Any divisor throws once a text factor has been seen, and
        // divisors are read only after all factors, so a text factor anywhere in Positive is
        // caught.
        if (o is string || s != null) throw new CannotDivStringExprException(this);
        q /= (o != null) ? (double)o : 0;
      }
      if (s == null) res = q;
      else res = RepeatString(s, q);
    }
    
    /// <summary>
    /// The count must be whole and not negative, and the result must fit in a string.
    /// </summary>
    internal string RepeatString(string s, double count)
    {
      // Checked in this order: whole, then not negative, then size. Example: 'ab' with count 3
      // passes all three and gives 'ababab', while count 2.5 fails the first. NaN also fails the
      // first, because NaN never equals its own floor.
      if (count != Math.Floor(count)) throw new CannotConvertToIntException(this, count);
      if (count < 0) throw new CanNotMltNegStringException(this, count);
      // The size is compared in double, so the product cannot overflow int before the comparison.
      if (s.Length * count > MaxStringLength) throw new TooBigStringException(this, s.Length * count);
      return string.Concat(Enumerable.Repeat(s, (int)count));
    }
    
    internal IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
    {
      for (int i = 0; i < Positive.Count; i++)
        Positive[i] = f(Positive[i]) as OptExprBase;
      for (int i = 0; i < Negative.Count; i++)
        Negative[i] = f(Negative[i]) as OptExprBase;
      return this;
    }
    
    public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
    {
      VarNameFinder finder = new VarNameFinder(nn, ns, no);
      return Positive.SelectMany<OptExprBase, string>(finder.CollectPositiveVarNames)
        .Concat(Negative.SelectMany<OptExprBase, string>(finder.CollectNegativeVarNames));
    }
    
    public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      FixVarExprsMapper mapper = new FixVarExprsMapper(sn, ss, so, nn, ns, no);
      return TransformAllSubExprs(mapper.FixSubExpr);
    }
    
    public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
    {
      UnFixVarExprsMapper mapper = new UnFixVarExprsMapper(nn, ns, no);
      return TransformAllSubExprs(mapper.UnFixSubExpr);
    }
    
    public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      FinalFixVarExprsMapper mapper = new FinalFixVarExprsMapper(sn, ss, so, nn, ns, no);
      return TransformAllSubExprs(mapper.FinalFixSubExpr);
    }
    
    /// <summary>
    /// Nothing is spliced here; operands are only opened up.
    /// </summary>
    public override IOptExpr Openup()
    {
      return TransformAllSubExprs(a => a.Openup());
    }
    
    /// <summary>
    /// The errors that text-typed operands make sure of are thrown here already; number-typed
    /// operands alone give a number node, and literals alone are calculated once.
    /// </summary>
    public override IOptExpr Optimize()
    {
      TransformAllSubExprs(a => a.Optimize().Openup().Optimize());
      // These two checks reject, from node kinds alone, what Calc would reject from the results.
      if (Positive.Count(a => a is OptSExprBase) > 1) throw new CannotMltALotStringsException(this);
      if (Negative.Any(a => a is OptSExprBase) || (Positive.Any(a => a is OptSExprBase) && Negative.Any())) throw new CannotDivStringExprException(this);
      // All operands are number-typed, so the work passes to the number product, which folds
      // literals further.
      if (Positive.Concat(Negative).All(a => a is OptNExprBase))
      {
        OptNNMltExpr res = new OptNNMltExpr();
        res.Positive = Positive.ConvertAll<OptNExprBase>(a => a as OptNExprBase);
        res.Negative = Negative.ConvertAll<OptNExprBase>(a => a as OptNExprBase);
        return res.Optimize();
      }
      // Mixed kinds that are not all literals stay as they are, for Calc to check at run time.
      if (!Positive.Concat(Negative).All(a => a is IOptLiteralExpr)) return this;
      // All literals: the value is computed once here and wrapped as a literal of the matching
      // kind.
      Calc();
      if (res is string) return new OptSLiteralExpr(res as string);
      return new OptNLiteralExpr((double)res);
    }
    
    /// <summary>
    /// Runs the calc steps of factors and then divisors, followed by this node's Calc.
    /// </summary>
    public override Action GetCalc()
    {
      Action res = null;
      foreach (OptExprBase x in Positive.Concat(Negative))
      {
        res += x.GetCalc();
      }
      res += Calc;
      return res;
    }
    
    public override string ToString()
    {
      // Debug form, e.g. "( [a*b]/[c] )".
      return string.Format("( [{0}]/[{1}] )", string.Join("*", Positive), string.Join("*", Negative));
    }
    
    public OptOMltExpr()
    {
      InitializeLists();
    }
  }
  
  /// <summary>
  /// Number multiplication node whose operands are all number-typed.
  /// </summary>
  public class OptNNMltExpr : OptNExprBase, IOptExpr
  {
    public List<OptNExprBase> Positive;
    public List<OptNExprBase> Negative;
    
    public void InitializeLists()
    {
      Positive = new List<OptNExprBase>();
      Negative = new List<OptNExprBase>();
    }
    
    /// <summary>
    /// Product of the factors divided by the divisors, reading res fields set by the operands' calc
    /// steps. Example: [2*3]/[4] gives 1.5, and a zero divisor gives infinity or NaN under IEEE
    /// double rules.
    /// </summary>
    internal void Calc()
    {
      double q = 1;
      for (int i = 0; i < Positive.Count; i++)
        q *= Positive[i].res;
      for (int i = 0; i < Negative.Count; i++)
        q /= Negative[i].res;
      res = q;
    }
    
    internal IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
    {
      for (int i = 0; i < Positive.Count; i++)
        Positive[i] = f(Positive[i]) as OptNExprBase;
      for (int i = 0; i < Negative.Count; i++)
        Negative[i] = f(Negative[i]) as OptNExprBase;
      return this;
    }
    
    public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
    {
      // Uses a collector built from the three name arrays; names of factors come before names of
      // divisors.
      VarNameCollector collector = new VarNameCollector(nn, ns, no);
      return Positive.SelectMany<OptNExprBase, string>(collector.CollectNumVarNames)
        .Concat(Negative.SelectMany<OptNExprBase, string>(collector.CollectNumVarNamesAgain));
    }
    
    public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      // Each fixing pass builds a helper holding its arrays and passes that helper's method to
      // TransformAllSubExprs.
      return TransformAllSubExprs(new VarFixer(sn, ss, so, nn, ns, no).ApplyFixVarExprs);
    }
    
    public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(new VarUnfixer(nn, ns, no).ApplyUnFixVarExprs);
    }
    
    public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(new FinalVarFixer(sn, ss, so, nn, ns, no).ApplyFinalFixVarExprs);
    }
    
    public override IOptExpr Openup()
    {
      return TransformAllSubExprs(a => a.Openup());
    }
    
    /// <summary>
    /// All literals give one literal; with two or more literals they fold into one that leads the
    /// factors.
    /// </summary>
    public override IOptExpr Optimize()
    {
      TransformAllSubExprs(a => a.Optimize().Openup().Optimize());
      // Example: [2*x*3]/[4] gives k = 3 and q = 2 * 3 / 4 = 1.5, and the result is [1.5*x]/[].
      int k = Positive.Concat(Negative).Count(a => a is IOptLiteralExpr);
      double q = 1;
      foreach (OptNExprBase e in Positive.Where(a => a is IOptLiteralExpr)) q *= e.res;
      foreach (OptNExprBase e in Negative.Where(a => a is IOptLiteralExpr)) q /= e.res;
      // Also taken with no operands, which gives the literal 1.
      if (k == Positive.Count + Negative.Count) return new OptNLiteralExpr(q);
      if (k < 2) return this;
      OptNNMltExpr result = new OptNNMltExpr();
      // Leading with the folded literal reorders the factors, which multiplication allows.
      result.Positive.Add(new OptNLiteralExpr(q));
      result.Positive.AddRange(Positive.Where(a => !(a is IOptLiteralExpr)));
      result.Negative.AddRange(Negative.Where(a => !(a is IOptLiteralExpr)));
      return result;
    }
    
    public override Action GetCalc()
    {
      Action res = null;
      foreach (OptNExprBase x in Positive.Concat(Negative))
      {
        res += x.GetCalc();
      }
      res += Calc;
      return res;
    }
    
    public override string ToString()
    {
      return string.Format("( [{0}]/[{1}] )", string.Join("*", Positive), string.Join("*", Negative));
    }
    
    public OptNNMltExpr()
    {
      InitializeLists();
    }
  }
  
  /// <summary>
  /// Power node: Positive holds the base, then the exponents, applied left to right. Null counts
  /// as 0, and text can't take part.
  /// </summary>
  public class OptNPowExpr : OptNExprBase, IOptExpr
  {
    /// <summary>
    /// Base first, then the exponents; their order decides the value.
    /// </summary>
    public List<OptExprBase> Positive;
    
    public void InitializePositive()
    {
      Positive = new List<OptExprBase>();
    }
    
    /// <summary>
    /// Folds left to right: [2^3^2] gives (2^3)^2 = 64, not 2^(3^2) = 512. With no operands the
    /// value is 0.
    /// </summary>
    internal void Calc()
    {
      double q = 0;
      for (int i = 0; i < Positive.Count; i++)
      {
        object o = Positive[i].GetRes();
        if (o is string) throw new CannotPowStringException(this);
        double d = (o != null) ? (double)o : 0;
        // The first operand seeds q. Math.Pow returns NaN for cases such as a negative base with a
        // non-whole exponent, without throwing.
        q = (i == 0) ? d : Math.Pow(q, d);
      }
      res = q;
    }
    
    internal IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
    {
      for (int i = 0; i < Positive.Count; i++)
        Positive[i] = f(Positive[i]) as OptExprBase;
      return this;
    }
    
    public override IEnumerable<string> GetVarNames(string[] nn, string[] ns, string[] no)
    {
      // Names of all operands are collected alike, base first.
      return Positive.SelectMany<OptExprBase, string>(new VarNameFinder(nn, ns, no).CollectPositiveVarNames);
    }
    
    public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(new FixVarExprsMapper(sn, ss, so, nn, ns, no).FixSubExpr);
    }
    
    public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(new UnFixVarExprsMapper(nn, ns, no).UnFixSubExpr);
    }
    
    public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
    {
      return TransformAllSubExprs(new FinalFixVarExprsMapper(sn, ss, so, nn, ns, no).FinalFixSubExpr);
    }
    
    public override IOptExpr Openup()
    {
      return TransformAllSubExprs(a => a.Openup());
    }
    
    public override IOptExpr Optimize()
    {
      TransformAllSubExprs(a => a.Optimize().Openup().Optimize());
      // Text-typed operands are rejected here already; Calc still checks the results at run time.
      if (Positive.Any(a => a is OptSExprBase)) throw new CannotPowStringException(this);
      // Folds only when the base and every exponent are literals.
      if (!Positive.All(a => a is IOptLiteralExpr)) return this;
      Calc();
      return new OptNLiteralExpr(res);
    }
    
    public override Action GetCalc()
    {
      Action res = null;
      foreach (OptExprBase x in Positive)
      {
        res += x.GetCalc();
      }
      res += Calc;
      return res;
    }
    
    public override string ToString()
    {
      // Debug form, e.g. '( a^b^c )'.
      return string.Format("( {0} )", string.Join("^", Positive));
    }
    
    public OptNPowExpr()
    {
      InitializePositive();
    }
  }
}
