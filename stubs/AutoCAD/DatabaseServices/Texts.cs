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
    public enum TextHorizontalMode
    {
        TextLeft = 0,
        TextCenter = 1,
        TextRight = 2,
        TextAlign = 3,
        TextMid = 4,
        TextFit = 5,
    }

    public enum TextVerticalMode
    {
        TextBase = 0,
        TextBottom = 1,
        TextVerticalMid = 2,
        TextTop = 3,
    }

    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9,
        BaseLeft = 10,
        BaseCenter = 11,
        BaseRight = 12,
        BaseAlign = 13,
        BottomAlign = 14,
        MiddleAlign = 15,
        TopAlign = 16,
        BaseFit = 17,
        BottomFit = 18,
        MiddleFit = 19,
        TopFit = 20,
        BaseMid = 21,
        BottomMid = 22,
        MiddleMid = 23,
        TopMid = 24,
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
        public Point3d Position { get => _position; set { AssertWriteEnabled(); _position = value; } }
        public Point3d AlignmentPoint { get => _alignment; set { AssertWriteEnabled(); _alignment = value; } }
        public double Height { get => _height; set { AssertWriteEnabled(); _height = value; } }
        public double Rotation { get => _rotation; set { AssertWriteEnabled(); _rotation = value; } }
        public double WidthFactor { get => _widthFactor; set { AssertWriteEnabled(); _widthFactor = value; } }
        public double Oblique { get => _oblique; set { AssertWriteEnabled(); _oblique = value; } }
        public Vector3d Normal { get => _normal; set { AssertWriteEnabled(); _normal = value; } }
        public TextHorizontalMode HorizontalMode { get => _hMode; set { AssertWriteEnabled(); _hMode = value; } }
        public TextVerticalMode VerticalMode { get => _vMode; set { AssertWriteEnabled(); _vMode = value; } }
        public bool IsDefaultAlignment => _hMode == TextHorizontalMode.TextLeft && _vMode == TextVerticalMode.TextBase;

        public ObjectId TextStyleId
        {
            get => !_style.IsNull || Database == null ? _style : ((TextStyleTable)Database.TextStyleTableId.GetTarget()).GetIdOrNull("Standard");
            set { AssertWriteEnabled(); _style = value; }
        }

        public string TextStyleName => TextStyleId.GetTarget() is TextStyleTableRecord r ? r.Name : "Standard";

        /// <summary>Justification as an attachment point (horizontal and vertical modes together).</summary>
        public AttachmentPoint Justify
        {
            get
            {
                switch (_hMode)
                {
                    case TextHorizontalMode.TextAlign: return AttachmentPoint.BaseAlign;
                    case TextHorizontalMode.TextFit: return AttachmentPoint.BaseFit;
                    case TextHorizontalMode.TextMid: return AttachmentPoint.BaseMid;
                }
                int col = (int)_hMode;
                switch (_vMode)
                {
                    case TextVerticalMode.TextTop: return (AttachmentPoint)(1 + col);
                    case TextVerticalMode.TextVerticalMid: return (AttachmentPoint)(4 + col);
                    case TextVerticalMode.TextBottom: return (AttachmentPoint)(7 + col);
                    default: return (AttachmentPoint)(10 + col);
                }
            }
            set
            {
                AssertWriteEnabled();
                int v = (int)value;
                if (v >= 1 && v <= 12)
                {
                    _hMode = (TextHorizontalMode)((v - 1) % 3);
                    _vMode = v <= 3 ? TextVerticalMode.TextTop : v <= 6 ? TextVerticalMode.TextVerticalMid : v <= 9 ? TextVerticalMode.TextBottom : TextVerticalMode.TextBase;
                }
                else
                {
                    _hMode = v <= 16 ? TextHorizontalMode.TextAlign : v <= 20 ? TextHorizontalMode.TextFit : TextHorizontalMode.TextMid;
                    _vMode = TextVerticalMode.TextBase;
                }
            }
        }

        /// <summary>Places Position from the alignment point for a non-default justification.</summary>
        public void AdjustAlignment(Database alignmentDb)
        {
            if (IsDefaultAlignment) return;
            double w = TextWidth;
            double dx = _hMode == TextHorizontalMode.TextCenter || _hMode == TextHorizontalMode.TextMid ? -w / 2 : _hMode == TextHorizontalMode.TextRight ? -w : 0;
            double dy = _vMode == TextVerticalMode.TextTop ? -_height : _vMode == TextVerticalMode.TextVerticalMid ? -_height / 2 : 0;
            Vector3d dir = new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0);
            Vector3d up = new Vector3d(-Math.Sin(_rotation), Math.Cos(_rotation), 0);
            _position = _alignment + dir * dx + up * dy;
        }

        /// <summary>Approximate width of the text (characters are taken as 0.8 of the height wide).</summary>
        internal double TextWidth => _text.Length * _height * 0.8 * _widthFactor;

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
            Point3d tip = _position + new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0);
            Point3d top = _position + new Vector3d(-Math.Sin(_rotation), Math.Cos(_rotation), 0) * _height;
            _position = _position.TransformBy(m);
            _alignment = _alignment.TransformBy(m);
            Vector3d d = tip.TransformBy(m) - _position;
            _rotation = Math.Atan2(d.Y, d.X);
            if (_rotation < 0) _rotation += 2 * Math.PI;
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

        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
        {
            Position = position;
            TextString = text;
            _tag = (tag ?? "").ToUpperInvariant();
            _prompt = prompt ?? "";
            TextStyleId = style;
        }

        /// <summary>Tags are kept in upper case, as the host keeps them.</summary>
        public string Tag { get => _tag; set { AssertWriteEnabled(); _tag = (value ?? "").ToUpperInvariant(); } }
        public string Prompt { get => _prompt; set { AssertWriteEnabled(); _prompt = value ?? ""; } }
        public bool Constant { get => _constant; set { AssertWriteEnabled(); _constant = value; } }
        public bool Invisible { get => _invisible; set { AssertWriteEnabled(); _invisible = value; } }
        public bool Verifiable { get => _verifiable; set { AssertWriteEnabled(); _verifiable = value; } }
        public bool Preset { get => _preset; set { AssertWriteEnabled(); _preset = value; } }
        public bool LockPositionInBlock { get => _lockPosition; set { AssertWriteEnabled(); _lockPosition = value; } }
        public bool IsMTextAttributeDefinition => false;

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

        public AttributeReference(Point3d position, string text, string tag, ObjectId style)
        {
            Position = position;
            TextString = text;
            _tag = (tag ?? "").ToUpperInvariant();
            TextStyleId = style;
        }

        public string Tag { get => _tag; set { AssertWriteEnabled(); _tag = (value ?? "").ToUpperInvariant(); } }
        public bool Invisible { get => _invisible; set { AssertWriteEnabled(); _invisible = value; } }
        public bool LockPositionInBlock { get => _lockPosition; set { AssertWriteEnabled(); _lockPosition = value; } }
        public bool IsMTextAttribute => false;

        /// <summary>Takes tag, text, style and placement from the definition, placed by the block transform.</summary>
        public void SetAttributeFromReference(AttributeDefinition attDef, Matrix3d blockTransform)
        {
            AssertWriteEnabled();
            var f = new DwgFiler(attDef.Database);
            attDef.SaveDBTextFields(f);
            LoadDBTextFields(f);
            _tag = attDef.Tag;
            _invisible = attDef.Invisible;
            _lockPosition = attDef.LockPositionInBlock;
            Transform(blockTransform);
        }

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
        /// <summary>Only the text fields (no object or entity fields), to copy text between entities.</summary>
        internal void SaveDBTextFields(DwgFiler f)
        {
            f.W(_text); f.W(_position); f.W(_alignment); f.W(_height); f.W(_rotation); f.W(_widthFactor); f.W(_oblique);
            f.W((int)_hMode); f.W((int)_vMode); f.W(_normal); f.W(_style);
            f.W(Layer);
        }

        internal void LoadDBTextFields(DwgFiler f)
        {
            _text = f.RS(); _position = f.RP(); _alignment = f.RP(); _height = f.RD(); _rotation = f.RD(); _widthFactor = f.RD(); _oblique = f.RD();
            _hMode = (TextHorizontalMode)f.RI(); _vMode = (TextVerticalMode)f.RI(); _normal = f.RV(); _style = f.RId();
            string layer = f.RS();
            if (Database == null || ((LayerTable)Database.LayerTableId.GetTarget()).Has(layer)) Layer = layer;
        }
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

        public Point3d Location { get => _location; set { AssertWriteEnabled(); _location = value; } }
        public double TextHeight { get => _textHeight; set { AssertWriteEnabled(); _textHeight = value; } }
        public double Height => _textHeight * Text.Split('\n').Length;
        public double Width { get => _width; set { AssertWriteEnabled(); _width = value; } }
        public double Rotation { get => _rotation; set { AssertWriteEnabled(); _rotation = value; } }
        public AttachmentPoint Attachment { get => _attachment; set { AssertWriteEnabled(); _attachment = value; } }
        public Vector3d Normal { get => _normal; set { AssertWriteEnabled(); _normal = value; } }
        public ObjectId TextStyleId { get => _style; set { AssertWriteEnabled(); _style = value; } }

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
            Point3d tip = _location + new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0);
            _location = _location.TransformBy(m);
            Vector3d d = tip.TransformBy(m) - _location;
            _rotation = Math.Atan2(d.Y, d.X);
            if (_rotation < 0) _rotation += 2 * Math.PI;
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
