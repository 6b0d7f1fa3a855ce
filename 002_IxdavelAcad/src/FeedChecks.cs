/*
 * Builds and maintains substation blocks in an AutoCAD drawing and the 0.4 kV lines that leave
 * them. Two block definitions are created on demand, one for new and one for existing substations.
 * Insert places a reference with its attribute references, and Write stores the substation's
 * fields as a key-value record on it through NzStore; Read turns that record back into a TpRecord,
 * so each key Write emits must be parsed back the same way. Lines are polylines whose record links
 * them to a substation, and RoutesOf and CableLines gather a substation's circuits and exit cables
 * into TpLine rows, whose feeder settings ReadFeeder and WriteFeeder keep either on the route, per
 * circuit, or on the cable record. Connect and Disconnect edit a route's first vertex and its
 * link, and the name helpers pick the lowest free numbered designation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

/// <summary>КТП: блоки, запись данных объекта, отходящие линии и питатели, подключение и отключение линий 0,4 кВ.</summary>
public static partial class FeedChecks
{
    /// <summary>
    /// Definition used for substations not marked existing. EnsureBlock creates it on first use,
    /// and Write switches a reference back to it when the Existing flag is cleared.
    /// </summary>
    public const string BlockName = "NZ_TP";
    /// <summary>
    /// Every reference made by Insert goes on this layer, which Drawing.EnsureLayer is asked to
    /// create with colour index 6.
    /// </summary>
    public const string LayerTp = "NZ_ТП";
    /// <summary>
    /// Write identifies the name attribute by this tag and fills every other attribute reference
    /// with the transformer text from InfoText.
    /// </summary>
    public const string AttName = "NZ_TP_NAME";
    public const string AttInfo = "NZ_TP_INFO";

    /// <summary>Блок существующей КТП</summary>
    public const string BlockExisting = "NZ_TP_SUSH";

    /// <summary>Слой метки существующей КТП</summary>
    public const string LayerMark = "NZ_ТП_МЕТКА";

    /// <summary>
    /// Returns the id of the new-substation definition, creating it if missing. It must run inside
    /// an open transaction because each new object is registered with tr.
    /// </summary>
    public static ObjectId EnsureBlock(Database db, Transaction tr)
    {
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        // Checking first keeps the call repeatable: later inserts reuse the one definition, and a
        // definition already in the drawing is returned as is, whatever its geometry.
        if (bt.Has(BlockName))
        {
            return bt[BlockName];
        }

        // The table was opened for read above. It must be upgraded to write before Add, or Add
        // fails.
        bt.UpgradeOpen();
        var btr = new BlockTableRecord { Name = BlockName, Origin = Point3d.Origin };
        var id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);

        // Each piece goes on the DefPoints layer with colour index 0 (ByBlock), so it takes its
        // colour from the reference. Appending and registering together ties each entity to the
        // transaction's commit or rollback.
        void Add(Entity e)
        {
            e.Layer = Drawing.DefPointsLayer;
            e.ColorIndex = 0;
            btr.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
        }

        // Квадратный контур и два кружка
        var body = new Polyline { Closed = true };
        // A 6 by 6 square centred on the block origin, which is the insertion point. Its drawn
        // size is the block scale from Drawing.PoleBlockScale times these units.
        body.AddVertexAt(0, new Point2d(-3, -3), 0, 0, 0);
        body.AddVertexAt(1, new Point2d(3, -3), 0, 0, 0);
        body.AddVertexAt(2, new Point2d(3, 3), 0, 0, 0);
        body.AddVertexAt(3, new Point2d(-3, 3), 0, 0, 0);
        Add(body);
        // Two circles of radius 1.3 whose centres are 1.8 apart, so they overlap in the middle;
        // their outer edges reach ±2.2, inside the square's ±3.
        Add(new Circle(new Point3d(0, 0.9, 0), Vector3d.ZAxis, 1.3));
        Add(new Circle(new Point3d(0, -0.9, 0), Vector3d.ZAxis, 1.3));

        // The name attribute sits 4.6 above the centre and the info attribute 4.6 below, 1.6 units
        // outside the square. AlignmentPoint equals Position because MiddleCenter text is placed
        // by its alignment point.
        foreach (var (tag, y) in new[] { (AttName, 4.6), (AttInfo, -4.6) })
        {
            Add(new AttributeDefinition
            {
                Tag = tag,
                Prompt = tag,
                Position = new Point3d(0, y, 0),
                Height = 2,
                Justify = AttachmentPoint.MiddleCenter,
                AlignmentPoint = new Point3d(0, y, 0)
            });
        }
        return id;
    }

    /// <summary>Блок существующей КТП: кружок с крестом на слое метки и те же атрибуты.</summary>
    public static ObjectId EnsureExistingBlock(Database db, Transaction tr)
    {
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        if (bt.Has(BlockExisting))
        {
            return bt[BlockExisting];
        }

        // The mark layer is requested with colour 8 and set non-plottable. This runs only when the
        // block is missing, so a later change to that layer's plot flag is not reset here.
        var markLayer = Drawing.EnsureLayer(db, tr, LayerMark, 8);
        var markRec = (LayerTableRecord)tr.GetObject(markLayer, OpenMode.ForWrite);
        markRec.IsPlottable = false; // слой метки не выводится на печать

        bt.UpgradeOpen();
        var btr = new BlockTableRecord { Name = BlockExisting, Origin = Point3d.Origin };
        var id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);

        // With inLayer the entity goes on the mark layer and inherits its non-plot setting.
        // Otherwise it is set up like the parts of the other block.
        void Add(Entity e, bool inLayer)
        {
            if (inLayer)
            {
                e.LayerId = markLayer;
            }
            else
            {
                e.Layer = Drawing.DefPointsLayer;
                e.ColorIndex = 0;
            }
            btr.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
        }

        // A circle of radius 0.8 crossed by two lines of half-length 1.2, so each arm extends 0.4
        // past the circle.
        Add(new Circle(Point3d.Origin, Vector3d.ZAxis, 0.8), true);
        Add(new Line(new Point3d(-1.2, 0, 0), new Point3d(1.2, 0, 0)), true);
        Add(new Line(new Point3d(0, -1.2, 0), new Point3d(0, 1.2, 0)), true);

        // Same tags and offsets as EnsureBlock, so Write can treat attributes of both blocks
        // alike.
        foreach (var (tag, y) in new[] { (AttName, 4.6), (AttInfo, -4.6) })
        {
            Add(new AttributeDefinition
            {
                Tag = tag,
                Prompt = tag,
                Position = new Point3d(0, y, 0),
                Height = 2,
                Justify = AttachmentPoint.MiddleCenter,
                AlignmentPoint = new Point3d(0, y, 0)
            }, false);
        }
        return id;
    }

    /// <summary>
    /// Picks the definition by the existing flag and appends a reference to the given space at the
    /// block scale and view angle. It then adds attribute references and calls Write to store the
    /// record and fill the texts.
    /// </summary>
    public static ObjectId Insert(Database db, Transaction tr, BlockTableRecord space, Point3d position, string name, ProjectSettings s,
        bool existing = false)
    {
        var blockId = existing ? EnsureExistingBlock(db, tr) : EnsureBlock(db, tr);
        var br = new BlockReference(position, blockId)
        {
            ScaleFactors = new Scale3d(Drawing.PoleBlockScale(s)),
            Rotation = DrawingMath.GetViewAngle(db),
            LayerId = Drawing.EnsureLayer(db, tr, LayerTp, 6)
        };
        var id = space.AppendEntity(br);
        tr.AddNewlyCreatedDBObject(br, true);
        // One AttributeReference per non-constant definition. SetAttributeFromBlock with the
        // reference's BlockTransform places each one relative to the scaled and rotated insertion.
        foreach (ObjectId attId in (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead))
        {
            if (tr.GetObject(attId, OpenMode.ForRead) is AttributeDefinition ad && !ad.Constant)
            {
                var ar = new AttributeReference();
                ar.SetAttributeFromBlock(ad, br.BlockTransform);
                br.AttributeCollection.AppendAttribute(ar);
                tr.AddNewlyCreatedDBObject(ar, true);
            }
        }
        // Write has to come after the attribute references exist, because it sets their text,
        // height, style and position.
        Write(db, tr, new TpRecord { Id = id, Position = position, Name = name, Existing = existing }, s);
        return id;
    }

    /// <summary>
    /// Returns null for a null, erased or non-block-reference id. It also returns null when the
    /// stored record lacks the substation kind marker, so All can call it on every block reference
    /// in model space.
    /// </summary>
    public static TpRecord? Read(Transaction tr, ObjectId id)
    {
        if (id.IsNull || id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not BlockReference br)
        {
            return null;
        }

        var d = NzStore.Read(tr, br);
        // NzStore.Read may give null when nothing is stored on the object. That is treated the
        // same as a record of another kind.
        if (d == null || d.GetValueOrDefault(Kind) != KindValue)
        {
            return null;
        }
        // Text fields that are missing fall back to Drawing.Unset. Numeric fields go through
        // Number, so a missing, unparsable, zero or negative value becomes null.
        return new TpRecord
        {
            Existing1 = ReadLoad(1),
            Existing2 = ReadLoad(2),
            ExistingK = Number(KEx),
            Id = id,
            Position = br.Position,
            Name = d.GetValueOrDefault(KName) ?? Drawing.Unset,
            TransformerKey = d.GetValueOrDefault(Trans) ?? Drawing.Unset,
            Transformer2Key = d.GetValueOrDefault(Trans2) ?? Drawing.Unset,
            InputKind = Text(Input1, Drawing.CbNo),
            InputType = d.GetValueOrDefault(Cb1T) ?? Drawing.Unset,
            InputA = Number(Cb1A),
            InputProtKind = Text(Prot1, Drawing.ProtNone),
            InputProtType = d.GetValueOrDefault(Prot1T) ?? Drawing.Unset,
            InputProtA = Number(Prot1A),
            Existing = d.GetValueOrDefault(FeedChecks.Existing) == Drawing.DataYes,
            ManualRotation = d.GetValueOrDefault(ManualBase) == Drawing.DataYes,
            CouplerKind = Text(Coupler, Drawing.CbNo),
            CouplerType = d.GetValueOrDefault(CouplerT) ?? Drawing.Unset,
            CouplerA = Number(FeedChecks.CouplerA),
            Ru = RuConfig.Read(d)
        };

        // Parses with the invariant culture and keeps positive values only: "630.5" gives 630.5,
        // while "0" or "-5" gives null.
        double? Number(string key) =>
            double.TryParse(d.GetValueOrDefault(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v > 0 ? v : null;

        // An empty stored string counts as missing. For example, an empty input kind reads back as
        // Drawing.CbNo.
        string Text(string key, string fallback)
        {
            var v = d.GetValueOrDefault(key);
            return v is { Length: > 0 } ? v : fallback;
        }

        // Считанная из записи нагрузка существующей КТП
        ExistingLoad ReadLoad(int k)
        {
            // The load for bus k is stored under the Existing key plus the bus digit as fields
            // separated by ';', in the order kW, cos φ, growth factor.
            var parts = (d.GetValueOrDefault(FeedChecks.Existing + k.ToString()) ?? Drawing.Unset).Split(';');
            // Each field is used when present, parsable and positive; otherwise the fallback is
            // taken. "50;0.9" gives Kw 50, CosPhi 0.9 and GrowthK 1, because the third field is
            // absent.
            double Part(int i, double fallback) =>
                parts.Length > i && double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && x > 0 ? x : fallback;

            var e = new ExistingLoad
            {
                Kw = Part(0, 0), CosPhi = Part(1, 0), GrowthK = Part(2, 1),
                Source = d.GetValueOrDefault(FeedChecks.Existing + k.ToString() + SourceKey) ?? Drawing.Unset
            };
            // Composition entries are read under indices 0, 1, 2… and reading stops at the first
            // missing index. Write emits contiguous indices from 0, so the two match.
            for (var i = 0; ; i++)
            {
                if (!d.TryGetValue(FeedChecks.Existing + k.ToString() + Comp + i.ToString(CultureInfo.InvariantCulture), out var entry))
                {
                    break;
                }
                e.Composition.Add(Consumer.Parse(entry));
            }
            // ByMeasure is true when the flag is stored, or inferred when there is positive kW but
            // no composition. For example, Kw 40 with no entries reads as measured even without
            // the flag.
            e.ByMeasure = d.GetValueOrDefault(FeedChecks.Existing + k.ToString() + Bymeasure) == Drawing.DataYes ||
                          (e.Composition.Count == 0 && e.Kw > 0);
            return e;
        }
    }

    /// <summary>Предупреждения по первым опорам отходящих линий КТП по ограничениям из справочника.</summary>
    public static List<string> OutletWarnings(Database db, Transaction tr, TpRecord tp, ProjectSettings s)
    {
        // With no outlet limits in the reference data there is nothing to check against, so no
        // warnings are returned.
        var limits = App.Reference.KtpOutlet;
        if (limits == null)
        {
            return new List<string>();
        }
        // A null MetersPerUnit is taken as 1. Pole positions are multiplied by it, so the rules
        // receive metres.
        var perUnit = s.MetersPerUnit ?? 1;
        var poles = new List<KtpOutletPole>();
        foreach (var ri in RoutesOf(db, tr, tp.Id, s))
        {
            var route = (Polyline)tr.GetObject(ri.Id, OpenMode.ForRead);
            // Takes the route's own pole with the lowest second tuple item. A route with no own
            // poles adds nothing.
            var first = Drawing.OwnPolesOnRoute(db, tr, route, s).OrderBy(x => x.Item2).Select(x => x.Item1).FirstOrDefault();
            if (first == null)
            {
                continue;
            }
            // One entry per circuit of the route, so a two-circuit route reports the same pole
            // twice under its two line names.
            foreach (var l in ri.Lines)
            {
                poles.Add(new KtpOutletPole
                {
                    Id = first.Id.Handle.ToString(),
                    Number = first.Number,
                    LineName = l.LineName,
                    Position = new Pt(first.Position.X * perUnit, first.Position.Y * perUnit)
                });
            }
        }
        // KtpOutletRules.Check is called only when at least one pole was collected.
        return poles.Count == 0
            ? new List<string>()
            : KtpOutletRules.Check(tp.Name, poles, limits);
    }

    /// <summary>
    /// Scans model space only, so references in paper space or inside other blocks are not found.
    /// The DxfName test skips other entity classes without opening them.
    /// </summary>
    public static List<TpRecord> All(Database db, Transaction tr)
    {
        var res = new List<TpRecord>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != RXClass.GetClass(typeof(BlockReference)).DxfName)
            {
                continue;
            }

            var t = Read(tr, id);
            if (t != null)
            {
                res.Add(t);
            }
        }
        // Natural ordering sorts embedded numbers by value, so a name ending in 2 comes before one
        // ending in 10.
        return res.OrderBy(t => t.Name, NaturalComparer.Instance).ToList();
    }

    /// <summary>Краткий текст мощности трансформаторов КТП для подписи.</summary>
    public static string InfoText(TpRecord tp)
    {
        // No first transformer gives Drawing.Unset, and one transformer gives its rating plus
        // AmpMark. Two ratings equal within 1e-9 give Text2 followed by the single rating;
        // different ratings, such as 400 and 250, are joined by Text3.
        var t1 = tp.Transformer;
        if (t1 == null)
        {
            return Drawing.Unset;
        }
        var t2 = tp.Transformer2;
        if (t2 == null)
        {
            return App.Num(t1.SnKva, NumberFormat) + Drawing.AmpMark;
        }
        return (Math.Abs(t1.SnKva - t2.SnKva) < 1e-9
                ? Drawing.Text2 + App.Num(t1.SnKva, NumberFormat)
                : App.Num(t1.SnKva, NumberFormat) + Drawing.Text3 + App.Num(t2.SnKva, NumberFormat)) +
               Drawing.AmpMark;
    }

    /// <summary>
    /// Builds the record from tp and stores it. It then brings the block choice, scale and
    /// attribute texts in line with tp and the current settings.
    /// </summary>
    public static void Write(Database db, Transaction tr, TpRecord tp, ProjectSettings s)
    {
        var br = (BlockReference)tr.GetObject(tp.Id, OpenMode.ForWrite);
        // The name and first transformer key are always written. Most other fields are written
        // only when they differ from the defaults Read falls back to, so a read–write–read cycle
        // returns the same values.
        var data = new Dictionary<string, string> { [KName] = tp.Name, [Trans] = tp.TransformerKey };
        if (tp.Transformer2Key.Length > 0)
        {
            data[Trans2] = tp.Transformer2Key;
        }
        // The input kind is written unconditionally, even when it equals the CbNo fallback.
        data[Input1] = tp.InputKind;
        if (tp.InputProtKind != Drawing.ProtNone)
        {
            data[Prot1] = tp.InputProtKind;
        }
        if (tp.InputProtType.Length > 0)
        {
            data[Prot1T] = tp.InputProtType;
        }
        if (tp.InputProtA != null)
        {
            data[Prot1A] = tp.InputProtA.Value.ToString(CultureInfo.InvariantCulture);
        }
        if (tp.Existing)
        {
            data[FeedChecks.Existing] = Drawing.DataYes;
        }
        if (tp.ManualRotation)
        {
            data[ManualBase] = Drawing.DataYes;
        }
        if (tp.InputType.Length > 0)
        {
            data[Cb1T] = tp.InputType;
        }
        if (tp.InputA != null)
        {
            data[Cb1A] = tp.InputA.Value.ToString(CultureInfo.InvariantCulture);
        }
        if (tp.CouplerKind != Drawing.CbNo)
        {
            data[Coupler] = tp.CouplerKind;
        }
        if (tp.CouplerType.Length > 0)
        {
            data[CouplerT] = tp.CouplerType;
        }
        if (tp.CouplerA != null)
        {
            data[FeedChecks.CouplerA] = tp.CouplerA.Value.ToString(CultureInfo.InvariantCulture);
        }
        // Existing loads for buses 1 and 2 go under keys built from the Existing key plus the bus
        // number.
        foreach (var k in new[] { 1, 2 })
        {
            var e = tp.ExistingOf(k);
            // В запись — только категории с ненулевым количеством
            var usable = e.Composition.Where(c => c.Count > 0).ToList();
            // The kept entries are renumbered from 0 without gaps, which is what ReadLoad's stop
            // at the first missing index needs.
            for (var i = 0; i < usable.Count; i++)
            {
                data[FeedChecks.Existing + k.ToString() + Comp + i.ToString(CultureInfo.InvariantCulture)] = usable[i].Serialize();
            }
            if (e.ByMeasure)
            {
                data[FeedChecks.Existing + k.ToString() + Bymeasure] = Drawing.DataYes;
            }
            // Без нагрузки и категорий нагрузка не пишется вовсе
            if (e.Kw > 0 || usable.Count > 0)
            {
                // The numeric triple needs positive kW; with only a composition, the source text
                // is still stored. Values keep up to three decimals, so 0.12345 is stored as
                // 0.123.
                if (e.Kw > 0)
                {
                    data[FeedChecks.Existing + k.ToString()] = string.Join(FieldSep,
                        new[] { e.Kw, e.CosPhi, e.GrowthK }.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture)));
                }
                if (e.Source.Trim().Length > 0)
                {
                    // The source is trimmed, and Drawing.Sep is replaced by spaces inside it.
                    data[FeedChecks.Existing + k.ToString() + SourceKey] = e.Source.Trim().Replace(Drawing.Sep, " ");
                }
            }
        }
        // Stored only when positive, matching Number's refusal of non-positive values on read.
        if (tp.ExistingK is { } kx && kx > 0)
        {
            data[KEx] = kx.ToString("0.###", CultureInfo.InvariantCulture);
        }
        // Ru and SignLabels.KeepMark add their keys to the same dictionary before it is stored
        // under KindValue, the marker Read checks.
        tp.Ru?.Write(data);
        SignLabels.KeepMark(tr, br, data);
        NzStore.Write(tr, br, KindValue, data);

        // Блок — по признаку существующей КТП
        var blockId = tp.Existing ? EnsureExistingBlock(db, tr) : EnsureBlock(db, tr);
        // The existing attribute references stay on the reference after a block switch and are
        // refilled below.
        if (br.BlockTableRecord != blockId)
        {
            br.BlockTableRecord = blockId;
        }
        var scale = Drawing.PoleBlockScale(s);
        // The comparison uses the absolute X scale with a relative tolerance. A mirrored reference
        // with X of -2 against a scale of 2 counts as matching and is left alone.
        if (Math.Abs(Math.Abs(br.ScaleFactors.X) - scale) > 1e-9 * Math.Max(1, scale))
        {
            br.ScaleFactors = new Scale3d(scale); // подогнать к текущему масштабу
        }

        var textStyle = Labels.EnsureTextStyle(tr, db);
        // Text height is set in metres and converted to drawing units.
        var h = s.ToUnits(s.TextHeightM);
        var withLabel = SignLabels.HasLabel(db, tr, br.ObjectId);
        foreach (ObjectId attId in br.AttributeCollection)
        {
            if (tr.GetObject(attId, OpenMode.ForWrite) is AttributeReference ar)
            {
                var isName = ar.Tag == AttName;
                // When a separate label exists, both attributes are set to Drawing.Unset so the
                // text is not shown twice. Otherwise the name attribute gets the name and the
                // other gets InfoText.
                ar.TextString = FontSafe.Clean(withLabel ? Drawing.Unset : isName ? tp.Name : InfoText(tp)); // с надписью — без своих атрибутов
                ar.Height = h;
                ar.TextStyleId = textStyle;
                ar.Rotation = br.Rotation;
                ar.Justify = AttachmentPoint.MiddleCenter;
                // Name goes above and info below, at (1.2 for existing, 3 for new) × scale + h
                // from the insertion point, rotated with the block. With scale 2 and h 2.5, a new
                // block's name sits 8.5 units above.
                ar.AlignmentPoint = br.Position + DrawingMath.RotateOffset(0, (isName ? 1 : -1) * ((tp.Existing ? 1.2 : 3) * scale + h),
                    br.Rotation);
                // Alignment is recomputed after the changes above. Any exception from it is
                // ignored, and the values already set stay.
                try
                {
                    ar.AdjustAlignment(db);
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>Перезаписать все КТП проекта с текущими настройками оформления.</summary>
    public static void RestyleAll(Database db, Transaction tr, ProjectSettings s)
    {
        // Each substation is read and written back with its own data, so only the styling taken
        // from s changes.
        foreach (var tp in All(db, tr))
        {
            Write(db, tr, tp, s);
        }
    }

    /// <summary>Линии 0,4 кВ, отходящие от указанной КТП</summary>
    public static List<RouteInfo> RoutesOf(Database db, Transaction tr, ObjectId tpId, ProjectSettings s)
    {
        // Only routes whose SourceId is this block, that is, directly connected lines; cable-fed
        // routes come from CableLines. Results are sorted by name.
        return Drawing.AllRoutes(db, tr).Select(id => Drawing.ReadRoute(tr, id, s)!)
            .Where(r => r.SourceId == tpId).OrderBy(r => r.LineName, NaturalComparer.Instance).ToList();
    }

    /// <summary>Цепи всех линий 0,4 кВ, отходящих от КТП</summary>
    public static List<RouteLine> LinesOf(Database db, Transaction tr, ObjectId tpId, ProjectSettings s)
    {
        // Flattens circuits, so a two-circuit route yields two entries.
        return RoutesOf(db, tr, tpId, s).SelectMany(r => r.Lines).OrderBy(l => l.LineName, NaturalComparer.Instance).ToList();
    }

    /// <summary>
    /// One outgoing feeder of a substation: a circuit of a directly connected route when Cable is
    /// null, or an exit cable feeding a route. Key identifies the row, and for cables it is
    /// CableKeyPrefix plus the cable handle.
    /// </summary>
    public sealed class TpLine
    {
        public TpRecord Tp;
        public ObjectId RouteId;
        public KlLineRecord? Cable;
        public PoleRecord? CablePole;

        /// <summary>Линия — выносная КЛ</summary>
        public bool IsCable => Cable != null;
        public string Exit => IsCable ? "выносной КЛ" : "0,4 кВ";
        public string Name = Drawing.Unset;
        public int Circuit = 1;
        public string Key = Drawing.Unset;
    }

    /// <summary>Отходящие линии 0,4 кВ и выносные КЛ КТП</summary>
    public static List<TpLine> FeederLines(Database db, Transaction tr, ObjectId tpId, ProjectSettings s)
    {
        var res = new List<TpLine>();
        var tp = Read(tr, tpId);
        // An id that is not a substation yields an empty list rather than an exception.
        if (tp == null)
        {
            return res;
        }
        foreach (var l in LinesOf(db, tr, tpId, s))
        {
            res.Add(new TpLine { Tp = tp, Name = l.LineName, RouteId = l.RouteId, Circuit = l.Number, Key = l.Key });
        }
        // Cable feeders are appended and the whole list is sorted by name.
        res.AddRange(CableLines(db, tr, tp, s));
        return res.OrderBy(l => l.Name, NaturalComparer.Instance).ToList();
    }

    /// <summary>Линии и кабельные питатели по всему проекту</summary>
    public static List<TpLine> AllFeederLines(Database db, Transaction tr, ProjectSettings s) =>
        All(db, tr).SelectMany(t => FeederLines(db, tr, t.Id, s)).ToList();

    /// <summary>Выносные КЛ от КТП, питающие линии, которые не отходят от КТП напрямую.</summary>
    private static List<TpLine> CableLines(Database db, Transaction tr, TpRecord tp, ProjectSettings s)
    {
        var res = new List<TpLine>();
        // Considers cables that start at this substation; the route they feed is found through the
        // pole at the cable's far end.
        foreach (var c in CableLayout.AllLines(db, tr).Where(c => c.StartId == tp.Id))
        {
            var pole = CableLayout.PoleEnd(tr, c.EndId);
            // Питаемая линия — по трассе опоры на конце КЛ
            var route = pole?.RouteId is { IsNull: false, IsErased: false } ? Drawing.ReadRoute(tr, pole.RouteId, s) : null;
            // A cable is kept when its route exists, has no direct source, and either has no start
            // pole or the cable's pole is at index 0. FindIndex gives -1 when the pole is absent,
            // which also passes the ≤ 0 test.
            if (route == null || !route.SourceId.IsNull || !(route.StartPoleId.IsNull ||
                    Drawing.LinePoles(db, tr, (Polyline)tr.GetObject(route.Id, OpenMode.ForRead), s).FindIndex(x => x.Item1.Id == pole!.Id) <= 0))
            {
                continue;
            }
            // The cable's VliCircuit is used when the route has more than one circuit and one with
            // that number exists; otherwise circuit 1. Circuits 1 and 2 with VliCircuit 2 give 2,
            // while a single-circuit route always gives 1.
            var number = route.Circuits.Count > 1 && route.Circuits.Any(ci => ci.Number == c.VliCircuit) ? c.VliCircuit : 1;
            // Name priority: the cable's own name, then the feeder name stored for that circuit on
            // the route, then the circuit's line name.
            var name = c.Name.Length > 0
                ? c.Name
                : (ReadFeeder(tr, route.Id, number).Name is { Length: > 0 } named ? named : route.Line(number).LineName);
            // Ключ — по объекту КЛ
            res.Add(new TpLine { Tp = tp, Name = name, RouteId = route.Id, Circuit = number, Cable = c, CablePole = pole,
                Key = CableKeyPrefix + CableLayout.HandleOf(c.Id) });
        }
        return res;
    }

    /// <summary>Линия питателя для цепи линии 0,4 кВ; для первой цепи без своей записи — выносная КЛ.</summary>
    public static TpLine? FeederLineOf(Database db, Transaction tr, ObjectId routeId, int circuit, ProjectSettings s)
    {
        // Null when no substation feeds the route.
        var tpId = Drawing.FeedingTp(db, tr, routeId, s, 0);
        if (tpId.IsNull)
        {
            return null;
        }
        var lines = FeederLines(db, tr, tpId, s).Where(l => l.RouteId == routeId).ToList();
        // An exact circuit match wins. Only circuit 1 falls back to the first cable row for the
        // route, so a missing circuit 2 returns null.
        var line = lines.FirstOrDefault(l => l.Circuit == circuit);
        if (line == null)
        {
            if (circuit > 1)
            {
                return null;
            }
            line = lines.FirstOrDefault(l => l.IsCable);
        }
        return line;
    }

    /// <summary>Линии 0,4 кВ, питаемые от КТП напрямую и через выносные КЛ</summary>
    public static List<RouteInfo> FedRoutes(Database db, Transaction tr, ObjectId tpId, ProjectSettings s)
    {
        // Distinct ids because several circuits or cables can share one route. Routes that no
        // longer read are dropped before sorting.
        return FeederLines(db, tr, tpId, s).Select(l => l.RouteId).Distinct().ToList()
            .Select(id => Drawing.ReadRoute(tr, id, s)).Where(r => r != null)
            .OrderBy(r => r!.LineName, NaturalComparer.Instance).ToList()!;
    }

    /// <summary>КТП, питающая линию: напрямую или через выносную КЛ</summary>
    public static TpRecord? FeederTp(Database db, Transaction tr, RouteInfo route, ProjectSettings s)
    {
        // A direct source comes first. Read returns null for a null or non-substation id, so no
        // separate check is needed.
        var tp = Read(tr, route.SourceId);
        if (tp != null)
        {
            return tp;
        }
        // Routes with a start pole, and service branches, are not looked up through cables.
        if (!route.StartPoleId.IsNull || route.ServiceBranch)
        {
            return null;
        }
        // Takes the first cable feed whose third item reads as a substation.
        return CableLayout.CableFeeds(db, tr, route.Id).Select(f => Read(tr, f.Item3)).FirstOrDefault(t => t != null);
    }

    /// <summary>Выносная КЛ от КТП для каждой цепи линии 0,4 кВ</summary>
    public static Dictionary<int, KlLineRecord> ExitCables(Database db, Transaction tr, RouteInfo route)
    {
        // Maps circuit number to exit cable using the same circuit rule as CableLines. The first
        // cable found for a circuit wins, and feeds from non-substation ends are skipped.
        var res = new Dictionary<int, KlLineRecord>();
        foreach (var (line, _, tpId) in CableLayout.CableFeeds(db, tr, route.Id))
        {
            if (Read(tr, tpId) == null)
            {
                continue;
            }
            var number = route.Circuits.Count > 1 && route.Circuits.Any(c => c.Number == line.VliCircuit) ? line.VliCircuit : 1;
            if (!res.ContainsKey(number))
            {
                res[number] = line;
            }
        }
        return res;
    }

    /// <summary>Питается ли линия: от КТП или через выносную КЛ</summary>
    public static bool IsFed(Database db, Transaction tr, RouteInfo route, ProjectSettings s)
    {
        // A direct source suffices and short-circuits the cable check. Otherwise only routes
        // without a start pole are checked for an overhead cable feed.
        return !route.SourceId.IsNull || (route.StartPoleId.IsNull && CableLayout.FedOverhead(db, tr, route.Id, s));
    }

    /// <summary>Параметры питателя: для выносной КЛ — из записи КЛ, для линии 0,4 кВ — из записи линии.</summary>
    public static FeederData ReadFeeder(Transaction tr, TpLine line)
    {
        // Plain lines read their settings from the route record. Cables use their own feeder data,
        // with the row's name and a bus forced to 1 unless it is 2.
        if (line.Cable == null)
        {
            return ReadFeeder(tr, line.RouteId, line.Circuit);
        }
        var f = line.Cable.Feeder.Clone();
        f.Name = line.Name;
        f.Bus = line.Cable.Bus == 2 ? 2 : 1;
        return f;
    }

    /// <summary>
    /// Plain lines write to the route record. Cables store the apparatus fields in their own feeder
    /// data and carry a non-empty designation to the cable, the fed route's circuit and this row.
    /// </summary>
    public static void WriteFeeder(Transaction tr, TpLine line, FeederData f)
    {
        if (line.Cable == null)
        {
            WriteFeeder(tr, line.RouteId, f, line.Circuit);
            return;
        }
        // Для выносной КЛ параметры аппарата пишутся в запись самой КЛ
        var feeder = line.Cable.Feeder.Clone();
        // The feeder name on the cable is blanked, because the designation is kept in
        // line.Cable.Name instead.
        feeder.Name = Drawing.Unset;
        feeder.ApparatusType = f.ApparatusType;
        feeder.CatalogKey = f.CatalogKey;
        feeder.Curve = f.Curve;
        feeder.NominalA = f.NominalA;
        feeder.TripA = f.TripA;
        feeder.InstantaneousA = f.InstantaneousA;
        feeder.UnzA = f.UnzA;
        feeder.Fuse = f.Fuse;
        line.Cable.Feeder = feeder;
        line.Cable.Bus = f.Bus == 2 ? 2 : 1;
        if (f.Name.Length > 0)
        {
            line.Cable.Name = f.Name; // обозначение кабельной линии задают в окне питателя
        }
        CableLayout.WriteLine(tr, line.Cable);
        // Обозначение переносится и в запись питаемой линии
        var route = ReadFeeder(tr, line.RouteId, line.Circuit);
        // The full route record is read and written back, so its other feeder settings stay. The
        // write is skipped when the name already matches.
        if (f.Name.Length > 0 && route.Name != f.Name)
        {
            route.Name = f.Name;
            WriteFeeder(tr, line.RouteId, route, line.Circuit);
        }
        // Keeps the in-memory row in step, so lists built from it show the new name without
        // re-reading.
        line.Name = f.Name.Length > 0 ? f.Name : line.Name;
    }

    /// <summary>Занятые имена: линии КТП и все КЛ от неё</summary>
    public static HashSet<string> TakenNames(Database db, Transaction tr, ObjectId tpId, ProjectSettings s)
    {
        // Feeder names plus names of every cable starting at the substation, with empty names
        // dropped. The set removes names that appear in both sources.
        return new HashSet<string>(FeederLines(db, tr, tpId, s).Select(l => l.Name)
            .Concat(CableLayout.AllLines(db, tr).Where(c => c.StartId == tpId).Select(l => l.Name)).Where(n => n.Length > 0));
    }

    /// <summary>
    /// Takes the first of a one-item request, so the list always has index 0.
    /// </summary>
    internal static string FirstFreeLineName(Database db, Transaction tr, ObjectId tpId, ProjectSettings s) =>
        FreeLineNames(db, tr, tpId, s, 1)[0];

    public static List<string> FreeLineNames(Database db, Transaction tr, ObjectId tpId, ProjectSettings s, int count)
    {
        var taken = TakenNames(db, tr, tpId, s);
        var res = new List<string>();
        // Counts up from 1, skipping names in use. With prefix1 and prefix3 taken, a request for
        // two gives prefix2 and prefix4.
        for (var n = 1; res.Count < count; n++)
        {
            if (!taken.Contains(Drawing.LineNamePrefix + n))
            {
                res.Add(Drawing.LineNamePrefix + n);
            }
        }
        return res;
    }

    /// <summary>Следующее свободное обозначение КТП по проекту</summary>
    public static string NextTpName(Database db, Transaction tr)
    {
        // Finds the smallest free number across the project, filling gaps: with 1, 2 and 4 taken
        // it returns 3.
        var taken = new HashSet<string>(All(db, tr).Select(t => t.Name));
        var n = 1;
        while (taken.Contains(TpPrefix + n))
        {
            n++;
        }
        return TpPrefix + n;
    }

    /// <summary>Текст о КТП и расстоянии от неё до точки; при превышении предела из справочника — с пометкой.</summary>
    private static string Begin(TpRecord tp, Point3d end, ProjectSettings s)
    {
        // Plan distance with Z ignored, converted to metres.
        var dist =
            new Point3d(tp.Position.X, tp.Position.Y, 0).DistanceTo(new Point3d(end.X, end.Y, 0)) * (s.MetersPerUnit ?? 1);

        var span = App.Reference.KtpOutlet;
        var tail = $"от {tp.Name} ({App.Num(dist, MetersFormat)} м)";
        // A warning is added when the distance exceeds the limit by more than 0.005 m. With a 25 m
        // limit, 25.004 is not flagged and 25.01 is.
        return span == null || !(dist > span.MaxDistanceKtpToSupportM + 0.005) ? tail :
            tail + $" — более {App.Num(span.MaxDistanceKtpToSupportM, NumberFormat)} м по {span.Source}";
    }

    /// <summary>Создать линию 0,4 кВ: первая вершина — КТП, остальные — указанные точки.</summary>
    public static ObjectId CreateLine(Database db, Transaction tr, TpRecord tp, IReadOnlyList<Point3d> points, ProjectSettings s,
        out string message, IReadOnlyList<(string Name, int Section)>? lines = null)
    {
        // Fewer than two points throws before anything is drawn. Passing lines switches to the
        // multi-circuit path.
        if (points.Count < 2)
        {
            throw new InvalidOperationException("Линия строится минимум из двух точек.");
        }
        if (lines != null)
        {
            return CreateTransformerLine(db, tr, tp, points, s, lines, out message);
        }
        // The substation position becomes vertex 0 and the given points follow, so the polyline
        // has points.Count + 1 vertices.
        var poly = new Polyline();
        poly.AddVertexAt(0, new Point2d(tp.Position.X, tp.Position.Y), 0, 0, 0);
        for (var i = 0; i < points.Count; i++)
        {
            poly.AddVertexAt(i + 1, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
        }
        poly.LayerId = Drawing.EnsureLayer(db, tr, Drawing.LayerRoute, 1);
        var br = (BlockReference)tr.GetObject(tp.Id, OpenMode.ForRead);
        // The route is appended to the same space that owns the substation reference.
        var pid = ((BlockTableRecord)tr.GetObject(br.OwnerId, OpenMode.ForWrite)).AppendEntity(poly);
        tr.AddNewlyCreatedDBObject(poly, true);
        Drawing.MarkRoute(tr, poly, s.Section!.Value, s.Lighting, tp.Id, 4);
        var name = FirstFreeLineName(db, tr, tp.Id, s);
        Drawing.UpdateRouteData(tr, poly, data =>
        {
            data[Drawing.KName] = name;
        });
        Drawing.ApplyWidths(db, tr, pid, s);

        var note = Drawing.MinSectionNote(s.Section!.Value, s);
        // The distance in the message is measured from the substation to the first given point,
        // the first pole.
        message = $"ВЛ 0,4 кВ «{name}» от {tp.Name}: {s.Section}" +
                  (s.Lighting ? s.LightWireText + " (весь участок)" : Drawing.Unset) + ", длина " +
                  App.Num(poly.Length * (s.MetersPerUnit ?? 1), MetersFormat) + " м, ответвление от опоры " + Begin(tp, points[0], s) +
                  (note.Length > 0 ? Drawing.Sep + note : Drawing.Unset);
        return pid;
    }

    /// <summary>ВЛ 0,4 кВ из одной–трёх цепей: первая вершина — КТП, остальные — опоры.</summary>
    private static ObjectId CreateTransformerLine(Database db, Transaction tr, TpRecord tp, IReadOnlyList<Point3d> points,
        ProjectSettings s, IReadOnlyList<(string Name, int Section)> lines,
        out string message)
    {
        // Between one and three circuits. Validation runs before any geometry is made, so a
        // failure adds nothing.
        if (lines.Count == 0 || lines.Count > 3)
        {
            throw new InvalidOperationException("ВЛ 0,4 кВ — от одной до трёх цепей.");
        }
        // Each name is added to the taken set as it is checked, so duplicates within the request
        // fail too: two circuits both named "X" throw on the second.
        var taken = TakenNames(db, tr, tp.Id, s);
        foreach (var (name, section) in lines)
        {
            if (name.Trim().Length == 0)
            {
                throw new InvalidOperationException("У каждой цепи — обозначение («Л1» или «Л1/2»).");
            }
            if (!taken.Add(name.Trim()))
            {
                throw new InvalidOperationException($"Обозначение «{name.Trim()}» уже занято у {tp.Name}.");
            }
            if (section <= 0)
            {
                throw new InvalidOperationException($"У цепи «{name.Trim()}» не выбрано сечение.");
            }
        }

        var poly = new Polyline();
        poly.AddVertexAt(0, new Point2d(tp.Position.X, tp.Position.Y), 0, 0, 0);
        for (var i = 0; i < points.Count; i++)
        {
            poly.AddVertexAt(i + 1, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
        }
        poly.LayerId = Drawing.EnsureLayer(db, tr, Drawing.LayerRoute, 1);
        var br = (BlockReference)tr.GetObject(tp.Id, OpenMode.ForRead);
        var pid = ((BlockTableRecord)tr.GetObject(br.OwnerId, OpenMode.ForWrite)).AppendEntity(poly);
        tr.AddNewlyCreatedDBObject(poly, true);
        // The first circuit's section is used as the route's main section.
        Drawing.MarkRoute(tr, poly, lines[0].Section, s.Lighting, tp.Id, 4);

        // Освещение — по второй цепи, если она меньшего сечения и в справочнике есть правило
        var lightWith = s.Lighting &&
                        lines.Count == 2 &&
                        lines[1].Section < lines[0].Section &&
                        App.Reference.LightingWireRule != null
            ? 2
            : 1;
        Drawing.UpdateRouteData(tr, poly, data =>
        {
            // Circuits are numbered 1, 2, 3 in the given order. The lighting key is stored only
            // when lighting rides on a circuit other than 1.
            RouteCircuits.Write(data,
                lines.Select((l, i) => new RouteCircuit
                {
                    Number = i + 1, LineName = l.Name.Trim(), Section = l.Section
                }).ToList());
            if (lightWith > 1)
            {
                data[Drawing.KLightCircuit] = lightWith.ToString(CultureInfo.InvariantCulture);
            }
        });
        Drawing.ApplyWidths(db, tr, pid, s);

        // The route is read back after its data is written, so the message and warnings reflect
        // what was stored.
        var route = Drawing.ReadRoute(tr, pid, s)!;
        var notes = new List<string>();
        var note = Drawing.MinSectionNote(lines[0].Section, s);
        if (note is { Length: > 0 })
        {
            notes.Add(note);
        }
        notes.AddRange(Commands.BuildRouteWarnings(route, s));
        var m = App.Num(poly.Length * (s.MetersPerUnit ?? 1), MetersFormat);
        if (lines.Count == 1)
        {
            message = $"ВЛ 0,4 кВ «{route.LineName}» от {tp.Name}: {route.Section}" +
                      (s.Lighting ? s.LightWireText + " (весь участок)" : Drawing.Unset) + ", длина " + m +
                      " м, ответвление от опоры " + Begin(tp, points[0], s);
        }
        else
        {
            // A null span limit switches the text to the span tables with a manual calculation.
            var maxSpan = Drawing.MaxSpanFor(route, s);
            var sections = CircuitRules.SectionsText(Drawing.CircuitSections(route, route.Section));
            message = $"ВЛ 0,4 кВ «{route.LineNames}» от {tp.Name}, длина {m} м, цепи " +
                      string.Join(Drawing.Sep, route.Lines.Select(l =>
                          $"«{l.LineName}» {Drawing.CircuitWireText(route, l.Number, l.Section, s)}" +
                          (route.Lighting && route.LightingCircuit == l.Number ? " (весь участок)" : Drawing.Unset))) +
                      Drawing.Sep +
                      (maxSpan == null
                          ? $"по пролётам опоры {sections} — {Drawing.SpanTablesText(route)}, расчёт ручной"
                          : $"по пролётам опоры {sections} (до {App.Num(maxSpan.SpanM, NumberFormat)} м по {maxSpan.Source})") +
                      "; подвесы на опоре: " + CircuitTexts.PolesText(lines.Count) + ". " + Begin(tp, points[0], s);
            // The note for three circuits comes from the reference data, when present.
            if (lines.Count >= 3 && App.Reference.CircuitNotes.TryGetValue(3, out var third))
            {
                notes.Add(third.Item1 + Drawing.OrSep + third.Item2 + ")");
            }
            if (lightWith > 1 && App.Reference.LightingWireRule is { } rule)
            {
                notes.Add($"светопровод — по цепи «{route.Line(lightWith).LineName}», " +
                          $"меньшей по сечению (согласование {rule.Item1}{Drawing.OrSep}{rule.Item2})");
            }
        }
        // Notes are appended after the main text, separated by Drawing.Sep.
        if (notes.Count > 0)
        {
            message += Drawing.Sep + string.Join(Drawing.Sep, notes);
        }
        return pid;
    }

    /// <summary>
    /// Connects a route to a substation. It refuses unreadable, already connected, start-pole and
    /// arc routes, orients the route so its start faces the substation, makes the substation its
    /// first vertex and relinks the stored record.
    /// </summary>
    public static void Connect(Database db, Transaction tr, ObjectId routeId, TpRecord tp, ProjectSettings s, out string message)
    {
        var route = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        var line = Drawing.ReadRoute(tr, routeId, s) ?? throw new InvalidOperationException("Объект не является линией 0,4 кВ.");
        if (!line.SourceId.IsNull)
        {
            throw new InvalidOperationException($"Линия уже подключена к {Read(tr, line.SourceId)?.Name}.");
        }
        if (!line.StartPoleId.IsNull)
        {
            throw new InvalidOperationException("Линия с подключенной дополнительной опорой не подключается к КТП. Первую" +
                                                " опору постройте отдельной линией от КТП, после чего удалите" +
                                                " дополнительную опору и подключите линию.");
        }
        if (route.HasBulges)
        {
            throw new InvalidOperationException("Линия с дугами не подключается к КТП — перестройте её прямыми отрезками.");
        }

        var tpPoint = new Point3d(tp.Position.X, tp.Position.Y, route.Elevation);
        // If the last vertex is nearer the substation than the first, the route is reversed. For
        // example, a first vertex 40 units away and a last one 5 away triggers the reversal.
        if (route.GetPoint3dAt(route.NumberOfVertices - 1).DistanceTo(tpPoint) < route.GetPoint3dAt(0).DistanceTo(tpPoint))
        {
            if (Drawing.LinePoles(db, tr, route, s).Any(p => p.Item1.SectionAfter != null))
            {
                throw new InvalidOperationException("Разворот линии с секционированием не выполняется" +
                                                    " — постройте линию заново от КТП.");
            }
            route.ReverseCurve(); // первой вершиной должна быть опора у КТП
        }
        var o = route.GetPoint3dAt(0);
        // A first vertex within 1 m of the substation is moved onto it, and the distance for the
        // message is then taken from vertex 1. Otherwise a new vertex is inserted. With only two
        // vertices insertion is always used, so both original points remain.
        if (route.NumberOfVertices > 2 && o.DistanceTo(tpPoint) <= s.ToUnits(1))
        {
            route.SetPointAt(0, new Point2d(tp.Position.X, tp.Position.Y));
            o = route.GetPoint3dAt(1);
        }
        else
        {
            route.AddVertexAt(0, new Point2d(tp.Position.X, tp.Position.Y), 0, 0, 0);
        }

        var data = NzStore.Read(tr, route);
        data.Remove(Drawing.KDeny);
        // Kind is removed before the write, and the record is stored again as a line below.
        data.Remove(Kind);
        var taken = TakenNames(db, tr, tp.Id, s);
        var name = data.GetValueOrDefault(Drawing.KName);
        // A stored name already used by another feeder of this substation is replaced with the
        // first free one.
        data[Drawing.KName] = name is { Length: > 0 } && !taken.Contains(name) ? name : FirstFreeLineName(db, tr, tp.Id, s);
        data[Drawing.KPts] = Drawing.VertsText(route);
        // The last argument links the route to the substation. Disconnect reads it back with
        // ReadLink and clears it with ObjectId.Null.
        NzStore.Write(tr, route, Drawing.KindLine, data, tp.Id);
        Drawing.ApplyWidths(db, tr, routeId, s);
        message = $"Линия «{tp.Name} — {data[Drawing.KName]}» подключена. " + Begin(tp, o, s);
    }

    /// <summary>Отключить линию от КТП; без <paramref name="keepData"/> данные питателя снимаются.</summary>
    public static string Disconnect(Database db, Transaction tr, ObjectId routeId, ProjectSettings s, bool keepData)
    {
        // Refuses unreadable, unlinked and start-pole routes. It then drops the substation vertex,
        // clears the link and optionally strips feeder data.
        var route = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        var line = Drawing.ReadRoute(tr, routeId, s) ?? throw new InvalidOperationException("Объект не является линией 0,4 кВ.");
        var source = NzStore.ReadLink(tr, route);
        if (source.IsNull)
        {
            throw new InvalidOperationException("Линия и так не подключена.");
        }
        if (!line.StartPoleId.IsNull)
        {
            throw new InvalidOperationException("Отключение доступно только у линии без дополнительной опоры. Сначала удалите дополнительную опору.");
        }

        // Captured before editing, for the return value.
        var name = line.LineNames;
        if (route.NumberOfVertices > 2)
        {
            // Removes the substation vertex while keeping at least two vertices.
            route.RemoveVertexAt(0);
        }
        // Also drops leading points within 0.001 m of the next. For example, tp, A, A′, B with A′
        // next to A becomes A′, B.
        while (route.NumberOfVertices > 2 && route.GetPoint2dAt(0).GetDistanceTo(route.GetPoint2dAt(1)) <= s.ToUnits(0.001))
        {
            route.RemoveVertexAt(0);
        }
        var data = NzStore.Read(tr, route);
        data.Remove(Drawing.KDeny);
        data.Remove(Kind);
        // keepData — все параметры остаются; иначе имя и данные питателя снимаются
        if (!keepData)
        {
            foreach (var key in data.Keys.ToList())
            {
                // The plain name key is removed. For the other feeder keys, both the plain key and
                // any key ending in CircuitSep plus that key are removed; per-circuit name keys
                // are not matched by this test.
                if (key == Drawing.KName || FeederKeys.Skip(1).Any(k => key == k || key.EndsWith(Drawing.CircuitSep + k, StringComparison.Ordinal)))
                {
                    data.Remove(key);
                }
            }
        }
        data[Drawing.KPts] = Drawing.VertsText(route);
        NzStore.Write(tr, route, Drawing.KindLine, data, ObjectId.Null);
        // After unlinking, struts at the ends and line widths are refreshed for the new vertex
        // layout.
        Drawing.SeriesStrutsAtEnds(db, tr, routeId, s);
        Drawing.ApplyWidths(db, tr, routeId, s);
        return name;
    }

    /// <summary>Линии 0,4 кВ, ссылающиеся на удалённую КТП этого чертежа</summary>
    public static List<ObjectId> OrphanRoutes(Database db, Transaction tr)
    {
        var orphans = new List<ObjectId>();
        foreach (var id in Drawing.AllRoutes(db, tr))
        {
            var source = NzStore.ReadLink(tr, tr.GetObject(id, OpenMode.ForRead));
            // Reported when the link is set, its target is erased but valid and in this drawing,
            // and the erased object, opened with erased allowed, still carries the substation
            // marker. Links to other drawings are skipped.
            if (!source.IsNull && source.IsErased && source.IsValid && source.Database == db &&
                tr.GetObject(source, OpenMode.ForRead, true) is BlockReference br && NzStore.Kind(tr, br) == KindValue)
            {
                orphans.Add(id);
            }
        }
        return orphans;
    }

    // ---- Данные питателя ----

    private static readonly string[] FeederKeys =
        [Drawing.KName, FApparatus, FNominal, FTrip, FUnz, FInst, FCurve, FCatalog, FFuse, FBus];

    /// <summary>
    /// Keys come from RouteCircuits.Key for the circuit. A route without data yields all defaults,
    /// numbers are kept only if positive, and Bus is 2 only when Bus2U is stored.
    /// </summary>
    public static FeederData ReadFeeder(Transaction tr, ObjectId routeId, int circuit = 1)
    {
        var data = NzStore.Read(tr, tr.GetObject(routeId, OpenMode.ForRead)) ?? new Dictionary<string, string>();
        string Key(string suffix) => RouteCircuits.Key(circuit, suffix);
        double? D(string suffix) => double.TryParse(data.GetValueOrDefault(Key(suffix)), NumberStyles.Float,
            CultureInfo.InvariantCulture, out var v) && v > 0 ? v : null;

        return new FeederData
        {
            Name = data.GetValueOrDefault(Key(Drawing.KName)) ?? Drawing.Unset,
            ApparatusType = data.GetValueOrDefault(Key(FApparatus)) ?? Drawing.Unset,
            NominalA = D(FNominal), TripA = D(FTrip), UnzA = D(FUnz),
            Curve = data.GetValueOrDefault(Key(FCurve)) ?? Drawing.Unset,
            InstantaneousA = D(FInst),
            CatalogKey = data.GetValueOrDefault(Key(FCatalog)) ?? Drawing.Unset,
            Fuse = data.GetValueOrDefault(Key(FFuse)) == Drawing.DataYes,
            Bus = data.GetValueOrDefault(Key(FBus)) == Drawing.Bus2U ? 2 : 1
        };
    }

    /// <summary>
    /// Reads a circuit by its route and number.
    /// </summary>
    public static FeederData ReadFeeder(Transaction tr, RouteLine line) => ReadFeeder(tr, line.RouteId, line.Number);

    /// <summary>Линии КТП, подключенные ко второй шине</summary>
    public static List<string> SecondBusLines(Database db, Transaction tr, ObjectId tpId, ProjectSettings s)
    {
        // Cables from this substation on bus 2 are always listed; route feeders are checked only
        // when s.IsComplete. Names are not added twice.
        var names = new List<string>();
        foreach (var c in CableLayout.AllLines(db, tr).Where(c => c.StartId == tpId && c.Bus == 2))
        {
            names.Add(c.Name);
        }
        if (s.IsComplete)
        {
            foreach (var l in FeederLines(db, tr, tpId, s))
            {
                // Cable rows are skipped, since their bus was already taken from the cable list
                // above.
                if (!l.IsCable && ReadFeeder(tr, l.RouteId, l.Circuit).Bus == 2 && !names.Contains(l.Name))
                {
                    names.Add(l.Name);
                }
            }
        }
        return names;
    }

    /// <summary>Перевести все линии КТП на первую шину; возвращает имена переведённых.</summary>
    public static List<string> ToOneSection(Database db, Transaction tr, ObjectId tpId, ProjectSettings s)
    {
        // Mirrors SecondBusLines but writes the change. Each cable or circuit found on bus 2 is
        // set to 1, and its name is collected once.
        var names = new List<string>();
        foreach (var c in CableLayout.AllLines(db, tr).Where(c => c.StartId == tpId && c.Bus == 2))
        {
            c.Bus = 1;
            CableLayout.WriteLine(tr, c);
            names.Add(c.Name);
        }
        if (s.IsComplete)
        {
            foreach (var l in FeederLines(db, tr, tpId, s))
            {
                if (l.IsCable)
                {
                    continue;
                }
                var f = ReadFeeder(tr, l.RouteId, l.Circuit);
                if (f.Bus == 2)
                {
                    f.Bus = 1;
                    WriteFeeder(tr, l.RouteId, f, l.Circuit);
                    if (!names.Contains(l.Name))
                    {
                        names.Add(l.Name);
                    }
                }
            }
        }
        return names;
    }

    /// <summary>
    /// Name and apparatus type are always written. A null number, empty curve or catalog key, false
    /// fuse or any bus other than 2 removes the key, so ReadFeeder's defaults return for it.
    /// </summary>
    public static void WriteFeeder(Transaction tr, ObjectId routeId, FeederData f, int circuit = 1)
    {
        var route = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        Drawing.UpdateRouteData(tr, route, data =>
        {
            string K(string s) => RouteCircuits.Key(circuit, s);
            void D(string s, double? v)
            {
                if (v == null)
                {
                    data.Remove(K(s));
                }
                else
                {
                    // Written in the invariant culture, so 16.5 is stored as "16.5" and parses
                    // back with ReadFeeder. A zero or negative value is stored but reads back as
                    // null.
                    data[K(s)] = v.Value.ToString(CultureInfo.InvariantCulture);
                }
            }

            data[K(Drawing.KName)] = f.Name;
            data[K(FApparatus)] = f.ApparatusType;
            D(FNominal, f.NominalA);
            D(FTrip, f.TripA);
            D(FUnz, f.UnzA);
            D(FInst, f.InstantaneousA);

            if (f.Curve.Length > 0)
            {
                data[K(FCurve)] = f.Curve;
            }
            else
            {
                data.Remove(K(FCurve));
            }

            if (f.CatalogKey.Length > 0)
            {
                data[K(FCatalog)] = f.CatalogKey;
            }
            else
            {
                data.Remove(K(FCatalog));
            }

            if (f.Fuse)
            {
                data[K(FFuse)] = Drawing.DataYes;
            }
            else
            {
                data.Remove(K(FFuse));
            }

            if (f.Bus == 2)
            {
                data[K(FBus)] = Drawing.Bus2U;
            }
            else
            {
                data.Remove(K(FBus));
            }
        });
    }
}
