// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Runtime base classes), written for this
// project: only the members the project calls, doing plain real work.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Base of the API's wrapper objects: disposing is the end of their use.</summary>
    public abstract partial class DisposableWrapper : MarshalByRefObject, IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            Dispose(true);
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>Base of the host's runtime-typed objects.</summary>
    public abstract partial class RXObject : DisposableWrapper
    {
        /// <summary>The runtime class of a managed wrapper type.</summary>
        public static RXClass GetClass(Type type) => RXClass.For(type);

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>Runtime class description of a host object type.</summary>
    public sealed partial class RXClass : RXObject
    {
        private static readonly Dictionary<Type, RXClass> Classes = new Dictionary<Type, RXClass>();
        private static readonly Dictionary<string, string> DxfNames = new Dictionary<string, string>
        {
            { "BlockReference", "INSERT" }, { "Line", "LINE" }, { "Polyline", "LWPOLYLINE" }, { "Circle", "CIRCLE" },
            { "Arc", "ARC" }, { "DBText", "TEXT" }, { "MText", "MTEXT" }, { "Leader", "LEADER" },
            { "MLeader", "MULTILEADER" }, { "AttributeReference", "ATTRIB" }, { "AttributeDefinition", "ATTDEF" },
            { "DBDictionary", "DICTIONARY" }, { "Xrecord", "XRECORD" }, { "BlockTableRecord", "BLOCK_RECORD" },
            { "LayerTableRecord", "LAYER" }, { "RegAppTableRecord", "APPID" }, { "BlockTable", "TABLE" },
            { "LayerTable", "TABLE" }, { "RegAppTable", "TABLE" }, { "Polyline2d", "POLYLINE" }, { "Polyline3d", "POLYLINE" },
            { "DBPoint", "POINT" }, { "Hatch", "HATCH" }, { "Group", "GROUP" }, { "Layout", "LAYOUT" },
        };

        private RXClass(Type type)
        {
            ManagedType = type;
            Name = "AcDb" + type.Name;
            DxfName = DxfNames.TryGetValue(type.Name, out string dxf) ? dxf : type.Name.ToUpperInvariant();
        }

        internal static RXClass For(Type type)
        {
            if (type == null) return null;
            lock (Classes)
            {
                if (!Classes.TryGetValue(type, out RXClass c))
                {
                    c = new RXClass(type);
                    Classes[type] = c;
                }
                return c;
            }
        }

        /// <summary>The wrapper type this class stands for.</summary>
        public Type ManagedType { get; }

        public string Name { get; }

        public string DxfName { get; }

        public override string ToString() => Name;
    }
}
