/*
 * Tests LDimCompact through its public members: parsing and formatting of number-and-unit text,
 * the Inches conversion, in-place ToIn and SetNull, the static Radius and Angle functions, and the
 * Write/Read byte form. Store and Load round-trip a value through BinaryWriter and BinaryReader
 * over a MemoryStream. The last two tests use them to check stored length against the type's
 * MaxByteSize and that comparing stored bytes orders values by size.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using Dimensions;
using Microsoft.SqlServer.Server;
using Xunit;

public class LDimCompactTests
{
   static LDimCompact P(string s) => LDimCompact.Parse(s);

   static byte[] Store(LDimCompact d)
   {
      var m = new MemoryStream();
      d.Write(new BinaryWriter(m));
      return m.ToArray();
   }

   static LDimCompact Load(byte[] b)
   {
      var d = new LDimCompact();
      d.Read(new BinaryReader(new MemoryStream(b)));
      return d;
   }

   [Fact]
   public void ParseReadsNumberAndUnitAndKeepsTheLimitInInches()
   {
      foreach (var s in new[] { "3 ft", "-0.5 in", "2 yd" })
         Assert.Equal(s, P(s).ToString());
      Assert.True(P("NULL").IsNull);
      Assert.True(LDimCompact.Parse(SqlString.Null).IsNull);
      // A number and unit with no space between them is rejected.
      Assert.Equal("Bad format", Assert.Throws<Exception>(() => P("3ft")).Message);
      // 300000 yd is 10800000 in, over the limit, while 10000000 in below is accepted, so the
      // limit is checked after conversion to inches and on both signs.
      Assert.Equal("out of range", Assert.Throws<Exception>(() => P("300000 yd")).Message);
      Assert.Equal("out of range", Assert.Throws<Exception>(() => P("-300000 yd")).Message);
      Assert.Equal("10000000 in", P("10000000 in").ToString());
   }

   [Fact]
   public void ToStringShowsValueAndUnitAndNullForNull()
   {
      Assert.Equal("3 ft", P("3 ft").ToString());
      Assert.Null(LDimCompact.Null.ToString());
   }

   [Fact]
   public void InchesConvertsOnGetAndStoresInchesOnSet()
   {
      Assert.Equal(36M, P("3 ft").Inches.Value);
      Assert.Equal(72M, P("2 yd").Inches.Value);
      Assert.Equal(-0.5M, P("-0.5 in").Inches.Value);
      var d = P("3 ft");
      d.Inches = new SqlDecimal(7M);
      Assert.Equal("7 in", d.ToString());
   }

   [Fact]
   public void ToInConvertsInPlaceAndSetNullMakesNull()
   {
      var d = P("2 yd");
      d.ToIn();
      Assert.Equal("72 in", d.ToString());
      d.SetNull();
      Assert.True(d.IsNull);
   }

   [Fact]
   public void RadiusIsInInchesAndLeavesTheArguments()
   {
      LDimCompact x = P("3 ft"), y = P("4 ft");
      // 3 ft and 4 ft are 36 and 48 in, and sqrt(36² + 48²) = 60, so the result comes back in
      // inches whatever units the arguments used.
      Assert.Equal("60 in", LDimCompact.Radius(x, y).ToString());
      Assert.Equal("3 ft", x.ToString());
      Assert.Equal("4 ft", y.ToString());
      Assert.True(LDimCompact.Radius(x, LDimCompact.Null).IsNull);
   }

   [Fact]
   public void AngleIsMeasuredFromTheXAxisInRadians()
   {
      Assert.Equal(0.0, LDimCompact.Angle(P("1 in"), P("0 in")).ToDouble(), 12);
      Assert.Equal(Math.PI / 2, LDimCompact.Angle(P("0 in"), P("1 ft")).ToDouble(), 12);
      Assert.Equal(Math.PI, LDimCompact.Angle(P("-1 in"), P("0 in")).ToDouble(), 12);
      // With both coordinates zero there is no direction, so the result is NULL.
      Assert.True(LDimCompact.Angle(P("0 in"), P("0 ft")).IsNull);
      Assert.True(LDimCompact.Angle(LDimCompact.Null, P("1 in")).IsNull);
   }

   [Fact]
   public void StoredFormFitsMaxByteSizeAndLoadsInItsOwnUnits()
   {
      int max = typeof(LDimCompact).GetCustomAttribute<SqlUserDefinedTypeAttribute>().MaxByteSize;
      foreach (var s in new[] { "3 ft", "-0.5 in", "2 yd" })
      {
         byte[] b = Store(P(s));
         Assert.InRange(b.Length, 1, max);
         Assert.Equal(s, Load(b).ToString());
      }
      byte[] n = Store(LDimCompact.Null);
      // NULL is stored at the same length as a real value.
      Assert.Equal(Store(P("3 ft")).Length, n.Length);
      Assert.True(Load(n).IsNull);
   }

   [Fact]
   public void StoredBytesCompareInSizeOrder()
   {
      var sorted = new[] { "-2 yd", "-1 in", "-0.5 in", "-0.001 in", "0 in", "0.001 in", "0.5 in", "1 in", "3 ft" };
      var items = sorted.Reverse().ToArray();
      // The byte arrays are the sort keys and items is reordered with them; starting from the
      // reversed list means a pass needs the element-wise byte order to match numeric order,
      // negatives included.
      Array.Sort(items.Select(s => Store(P(s))).ToArray(), items, StructuralComparisons.StructuralComparer);
      Assert.Equal(sorted, items);
   }
}
