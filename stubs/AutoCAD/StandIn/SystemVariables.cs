// Stand-in for the CAD host's .NET API, written for this project: the system variables the
// project reads and writes, kept per application or per drawing as the host keeps them.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace AcadStandIn
{
    /// <summary>System variables: name, type, scope, and whether a user may set them.</summary>
    public static partial class SystemVariables
    {
        private enum Scope { Application, Drawing, Computed }

        private sealed partial class VarDef
        {
            public Type Type;
            public Scope Scope;
            public bool ReadOnly;
            public object Default;
        }

        private static readonly Dictionary<string, VarDef> Defs = new Dictionary<string, VarDef>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, object> AppValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        static SystemVariables()
        {
            for (int i = 1; i <= 5; i++)
            {
                Def("USERS" + i, typeof(string), Scope.Drawing, false, "");
                Def("USERI" + i, typeof(short), Scope.Drawing, false, (short)0);
                Def("USERR" + i, typeof(double), Scope.Drawing, false, 0.0);
            }
            // ACADVER is a fixed string here, whereas the host reports the version of the release
            // that is running.
            Def("ACADVER", typeof(string), Scope.Application, true, "24.1s (stand-in)");
            Def("SAVETIME", typeof(short), Scope.Application, false, (short)10);
            Def("FILEDIA", typeof(short), Scope.Application, false, (short)1);
            Def("CMDDIA", typeof(short), Scope.Application, false, (short)1);
            Def("ROLLOVERTIPS", typeof(short), Scope.Application, false, (short)1);
            Def("CMDECHO", typeof(short), Scope.Application, false, (short)1);
            Def("DBMOD", typeof(short), Scope.Computed, true, null);
            Def("CMDNAMES", typeof(string), Scope.Computed, true, null);
            Def("DWGNAME", typeof(string), Scope.Computed, true, null);
            Def("DWGPREFIX", typeof(string), Scope.Computed, true, null);
            Def("DWGTITLED", typeof(short), Scope.Computed, true, null);
            Def("CDATE", typeof(double), Scope.Computed, true, null);
            Def("CVPORT", typeof(short), Scope.Drawing, false, (short)2);
            Def("TILEMODE", typeof(short), Scope.Drawing, false, (short)1);
            Def("CLAYER", typeof(string), Scope.Computed, false, null);
        }

        private static void Def(string name, Type type, Scope scope, bool readOnly, object def)
        {
            Defs[name] = new VarDef { Type = type, Scope = scope, ReadOnly = readOnly, Default = def };
            if (scope == Scope.Application) AppValues[name] = def;
        }

        /// <summary>Upper-case name; unknown names throw eInvalidInput as the host does.</summary>
        public static string Normalize(string name)
        {
            if (name == null || !Defs.ContainsKey(name)) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            return name.ToUpperInvariant();
        }

        /// <summary>True when the variable is saved in the drawing file (USERI*, USERR*, CVPORT, TILEMODE).</summary>
        public static bool IsSavedInDrawing(string name)
        {
            return Defs.TryGetValue(name, out VarDef d) && d.Scope == Scope.Drawing && !name.StartsWith("USERS", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Names of the per-drawing variables.</summary>
        public static IEnumerable<string> DrawingVariables()
        {
            foreach (var kv in Defs) if (kv.Value.Scope == Scope.Drawing) yield return kv.Key;
        }

        /// <summary>Default value of a variable.</summary>
        public static object DefaultOf(string name) => Defs[name].Default;

        /// <summary>The value of a system variable for the active document.</summary>
        public static object Get(string name)
        {
            string key = Normalize(name);
            VarDef def = Defs[key];
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc?.Database ?? HostApplicationServices.WorkingDatabase;
            switch (def.Scope)
            {
                case Scope.Application:
                    return AppValues[key];
                case Scope.Drawing:
                    return db != null ? db.GetVariable(key) : def.Default;
                default:
                    return Computed(key, doc, db);
            }
        }

        private static object Computed(string key, Document doc, Database db)
        {
            switch (key)
            {
                case "DBMOD":
                    return db != null ? db.DbMod : (short)0;
                case "CMDNAMES":
                    return doc != null ? doc.CommandNames : "";
                case "DWGNAME":
                    return doc != null ? System.IO.Path.GetFileName(doc.Name) : "";
                case "DWGPREFIX":
                {
                    if (doc == null) return "";
                    string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(doc.Name)) ?? "";
                    return dir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? dir : dir + System.IO.Path.DirectorySeparatorChar;
                }
                case "DWGTITLED":
                    // DWGTITLED is 1 here only when the database's file exists on disk, whereas
                    // the host sets it to 1 once the drawing has been named.
                    return (short)(db != null && System.IO.File.Exists(db.Filename ?? "") ? 1 : 0);
                case "CDATE":
                {
                    DateTime n = DateTime.Now;
                    return double.Parse(n.ToString("yyyyMMdd.HHmmssfff", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                }
                case "CLAYER":
                    return db != null ? db.ClayerName : "0";
            }
            return null;
        }

        /// <summary>Sets a variable; returns true when its value changed.</summary>
        public static bool Set(string name, object value)
        {
            string key = Normalize(name);
            VarDef def = Defs[key];
            if (def.ReadOnly) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            object v;
            try
            {
                v = Convert.ChangeType(value, def.Type, CultureInfo.InvariantCulture);
            }
            catch (System.Exception)
            {
                throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            }
            if (def.Scope == Scope.Application)
            {
                bool changed = !Equals(AppValues[key], v);
                AppValues[key] = v;
                return changed;
            }
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database
                          ?? HostApplicationServices.WorkingDatabase;
            if (db == null) return false;
            if (key == "CLAYER")
            {
                bool ch = !string.Equals(db.ClayerName, (string)v, StringComparison.OrdinalIgnoreCase);
                db.ClayerName = (string)v;
                return ch;
            }
            return db.SetVariable(key, v);
        }

        /// <summary>Back to the defaults (the host calls it on start).</summary>
        public static void Reset()
        {
            foreach (var kv in Defs)
                if (kv.Value.Scope == Scope.Application) AppValues[kv.Key] = kv.Value.Default;
        }
    }
}
