/*
 * A SQL Server CLR user-defined type that stores a length as a decimal plus a unit of in, ft or
 * yd, with a null unit marking the SQL null. Parse builds values from text such as "3.5 ft".
 * Inches and ToIn convert to inches, and Radius and Angle treat two lengths as x and y. Write
 * emits 25 bytes (an 8-byte sort key of the inch value, the decimal, and a unit code) so that
 * comparing the bytes orders values by length. Read skips the key.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.IO;

using System.Text.RegularExpressions;

namespace Dimensions
{
[Serializable]
[SqlUserDefinedType(Format.UserDefined,IsByteOrdered=true,IsFixedLength=true,MaxByteSize=25)]
public struct LDimCompact:INullable,IBinarySerialize
{
   decimal value;
   /// <summary>
   /// Null for the null value, otherwise "in", "ft" or "yd".
   /// </summary>
   string units;

   public override string ToString()
   {
      if (IsNull)
         return null;
      
      return (String.Format("{0} {1}", value, units));
   }

   public bool IsNull
   {
      get
      {
         return (units == null);
      }
   }

   public static LDimCompact Null
   {
      get
      {
         return new LDimCompact();
      }
   }

   public SqlDecimal Inches
   {
      get { 
         // For example, 2 ft gives 24 and 3 yd gives 108; any other unit returns value unchanged.
         decimal r=value;
         if (units == "ft")
            r*=12.0M; //convert to inches
         if (units == "yd")
            r*=36.0M;
         return r;
      } 
      set {this.value=value.Value; units="in";}
   }

public static LDimCompact Parse(SqlString s)
{
    if (s.IsNull || s.Value.ToLower() == "null")
        return Null;
    // Accepts an optional minus with forms like "12", "12.", "12.5" or ".5". The unit must follow
    // after exactly one space, and the match is not anchored, so the first matching substring is
    // used.
    string n="-?([0-9]+(\\.[0-9]*)?|\\.[0-9]+)";
     Regex r = new Regex("(?<v>"+n+") (?<u>in|ft|yd)");

     if (!r.IsMatch(s.Value))
         throw new Exception("Bad format",null);

     Match m=r.Match(s.Value);

    LDimCompact result=new LDimCompact();
    result.units=m.Result("${u}");
    result.value=Decimal.Parse(m.Result("${v}"));
    // The range is checked in inches, so 1000000 yd (36000000 in) is rejected.
    decimal i=result.Inches.Value;
    if (i<-10000000 || i>10000000)
        throw new Exception("out of range", null);

    return result;
}

   [SqlMethod(IsMutator = true, OnNullCall = false)]
   public void SetNull()
   {
      units = null;
      value=0.0M;
   }

   [SqlMethod(IsMutator = true, OnNullCall = false)]
   public void ToIn()
   {
      //convert to the same units
      if (units == "ft")
         value*=12;//inches
      if (units == "yd")
         value*=36;
      units="in";
   }

   [SqlFunction]
   public static LDimCompact Radius(LDimCompact X, LDimCompact Y)
   {
      if (X.IsNull || Y.IsNull)
          return new LDimCompact();

      // X and Y are struct copies, so converting them does not change the caller's values.
      X.ToIn();
      Y.ToIn();
      
      LDimCompact result=new LDimCompact();
      result.value=(decimal)Math.Sqrt((double)X.value*(double)X.value+(double)Y.value*(double)Y.value);
      result.units="in";
      return result;
   }

   [SqlFunction]
   public static SqlDecimal Angle(LDimCompact X, LDimCompact Y)
   {
       if (X.IsNull || Y.IsNull)
           return SqlDecimal.Null;
       X.ToIn();
       Y.ToIn();
       // Both coordinates at zero give no defined angle.
       if (X.value==0.0M && Y.value==0.0M)
           return SqlDecimal.Null;
       // Atan2 takes (y, x), so Y goes first; the result is in radians.
       return new SqlDecimal(Math.Atan2((double)Y.value,(double)X.value));
   }

   public void Write(BinaryWriter w)
   {
       if (IsNull)
       {
           // The null key is all 0xFF bytes.
           for(int i=0;i<=7;i++)
               w.Write((byte)0xFF);
           w.Write(0.0M);
           w.Write((byte)0); //unit code 0, which Read restores as null
       }
       else
       {
           LDimCompact clone;
           clone.value=value;
           clone.units=units;
           clone.ToIn(); //everything is in inches.

          // Zero keeps 0x7FFFFFFFFFFFFFFF. Positives land near 0xBFFFFFFFFFFFFFFE (1 in exactly),
          // offset by a scaled log10. Negatives use the lower range with larger magnitudes lower,
          // for example -1 in gives 0x1FFFFFFFFFFFFFFF.
          ulong u = 0x7FFFFFFFFFFFFFFF;
          if (clone.value!=0)
              if (clone.value>0)
              {
                  // For 10 in, g is about 2.99e16, so u sits about 7.48e15 above the key for 1 in.
                  long g = (long)(Math.Log10((double)clone.value) * 2.992126826057e+16);                   
                  if (g>=0)
                  {
                        u = (ulong)(g >> 2);
                        u +=  13835058055282163710UL;
                  }
                  else
                  {
                        u = (ulong)((-g) >> 2);
                        u = 13835058055282163710UL - u;
                  }
              }
              else
              {
                  long g = (long)(Math.Log10(-(double)clone.value) * 2.992126826057e+16);                   
                  if (g>=0)
                  {
                        u = (ulong)((Int64.MaxValue-g) >> 2);
                  }
                  else
                  {
                        u = (ulong)(4611686018427387904 + ((-g) >> 2));
                  }
              }
           
           // Most significant byte first, so byte order matches numeric order of u.
           for(int i=7;i>=0;i--)
               w.Write((byte)(u>>(8*i)));
           // Stores the original value and unit rather than the inch clone, so Read restores the
           // original unit.
           w.Write(value);
           if (units=="in")
               w.Write((byte)1);
           if (units=="ft")
               w.Write((byte)2);
           if (units=="yd")
               w.Write((byte)3);
       }
       return ;
   }

   public void Read(BinaryReader r)
   {
      // The sort key carries nothing that Read needs.
      r.ReadBytes(8);
      value=r.ReadDecimal();
      switch (r.ReadByte())
      {
         // SetNull also resets value to zero.
         case 0:SetNull();break;
         case 1:units="in";break;
         case 2:units="ft";break;
         case 3:units="yd";break;
      }
      return;
   }
}
}
