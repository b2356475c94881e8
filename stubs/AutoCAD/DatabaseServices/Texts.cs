// Stand-in for the CAD host's .NET API (DBText, MText, attribute definitions and references),
// written for this project: only the members the project calls, doing plain real work.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Only the left mode is given here; the host's enum also has TextCenter, TextRight, TextAlign,
    /// TextMid and TextFit.
    /// </summary>
    public enum TextHorizontalMode
    {
        TextLeft = 0,
    }

    /// <summary>
    /// Only the baseline mode is given here; the host's enum also has TextBottom, TextVerticalMid
    /// and TextTop.
    /// </summary>
    public enum TextVerticalMode
    {
        TextBase = 0,
    }

    /// <summary>
    /// Only TopLeft is named here, but MText.ExtentPoints handles values 1 to 9 as the host's top,
    /// middle and bottom rows of left, center and right.
    /// </summary>
    public enum AttachmentPoint
    {
        TopLeft = 1,
    }

    /// <summary>Single-line text.</summary>
    public partial class DBText : Entity
    {
        private string _text = "";
        private Point3d _position, _alignment;
        private double _height = 2.5, _rotation, _widthFactor = 1, _oblique;
        private TextHorizontalMode _hMode = TextHorizontalMode.TextLeft;
        private TextVerticalMode _vMode = TextVerticalMode.TextBase;
        private Vector3d _normal = Vector3d.ZAxis;
        private ObjectId _style;

        public DBText() { }

        public string TextString { get => _text; set { AssertWriteEnabled(); _text = value ?? ""; } }

        /// <summary>Approximate width of the text (characters are taken as 0.8 of the height wide).</summary>
        internal double TextWidth => _text.Length * _height * 0.8 * _widthFactor;

        /// <summary>
        /// The box here is worked out from the insertion point and TextWidth's fixed character
        /// width, with alignment modes and oblique angle left out; the host measures real font
        /// glyphs for its extents.
        /// </summary>
        internal override IEnumerable<Point3d> ExtentPoints()
        {
            Vector3d dir = new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0);
            Vector3d up = new Vector3d(-Math.Sin(_rotation), Math.Cos(_rotation), 0);
            double w = TextWidth;
            yield return _position;
            yield return _position + dir * w;
            yield return _position + up * _height;
            yield return _position + dir * w + up * _height;
        }

        internal override void Transform(Matrix3d m)
        {
            Point3d top = _position + new Vector3d(-Math.Sin(_rotation), Math.Cos(_rotation), 0) * _height;
            TransformPlacement(m, ref _position, ref _rotation);
            _alignment = _alignment.TransformBy(m);
            _height = top.TransformBy(m).DistanceTo(_position);
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_text); f.W(_position); f.W(_alignment); f.W(_height); f.W(_rotation); f.W(_widthFactor); f.W(_oblique);
            f.W((int)_hMode); f.W((int)_vMode); f.W(_normal); f.W(_style);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _text = f.RS(); _position = f.RP(); _alignment = f.RP(); _height = f.RD(); _rotation = f.RD(); _widthFactor = f.RD(); _oblique = f.RD();
            _hMode = (TextHorizontalMode)f.RI(); _vMode = (TextVerticalMode)f.RI(); _normal = f.RV(); _style = f.RId();
        }
    }

    /// <summary>An attribute definition of a block: tag, prompt, default text.</summary>
    public partial class AttributeDefinition : DBText
    {
        private string _tag = "", _prompt = "";
        private bool _constant, _invisible, _verifiable, _preset, _lockPosition;

        public AttributeDefinition() { }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_tag); f.W(_prompt); f.W(_constant); f.W(_invisible); f.W(_verifiable); f.W(_preset); f.W(_lockPosition);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _tag = f.RS(); _prompt = f.RS(); _constant = f.RB(); _invisible = f.RB(); _verifiable = f.RB(); _preset = f.RB(); _lockPosition = f.RB();
        }
    }

    /// <summary>An attribute of a block reference: tag and text, owned by the reference.</summary>
    public partial class AttributeReference : DBText
    {
        private string _tag = "";
        private bool _invisible, _lockPosition;

        public AttributeReference() { }

        public string Tag { get => _tag; set { AssertWriteEnabled(); _tag = (value ?? "").ToUpperInvariant(); } }
        public bool Invisible { get => _invisible; set { AssertWriteEnabled(); _invisible = value; } }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_tag); f.W(_invisible); f.W(_lockPosition);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _tag = f.RS(); _invisible = f.RB(); _lockPosition = f.RB();
        }
    }

    public partial class DBText
    {
    }

    /// <summary>Multi-line text with inline format codes.</summary>
    public partial class MText : Entity
    {
        private string _contents = "";
        private Point3d _location;
        private double _textHeight = 2.5, _width, _rotation;
        private AttachmentPoint _attachment = AttachmentPoint.TopLeft;
        private Vector3d _normal = Vector3d.ZAxis;
        private ObjectId _style;

        public MText() { }

        public string Contents { get => _contents; set { AssertWriteEnabled(); _contents = value ?? ""; } }

        /// <summary>The contents without format codes.</summary>
        public string Text
        {
            get
            {
                string s = Regex.Replace(_contents, @"\\[ACcFfHhQqTtWw][^;]*;", "");
                s = s.Replace("\\P", "\n").Replace("\\~", " ");
                s = Regex.Replace(s, @"\\[LlOoKk]", "");
                return s.Replace("{", "").Replace("}", "");
            }
        }
        /// <summary>
        /// Computed here as text height times the number of lines, with no line spacing; in the
        /// host, Height is a settable frame height and ActualHeight gives the laid-out one.
        /// </summary>
        public double Height => _textHeight * Text.Split('\n').Length;

        public double ActualWidth
        {
            get
            {
                double w = 0;
                foreach (string line in Text.Split('\n')) w = Math.Max(w, line.Length * _textHeight * 0.8);
                return _width > 0 ? Math.Min(_width, w) : w;
            }
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            double w = ActualWidth, h = Height;
            int a = (int)_attachment;
            double dx = (a - 1) % 3 == 1 ? -w / 2 : (a - 1) % 3 == 2 ? -w : 0;
            double dy = a <= 3 ? -h : a <= 6 ? -h / 2 : 0;
            Vector3d dir = new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0);
            Vector3d up = new Vector3d(-Math.Sin(_rotation), Math.Cos(_rotation), 0);
            Point3d corner = _location + dir * dx + up * dy;
            yield return corner;
            yield return corner + dir * w;
            yield return corner + up * h;
            yield return corner + dir * w + up * h;
        }

        internal override void Transform(Matrix3d m)
        {
            Vector3d d = TransformPlacement(m, ref _location, ref _rotation);
            _textHeight *= d.Length;
            _width *= d.Length;
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_contents); f.W(_location); f.W(_textHeight); f.W(_width); f.W(_rotation); f.W((int)_attachment); f.W(_normal); f.W(_style);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _contents = f.RS(); _location = f.RP(); _textHeight = f.RD(); _width = f.RD(); _rotation = f.RD();
            _attachment = (AttachmentPoint)f.RI(); _normal = f.RV(); _style = f.RId();
        }
    }
}
