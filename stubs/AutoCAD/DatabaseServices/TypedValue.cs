// Stand-in for the CAD host's .NET API (TypedValue, ResultBuffer, type-code enums), written for
// this project: only the members the project calls, doing plain real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Type codes of the values passed to and from LISP.</summary>
    public enum LispDataType
    {
        None = 5000,
        Double = 5001,
        Point2d = 5002,
        Int16 = 5003,
        Angle = 5004,
        Text = 5005,
        ObjectId = 5006,
        SelectionSet = 5007,
        Orientation = 5008,
        Point3d = 5009,
        Int32 = 5010,
        Void = 5014,
        ListBegin = 5016,
        ListEnd = 5017,
        DottedPair = 5018,
        Nil = 5019,
        T_atom = 5021,
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>DXF group codes.</summary>
    public enum DxfCode
    {
        ExtendedDataRegAppName = 1001,
    }

    /// <summary>A value tagged with its type code (DXF or LISP).</summary>
    public partial struct TypedValue : IEquatable<TypedValue>
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }

        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }

        public object Value { get; }

        public bool Equals(TypedValue other) => TypeCode == other.TypeCode && Equals(Value, other.Value);

        public override bool Equals(object obj) => obj is TypedValue tv && Equals(tv);

        public override int GetHashCode() => TypeCode ^ (Value?.GetHashCode() ?? 0);

        public override string ToString()
        {
            return "(" + TypeCode + "," + Convert.ToString(Value, CultureInfo.InvariantCulture) + ")";
        }
    }

    /// <summary>A list of typed values (LISP arguments and results, XData, Xrecord data).</summary>
    public sealed partial class ResultBuffer : DisposableWrapper, IEnumerable
    {
        /// <summary>
        /// Values sit in a managed list here, while the host's ResultBuffer wraps a native buffer.
        /// </summary>
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer() { }

        public ResultBuffer(params TypedValue[] values)
        {
            if (values != null) _values.AddRange(values);
        }

        public void Add(TypedValue value) => _values.Add(value);

        public TypedValue[] AsArray() => _values.ToArray();

        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(_values);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override bool Equals(object obj)
        {
            return obj is ResultBuffer rb && rb._values.SequenceEqual(_values);
        }

        public override int GetHashCode() => _values.Count;

        public static bool operator ==(ResultBuffer a, ResultBuffer b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));

        public static bool operator !=(ResultBuffer a, ResultBuffer b) => !(a == b);

        public override string ToString() => "(" + string.Join("", _values.Select(v => v.ToString())) + ")";
    }

    public sealed partial class ResultBufferEnumerator : IEnumerator
    {
        private readonly List<TypedValue> _values;
        private int _index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values) { _values = values; }

        public TypedValue Current => _values[_index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _values.Count;

        public void Reset() => _index = -1;
    }
}
