/*
 * Checks how context areas combine into simple or complex areas.
 */
using System.Linq;
using ExprParser;
using Xunit;

public class ContextAreaTests
{
	[Fact]
	public void AreasMergeWhenTheyTouchAndStayApartOtherwise()
	{
		// Area 1..3 ends right before 4..6, so the two become one simple area 1..6 named "a+b".
		var merged = ComplexExprContextArea.Combine(new SimpleExprContextArea(1, 3, "a"), new SimpleExprContextArea(4, 6, "b"));
		var simple = Assert.IsType<SimpleExprContextArea>(merged);
		Assert.Equal((1, 6, "a+b"), (simple.Start, simple.End, simple.debug_name));

		// The gap at 7..8 keeps the areas apart.
		var apart = ComplexExprContextArea.Combine(merged, new SimpleExprContextArea(9, 9, "c"));
		Assert.IsType<ComplexExprContextArea>(apart);
		var nested = ComplexExprContextArea.Combine("all", apart, new SimpleExprContextArea(20, 21));
		Assert.Equal(new[] { (1, 6), (9, 9), (20, 21) }, SimpleExprContextArea.GetAllSimpleAreas(nested).Select(a => (a.Start, a.End)).OrderBy(p => p.Item1));

		// A start past the end is rejected.
		Assert.Throws<UnexpectedExprContextDataException>(() => new SimpleExprContextArea(5, 4));
	}
}
