// Stand-in for the CAD host's .NET API (MLeader), written for this project: only the members the
// project calls, doing plain real work.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Only two members are given here; the host's ContentType also has BlockContent (1) and
    /// ToleranceContent (3).
    /// </summary>
    public enum ContentType
    {
        NoneContent = 0,
        MTextContent = 2,
    }

    /// <summary>A multileader: leader lines (vertex lists, first vertex = arrow head) and an MText content.</summary>
    public partial class MLeader : Entity
    {
        private SortedDictionary<int, List<Point3d>> _lines = new SortedDictionary<int, List<Point3d>>();
        private MText _mtext;
        private ContentType _contentType = ContentType.NoneContent;

        public MLeader() { }

        /// <summary>The text content: the getter gives a copy, the setter stores a copy.</summary>
        public MText MText
        {
            get => _mtext == null ? null : (MText)_mtext.Clone();
            set
            {
                AssertWriteEnabled();
                _mtext = value == null ? null : (MText)value.Clone();
                if (_mtext != null) _contentType = ContentType.MTextContent;
            }
        }

        /// <summary>Adds a leader line whose first vertex (the arrow head) is the point; returns its index.</summary>
        public int AddLeaderLine(Point3d point)
        {
            AssertWriteEnabled();
            int index = _lines.Count == 0 ? 0 : _lines.Keys.Max() + 1;
            _lines[index] = new List<Point3d> { point };
            return index;
        }

        public ArrayList GetLeaderLineIndexes() => new ArrayList(_lines.Keys.ToList());

        private List<Point3d> Line(int index)
        {
            if (!_lines.TryGetValue(index, out List<Point3d> l)) throw new AcException(ErrorStatus.InvalidIndex, "eInvalidIndex");
            return l;
        }

        public Point3d GetFirstVertex(int leaderLineIndex) => Line(leaderLineIndex)[0];

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            IEnumerable<Point3d> pts = _lines.Values.SelectMany(l => l);
            return _mtext == null ? pts : pts.Concat(_mtext.ExtentPoints());
        }

        internal override void Transform(Matrix3d m)
        {
            foreach (List<Point3d> l in _lines.Values)
                for (int i = 0; i < l.Count; i++) l[i] = l[i].TransformBy(m);
            _mtext?.Transform(m);
        }

        internal override void AfterClone(DBObject original)
        {
            var o = (MLeader)original;
            _lines = new SortedDictionary<int, List<Point3d>>(o._lines.ToDictionary(kv => kv.Key, kv => kv.Value.ToList()));
            _mtext = o._mtext == null ? null : (MText)o._mtext.Clone();
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W((int)_contentType);
            f.W(_lines.Count);
            foreach (var kv in _lines)
            {
                f.W(kv.Key);
                f.W(kv.Value.Count);
                foreach (Point3d p in kv.Value) f.W(p);
            }
            f.W(_mtext != null);
            _mtext?.SaveFields(f);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _contentType = (ContentType)f.RI();
            int n = f.RI();
            _lines = new SortedDictionary<int, List<Point3d>>();
            for (int i = 0; i < n; i++)
            {
                int key = f.RI();
                int c = f.RI();
                var l = new List<Point3d>(c);
                for (int k = 0; k < c; k++) l.Add(f.RP());
                _lines[key] = l;
            }
            _mtext = null;
            if (f.RB())
            {
                _mtext = new MText();
                _mtext.LoadFields(f);
            }
        }
    }
}
