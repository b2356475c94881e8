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
        FromKeyboard = 32,
    }

    /// <summary>The input point the cursor computed, with the entities under it.</summary>
    public partial class InputPointContext
    {
        private readonly FullSubentityPath[] _picked;

        public bool PointComputed => true;
        public PointHistoryBits History { get; }

        public FullSubentityPath[] GetPickedEntities() => _picked;
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public partial class PointMonitorEventArgs : EventArgs
    {
        public InputPointContext Context { get; }
    }

    /// <summary>The command line of a document.</summary>
    public sealed partial class Editor
    {
        private ObjectId[] _implied = new ObjectId[0];
        private ViewTableRecord _view = new ViewTableRecord();

        internal Editor(Document doc) { Document = doc; }

        public Document Document { get; }

        public event SelectionAddedEventHandler SelectionAdded;
        public event PointMonitorEventHandler PointMonitor;

        public void WriteMessage(string message) => HostServices.Write(message);

        /// <summary>Nothing is drawn by the console host.</summary>
        public void Regen() { }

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

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        /// <summary>
        /// Objects are named by typed hexadecimal handles separated by spaces or commas, or by ALL,
        /// rather than picked on screen as in AutoCAD. Unknown, erased and non-entity handles are
        /// dropped.
        /// </summary>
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

        private List<ObjectId> RaiseSelectionAdded(List<ObjectId> ids)
        {
            if (SelectionAdded == null || ids.Count == 0) return ids;
            var added = new SelectionSet(ids, SelectionMethod.NonGraphical);
            var e = new SelectionAddedEventArgs(new SelectionSet(new ObjectId[0], SelectionMethod.NonGraphical), added);
            SelectionAdded(this, e);
            var removed = new HashSet<int>(e.RemovedIndexes);
            return ids.Where((id, i) => !removed.Contains(i)).ToList();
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
                foreach (ObjectId id in btr.Entities()) yield return id;
            }
        }

        private static IEnumerable<ObjectId> Filter(IEnumerable<ObjectId> ids, SelectionFilter filter)
        {
            return filter == null ? ids : ids.Where(id => filter.Matches((Entity)id.GetTarget()));
        }
    }
}
