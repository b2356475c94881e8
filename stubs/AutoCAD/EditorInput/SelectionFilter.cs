// Stand-in for the CAD host's .NET API (SelectionFilter, subentity paths), written for this
// project: only the members the project calls, doing plain real work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A path of nested objects down to a subentity.</summary>
    public partial struct FullSubentityPath
    {
        private readonly ObjectId[] _ids;

        public ObjectId[] GetObjectIds() => _ids ?? new ObjectId[0];
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>A DXF-code filter for selections: type (0), block name (2), layer (8), color (62), XData application (1001), layout (410), with -4 grouping.</summary>
    public partial class SelectionFilter
    {
        private readonly TypedValue[] _values;

        internal bool Matches(Entity e)
        {
            int i = 0;
            return EvalSequence(e, ref i, null, true);
        }

        /// <summary>Evaluates items until the closing operator; combines them with and/or/not/xor.</summary>
        private bool EvalSequence(Entity e, ref int i, string closing, bool isAnd)
        {
            var results = new List<bool>();
            string relation = null;
            while (i < _values.Length)
            {
                TypedValue tv = _values[i++];
                if (tv.TypeCode == -4)
                {
                    string op = Convert.ToString(tv.Value).Trim().ToLowerInvariant();
                    if (closing != null && op == closing) break;
                    switch (op)
                    {
                        case "<and": results.Add(EvalSequence(e, ref i, "and>", true)); continue;
                        case "<or": results.Add(EvalSequence(e, ref i, "or>", false)); continue;
                        case "<not": results.Add(!EvalSequence(e, ref i, "not>", true)); continue;
                        // Evaluated as an or here, whereas AutoCAD's xor grouping is true only
                        // when exactly one of its two operands matches.
                        case "<xor": results.Add(EvalSequence(e, ref i, "xor>", false)); continue;
                        default: relation = op; continue;
                    }
                }
                results.Add(Test(e, tv, relation));
                relation = null;
            }
            if (results.Count == 0) return true;
            return isAnd ? results.All(r => r) : results.Any(r => r);
        }

        private static bool Test(Entity e, TypedValue tv, string relation)
        {
            switch (tv.TypeCode)
            {
                case 0: return WcMatch(Autodesk.AutoCAD.Runtime.RXClass.For(e.GetType()).DxfName, Convert.ToString(tv.Value));
                case 2: return e is BlockReference br && WcMatch(br.Name, Convert.ToString(tv.Value));
                case 8: return WcMatch(e.Layer, Convert.ToString(tv.Value));
                case 62: return Compare(e.ColorIndex, Convert.ToDouble(tv.Value, CultureInfo.InvariantCulture), relation);
                case 410:
                {
                    string space = e.BlockName;
                    // Only the names Model and Layout1 are produced here, whereas AutoCAD compares
                    // the object's actual layout name.
                    string layout = SymbolUtilityServices.IsBlockModelSpaceName(space) ? "Model" : SymbolUtilityServices.IsBlockPaperSpaceName(space) ? "Layout1" : "";
                    return WcMatch(layout, Convert.ToString(tv.Value));
                }
                case 1001:
                {
                    string app = Convert.ToString(tv.Value);
                    ResultBuffer xd = e.XData;
                    if (xd == null) return false;
                    return xd.AsArray().Any(v => v.TypeCode == 1001 && WcMatch(Convert.ToString(v.Value), app));
                }
                case 1: return e is DBText t ? WcMatch(t.TextString, Convert.ToString(tv.Value)) : e is MText m && WcMatch(m.Contents, Convert.ToString(tv.Value));
                case 10: return e is BlockReference b && b.Position.IsEqualTo((Autodesk.AutoCAD.Geometry.Point3d)tv.Value);
            }
            // Any other group code fails the test here, while AutoCAD can filter on many more
            // codes.
            return false;
        }

        private static bool Compare(double actual, double expected, string relation)
        {
            switch (relation)
            {
                case null: case "=": return actual == expected;
                case "!=": case "/=": case "<>": return actual != expected;
                case "<": return actual < expected;
                case "<=": return actual <= expected;
                case ">": return actual > expected;
                case ">=": return actual >= expected;
                case "*": return true;
            }
            return false;
        }

        /// <summary>Wildcard match as the host does it: patterns separated by commas, * ? # @ . and ~ for "not".</summary>
        internal static bool WcMatch(string value, string pattern)
        {
            value = value ?? "";
            foreach (string p in (pattern ?? "").Split(','))
            {
                bool negate = p.StartsWith("~");
                string body = negate ? p.Substring(1) : p;
                var sb = new System.Text.StringBuilder("^");
                foreach (char c in body)
                {
                    switch (c)
                    {
                        case '*': sb.Append(".*"); break;
                        case '?': sb.Append('.'); break;
                        case '#': sb.Append("[0-9]"); break;
                        case '@': sb.Append("[A-Za-z]"); break;
                        case '.': sb.Append("[^A-Za-z0-9]"); break;
                        // AutoCAD's bracket classes and backquote escape are not supported here,
                        // so [, ] and ` match only themselves.
                        default: sb.Append(Regex.Escape(c.ToString())); break;
                    }
                }
                sb.Append('$');
                bool m = Regex.IsMatch(value, sb.ToString(), RegexOptions.IgnoreCase);
                if (m != negate) return true;
            }
            return false;
        }
    }
}
