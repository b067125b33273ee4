using System;
using System.Collections.Generic;
using System.Linq;

using PABCSystem;
using PABCSystem_implementation______;

namespace ExprParser
{
	/// <summary>
	/// base of simple and complex areas
	/// </summary>
	public abstract class ExprContextArea
	{
		
		public string debug_name;

		public void InitArea()
		{
			if (string.IsNullOrEmpty(debug_name)) debug_name = "";
		}

		public abstract IList<ExprContextArea> GetSubAreas();
				public ExprContextArea() => InitArea();
	}
	/// <summary>
	/// simple area - for read / write anywhere
	/// consists of <para>Start and End - starting and ending indecies</para> 
	/// </summary>
	public class SimpleExprContextArea : ExprContextArea
	{
		
		/// <summary>
		/// Shared static buffers; concurrent callers would overwrite each other's contents.
		/// </summary>
		protected internal static SimpleExprContextArea[] CachedAreasA;
		protected internal static SimpleExprContextArea[] CachedAreasB;
		protected internal static SimpleExprContextArea[] CachedAreasC;
		protected internal static SimpleExprContextArea[] CachedSimpleAreas;

		public int Start, End;

		public void InitSimpleArea()
		{
		}

		/// <summary>
		/// A simple area is its own single sub-area, which ends the recursion in GetAllSimpleAreas.
		/// </summary>
		public override IList<ExprContextArea> GetSubAreas() 
		{
			return new ExprContextArea[] { this };
		}

		/// <summary>
		/// Flattens any nesting of complex areas into their simple leaves.
		/// </summary>
		public static IEnumerable<SimpleExprContextArea> GetAllSimpleAreas(ExprContextArea a)
		{
			return a.GetSubAreas().SelectMany(GetSimpleAreasFor);

		}

		/// <summary>
		/// Merges when a2 overlaps or directly touches a1, e.g. [1,3] and [4,6] become [1,6]; on
		/// success a1 is replaced by a new object and a2 is left unchanged.
		/// </summary>
		public static bool TryCombine(ref SimpleExprContextArea a1,SimpleExprContextArea a2)
		{
			// The third clause covers a2 lying wholly inside a1, which the first two miss.
			bool res = ((a1.Start >= a2.Start - 1 && a1.Start <= a2.End + 1) || (a1.End >= a2.Start - 1 && a1.End <= a2.End + 1) || (a2.Start >= a1.Start - 1 && a2.Start <= a1.End + 1));
			// Non-empty debug names are joined with "+", so merging "a" and "" yields "a".
			if (res) a1 = new SimpleExprContextArea(PABCSystem.PABCSystem.Min(a1.Start, a2.Start),PABCSystem.PABCSystem.Max(a1.End,a2.End),(new string[] { a1.debug_name, a2.debug_name }).Where(IsNonEmptyName).JoinIntoString("+"));
			return res;
		}

		protected internal static IEnumerable<SimpleExprContextArea> GetSimpleAreasFor(ExprContextArea a)
		{
			IEnumerable<SimpleExprContextArea> result;
			if (a is SimpleExprContextArea)
			{
				// Reuses one shared one-element array, so the returned sequence reflects whatever
				// is stored there last.
				Array.Resize(ref CachedSimpleAreas, 1);
				CachedSimpleAreas[0] = a as SimpleExprContextArea;
				result = PABCSystem.PABCSystem.Seq<SimpleExprContextArea>(CachedSimpleAreas);
			}
			else result = GetAllSimpleAreas(a);
			return result;
		}

				protected internal static bool IsNonEmptyName(string a) { return a != "";}

		/// <summary>
		/// Bounds are inclusive; a single index is Start == End, and End &lt; Start throws.
		/// </summary>
		public SimpleExprContextArea(int p1, int p2, string debug_name = "")
		{
			InitSimpleArea();
			this.Start = p1;
			this.End = p2;
			this.debug_name = debug_name;
			if (p2 < p1) throw new UnexpectedExprContextDataException(this);
		}
				protected internal SimpleExprContextArea() => InitSimpleArea();
	}
	/// <summary>
	/// complex area - contains a list of different (not combineable) areas (no more than one var with the same name)
	/// when merging, the very same vars combine
	/// complex area can be passed to each sector, so that all IExprContextSharers can detect whether varnames conflict 
	/// but you can't read/write complex areas, you can read only simple areas, and complex areas are used to
	/// understand what areas do exist and what part of this area can be fetched or used to store data
	/// </summary>
	public class ComplexExprContextArea : ExprContextArea
	{
				public ComplexExprContextArea() => InitComplexArea();

		public IList<ExprContextArea> SubAreas; //subareas

		public void InitComplexArea()
		{
		}

		public override IList<ExprContextArea> GetSubAreas() 
		{
			return SubAreas;

		}
		
		/// <summary>
		/// Flattens all areas, merges touching ones until none remain, and returns a single simple
		/// area if only one survives.
		/// </summary>
		public static ExprContextArea Combine(string debug_name,params ExprContextArea[] a)
		{
			var together = a.SelectMany(SimpleExprContextArea.GetAllSimpleAreas).Select(area => new SimpleExprContextArea(area.Start, area.End)).ToList();
			// Names of these copies are cleared so merging does not chain old names; the combined name
			// is set once at the end, and the caller's areas stay as they were.
			together.ForEach(ClearDebugName);
			while(MergeOverlappingAreas(together));
			ExprContextArea result;
			if (together.Count==1) 
			{
				// Renames the surviving copy, never one of the caller's areas.
				result = together[0];
				result.debug_name = debug_name;
			}
			else result = new ComplexExprContextArea
			{
				SubAreas = together.ConvertAll(area => area as ExprContextArea),
				debug_name = debug_name,
			};
			return result;
		}
		/// <summary>
		/// Builds the default name by joining the non-empty input names with "+".
		/// </summary>
		public static ExprContextArea Combine(params ExprContextArea[] a)
		{
			return ComplexExprContextArea.Combine((from area in a
			select area.debug_name into s
			where s != ""
			select s).JoinIntoString("+") ,a);
		}

		public static void ClearDebugName(SimpleExprContextArea a)
		{
			a.debug_name = "";
		}

				/// <summary>
				/// Scans from the end so RemoveAt(i2) never shifts indexes still to visit; returns
				/// after the first merge.
				/// </summary>
				public static bool MergeOverlappingAreas(List<SimpleExprContextArea> a)
		{
			for (var i1 = a.Count - 2; i1 >= 0; i1--)
			{
				for (var i2 = a.Count - 1; i2 >= i1 + 1; i2--)
				{
					var tmp = a[i1];
					if (SimpleExprContextArea.TryCombine(ref tmp,a[i2]))
					{
						a[i1] = tmp;
						a.RemoveAt(i2);
						return true;
					}
				}
			}
			return false;
		}
		public static ExprContextArea ToContextArea(SimpleExprContextArea a)
		{
			return a;

		}
		public static string GetDebugName(ExprContextArea a)
		{
			return a.debug_name;

		}
		public static bool IsNonEmptyString(string a)
		{
			return a != "";
		}
	}
}
