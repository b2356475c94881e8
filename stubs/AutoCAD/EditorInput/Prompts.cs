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
        None = 5000,
        Modeless = 5027,
        Other = 5028,
        OK = 5100,
        Keyword = -5005,
        Cancel = -5002,
        Error = -5001,
    }

    public partial class Keyword
    {
        internal Keyword(string globalName, string localName, string displayName)
        {
            GlobalName = globalName;
            LocalName = localName;
            DisplayName = displayName;
        }

        public string GlobalName { get; set; }
        public string LocalName { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool IsReadOnly => false;
    }

    public partial class KeywordCollection : IEnumerable
    {
        private readonly List<Keyword> _items = new List<Keyword>();

        public int Count => _items.Count;

        public Keyword this[int index] => _items[index];

        public string Default { get; set; }

        public void Add(string globalName) => Add(globalName, globalName, globalName);

        public void Add(string globalName, string localName) => Add(globalName, localName, localName);

        public void Add(string globalName, string localName, string displayName) => _items.Add(new Keyword(globalName, localName, displayName));

        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled)
            => _items.Add(new Keyword(globalName, localName, displayName) { Visible = visible, Enabled = enabled });

        public void Clear() => _items.Clear();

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
        public bool IsReadOnly => false;

        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            Keywords.Clear();
            foreach (string k in (globalKeywords ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(k);
        }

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

    public partial class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public PromptKeywordOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords)
        {
            SetMessageAndKeywords(messageAndKeywords, globalKeywords);
        }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
    }

    public abstract partial class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool AllowArbitraryInput { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public partial class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public int DefaultValue { get; set; }
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
    }

    public partial class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        public double DefaultValue { get; set; }
    }

    public partial class PromptDistanceOptions : PromptDoubleOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public partial class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public PromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords)
        {
            SetMessageAndKeywords(messageAndKeywords, globalKeywords);
        }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
        public bool LimitsChecked { get; set; }
    }

    public partial class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; UseBasePoint = true; }
    }

    public partial class PromptEntityOptions : PromptOptions
    {
        private readonly List<Type> _allowed = new List<Type>();

        public PromptEntityOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowObjectOnLockedLayer { get; set; }
        internal string RejectMessage { get; private set; }

        public void SetRejectMessage(string message) => RejectMessage = message;

        public void AddAllowedClass(Type type, bool exactMatch) => _allowed.Add(type);

        public void RemoveAllowedClass(Type type) => _allowed.Remove(type);

        internal bool IsAllowed(Type t) => _allowed.Count == 0 || _allowed.Any(a => a.IsAssignableFrom(t));
    }

    public partial class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public string MessageForRemoval { get; set; }
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
        public bool AllowDuplicates { get; set; }
        public bool RejectObjectsFromNonCurrentSpace { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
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

    public partial class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, int value, string s) : base(status, s) { Value = value; }
        public int Value { get; }
    }

    public partial class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value, string s) : base(status, s) { Value = value; }
        public double Value { get; }
    }

    public partial class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value, string s) : base(status, s) { Value = value; }
        public Point3d Value { get; }
    }

    public partial class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id, Point3d picked, string s) : base(status, s)
        {
            ObjectId = id;
            PickedPoint = picked;
        }

        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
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
        PickPoint = 1,
        Window = 2,
        Crossing = 3,
        Fence = 4,
        SubEntity = 5,
        Unavailable = -1,
    }

    /// <summary>One object of a selection set.</summary>
    public partial class SelectedObject
    {
        public SelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker)
        {
            ObjectId = id;
            SelectionMethod = method;
        }

        public ObjectId ObjectId { get; }
        public SelectionMethod SelectionMethod { get; }
        public IntPtr GraphicsSystemMarker => IntPtr.Zero;
    }

    /// <summary>A set of selected objects.</summary>
    public partial class SelectionSet : IEnumerable
    {
        private readonly List<SelectedObject> _items;

        internal SelectionSet(IEnumerable<ObjectId> ids, SelectionMethod method)
        {
            _items = ids.Select(id => new SelectedObject(id, method, IntPtr.Zero)).ToList();
        }

        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids, SelectionMethod.NonGraphical);

        public int Count => _items.Count;

        public SelectedObject this[int index] => _items[index];

        public ObjectId[] GetObjectIds() => _items.Select(o => o.ObjectId).ToArray();

        public IEnumerator GetEnumerator() => _items.GetEnumerator();

        internal void RemoveAt(int index) => _items.RemoveAt(index);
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
