// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum AttachmentPoint
    {
        TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6,
        BottomLeft = 7, BottomCenter = 8, BottomRight = 9, BaseLeft = 10, BaseCenter = 11, BaseRight = 12,
        BaseAlign = 13, BottomAlign = 14, MiddleAlign = 15, TopAlign = 16, BaseFit = 17, BottomFit = 18,
        MiddleFit = 19, TopFit = 20, BaseMid = 21, BottomMid = 22, MiddleMid = 23, TopMid = 24,
    }
    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }
    public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }
    public enum FlowDirection { NotSet = 0, LeftToRight = 1, RightToLeft = 2, TopToBottom = 3, BottomToTop = 4, ByStyle = 5 }
    public enum LineSpacingStyle { AtLeast = 1, Exactly = 2 }

    /// <summary>Text sizes: the stand-in has no fonts, a character is taken as 0.8 of the height wide.</summary>
    internal static class TextMetrics
    {
        public const double CharWidth = 0.8;
        /// <summary>Box of text (width w, height h) around its anchor: dx/dy are the anchor's place in the box, 0..1 from left/bottom.</summary>
        public static Extents3d? Box(Point3d anchor, double w, double h, double dx, double dy, double rotation, Vector3d normal)
        {
            var xd = new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0);
            var yd = new Vector3d(-Math.Sin(rotation), Math.Cos(rotation), 0);
            var o = anchor - xd * (w * dx) - yd * (h * dy);
            return Entity.BoxOf(new[] { o, o + xd * w, o + yd * h, o + xd * w + yd * h });
        }
        public static double Dx(AttachmentPoint a) => ((int)a - 1) % 3 == 0 ? 0 : ((int)a - 1) % 3 == 1 ? 0.5 : 1;
        public static double Dy(AttachmentPoint a) => a <= AttachmentPoint.TopRight ? 1 : a <= AttachmentPoint.MiddleRight ? 0.5 : 0;
    }

    /// <summary>Single-line text. Left/base text sits at Position; other justifications at AlignmentPoint.</summary>
    public class DBText : Entity
    {
        public DBText() { }

        public Point3d Position { get => Get(Point3d.Origin); set => Set(value); }
        public Point3d AlignmentPoint { get => Get(Point3d.Origin); set => Set(value); }
        public double Height { get => Get(2.5); set => Set(value); }
        public double Rotation { get => Get(0.0); set => Set(value); }
        public double WidthFactor { get => Get(1.0); set => Set(value); }
        public double Oblique { get => Get(0.0); set => Set(value); }
        public double Thickness { get => Get(0.0); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public string TextString { get => Get(""); set => Set(value ?? ""); }
        public TextHorizontalMode HorizontalMode { get => Get(TextHorizontalMode.TextLeft); set => Set(value); }
        public TextVerticalMode VerticalMode { get => Get(TextVerticalMode.TextBase); set => Set(value); }
        public bool IsDefaultAlignment => HorizontalMode == TextHorizontalMode.TextLeft && VerticalMode == TextVerticalMode.TextBase;
        public string TextStyleName { get => Get("Standard"); set => Set(value); }
        public ObjectId TextStyleId
        {
            get { var db = Database ?? HostApplicationServices.WorkingDatabase; return db == null ? ObjectId.Null : db.Table<TextStyleTable>(db.TextStyleTableId).Lookup(TextStyleName); }
            set => TextStyleName = ((TextStyleTableRecord)value.Slot.Obj).Name;
        }
        public AttachmentPoint Justify
        {
            get
            {
                int h = (int)HorizontalMode, v = (int)VerticalMode;
                if (h >= 3) return h == 3 ? AttachmentPoint.BaseAlign : h == 4 ? AttachmentPoint.BaseMid : AttachmentPoint.BaseFit;
                return (AttachmentPoint)(v == 0 ? 10 + h : v == 1 ? 7 + h : v == 2 ? 4 + h : 1 + h);
            }
            set
            {
                int a = (int)value;
                if (a >= 13) { HorizontalMode = a <= 16 ? TextHorizontalMode.TextAlign : a <= 20 ? TextHorizontalMode.TextFit : TextHorizontalMode.TextMid; VerticalMode = TextVerticalMode.TextBase; return; }
                HorizontalMode = (TextHorizontalMode)((a - 1) % 3);
                VerticalMode = a <= 3 ? TextVerticalMode.TextTop : a <= 6 ? TextVerticalMode.TextVerticalMid : a <= 9 ? TextVerticalMode.TextBottom : TextVerticalMode.TextBase;
            }
        }
        /// <summary>Puts Position where the justification and AlignmentPoint place the text.</summary>
        public void AdjustAlignment(Database db)
        {
            if (IsDefaultAlignment) return;
            // Aligned and fit texts get dx 0 here, so Position simply becomes AlignmentPoint with
            // Height and WidthFactor unchanged, and db is unused; in AutoCAD such text runs from
            // Position to AlignmentPoint and its height or width factor follows from that span.
            double w = Width, h = Height;
            var xd = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0);
            var yd = new Vector3d(-Math.Sin(Rotation), Math.Cos(Rotation), 0);
            double dx = HorizontalMode == TextHorizontalMode.TextCenter || HorizontalMode == TextHorizontalMode.TextMid ? 0.5 : HorizontalMode == TextHorizontalMode.TextRight ? 1 : 0;
            double dy = VerticalMode == TextVerticalMode.TextTop ? 1 : VerticalMode == TextVerticalMode.TextVerticalMid ? 0.5 : 0;
            Position = AlignmentPoint - xd * (w * dx) - yd * (h * dy);
        }
        internal double Width => TextString.Length * Height * WidthFactor * TextMetrics.CharWidth;

        public override Extents3d? Bounds
        {
            get
            {
                if (TextString.Length == 0) return null;
                if (IsDefaultAlignment) return TextMetrics.Box(Position, Width, Height, 0, 0, Rotation, Normal);
                double dx = HorizontalMode == TextHorizontalMode.TextCenter || HorizontalMode == TextHorizontalMode.TextMid ? 0.5 : HorizontalMode == TextHorizontalMode.TextRight ? 1 : 0;
                double dy = VerticalMode == TextVerticalMode.TextTop ? 1 : VerticalMode == TextVerticalMode.TextVerticalMid ? 0.5 : 0;
                return TextMetrics.Box(AlignmentPoint, Width, Height, dx, dy, Rotation, Normal);
            }
        }

        public override void TransformBy(Matrix3d m)
        {
            // Only the text's x direction is carried through the matrix: Height scales by its
            // length, while Normal and WidthFactor stay as they are; AutoCAD's TransformBy also
            // transforms the text's normal.
            var p = Position.TransformBy(m);
            var x = (Position + new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0)).TransformBy(m) - p;
            Height *= x.Length;
            Rotation = Math.Atan2(x.Y, x.X);
            AlignmentPoint = AlignmentPoint.TransformBy(m);
            Position = p;
        }
        internal override IEnumerable<Entity> ExplodeParts() => new[] { (Entity)Clone() };
    }

    public class AttributeDefinition : DBText
    {
        public AttributeDefinition() { }
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
        { Position = position; TextString = text; Tag = tag; Prompt = prompt; if (!style.IsNull) TextStyleId = style; }
        public string Tag { get => Get(""); set => Set(value?.ToUpperInvariant() ?? ""); }
        public string Prompt { get => Get(""); set => Set(value); }
        public bool Constant { get => Get<bool>(); set => Set(value); }
        public bool Invisible { get => Get<bool>(); set => Set(value); }
        public bool Preset { get => Get<bool>(); set => Set(value); }
        public bool LockPositionInBlock { get => Get<bool>(); set => Set(value); }
        public bool IsMTextAttributeDefinition { get => Get<bool>(); set => Set(value); }
        public MText MTextAttributeDefinition { get => Get<MText>(); set => Set(value); }
    }

    public class AttributeReference : DBText
    {
        public AttributeReference() { }
        public AttributeReference(Point3d position, string text, string tag, ObjectId style)
        { Position = position; TextString = text; Tag = tag; if (!style.IsNull) TextStyleId = style; }
        public string Tag { get => Get(""); set => Set(value?.ToUpperInvariant() ?? ""); }
        public bool Invisible { get => Get<bool>(); set => Set(value); }
        public bool Constant => Get<bool>();
        public bool LockPositionInBlock { get => Get<bool>(); set => Set(value); }
        public bool IsMTextAttribute { get => Get<bool>(); set => Set(value); }
        public MText MTextAttribute { get => Get<MText>(); set => Set(value); }

        /// <summary>Takes the definition's text properties, placed by the reference's transform.</summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            foreach (var key in new[] { "Position", "AlignmentPoint", "Height", "Rotation", "WidthFactor", "Oblique", "TextString", "HorizontalMode", "VerticalMode", "TextStyleName", "Layer", "Color", "Linetype", "LineWeight", "Invisible", "IsMTextAttributeDefinition" })
                if (definition.Bag.TryGetValue(key, out var v)) { WillChange(); Bag[key == "IsMTextAttributeDefinition" ? "IsMTextAttribute" : key] = v; }
            Tag = definition.Tag;
            Bag["Constant"] = definition.Constant;
            TransformBy(blockTransform);
        }
        public void SetAttributeFromBlock(Matrix3d blockTransform) => TransformBy(blockTransform);
    }

    /// <summary>Multi-line text: Contents with format codes, Text without them.</summary>
    public class MText : Entity
    {
        public const string LineBreak = "\\P";

        public Point3d Location { get => Get(Point3d.Origin); set => Set(value); }
        public string Contents { get => Get(""); set => Set(value ?? ""); }
        public string Text => Plain(Contents);
        public double TextHeight { get => Get(2.5); set => Set(value); }
        public double Width { get => Get(0.0); set => Set(value); }
        public double Height { get => Get(0.0); set => Set(value); }
        public double Rotation
        {
            get { var d = Direction; return Seg.Norm(Math.Atan2(d.Y, d.X)); }
            set => Direction = new Vector3d(Math.Cos(value), Math.Sin(value), 0);
        }
        public Vector3d Direction { get => Get(Vector3d.XAxis); set => Set(value.GetNormal()); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public AttachmentPoint Attachment { get => Get(AttachmentPoint.TopLeft); set => Set(value); }
        public FlowDirection FlowDirection { get => Get(FlowDirection.LeftToRight); set => Set(value); }
        public bool BackgroundFill { get => Get<bool>(); set => Set(value); }
        public bool UseBackgroundColor { get => Get<bool>(); set => Set(value); }
        public double BackgroundScaleFactor { get => Get(1.5); set => Set(value); }
        public double LineSpacingFactor { get => Get(1.0); set => Set(value); }
        public LineSpacingStyle LineSpacingStyle { get => Get(LineSpacingStyle.AtLeast); set => Set(value); }
        public string TextStyleName { get => Get("Standard"); set => Set(value); }
        public ObjectId TextStyleId
        {
            get { var db = Database ?? HostApplicationServices.WorkingDatabase; return db == null ? ObjectId.Null : db.Table<TextStyleTable>(db.TextStyleTableId).Lookup(TextStyleName); }
            set => TextStyleName = ((TextStyleTableRecord)value.Slot.Obj).Name;
        }

        string[] Lines => Text.Split('\n');
        public double ActualWidth => Lines.Max(l => l.Length) * TextHeight * TextMetrics.CharWidth;
        public double LineSpaceDistance { get => Get(TextHeight * 5.0 / 3); set => Set(value); }
        /// <summary>The text box's corners: top left, top right, bottom left, bottom right.</summary>
        public Point3dCollection GetBoundingPoints()
        {
            var xd = Direction; var yd = Normal.CrossProduct(xd).GetNormal();
            var tl = Location - xd * (ActualWidth * TextMetrics.Dx(Attachment)) + yd * (ActualHeight * (1 - TextMetrics.Dy(Attachment)));
            return new Point3dCollection(new[] { tl, tl + xd * ActualWidth, tl - yd * ActualHeight, tl + xd * ActualWidth - yd * ActualHeight });
        }
        public double ActualHeight => TextHeight * (1 + (Lines.Length - 1) * 5.0 / 3 * LineSpacingFactor);

        /// <summary>Contents without format codes: \P is a new line, {\f..;} {\H..;} \L \O and the like dropped.</summary>
        internal static string Plain(string contents)
        {
            var s = contents.Replace("\\P", "\n").Replace("\\~", "\u00A0");
            s = Regex.Replace(s, @"\\[ACcFfHhQTWp][^;\\{}]*;", "");
            s = Regex.Replace(s, @"\\S([^;]*)[/#^]([^;]*);", "$1/$2");
            s = Regex.Replace(s, @"\\[LlOoKk]", "");
            s = Regex.Replace(s, @"(?<!\\)[{}]", "");
            return s.Replace("\\\\", "\\").Replace("\\{", "{").Replace("\\}", "}");
        }

        public override Extents3d? Bounds =>
            Text.Length == 0 ? null : TextMetrics.Box(Location, ActualWidth, ActualHeight, TextMetrics.Dx(Attachment), TextMetrics.Dy(Attachment), Rotation, Normal);

        public override void TransformBy(Matrix3d m)
        {
            // Normal is not transformed, and TextHeight, Width and Height all scale by how much
            // the direction vector stretches; AutoCAD's TransformBy also carries the normal
            // through the matrix.
            var p = Location.TransformBy(m);
            var x = (Location + Direction).TransformBy(m) - p;
            double k = x.Length;
            TextHeight *= k; Width *= k; Height *= k;
            Direction = x; Location = p;
        }
        internal override IEnumerable<Entity> ExplodeParts()
        {
            var lines = Lines; var list = new List<Entity>();
            var yd = new Vector3d(-Direction.Y, Direction.X, 0);
            var top = Location + yd * (ActualHeight * (1 - TextMetrics.Dy(Attachment))) - Direction * (ActualWidth * TextMetrics.Dx(Attachment));
            for (int i = 0; i < lines.Length; i++)
            {
                var t = new DBText { TextString = lines[i], Height = TextHeight, Rotation = Rotation, TextStyleName = TextStyleName };
                t.Position = top - yd * (TextHeight * (1 + i * 5.0 / 3 * LineSpacingFactor));
                t.SetPropertiesFrom(this);
                list.Add(t);
            }
            return list;
        }
    }
}
