// Stand-in for the CAD host (its LISP command line), written for this project: reads LISP
// expressions, passes arguments to .NET LISP functions as typed values and prints results in
// LISP form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace AcadHost
{
    /// <summary>A LISP symbol as read.</summary>
    public sealed partial class LispSymbol
    {
        public LispSymbol(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name.ToUpperInvariant();
    }

    /// <summary>An error as the LISP evaluator reports it ("; error: ...").</summary>
    public sealed partial class LispError : System.Exception
    {
        public LispError(string message) : base(message) { }
    }

    /// <summary>Reading and printing LISP values.</summary>
    public static partial class Lisp
    {
        /// <summary>Reads one expression: a list (List&lt;object&gt;), string, int, double, symbol; 'x becomes (quote x).</summary>
        public static object Read(string text, ref int pos)
        {
            SkipSpace(text, ref pos);
            if (pos >= text.Length) throw new LispError("malformed list on input");
            char c = text[pos];
            if (c == '(')
            {
                pos++;
                var list = new List<object>();
                while (true)
                {
                    SkipSpace(text, ref pos);
                    if (pos >= text.Length) throw new LispError("malformed list on input");
                    if (text[pos] == ')') { pos++; return list; }
                    if (text[pos] == '.' && pos + 1 < text.Length && char.IsWhiteSpace(text[pos + 1]))
                    {
                        pos++;
                        list.Add(new LispSymbol("."));
                        continue;
                    }
                    list.Add(Read(text, ref pos));
                }
            }
            if (c == ')') { pos++; throw new LispError("extra right paren on input"); }
            if (c == '\'')
            {
                pos++;
                return new List<object> { new LispSymbol("quote"), Read(text, ref pos) };
            }
            if (c == '"')
            {
                pos++;
                var sb = new StringBuilder();
                while (pos < text.Length && text[pos] != '"')
                {
                    char ch = text[pos++];
                    if (ch == '\\' && pos < text.Length)
                    {
                        char n = text[pos++];
                        // Only the escapes n, t, r and e are decoded here, and any other escaped
                        // character stands for itself. So a backslash followed by three octal
                        // digits yields those digits as plain text, unlike AutoLISP, which reads
                        // it as the character with that octal code.
                        sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n == 'r' ? '\r' : n == 'e' ? (char)27 : n);
                    }
                    else sb.Append(ch);
                }
                pos++;
                return sb.ToString();
            }
            int start = pos;
            while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && text[pos] != '(' && text[pos] != ')' && text[pos] != '"' && text[pos] != '\'') pos++;
            string atom = text.Substring(start, pos - start);
            if (long.TryParse(atom, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return l;
            if (double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && atom.Any(char.IsDigit)) return d;
            return new LispSymbol(atom);
        }

        /// <summary>Skips white space and ; comments.</summary>
        internal static void SkipSpace(string text, ref int pos)
        {
            // Only line comments, from ; to the end of the line, are skipped in this stub.
            // AutoLISP also accepts inline comments between ;| and |;, but here they run only to
            // the end of the line. A comment spanning several lines leaves its later lines to be
            // read as code, and code after |; on the same line is skipped.
            while (pos < text.Length)
            {
                if (char.IsWhiteSpace(text[pos])) pos++;
                else if (text[pos] == ';')
                {
                    while (pos < text.Length && text[pos] != '\n') pos++;
                }
                else break;
            }
        }

        public static bool IsNil(object v) => v == null || (v is LispSymbol s && s.Name.Equals("nil", StringComparison.OrdinalIgnoreCase))
                                               || (v is List<object> l && l.Count == 0);

        /// <summary>Turns evaluated LISP values into the typed values a .NET LISP function receives.</summary>
        public static void AddTyped(List<TypedValue> into, object v)
        {
            switch (v)
            {
                case null:
                    into.Add(new TypedValue((int)LispDataType.Nil));
                    return;
                case string s:
                    into.Add(new TypedValue((int)LispDataType.Text, s));
                    return;
                case long l:
                    if (l >= short.MinValue && l <= short.MaxValue) into.Add(new TypedValue((int)LispDataType.Int16, (short)l));
                    else into.Add(new TypedValue((int)LispDataType.Int32, (int)l));
                    return;
                case double d:
                    into.Add(new TypedValue((int)LispDataType.Double, d));
                    return;
                case LispSymbol sym:
                    if (sym.Name.Equals("T", StringComparison.OrdinalIgnoreCase)) into.Add(new TypedValue((int)LispDataType.T_atom));
                    else into.Add(new TypedValue((int)LispDataType.Nil));
                    return;
                case ObjectId id:
                    into.Add(new TypedValue((int)LispDataType.ObjectId, id));
                    return;
                case SelectionSet ss:
                    into.Add(new TypedValue((int)LispDataType.SelectionSet, ss));
                    return;
                case List<object> list:
                    if (list.Count == 0) { into.Add(new TypedValue((int)LispDataType.Nil)); return; }
                    if ((list.Count == 2 || list.Count == 3) && list.All(x => x is long || x is double))
                    {
                        double[] n = list.Select(x => Convert.ToDouble(x, CultureInfo.InvariantCulture)).ToArray();
                        if (n.Length == 3) into.Add(new TypedValue((int)LispDataType.Point3d, new Point3d(n[0], n[1], n[2])));
                        else into.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(n[0], n[1])));
                        return;
                    }
                    into.Add(new TypedValue((int)LispDataType.ListBegin));
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] is LispSymbol dot && dot.Name == "." && i == list.Count - 2)
                        {
                            AddTyped(into, list[i + 1]);
                            into.Add(new TypedValue((int)LispDataType.DottedPair));
                            return;
                        }
                        AddTyped(into, list[i]);
                    }
                    into.Add(new TypedValue((int)LispDataType.ListEnd));
                    return;
                default:
                    into.Add(new TypedValue((int)LispDataType.Text, Convert.ToString(v, CultureInfo.InvariantCulture)));
                    return;
            }
        }

        /// <summary>Turns what a .NET LISP function returned into a LISP value.</summary>
        public static object FromResult(object result)
        {
            switch (result)
            {
                case null: return null;
                case TypedValue tv: return FromTyped(new[] { tv });
                case ResultBuffer rb:
                {
                    TypedValue[] items = rb.AsArray();
                    if (items.Length == 0) return null;
                    return FromTyped(items);
                }
                case bool b: return b ? new LispSymbol("T") : null;
                case short s: return (long)s;
                case int i: return (long)i;
                case long l: return l;
                case float f: return (double)f;
                case double d: return d;
                case Point3d p: return new List<object> { p.X, p.Y, p.Z };
                case Point2d p: return new List<object> { p.X, p.Y };
                default: return result;
            }
        }

        /// <summary>A sequence of typed values: one value stays itself, several make a list; ListBegin/ListEnd nest.</summary>
        private static object FromTyped(TypedValue[] items)
        {
            int pos = 0;
            var values = new List<object>();
            while (pos < items.Length) values.Add(ReadTyped(items, ref pos));
            return values.Count == 1 ? values[0] : values;
        }

        private static object ReadTyped(TypedValue[] items, ref int pos)
        {
            TypedValue tv = items[pos++];
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Nil:
                case LispDataType.None:
                case LispDataType.Void:
                    return null;
                case LispDataType.T_atom:
                    return new LispSymbol("T");
                case LispDataType.Text:
                    return Convert.ToString(tv.Value, CultureInfo.InvariantCulture);
                case LispDataType.Int16:
                case LispDataType.Int32:
                    return Convert.ToInt64(tv.Value, CultureInfo.InvariantCulture);
                case LispDataType.Double:
                case LispDataType.Angle:
                case LispDataType.Orientation:
                    return Convert.ToDouble(tv.Value, CultureInfo.InvariantCulture);
                case LispDataType.Point3d:
                case LispDataType.Point2d:
                    return FromResult(tv.Value);
                case LispDataType.ListBegin:
                {
                    var list = new List<object>();
                    while (pos < items.Length)
                    {
                        if (items[pos].TypeCode == (short)LispDataType.ListEnd) { pos++; break; }
                        if (items[pos].TypeCode == (short)LispDataType.DottedPair)
                        {
                            pos++;
                            object last = list[list.Count - 1];
                            list[list.Count - 1] = new LispSymbol(".");
                            list.Add(last);
                            break;
                        }
                        list.Add(ReadTyped(items, ref pos));
                    }
                    return list;
                }
                default:
                    return tv.Value;
            }
        }

        /// <summary>Prints a value as the LISP command line does.</summary>
        public static string Print(object v)
        {
            switch (v)
            {
                case null: return "nil";
                case string s:
                    return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
                case long l: return l.ToString(CultureInfo.InvariantCulture);
                case double d: return PrintReal(d);
                case LispSymbol sym: return sym.ToString();
                case List<object> list:
                    if (list.Count == 0) return "nil";
                    return "(" + string.Join(" ", list.Select(Print)) + ")";
                case ObjectId id: return "<Entity name: " + id.Handle.Value.ToString("x", CultureInfo.InvariantCulture) + ">";
                case SelectionSet ss: return "<Selection set: " + ss.Count + ">";
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Reals as LISP prints them: six significant digits, always with a decimal point.</summary>
        public static string PrintReal(double d)
        {
            string s = d.ToString("G6", CultureInfo.InvariantCulture);
            if (s.Contains("E"))
            {
                s = s.Replace("E", "e");
                return s;
            }
            return s.Contains(".") ? s : s + ".0";
        }
    }
}
