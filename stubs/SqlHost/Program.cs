// A stand-in for SQL Server, not a SQL engine: it does the server's part for a table t with one
// LDimCompact column d, on the values given as arguments, and calls the type as SQL Server does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dimensions;
using Microsoft.SqlServer.Server;

if (args.Length == 0)
{
   Console.WriteLine("usage: SqlHost value... (e.g. \"3 ft\" \"0.5 in\" null)");
   return;
}
int max = typeof(LDimCompact).GetCustomAttribute<SqlUserDefinedTypeAttribute>().MaxByteSize;
var t = new List<byte[]>(); // the stored bytes of each row; null for NULL

// INSERT INTO t VALUES (CAST(arg AS LDimCompact))
foreach (string arg in args)
{
   LDimCompact d;
   try { d = LDimCompact.Parse(arg); }
   catch (Exception e) { Console.WriteLine($"'{arg}': {e.Message}"); continue; }
   byte[] b = d.IsNull ? null : Store(d);
   if (b != null && b.Length > max)
      Console.WriteLine($"'{arg}': {b.Length} bytes is more than the MaxByteSize of {max}");
   else
      t.Add(b);
}

// SELECT d, d.Inches FROM t ORDER BY d; and d after UPDATE t SET d.ToIn()
var rows = new List<byte[]>(t);
rows.Sort(StructuralComparisons.StructuralComparer.Compare);
Console.WriteLine("d\td.Inches\td after ToIn()");
foreach (byte[] b in rows)
{
   if (b == null)
   {
      Console.WriteLine("NULL\tNULL\tNULL");
      continue;
   }
   LDimCompact d = Load(b), u = Load(b);
   u.ToIn();
   Console.WriteLine($"{d}\t{d.Inches}\t{Load(Store(u))}");
}

// SELECT dbo.Radius(a, b), dbo.Angle(a, b) on the first two inserted rows
if (t.Count >= 2)
{
   LDimCompact a = Row(t[0]), b = Row(t[1]);
   LDimCompact r = LDimCompact.Radius(a, b);
   var angle = LDimCompact.Angle(a, b);
   Console.WriteLine($"Radius({a.ToString() ?? "NULL"}, {b.ToString() ?? "NULL"}) = {r.ToString() ?? "NULL"}");
   Console.WriteLine($"Angle = {(angle.IsNull ? "NULL" : angle.ToString())}");
}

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

static LDimCompact Row(byte[] b) => b == null ? LDimCompact.Null : Load(b);
