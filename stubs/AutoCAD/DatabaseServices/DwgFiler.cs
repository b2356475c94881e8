// Stand-in for the CAD host's .NET API, written for this project: the field list through which
// stand-in objects save their state, both to the stand-in's plain text drawing format and to
// in-memory snapshots (used to roll back aborted transactions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal sealed partial class DwgFiler
    {
        private sealed partial class PendingHandle
        {
            internal PendingHandle(long value) { Value = value; }
            internal long Value { get; }
        }

        /// <summary>
        /// Unlike the host's DwgFiler, an abstract class whose subclasses supply typed ReadX and
        /// WriteX methods, this one is a plain in-memory list: reads return the values in the order
        /// W stored them, and a read past the end yields null.
        /// </summary>
        private readonly List<object> _values = new List<object>();
        private int _pos;

        internal DwgFiler(Database db) { Db = db; }

        /// <summary>The database whose handles text tokens name.</summary>
        internal Database Db { get; }

        internal int Count => _values.Count;

        internal void W(object value) => _values.Add(value);

        internal object Next() => _pos < _values.Count ? _values[_pos++] : null;

        internal void Rewind() => _pos = 0;

        internal string RS() => (string)Next();

        internal double RD() => Convert.ToDouble(Next(), CultureInfo.InvariantCulture);

        internal int RI() => Convert.ToInt32(Next(), CultureInfo.InvariantCulture);

        internal short RW() => Convert.ToInt16(Next(), CultureInfo.InvariantCulture);

        internal bool RB() => Convert.ToBoolean(Next(), CultureInfo.InvariantCulture);

        internal Point3d RP() => (Point3d)Next();

        internal Point2d RQ() => (Point2d)Next();

        internal Vector3d RV() => (Vector3d)Next();

        internal Scale3d RC() => (Scale3d)Next();

        internal ObjectId RId() => Resolve(Next());

        /// <summary>A value as stored, with handle tokens turned into ObjectIds.</summary>
        internal object RAny() => Next() is PendingHandle ph ? Resolve(ph) : Back();

        private object Back() => _values[_pos - 1];

        private ObjectId Resolve(object v)
        {
            if (v is ObjectId id) return id;
            if (v is PendingHandle ph && ph.Value != 0 && Db != null && Db.TryGetObjectId(new Handle(ph.Value), out ObjectId found)) return found;
            return ObjectId.Null;
        }

        /// <summary>A color as its method, index and ARGB value; ReadColor makes it again.</summary>
        internal void WriteColor(Color c)
        {
            W((int)c.ColorMethod);
            W((int)c.ColorIndex);
            W(c.ColorValue.ToArgb());
        }

        internal Color ReadColor()
        {
            var method = (ColorMethod)RI();
            short index = (short)RI();
            return Color.FromStored(method, index, RI());
        }

        internal void WriteIds(ICollection<ObjectId> ids)
        {
            W(ids.Count);
            foreach (ObjectId id in ids) W(id);
        }

        internal List<ObjectId> ReadIds()
        {
            int n = RI();
            var list = new List<ObjectId>(n);
            for (int i = 0; i < n; i++)
            {
                ObjectId id = RId();
                if (!id.IsNull) list.Add(id);
            }
            return list;
        }

        internal void WriteValues(IList<TypedValue> values)
        {
            if (values == null) { W(-1); return; }
            W(values.Count);
            foreach (TypedValue tv in values)
            {
                W(tv.TypeCode);
                W(tv.Value);
            }
        }

        internal List<TypedValue> ReadValues()
        {
            int n = RI();
            if (n < 0) return null;
            var list = new List<TypedValue>(n);
            for (int i = 0; i < n; i++)
            {
                short code = RW();
                list.Add(new TypedValue(code, RAny()));
            }
            return list;
        }

        // ---- text form: one token per line ----

        internal void WriteText(StringBuilder sb)
        {
            foreach (object v in _values) sb.Append(Token(v)).Append('\n');
        }

        internal void ReadToken(string line) => _values.Add(Parse(line));

        private static string D(double v) => v.ToString("R", CultureInfo.InvariantCulture);

        private static string Token(object v)
        {
            switch (v)
            {
                case null: return "n";
                case string s: return "s:" + Escape(s);
                case double d: return "d:" + D(d);
                case float f: return "d:" + D(f);
                case short w: return "w:" + w.ToString(CultureInfo.InvariantCulture);
                case int i: return "i:" + i.ToString(CultureInfo.InvariantCulture);
                case long l: return "l:" + l.ToString(CultureInfo.InvariantCulture);
                case bool b: return b ? "b:1" : "b:0";
                case Point3d p: return "p:" + D(p.X) + "," + D(p.Y) + "," + D(p.Z);
                case Vector3d p: return "v:" + D(p.X) + "," + D(p.Y) + "," + D(p.Z);
                case Scale3d p: return "c:" + D(p.X) + "," + D(p.Y) + "," + D(p.Z);
                case Point2d p: return "q:" + D(p.X) + "," + D(p.Y);
                case ObjectId id: return "h:" + (id.IsNull || id.IsErased ? "0" : id.Handle.ToString());
                case byte[] bytes: return "x:" + BitConverter.ToString(bytes).Replace("-", "");
                default: return "s:" + Escape(Convert.ToString(v, CultureInfo.InvariantCulture));
            }
        }

        private static double[] Nums(string s)
        {
            string[] parts = s.Split(',');
            var r = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++) r[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            return r;
        }

        private static object Parse(string line)
        {
            if (line == "n") return null;
            string body = line.Length > 2 ? line.Substring(2) : "";
            switch (line[0])
            {
                case 's': return Unescape(body);
                case 'd': return double.Parse(body, CultureInfo.InvariantCulture);
                case 'w': return short.Parse(body, CultureInfo.InvariantCulture);
                case 'i': return int.Parse(body, CultureInfo.InvariantCulture);
                case 'l': return long.Parse(body, CultureInfo.InvariantCulture);
                case 'b': return body == "1";
                case 'p': return new Point3d(Nums(body));
                case 'v': return new Vector3d(Nums(body));
                case 'c': { double[] n = Nums(body); return new Scale3d(n[0], n[1], n[2]); }
                case 'q': { double[] n = Nums(body); return new Point2d(n[0], n[1]); }
                case 'h': return new PendingHandle(long.Parse(body, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                case 'x':
                {
                    var bytes = new byte[body.Length / 2];
                    for (int i = 0; i < bytes.Length; i++) bytes[i] = byte.Parse(body.Substring(i * 2, 2), NumberStyles.HexNumber);
                    return bytes;
                }
            }
            throw new FormatException("Bad drawing token: " + line);
        }

        internal static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\\') sb.Append("\\\\");
                else if (c == '\n') sb.Append("\\n");
                else if (c == '\r') sb.Append("\\r");
                else sb.Append(c);
            }
            return sb.ToString();
        }

        internal static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
