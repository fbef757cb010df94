/*
 * Checks two library rules outside any flowsheet: conversions between internal and shown values
 * for a few unit sets, including a derived inverse-square set found again by its id, and the
 * blocks that Difference finds between two lists of strings.
 */
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using Xunit;

namespace BelneLia.Ethylene.Downstream.Tests
{
	public class LibraryRulesTests
	{
		[Fact]
		public void UnitSetsConvertBetweenInternalAndShownValues()
		{
			// Display temperature is the internal value less 273.15, so 273.15 shows as 0 and 100
			// is stored as 373.15.
			Assert.Equal(0.0, Units.Temperature.Display.External(273.15), 9);
			Assert.Equal(373.15, Units.Temperature.Display.Internal(100.0), 9);
			// The Orion mass-flow set shows internal values times 1000: 45.2 becomes 45200.
			Assert.Equal(45200.0, Units.MassFlowrate.Orion.External(45.2), 9);
			// a cost rate per mass flow squared, as the cost editor builds it, found again by its id
			UnitSet quadratic = UnitSet.FromExistingInverseSquare(Units.Rate, Units.MassFlowrate);
			UnitSet again = Units.GetUnitSetById(quadratic.Id);
			// The derived set divides by the mass-flow factor squared: 2 / 1000² = 2e-6; finding
			// it by Id shows that a derived set can be looked up after it is made.
			Assert.Equal(2.0 / 1e6, again.Orion.External(2.0), 15);
			// An empty id gives null, while an unknown id throws.
			Assert.Null(Units.GetUnitSetById(""));
			Assert.ThrowsAny<System.Exception>(() => Units.GetUnitSetById("NoSuchUnits"));
		}

		[Fact]
		public void DifferenceFindsChangedAddedAndDeletedBlocks()
		{
			Difference difference = new Difference();
			difference.Input1.AddRange(new[] { "a", "b", "c", "d", "e" });
			difference.Input2.AddRange(new[] { "a", "x", "c", "e", "f" });
			// Input1 a b c d e against Input2 a x c e f gives three blocks in order: b changed to
			// x, d deleted, f added.
			difference.Compare();
			Assert.Equal(3, difference.Output.Count);
			DifferenceDelta changed = difference.Output[0];
			// Start and Stop are inclusive indices, so the single changed line has Start1 = Stop1
			// = 1 and Start2 = Stop2 = 1.
			Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { changed.Start1, changed.Stop1, changed.Start2, changed.Stop2 });
			// The deletion is placed by its index in Input1 (d at 3), the addition by its index in
			// Input2 (f at 4).
			Assert.True(difference.Output[1].IsDelete);
			Assert.Equal(3, difference.Output[1].Start1);
			Assert.True(difference.Output[2].IsAdd);
			Assert.Equal(4, difference.Output[2].Start2);
		}
	}
}
