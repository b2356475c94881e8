// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.EditorInput prompt options and
// results), written for this project: only the members the project calls, doing plain real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK = 5100,
        Keyword = -5005,
        Cancel = -5002,
        Error = -5001,
    }

    public partial class Keyword
    {
        public string GlobalName { get; set; }
        public string LocalName { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public partial class KeywordCollection : IEnumerable
    {
        private readonly List<Keyword> _items = new List<Keyword>();

        public int Count => _items.Count;

        public string Default { get; set; }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();

        /// <summary>The keyword the input names: by local or global name, or by a unique leading part.</summary>
        internal Keyword Match(string input)
        {
            if (string.IsNullOrEmpty(input)) return null;
            string s = input.TrimStart('_');
            foreach (Keyword k in _items)
                if (k.Enabled && (string.Equals(k.LocalName, s, StringComparison.OrdinalIgnoreCase) || string.Equals(k.GlobalName, s, StringComparison.OrdinalIgnoreCase)))
                    return k;
            var starts = _items.Where(k => k.Enabled && k.LocalName.StartsWith(s, StringComparison.OrdinalIgnoreCase)).ToList();
            return starts.Count == 1 ? starts[0] : null;
        }

        public string GetDisplayString(bool showNoDefault)
        {
            if (_items.Count == 0) return "";
            string s = " [" + string.Join("/", _items.Where(k => k.Visible).Select(k => k.DisplayName)) + "]";
            if (!showNoDefault && !string.IsNullOrEmpty(Default)) s += " <" + Default + ">";
            return s;
        }
    }

    public abstract partial class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }

        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;

        internal virtual string FullMessage
        {
            get
            {
                string m = Message ?? "";
                if (AppendKeywordsToMessage && Keywords.Count > 0 && !m.Contains("[")) m += Keywords.GetDisplayString(false);
                return m;
            }
        }
    }

    public partial class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; } = "";
        public bool UseDefaultValue { get; set; }
    }

    public partial class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public bool SingleOnly { get; set; }
    }

    public partial class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }

        public override string ToString() => "(" + Status + "," + StringResult + ")";
    }

    public partial class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public enum SelectionMethod
    {
        NonGraphical = 0,
    }

    /// <summary>One object of a selection set.</summary>
    public partial class SelectedObject
    {
        /// <summary>
        /// gsMarker is ignored here, while AutoCAD's SelectedObject keeps it as its
        /// GraphicsSystemMarker.
        /// </summary>
        public SelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker)
        {
            ObjectId = id;
            SelectionMethod = method;
        }

        public ObjectId ObjectId { get; }
        public SelectionMethod SelectionMethod { get; }
    }

    /// <summary>A set of selected objects.</summary>
    public partial class SelectionSet : IEnumerable
    {
        private readonly List<SelectedObject> _items;

        internal SelectionSet(IEnumerable<ObjectId> ids, SelectionMethod method)
        {
            _items = ids.Select(id => new SelectedObject(id, method, IntPtr.Zero)).ToList();
        }

        public int Count => _items.Count;

        public ObjectId[] GetObjectIds() => _items.Select(o => o.ObjectId).ToArray();

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public delegate void SelectionAddedEventHandler(object sender, SelectionAddedEventArgs e);

    /// <summary>Objects about to join a selection; handlers may take some out.</summary>
    public partial class SelectionAddedEventArgs : EventArgs
    {
        private readonly List<int> _removed = new List<int>();

        internal SelectionAddedEventArgs(SelectionSet selection, SelectionSet added)
        {
            Selection = selection;
            AddedObjects = added;
        }

        public SelectionSet Selection { get; }
        public SelectionSet AddedObjects { get; }

        public void Remove(int index)
        {
            if (!_removed.Contains(index)) _removed.Add(index);
        }

        internal IEnumerable<int> RemovedIndexes => _removed;
    }
}
