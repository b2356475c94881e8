// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.EditorInput.Editor), written for this
// project: only the members the project calls. Messages go to the host's output; prompts read the
// host's next input item (queued command-line text first, then standard input).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadStandIn;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    [Flags]
    public enum PointHistoryBits
    {
        NotDigitizer = 0,
        LastPoint = 1,
        Gravity = 4,
        Cartesian = 8,
        Ortho = 16,
        FromKeyboard = 32,
        PickAborted = 64,
        NotInteractive = 128,
    }

    /// <summary>The input point the cursor computed, with the entities under it.</summary>
    public partial class InputPointContext
    {
        private readonly FullSubentityPath[] _picked;

        internal InputPointContext(Point3d point, PointHistoryBits history, FullSubentityPath[] picked)
        {
            ComputedPoint = point;
            RawPoint = point;
            History = history;
            _picked = picked;
        }

        public bool PointComputed => true;
        public Point3d ComputedPoint { get; }
        public Point3d RawPoint { get; }
        public PointHistoryBits History { get; }

        public FullSubentityPath[] GetPickedEntities() => _picked;
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public partial class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; }
        internal string ToolTipText { get; private set; } = "";
        public void AppendToolTipText(string value) => ToolTipText += value;
    }

    /// <summary>The command line of a document.</summary>
    public sealed partial class Editor
    {
        private ObjectId[] _implied = new ObjectId[0];
        private ViewTableRecord _view = new ViewTableRecord();

        internal Editor(Document doc) { Document = doc; }

        public Document Document { get; }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public bool IsQuiescent => Document.CommandNames.Length == 0;

        public event SelectionAddedEventHandler SelectionAdded;
        public event PointMonitorEventHandler PointMonitor;

        public void WriteMessage(string message) => HostServices.Write(message);

        public void WriteMessage(string message, params object[] parameter)
            => HostServices.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));

        /// <summary>Nothing is drawn by the console host.</summary>
        public void Regen() { }

        public void UpdateScreen() { }

        public void UpdateTiledViewportsFromDatabase() { }

        /// <summary>Pick-first selection may be set outside a command from now on.</summary>
        public void TurnForcedPickOn() { }

        public ViewTableRecord GetCurrentView() => (ViewTableRecord)_view.CopyView();

        public void SetCurrentView(ViewTableRecord value) => _view = value.CopyView();

        private string Ask(string message)
        {
            HostServices.Write(message ?? "");
            string s = HostServices.ReadItem();
            HostServices.Write((s ?? "") + "\n");
            return s;
        }

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));

        public PromptResult GetString(PromptStringOptions options)
        {
            string s = Ask(options.FullMessage);
            if (s == null) return new PromptResult(PromptStatus.Cancel, "");
            if (s.Length == 0 && options.UseDefaultValue) s = options.DefaultValue;
            if (!options.AllowSpaces && s.Contains(" ")) s = s.Substring(0, s.IndexOf(' '));
            Keyword k = options.Keywords.Match(s);
            if (k != null) return new PromptResult(PromptStatus.Keyword, k.GlobalName);
            return new PromptResult(PromptStatus.OK, s);
        }

        public PromptResult GetKeywords(string message, params string[] globalKeywords)
        {
            var o = new PromptKeywordOptions(message);
            foreach (string k in globalKeywords) o.Keywords.Add(k);
            return GetKeywords(o);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string s = Ask(options.FullMessage);
                if (s == null) return new PromptResult(PromptStatus.Cancel, "");
                s = s.Trim();
                if (s.Length == 0)
                {
                    if (!string.IsNullOrEmpty(options.Keywords.Default)) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                    if (options.AllowNone) return new PromptResult(PromptStatus.None, "");
                    continue;
                }
                Keyword k = options.Keywords.Match(s);
                if (k != null) return new PromptResult(PromptStatus.OK, k.GlobalName);
                if (options.AllowArbitraryInput) return new PromptResult(PromptStatus.OK, s);
                HostServices.Write("Invalid option keyword.\n");
            }
        }

        public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                string s = Ask(options.FullMessage);
                if (s == null) return new PromptIntegerResult(PromptStatus.Cancel, 0, "");
                s = s.Trim();
                if (s.Length == 0)
                {
                    if (options.UseDefaultValue) return new PromptIntegerResult(PromptStatus.OK, options.DefaultValue, "");
                    if (options.AllowNone) return new PromptIntegerResult(PromptStatus.None, 0, "");
                    continue;
                }
                Keyword k = options.Keywords.Match(s);
                if (k != null) return new PromptIntegerResult(PromptStatus.Keyword, 0, k.GlobalName);
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)
                    && (options.AllowZero || v != 0) && (options.AllowNegative || v >= 0)
                    && v >= options.LowerLimit && v <= options.UpperLimit)
                    return new PromptIntegerResult(PromptStatus.OK, v, "");
                HostServices.Write("Requires an integer value.\n");
            }
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            while (true)
            {
                string s = Ask(options.FullMessage);
                if (s == null) return new PromptDoubleResult(PromptStatus.Cancel, 0, "");
                s = s.Trim();
                if (s.Length == 0)
                {
                    if (options.UseDefaultValue) return new PromptDoubleResult(PromptStatus.OK, options.DefaultValue, "");
                    if (options.AllowNone) return new PromptDoubleResult(PromptStatus.None, 0, "");
                    continue;
                }
                Keyword k = options.Keywords.Match(s);
                if (k != null) return new PromptDoubleResult(PromptStatus.Keyword, 0, k.GlobalName);
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)
                    && (options.AllowZero || v != 0) && (options.AllowNegative || v >= 0))
                    return new PromptDoubleResult(PromptStatus.OK, v, "");
                HostServices.Write("Requires numeric value.\n");
            }
        }

        public PromptDoubleResult GetDistance(string message) => GetDouble(new PromptDistanceOptions(message));

        public PromptDoubleResult GetDistance(PromptDistanceOptions options) => GetDouble(options);

        /// <summary>Reads a point typed as "x,y" or "x,y,z"; raises PointMonitor with the entities found there.</summary>
        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string s = Ask(options.FullMessage);
                if (s == null) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin, "");
                s = s.Trim();
                if (s.Length == 0)
                {
                    if (options.AllowNone) return new PromptPointResult(PromptStatus.None, Point3d.Origin, "");
                    continue;
                }
                Keyword k = options.Keywords.Match(s);
                if (k != null) return new PromptPointResult(PromptStatus.Keyword, Point3d.Origin, k.GlobalName);
                if (TryParsePoint(s, out Point3d p))
                {
                    RaisePointMonitor(p);
                    return new PromptPointResult(PromptStatus.OK, p, "");
                }
                if (options.AllowArbitraryInput) return new PromptPointResult(PromptStatus.Keyword, Point3d.Origin, s);
                HostServices.Write("Invalid point.\n");
            }
        }

        public PromptPointResult GetCorner(string message, Point3d basePoint) => GetPoint(new PromptCornerOptions(message, basePoint));

        public PromptPointResult GetCorner(PromptCornerOptions options) => GetPoint(options);

        /// <summary>Reads an entity given by its handle (hexadecimal).</summary>
        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string s = Ask(options.FullMessage);
                if (s == null) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null, Point3d.Origin, "");
                s = s.Trim();
                if (s.Length == 0)
                {
                    if (options.AllowNone) return new PromptEntityResult(PromptStatus.None, ObjectId.Null, Point3d.Origin, "");
                    continue;
                }
                Keyword k = options.Keywords.Match(s);
                if (k != null) return new PromptEntityResult(PromptStatus.Keyword, ObjectId.Null, Point3d.Origin, k.GlobalName);
                ObjectId id = FindByHandle(s);
                if (!id.IsNull && id.GetTarget() is Entity && options.IsAllowed(id.GetTarget().GetType()))
                    return new PromptEntityResult(PromptStatus.OK, id, Point3d.Origin, "");
                HostServices.Write((options.RejectMessage ?? "Select objects only.") + "\n");
                if (id.IsNull) return new PromptEntityResult(PromptStatus.Error, ObjectId.Null, Point3d.Origin, "");
            }
        }

        /// <summary>Reads handles (hexadecimal, separated by spaces) or ALL; applies the filter.</summary>
        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);

        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            string s = Ask(options.MessageForAdding ?? "Select objects: ");
            if (s == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            s = s.Trim();
            IEnumerable<ObjectId> ids;
            if (string.Equals(s, "ALL", StringComparison.OrdinalIgnoreCase))
                ids = AllEntities();
            else
                ids = s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(FindByHandle)
                       .Where(id => !id.IsNull && !id.IsErased && id.GetTarget() is Entity);
            List<ObjectId> list = Filter(ids, filter).Distinct().ToList();
            if (options.SingleOnly && list.Count > 1) list = list.Take(1).ToList();
            list = RaiseSelectionAdded(list);
            if (list.Count == 0) return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(list, SelectionMethod.NonGraphical));
        }

        /// <summary>Selects every entity of the drawing's layouts that passes the filter.</summary>
        public PromptSelectionResult SelectAll() => SelectAll(null);

        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            List<ObjectId> list = Filter(AllEntities(), filter).ToList();
            if (list.Count == 0) return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(list, SelectionMethod.NonGraphical));
        }

        /// <summary>Entities whose extents meet the window (crossing) or lie inside it (window).</summary>
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2) => SelectWindowed(pt1, pt2, null, true);

        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) => SelectWindowed(pt1, pt2, filter, true);

        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2) => SelectWindowed(pt1, pt2, null, false);

        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) => SelectWindowed(pt1, pt2, filter, false);

        private PromptSelectionResult SelectWindowed(Point3d pt1, Point3d pt2, SelectionFilter filter, bool crossing)
        {
            double x0 = Math.Min(pt1.X, pt2.X), x1 = Math.Max(pt1.X, pt2.X), y0 = Math.Min(pt1.Y, pt2.Y), y1 = Math.Max(pt1.Y, pt2.Y);
            var list = new List<ObjectId>();
            foreach (ObjectId id in Filter(SpaceEntities(Document.Database.CurrentSpaceId), filter))
            {
                Extents3d? e = ((Entity)id.GetTarget()).Bounds;
                if (e == null) continue;
                Extents3d b = e.Value;
                bool inside = b.MinPoint.X >= x0 && b.MaxPoint.X <= x1 && b.MinPoint.Y >= y0 && b.MaxPoint.Y <= y1;
                bool meets = b.MaxPoint.X >= x0 && b.MinPoint.X <= x1 && b.MaxPoint.Y >= y0 && b.MinPoint.Y <= y1;
                if (crossing ? meets : inside) list.Add(id);
            }
            if (list.Count == 0) return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(list, crossing ? SelectionMethod.Crossing : SelectionMethod.Window));
        }

        /// <summary>The pick-first selection.</summary>
        public PromptSelectionResult SelectImplied()
        {
            ObjectId[] ids = _implied.Where(id => !id.IsNull && !id.IsErased).ToArray();
            if (ids.Length == 0) return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids, SelectionMethod.NonGraphical));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            List<ObjectId> list = RaiseSelectionAdded((selectedObjects ?? new ObjectId[0]).ToList());
            _implied = list.ToArray();
            Document.RaiseImpliedSelectionChanged();
        }

        public void SetImpliedSelection(SelectionSet selectionSet) => SetImpliedSelection(selectionSet?.GetObjectIds());

        private List<ObjectId> RaiseSelectionAdded(List<ObjectId> ids)
        {
            if (SelectionAdded == null || ids.Count == 0) return ids;
            var added = new SelectionSet(ids, SelectionMethod.NonGraphical);
            var e = new SelectionAddedEventArgs(new SelectionSet(new ObjectId[0], SelectionMethod.NonGraphical), added);
            SelectionAdded(this, e);
            var removed = new HashSet<int>(e.RemovedIndexes);
            return ids.Where((id, i) => !removed.Contains(i)).ToList();
        }

        private void RaisePointMonitor(Point3d p)
        {
            if (PointMonitor == null) return;
            var picked = new List<FullSubentityPath>();
            foreach (ObjectId id in SpaceEntities(Document.Database.CurrentSpaceId))
            {
                Extents3d? e = ((Entity)id.GetTarget()).Bounds;
                if (e == null) continue;
                Extents3d b = e.Value;
                if (p.X >= b.MinPoint.X && p.X <= b.MaxPoint.X && p.Y >= b.MinPoint.Y && p.Y <= b.MaxPoint.Y)
                    picked.Add(new FullSubentityPath(new[] { id }, new SubentityId(SubentityType.Null, IntPtr.Zero)));
            }
            PointMonitor(this, new PointMonitorEventArgs(new InputPointContext(p, PointHistoryBits.NotDigitizer, picked.ToArray())));
        }

        internal static bool TryParsePoint(string s, out Point3d p)
        {
            p = Point3d.Origin;
            string[] parts = s.Trim('(', ')').Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        private ObjectId FindByHandle(string s)
        {
            if (!long.TryParse(s.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h)) return ObjectId.Null;
            return Document.Database.TryGetObjectId(new Handle(h), out ObjectId id) ? id : ObjectId.Null;
        }

        private IEnumerable<ObjectId> AllEntities()
        {
            Database db = Document.Database;
            var bt = (BlockTable)db.BlockTableId.GetTarget();
            foreach (ObjectId btrId in bt.Records())
            {
                var btr = (BlockTableRecord)btrId.GetTarget();
                if (!btr.IsLayout) continue;
                foreach (ObjectId id in SpaceEntities(btrId)) yield return id;
            }
        }

        private static IEnumerable<ObjectId> SpaceEntities(ObjectId spaceId)
        {
            var btr = (BlockTableRecord)spaceId.GetTarget();
            return btr.Entities().Where(id => !id.IsErased);
        }

        private static IEnumerable<ObjectId> Filter(IEnumerable<ObjectId> ids, SelectionFilter filter)
        {
            return filter == null ? ids : ids.Where(id => filter.Matches((Entity)id.GetTarget()));
        }
    }
}
