// Stand-in for the CAD host's .NET API (ObjectId, Handle and small DatabaseServices types),
// written for this project: only the members the project calls, doing plain real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
    }

    public enum DwgVersion
    {
        Current = 33,
        Newest = 33,
    }

    public enum FileOpenMode
    {
        OpenForReadAndAllShare = 3,
    }

    /// <summary>The persistent name of an object in its drawing (shown in hexadecimal).</summary>
    public partial struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }

        public long Value { get; }

        public bool Equals(Handle other) => Value == other.Value;

        public override bool Equals(object obj) => obj is Handle h && h.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);
    }

    /// <summary>The session identity of a database object.</summary>
    public partial struct ObjectId : IComparable<ObjectId>, IEquatable<ObjectId>
    {
        private readonly DBObject _target;

        internal ObjectId(DBObject target) { _target = target; }

        public static ObjectId Null => new ObjectId(null);

        internal DBObject GetTarget() => _target;

        public bool IsNull => _target == null;

        public bool IsValid => _target != null && _target.Database != null && !_target.Database.IsDisposed;

        public bool IsErased => _target != null && _target.IsErased;

        public Handle Handle => _target?.Handle ?? new Handle(0);

        public Database Database => _target?.Database;

        public RXClass ObjectClass => _target == null ? null : RXClass.For(_target.GetType());

        /// <summary>
        /// In this stub, OldId and the ToString built on it give the object's handle value, so an
        /// id's number matches its hex handle; in the host, OldId is a session-only number not tied
        /// to the handle.
        /// </summary>
        public long OldId => _target == null ? 0 : _target.Handle.Value;

        /// <summary>Opens the object outside any transaction; Close() ends it.</summary>
        [Obsolete("Use Transaction.GetObject")]
        public DBObject Open(OpenMode mode) => Open(mode, false, false);

        [Obsolete("Use Transaction.GetObject")]
        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (_target == null) throw new AcException(ErrorStatus.NullObjectId, "eNullObjectId");
            if (_target.IsErased && !openErased) throw new AcException(ErrorStatus.WasErased, "eWasErased");
            _target.OpenOutsideTransaction(mode);
            return _target;
        }

        public int CompareTo(ObjectId other) => OldId.CompareTo(other.OldId);

        public bool Equals(ObjectId other) => ReferenceEquals(_target, other._target);

        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);

        public override int GetHashCode() => _target == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(_target);

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);

        public override string ToString() => "(" + OldId.ToString(CultureInfo.InvariantCulture) + ")";
    }

    /// <summary>Host-wide database services: the working database.</summary>
    public abstract partial class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public static partial class SymbolUtilityServices
    {
        public const string BlockModelSpaceName = "*Model_Space";
        public const string BlockPaperSpaceName = "*Paper_Space";

        public static ObjectId GetBlockModelSpaceId(Database db) => ((BlockTable)db.BlockTableId.GetTarget())[BlockModelSpaceName];

        public static bool IsBlockModelSpaceName(string name) => string.Equals(name, BlockModelSpaceName, StringComparison.OrdinalIgnoreCase);

        public static bool IsBlockPaperSpaceName(string name) => name != null && name.StartsWith(BlockPaperSpaceName, StringComparison.OrdinalIgnoreCase);

        /// <summary>Throws eInvalidInput when the name holds characters a symbol name may not.</summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny("<>/\\\":;?*=`".ToCharArray()) >= 0 || (!allowVerticalBar && name.Contains("|"))
                || name != name.Trim())
                throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
        }
    }
}
