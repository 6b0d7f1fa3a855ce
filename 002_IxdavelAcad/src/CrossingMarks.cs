/*
 * Keeps the marks for crossings between cable lines and obstacles in an AutoCAD drawing, and
 * builds the works and quantities tables from them. Each crossing is a model-space block
 * reference. It is either a leader drawn by Labels or a fallback circle block with a number
 * attribute, and it carries key/value data kept through NzStore. Read turns that data into a
 * CrossingRecord, and Write stores it back and refreshes the visible text. Insert creates the
 * entity and then calls Write. Renumber, NextNumber, LinesAt and ApplyPipe work on the set
 * returned by All and on CableLayout lines, and ApplyPipe adds or removes pipe laying marks tagged
 * per crossing. Works, CombinedWorks and Table build DocTable documents from CableLayout.Plan, and
 * every method runs inside the caller's open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ixdavel.Acad;

using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using Ixdavel.Core.Kl;

/// Пересечения кабельных линий с препятствиями.
public static class CrossingMarks
{
    /// <summary>
    /// Name of the fallback circle block definition, which EnsureDefinition creates on first use.
    /// </summary>
    public const string BlockName = "NZ_KL_X";
    /// <summary>
    /// Layer that Insert puts new crossing marks on, for both the leader and the circle.
    /// </summary>
    public const string Layer = "NZ_КЛ_ПЕРЕСЕЧЕНИЯ";
    /// <summary>
    /// Tag of the attribute that holds the crossing number. It is used as both tag and prompt, and
    /// Write overwrites its text.
    /// </summary>
    public const string AttNumber = "NZ_KL_X_N";

    /// <summary>
    /// Invariant culture for every number written to or parsed from the stored data, so that
    /// decimals read back the same under any user locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Tag for laying marks that belong to one crossing: the app name plus the crossing's handle.
    /// ApplyPipe uses it to find, replace or remove only that crossing's pipe marks.
    /// </summary>
    public static string MarkTag(ObjectId crossing) => NzXData.AppName + CableLayout.HandleOf(crossing);

    /// <summary>
    /// Returns the circle block definition, creating it if it is missing. The definition holds a
    /// circle of radius 1 and a middle-centred attribute of height 1, both at the origin, so
    /// scaling a reference by the radius sizes the whole mark. Creating it needs write access to
    /// the block table, which this method upgrades itself.
    /// </summary>
    private static ObjectId EnsureDefinition(Database db, Transaction tr)
    {
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        // An existing definition with this name is returned as is, and its contents are not
        // checked.
        if (bt.Has(BlockName)) return bt[BlockName];
        bt.UpgradeOpen();
        var btr = new BlockTableRecord { Name = BlockName, Origin = Point3d.Origin };
        var id = bt.Add(btr);
        // The new record is registered with the transaction before entities are appended, so that
        // the record and its contents are committed or rolled back together.
        tr.AddNewlyCreatedDBObject(btr, true);
        Add(new Circle(Point3d.Origin, Vector3d.ZAxis, 1.0));
        Add(new AttributeDefinition
        {
            Tag = AttNumber, Prompt = AttNumber,
            Position = Point3d.Origin, Height = 1.0,
            Justify = AttachmentPoint.MiddleCenter, AlignmentPoint = Point3d.Origin,
        });
        return id;

        void Add(Entity e)
        {
            // Entities on layer 0 inside a block take the layer of the inserted reference, so the
            // mark shows on the crossing layer.
            e.Layer = "0";
            btr.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
        }
    }

    /// Радиус кружка: 0.9 высоты текста.
    public static double Radius(ProjectSettings s) => 0.9 * s.ToUnits(s.TextHeightM);

    /// <summary>
    /// Builds a CrossingRecord from a stored mark. It returns null for a null or erased id, for an
    /// entity that is not a block reference, and for a reference whose stored type is not a
    /// crossing. Missing or unparsable fields get defaults: Number 0, WidthM 0, Reserve -1, and
    /// empty strings for text.
    /// </summary>
    public static CrossingRecord Read(Transaction tr, ObjectId id)
    {
        if (id.IsNull || id.IsErased) return null;
        if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) return null;
        var data = NzStore.Read(tr, br);
        if (data == null || data.GetValueOrDefault(NzStore.Type) != NzKind.Crossing) return null;

        // The copied-entity map supplies the Copied flag and turns stored handles into object ids
        // for the Lines list below.
        var c = new CableLayout.CopiedEntityMap(tr, br, data);
        // The single & runs both TryParse calls, so lx and ly are always assigned. The mark counts
        // as a leader only when both parse. For example, LeaderX "12.5" with LeaderY missing gives
        // no leader, and Position falls back to the block's insertion point.
        var hasLeader = double.TryParse(data.GetValueOrDefault(NzKeys.LeaderX), NumberStyles.Float, Inv, out var lx)
                        & double.TryParse(data.GetValueOrDefault(NzKeys.LeaderY), NumberStyles.Float, Inv, out var ly);
        // NumberStyles.None accepts digits only, so "-3" or " 3" gives Number 0. Reserve allows a
        // leading sign, so the value -1 written by Write reads back as -1.
        var r = new CrossingRecord
        {
            Id = id,
            Copied = c.Copied,
            Leader = hasLeader,
            Position = hasLeader ? new Point3d(lx, ly, br.Position.Z) : br.Position,
            Number = int.TryParse(data.GetValueOrDefault(NzKeys.Number), NumberStyles.None, Inv, out var n) ? n : 0,
            Title = data.GetValueOrDefault(NzKeys.Title) ?? "",
            VariantKey = data.GetValueOrDefault(NzKeys.Variant) ?? "",
            WidthM = double.TryParse(data.GetValueOrDefault(NzKeys.WidthM), NumberStyles.Float, Inv, out var wm) ? wm : 0,
            Pipe = data.GetValueOrDefault(NzKeys.Pipe) == NzKeys.T,
            PipeKey = data.GetValueOrDefault(NzKeys.PipeKey) ?? "",
            Note = data.GetValueOrDefault(NzKeys.Note) ?? "",
            Reserve = int.TryParse(data.GetValueOrDefault(NzKeys.Reserve), NumberStyles.AllowLeadingSign, Inv, out var rs) ? rs : -1,
        };
        // Stored line handles are split on commas with empty entries dropped. Handles that resolve
        // to a null id are skipped and repeats are ignored, so "A1,,A1" gives a single id.
        foreach (var part in (data.GetValueOrDefault(NzKeys.Lines) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            // The handle is resolved through the copied-entity map rather than looked up directly.
            var lid = c.ResolveHandle(part);
            if (!lid.IsNull && !r.Lines.Contains(lid)) r.Lines.Add(lid);
        }
        return r;
    }

    /// <summary>
    /// Stores the record on its entity and refreshes what is drawn. All fields are written in
    /// invariant form, and the entity is opened for write, so r.Id must point to a live block
    /// reference. A leader gets only its texts updated. A circle is rescaled to the current radius
    /// and its number attribute is rewritten and re-centred.
    /// </summary>
    public static void Write(Database db, Transaction tr, CrossingRecord r, ProjectSettings s)
    {
        var br = (BlockReference)tr.GetObject(r.Id, OpenMode.ForWrite);
        // WidthM keeps up to three decimals, so 2.34567 is stored as "2.346". Lines are written as
        // handles, and null ids are skipped.
        var data = new Dictionary<string, string>
        {
            [NzKeys.Number] = r.Number.ToString(Inv),
            [NzKeys.Title] = r.Title,
            [NzKeys.Variant] = r.VariantKey,
            [NzKeys.WidthM] = r.WidthM.ToString("0.###", Inv),
            [NzKeys.Pipe] = r.Pipe ? NzKeys.T : NzKeys.F,
            [NzKeys.PipeKey] = r.PipeKey,
            [NzKeys.Reserve] = r.Reserve.ToString(Inv),
            [NzKeys.Note] = r.Note,
            [NzKeys.Lines] = string.Join(NzKeys.Sep, r.Lines.Where(id => !id.IsNull).Select(CableLayout.HandleOf)),
        };
        // Leader coordinates use the round-trip "R" format, and only leaders write them. A circle
        // has no LeaderX or LeaderY here, so Read takes its position from the block.
        if (r.Leader)
        {
            data[NzKeys.LeaderX] = r.Position.X.ToString("R", Inv);
            data[NzKeys.LeaderY] = r.Position.Y.ToString("R", Inv);
        }
        // The data, the crossing id and its line ids are passed on so that CableLayout can decide
        // which members are stored with the record.
        NzStore.Write(tr, br, NzKind.Crossing, data, CableLayout.StoreMembers(data, r.Id, r.Lines));
        // Once written, the record no longer counts as copied.
        r.Copied = false;
        // выноска: обновляются только её тексты
        if (r.Leader && Labels.IsLeader(tr, br))
        {
            // Only the leader's texts change, and its geometry stays. The early return skips the
            // circle scaling and attribute code, which applies only to the fallback block.
            var (number, lines) = LeaderTexts(tr, r, s);
            Labels.UpdateLeader(db, tr, br, r.Position, number, lines);
            return;
        }
        // кружок: масштаб блока равен радиусу
        var rad = Radius(s);
        // The scale is changed only when |X scale| differs from the radius by more than
        // 1e-9·max(1, radius), which avoids needless edits. Abs keeps a mirrored reference from
        // being counted as different. For example, a radius of 2.7 gives a tolerance of 2.7e-9.
        if (Math.Abs(Math.Abs(br.ScaleFactors.X) - rad) > 1e-9 * Math.Max(1, rad))
            br.ScaleFactors = new Scale3d(rad);
        // атрибут с номером выравниваем по центру кружка
        var ts = Labels.EnsureTextStyle(tr, db);
        foreach (ObjectId id in br.AttributeCollection)
        {
            // Only attribute references are edited, and anything else in the collection is
            // skipped.
            if (tr.GetObject(id, OpenMode.ForWrite) is not AttributeReference a) continue;
            a.TextString = r.Number.ToString(Inv);
            // The text height equals the circle radius, so the number fills about half the
            // circle's diameter.
            a.Height = rad;
            a.TextStyleId = ts;
            // The attribute follows the block rotation, so the number stays aligned with a rotated
            // mark.
            a.Rotation = br.Rotation;
            a.Justify = AttachmentPoint.MiddleCenter;
            // The definition's circle is centred on the block origin, so aligning to the block
            // position centres the number in the circle.
            a.AlignmentPoint = br.Position;
            // AdjustAlignment recomputes the text position from the alignment point. Any exception
            // is caught, so one attribute cannot stop the rest of the write.
            try { a.AdjustAlignment(db); } catch { }
        }
    }

    /// Номер в кружке и многострочный текст выноски по условиям пересечения.
    public static (string number, string lines) LeaderTexts(Transaction tr, CrossingRecord r, ProjectSettings s)
    {
        // With the number-only setting, the leader shows the prefix and number and has no second
        // text.
        if (s.CrossingNumberOnly) return (Msg.Get("P.8") + r.Number.ToString(Inv), "");
        // The title falls back first to the variant's table name and then to a message.
        var rf = CableLayout.Reference;
        var cat = rf.Crossings;
        var variant = cat?.Find(r.VariantKey);
        var number = Msg.Get("P.8") + r.Number.ToString(Inv) + " - " + (r.Title.Length > 0 ? r.Title : variant?.TableName ?? Msg.Get("P.23"));
        // The variant's document text is added with "(" removed and ")" turned into ", ", so "A
        // (B)" becomes "A B, ".
        var lines = new List<string>();
        if (variant != null && cat != null)
            lines.Add(cat.DocText(variant).Replace("(", "").Replace(")", ", "));
        // A pipe line is added only when the crossing has a pipe and its variant gives a positive
        // length.
        var m = PipeLengthM(r);
        if (m > 0)
        {
            // число кожухов — по числу кабелей всех линий пересечения
            var total = r.Lines.Sum(id => CableLayout.ReadLine(tr, id)?.Cables(CableLayout.Reference) ?? 1);
            // total adds up the cable count of every line of the crossing, counting 1 for a line
            // that cannot be read. Lines with 2 and 3 cables give 5, and the pipe text is then
            // prefixed with 5. The pipe name comes from the record, then from the reference's
            // default pipe, then from a message.
            var pipe = r.PipeKey.Length > 0 ? r.PipeKey : rf.Pipes?.Default(1, false)?.Key ?? Msg.Get("P.22");
            // The count prefix appears only when total is above 1. The length is formatted with
            // App.Num using a message-supplied format.
            lines.Add((total > 1 ? total.ToString(Inv) + Msg.Get("P.24") : "") + pipe + Msg.Get("P.25") + App.Num(m, Msg.Get("P.38")) + Msg.Get("P.39"));
        }
        // The lines are joined with the message separator into one multi-line string.
        return (number, string.Join(Msg.Get("P.20"), lines));
    }

    /// Обновить текст выноски, не трогая её форму.
    public static void RefreshLeader(Database db, Transaction tr, CrossingRecord r, ProjectSettings s)
    {
        // Rewrites only the leader texts and leaves the stored data alone. It returns quietly
        // unless the record is a leader and its entity is a block reference that Labels recognises
        // as a leader.
        if (!r.Leader || tr.GetObject(r.Id, OpenMode.ForRead) is not BlockReference br || !Labels.IsLeader(tr, br)) return;
        var (number, lines) = LeaderTexts(tr, r, s);
        Labels.UpdateLeader(db, tr, br, r.Position, number, lines);
    }

    /// <summary>
    /// Creates a mark at r.Position in model space and returns its id. When the Labels leader block
    /// is available it draws a leader; otherwise it inserts the circle block with attributes. Both
    /// paths set r.Id and then call Write, so the stored data and the number text are filled in one
    /// place.
    /// </summary>
    public static ObjectId Insert(Database db, Transaction tr, CrossingRecord r, ProjectSettings s)
    {
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        // выноска с многострочным текстом; кружок с атрибутом — запасной вариант
        if (Labels.BlockAvailable(db, tr))
        {
            var (number, lines) = LeaderTexts(tr, r, s);
            var leader = Labels.CreateLeader(db, tr, ms, r.Position, number, lines, s, false,
                Layer, 1, 3.5, Labels.LeaderBoxes(db, tr), false, null, null, Msg.Get("P.147"));
            // r.Id and r.Leader must be set before Write, because Write opens r.Id and branches on
            // Leader.
            r.Id = leader.ObjectId;
            r.Leader = true;
            Write(db, tr, r, s);
            return r.Id;
        }
        // Circle fallback, sized by Radius and rotated to the current view angle.
        var def = EnsureDefinition(db, tr);
        var br = new BlockReference(r.Position, def)
        {
            ScaleFactors = new Scale3d(Radius(s)),
            Rotation = AcadTools.DrawingMath.GetViewAngle(db),
            LayerId = Drawing.EnsureLayer(db, tr, Layer, 1),
        };
        var id = ms.AppendEntity(br);
        tr.AddNewlyCreatedDBObject(br, true);
        // Attribute references are created from the non-constant attribute definitions.
        // SetAttributeFromBlock places them using the reference's scale and rotation, and Write
        // then re-centres them.
        foreach (ObjectId aid in (BlockTableRecord)tr.GetObject(def, OpenMode.ForRead))
        {
            if (tr.GetObject(aid, OpenMode.ForRead) is not AttributeDefinition ad || ad.Constant) continue;
            var ar = new AttributeReference();
            ar.SetAttributeFromBlock(ad, br.BlockTransform);
            br.AttributeCollection.AppendAttribute(ar);
            tr.AddNewlyCreatedDBObject(ar, true);
        }
        // The id is set before Write, which opens it for write.
        r.Id = id;
        Write(db, tr, r, s);
        return id;
    }

    /// <summary>
    /// Collects every crossing in model space. Entities are filtered cheaply by the INSERT DXF
    /// class before opening, and Read drops inserts that are not crossings. The result is sorted by
    /// Number, so records that read as 0 come first.
    /// </summary>
    public static List<CrossingRecord> All(Database db, Transaction tr)
    {
        var res = new List<CrossingRecord>();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in ms)
            if (id.ObjectClass.DxfName == "INSERT")
            {
                var r = Read(tr, id);
                if (r != null) res.Add(r);
            }
        return res.OrderBy(x => x.Number).ToList();
    }

    /// Перенумерация 1..N вдоль кабельных линий: линии по началу и имени, пересечения по расстоянию от начала линии.
    public static int Renumber(Database db, Transaction tr, ProjectSettings s)
    {
        // Renumbers crossings 1..N along cable lines. Lines are ordered with those that have start
        // terminal text first, then by natural order of that text, then by name, so terminals
        // "T2", "T10" and a line with no terminal come in that order.
        var all = All(db, tr);
        if (all.Count == 0) return 0;
        var lines = CableLayout.AllLines(db, tr)
            .Select(l => new { l, term = l.StartId.IsNull ? "" : CableLayout.TerminalText(tr, l.StartId, "") })
            .OrderBy(x => x.term.Length == 0 ? 1 : 0).ThenBy(x => x.term, NaturalComparer.Instance).ThenBy(x => x.l.Name, NaturalComparer.Instance).ToList();
        var ordered = new List<CrossingRecord>();
        // taken makes a crossing that lies on several lines get its place from the first line in
        // the order above.
        var taken = new HashSet<ObjectId>();
        foreach (var line in lines)
        {
            // Line entities that are not polylines are skipped in the ordering.
            if (tr.GetObject(line.l.Id, OpenMode.ForRead) is not Polyline pl) continue;
            // Crossings on this line are ordered by their distance along the polyline from its
            // start.
            foreach (var x in all.Where(x => !taken.Contains(x.Id) && x.Lines.Contains(line.l.Id))
                         .OrderBy(x => CableLayout.DistAt(pl, new Point2d(x.Position.X, x.Position.Y))).ToList())
            {
                // Each crossing is marked as taken so that later lines do not place it again.
                taken.Add(x.Id);
                ordered.Add(x);
            }
        }
        // Crossings on none of the ordered lines go at the end, keeping their earlier number order
        // from All.
        ordered.AddRange(all.Where(x => !taken.Contains(x.Id)));
        var changed = 0;
        // Only records whose number changes are rewritten, and the count is returned. For numbers
        // 1, 3, 4 already in order, 3→2 and 4→3, so the result is 2.
        for (var i = 0; i < ordered.Count; i++)
            if (ordered[i].Number != i + 1)
            {
                ordered[i].Number = i + 1;
                Write(db, tr, ordered[i], s);
                // The leader text is refreshed after the number is stored.
                RefreshLeader(db, tr, ordered[i], s);
                changed++;
            }
        return changed;
    }

    /// Свободный номер пересечения (1..N, первый свободный).
    public static int NextNumber(Database db, Transaction tr)
    {
        // Returns the smallest positive number not in use: {1, 2, 4} gives 3, and no crossings
        // gives 1. Records that read as 0 do not block anything.
        var used = new HashSet<int>(All(db, tr).Select(x => x.Number));
        var n = 1;
        while (used.Contains(n)) n++;
        return n;
    }

    /// Линейные объекты кабельных линий, проходящие в точке (±10 см).
    public static List<ObjectId> LinesAt(Database db, Transaction tr, Point3d point, ProjectSettings s)
    {
        // Finds cable lines passing within 0.1 m of the point, converted to drawing units through
        // the project settings. Distance is measured in plan (XY) only.
        var tol = s.ToUnits(0.1);
        var res = new List<ObjectId>();
        foreach (var m in CableLayout.AllLines(db, tr))
        {
            // Each cable line entity is cast to Polyline.
            var pl = (Polyline)tr.GetObject(m.Id, OpenMode.ForRead);
            // The query point is moved to the polyline's elevation. With extend=false, the closest
            // point is taken on the polyline itself and not on its extension.
            var p = pl.GetClosestPointTo(new Point3d(point.X, point.Y, pl.Elevation), false);
            // Plan distance from the point to the nearest point of the polyline.
            if (Math.Sqrt((p.X - point.X) * (p.X - point.X) + (p.Y - point.Y) * (p.Y - point.Y)) <= tol) res.Add(m.Id);
        }
        return res;
    }

    // ---------- защитный кожух/труба ----------

    /// Длина защитного кожуха по варианту пересечения; 0 — без кожуха или вариант не найден.
    public static double PipeLengthM(CrossingRecord r) =>
        r.Pipe && CableLayout.Reference.Crossings?.Find(r.VariantKey) is { } v ? v.PipeLengthM(r.WidthM) : 0;

    /// <summary>
    /// True when the line has a laying mark of kind P.148 and the crossing's station falls inside
    /// that mark's span, with a 1e-6 tolerance. Min and max let a mark drawn against the line's
    /// direction still match. The first check avoids opening the polyline when there is no such
    /// mark.
    /// </summary>
    private static bool InClosedRun(Transaction tr, KlLineRecord l, CrossingRecord r)
    {
        if (!l.Laying.Any(m => m.Kind == Msg.Get("P.148"))
            || tr.GetObject(l.Id, OpenMode.ForRead) is not Polyline pl) return false;
        var d = CableLayout.DistAt(pl, new Point2d(r.Position.X, r.Position.Y));
        return l.Laying.Any(m => m.Kind == Msg.Get("P.148")
                              && d >= Math.Min(CableLayout.DistAt(pl, m.Start), CableLayout.DistAt(pl, m.End)) - 1e-6
                              && d <= Math.Max(CableLayout.DistAt(pl, m.Start), CableLayout.DistAt(pl, m.End)) + 1e-6);
    }

    /// <summary>
    /// True when the crossing lies inside such a mark on any of its readable lines.
    /// </summary>
    public static bool InClosed(Transaction tr, CrossingRecord r) =>
        r.Lines.Any(id => CableLayout.ReadLine(tr, id) is { } l && InClosedRun(tr, l, r));

    /// Метка кожуха-слияния, включающего это пересечение.
    public static bool IsMergedOf(LayingMark m, ObjectId crossing) =>
        m.Tag.StartsWith("KLM:", StringComparison.Ordinal)
        && KlPlanEdits.CrossingsOf(m.Tag).Contains(CableLayout.HandleOf(crossing));

    /// Проложить защитный кожух пересечения по его линиям.
    public static void ApplyPipe(Database db, Transaction tr, CrossingRecord r, ProjectSettings s,
        bool keepEnds = false, bool decided = false)
    {
        // Lays, updates or removes the crossing's own pipe mark on every cable line. PipeLengthM
        // is in metres and is divided by MetersPerUnit (default 1) to get drawing units: a 6 m
        // pipe at 0.001 m per unit gives 6000 units.
        var tag = MarkTag(r.Id);
        var k = s.MetersPerUnit ?? 1;
        var m = PipeLengthM(r) / k;
        // All lines are visited, not only the crossing's own, so a tagged mark left on a line the
        // crossing no longer lists is removed.
        foreach (var ls in CableLayout.AllLines(db, tr))
        {
            // own tells whether this line is one of the crossing's lines.
            var own = r.Lines.Contains(ls.Id);
            // Merged pipe marks on this line that include this crossing.
            var to = ls.Laying.Where(x => IsMergedOf(x, r.Id)).ToList();
            // A line holding a merged pipe for this crossing is never rebuilt here. At most the
            // reserve is copied, and only when decided is set and the crossing has a pipe.
            if (to.Count > 0)
            {
                // пересечение входит в кожух-слияние: переносим только резерв
                if (decided && r.Pipe && to.Any(x => x.Reserve != r.Reserve))
                {
                    // Every merged mark gets the crossing's reserve, and the line is stored once.
                    foreach (var x in to) x.Reserve = r.Reserve;
                    CableLayout.WriteLine(tr, ls);
                }
                continue;
            }
            // keepEnds keeps the ends of an existing pipe mark and updates only the pipe key and
            // reserve. This needs exactly one tagged mark; with none or several, control falls
            // through and the mark is rebuilt.
            if (keepEnds && own && m > 0 && !InClosedRun(tr, ls, r) && ls.Laying.Count(x => x.Tag == tag) == 1)
            {
                // The single mark carrying this crossing's tag.
                var p = ls.Laying.First(x => x.Tag == tag);
                // концы кожуха сохраняются, обновляются труба и резерв
                if (p.Pipe != r.PipeKey || p.Reserve != r.Reserve)
                {
                    // The line is written only when the pipe key or the reserve actually differs.
                    p.Pipe = r.PipeKey; p.Reserve = r.Reserve;
                    CableLayout.WriteLine(tr, ls);
                }
                continue;
            }
            // Old tagged marks are removed first, so a rebuild never leaves two. removed records
            // whether any were dropped.
            var removed = ls.Laying.RemoveAll(x => x.Tag == tag);
            // A new mark is laid only on the crossing's own lines, when the pipe has length, and
            // outside a P.148 run.
            if (own && m > 0 && !InClosedRun(tr, ls, r))
            {
                var pl = (Polyline)tr.GetObject(ls.Id, OpenMode.ForRead);
                var d = CableLayout.DistAt(pl, new Point2d(r.Position.X, r.Position.Y));
                var len = pl.Length;
                var edge = s.ToUnits(1);
                // edge is 1 m in drawing units. Near the start (d < edge) the pipe runs [0, m];
                // near the end it runs [len−m, len]; otherwise it is centred on d, clipped to the
                // line. For len 100 and m 6: d 50 gives 47..53, d 0.5 gives 0..6, d 99.6 gives
                // 94..100, and d 2 gives 0..5.
                var from = d < edge ? 0 : len - d < edge ? Math.Max(0, len - m) : Math.Max(0, d - m / 2);
                var end = d < edge ? Math.Min(len, m) : len - d < edge ? len : Math.Min(len, d + m / 2);
                // The station range is turned back into plan points on the polyline for the mark's
                // start and end.
                var p0 = pl.GetPointAtDist(from);
                var p1 = pl.GetPointAtDist(end);
                ls.Laying.Add(new LayingMark { Start = new Point2d(p0.X, p0.Y), End = new Point2d(p1.X, p1.Y),
                    Kind = LayingKinds.Pipe, Pipe = r.PipeKey, Tag = tag, Reserve = r.Reserve });
                // The line is stored after the mark is added.
                CableLayout.WriteLine(tr, ls);
            }
            else if (removed > 0)
                CableLayout.WriteLine(tr, ls);
        }
    }

    /// Таблица работ по кабельным линиям: разделы по сетям.
    public static DocTable Works(Database db, Transaction tr, ProjectSettings s, bool rises = true)
    {
        // Builds the works table with one section per network description, in a fixed order. Each
        // section lists trenches, closed crossings, soil volumes, pits, cable laying, marker
        // materials, pipes, crossings and installation items. Local helpers add rows and record
        // indices in Sections, Bold and Keep, and pos numbers rows within the current section.
        var rf = CableLayout.Reference;
        var norms = rf.Norms;
        var cat = rf.Crossings;
        var plan = CableLayout.Plan(db, tr, s);
        var t = new DocTable
        {
            Title = Msg.Get("P.27"),
            Head = new[] { Msg.Get("P.1"), Msg.Get("P.28"), Msg.Get("P.31"), Msg.Get("P.29"), Msg.Get("P.30"), Msg.Get("P.47") },
            Widths = new double[] { 10, 80, 14, 18, 36, 27 },
            Left = new[] { 1, 4, 5 },
            HeaderHeight = 10,
        };
        // pos is the row number within the current section.
        int pos = 0;
        // A section header fills only the second cell, is recorded by row index in Sections, and
        // restarts numbering at 1.
        void Section(string name) { t.Sections.Add(t.Rows.Count); t.Rows.Add(new[] { "", name, "", "", "", "" }); pos = 0; }
        // Numbered row: the first cell gets the next position in the section.
        void Row(string a, string b, string c, string d, string e) =>
            t.Rows.Add(new[] { (++pos).ToString(App.Ru), a, b, c, d, e });
        // An unnumbered highlighted row, marked both bold and keep by its index.
        void Bold(string name)
        {
            t.Bold.Add(t.Rows.Count);
            t.Keep.Add(t.Rows.Count);
            t.Rows.Add(new[] { "", name, "", "", "", "" });
        }

        // Lines are keyed by handle string so that occupancies, which hold line ids as strings,
        // can be matched to them.
        var byId = plan.Lines.ToDictionary(x => x.Id.Handle.ToString(), x => x);
        // Network description of a line: pole lines get one shared message, and other lines get
        // the high-voltage section for their cable mark.
        string CableDescription(KlLineRecord line) =>
            PoleLayout.IsLine(line) ? Msg.Get("P.61") : CableLayout.HighVoltageSection(rf.Cable(line.Mark));
        // For an occupancy with no known line, voltage below 6 kV counts as Poles, and other
        // voltages get a high-voltage section name.
        string OccupancyName(CableOccupancy occ) =>
            byId.TryGetValue(occ.LineId, out var line) ? CableDescription(line)
            : occ.VoltageKv < 6 ? NzKinds.Poles : SpecBuilder.KlHighSection(occ.VoltageKv);
        // Puts a trench in a single network. A trench with no cables, or any Poles cable, goes to
        // Poles. If all cables are P.61 it goes to P.61; otherwise it goes to the first kind that
        // is not P.61.
        string TrenchKindText(TrenchSegment seg)
        {
            var kinds = seg.Cables.Select(OccupancyName).Distinct().ToList();
            if (kinds.Count == 0 || kinds.Contains(NzKinds.Poles)) return NzKinds.Poles;
            return kinds.All(x => x == Msg.Get("P.61")) ? Msg.Get("P.61") : kinds.First(x => x != Msg.Get("P.61"));
        }
        // Soil group from the segment's settings, falling back to the project's group.
        int? SegmentSoilGroup(TrenchSegment seg) => CableLayout.SettingsOf(plan, seg)?.SoilGroupFor(s) ?? s.SoilGroup;
        // Sums the lengths of matching pieces and multiplies by the line's cable count: 40 m of
        // pieces with 3 cables gives 120 m.
        double SumPieceLength(KlLineRecord line, Func<LinePiece, bool> filter) =>
            plan.Layout[line.Id].Pieces.Where(filter).Sum(p => p.Length) * line.Cables(rf);
        // Length of P.148 pieces plus the profile extra, both multiplied by the cable count.
        double LineTotalLength(KlLineRecord line) =>
            SumPieceLength(line, p => p.Laying.Kind == Msg.Get("P.148")) + CableLayout.ProfileExtraM(plan, line.Id) * line.Cables(rf);
        // Finds a plan line by handle, or returns null when the id is not in the plan.
        KlLineRecord LineOfId(ObjectId id) => byId.TryGetValue(id.Handle.ToString(), out var line) ? line : null;

        var runs = CableLayout.PipeRuns(plan);
        var closed = KlClosed.Groups(tr, plan, s);
        // Reserves outside closed crossings. reserved holds the pipe keys whose reserve has
        // already been added, so each reserve is counted once across all networks.
        var reserves = CableLayout.ReserveList(tr, plan, s, runs, closed).Where(x => !x.Closed).ToList();
        var reserved = new HashSet<string>(StringComparer.Ordinal);
        var crossings = All(db, tr);
        var poleRises = CollectPoleRises(db, tr, plan.Lines);
        var doc = norms.Document + Msg.Get("P.60");
        var trenchDoc = cat?.TrenchDocText ?? norms.Document;
        // The networks present come from both lines and trench segments.
        var nets = plan.Lines.Select(CableDescription).Concat(plan.Segments.Select(TrenchKindText)).Distinct().ToList();
        // Order: descriptions starting with P.62 in descending order, then Poles, then P.61, each
        // only if present.
        foreach (var net in nets.Where(x => x.StartsWith(Msg.Get("P.62"), StringComparison.Ordinal) && x != NzKinds.Poles).OrderByDescending(x => x)
                     .Concat(new[] { NzKinds.Poles, Msg.Get("P.61") }.Where(nets.Contains)).ToList())
        {
            // Lines, trench segments and closed groups that belong to the current network.
            var lines = plan.Lines.Where(x => CableDescription(x) == net).ToList();
            var segs = plan.Segments.Where(x => TrenchKindText(x) == net).ToList();
            var groups = closed.Where(x => x.Runs.Count > 0 && CableDescription(x.Runs[0].Line) == net).ToList();
            // A network with neither lines nor trench segments gets no section.
            if (lines.Count == 0 && segs.Count == 0) continue;
            Section(net);

            // The P.61 network starts with its extra works between two bold rows, when there are
            // any.
            if (net == Msg.Get("P.61"))
            {
                var vli = KlClosed.ExtraWorks(db, tr, KlClosed.VliWorksKey, 5);
                if (vli != null && vli.Count > 0)
                {
                    Bold(Msg.Get("P.63"));
                    foreach (var w in vli)
                        Row(w[0], w[1], w[2], w[3], w[4]);
                    Bold(Msg.Get("P.64"));
                }
            }

            // Open trench length plus the document length of closed crossings, shown as one total
            // row when positive.
            var trenchM = segs.Sum(x => x.LengthM);
            var closedM = groups.Sum(x => x.DocLengthM);
            if (trenchM + closedM > 0)
                Row(Msg.Get("P.65"), Msg.Get("P.66"), FormatMeters(trenchM + closedM), "", "");

            // траншеи по типам
            foreach (var grp in segs.GroupBy(TrenchTitle).OrderBy(x => x.Key, NaturalComparer.Instance))
            {
                // Cable counts become a list of distinct positive counts followed by the word form
                // for the largest. Counts 1 and 2 give "1, 2" plus the form for 2.
                var counts = grp.Select(x => x.CableCount).Where(x => x > 0).Distinct().OrderBy(x => x).ToList();
                var cables = counts.Count == 0 ? Msg.Get("P.67")
                    : string.Join(Msg.Get("P.68"), counts) + Msg.Get("P.69") + Ord(counts.Max());
                // Distinct non-empty segment titles are added to the note in natural order.
                var titles = grp.Select(x => x.Title).Where(x => x.Length > 0).Distinct().OrderBy(x => x, NaturalComparer.Instance).ToList();
                // The document column uses the trench document for typed trenches and a message
                // for the rest.
                Row(grp.Key, Msg.Get("P.66"), FormatMeters(grp.Sum(x => x.LengthM)), grp.First().Type != null ? trenchDoc : Msg.Get("P.70"),
                    cables + (titles.Count > 0 ? Msg.Get("P.20") + string.Join(Msg.Get("P.68"), titles) : ""));
            }
            // закрытые переходы по способам
            foreach (var grp in groups.GroupBy(x => x.Data.Method).OrderBy(x => x.Key == Msg.Get("P.71") ? 0 : 1))
                Row(grp.Key == Msg.Get("P.71") ? Msg.Get("P.72") : Msg.Get("P.73"), Msg.Get("P.66"), FormatMeters(grp.Sum(x => x.DocLengthM)), "",
                    string.Join(Msg.Get("P.68"), grp.Select(x => x.Title)));

            // грунт по группам
            var bySoil = segs.GroupBy(SegmentSoilGroup).OrderBy(x => x.Key.GetValueOrDefault()).ToList();
            // Soil groups are sorted with a missing group first (as 0). The three loops keep
            // digging, sand and backfill rows together by kind, with each group shown only when
            // its volume is positive.
            foreach (var grp in bySoil)
                if (grp.Sum(x => x.DigM3) > 0)
                    Row(Msg.Get("P.74"), Msg.Get("P.75"), FormatMeters(grp.Sum(x => x.DigM3)), doc, SoilGroupName(grp.Key));
            foreach (var grp in bySoil)
                if (grp.Sum(x => x.SandM3) > 0)
                    Row(Msg.Get("P.76"), Msg.Get("P.75"), FormatMeters(grp.Sum(x => x.SandM3)), doc,
                        Msg.Get("P.77") + (grp.Key.HasValue ? Msg.Get("P.20") + SoilGroupName(grp.Key) : ""));
            foreach (var grp in bySoil)
                if (grp.Sum(x => x.BackfillM3) > 0)
                    Row(Msg.Get("P.78"), Msg.Get("P.75"), FormatMeters(grp.Sum(x => x.BackfillM3)), doc, SoilGroupName(grp.Key));

            // приямки закрытых переходов
            var pits = groups.SelectMany(x => new (PitSize Pit, string Title)[] { (x.Data.PitStart, x.Title), (x.Data.PitEnd, x.Title) })
                .Where(x => x.Pit.Set).ToList();
            // Only pits marked as set are counted, two possible per closed group.
            if (pits.Count > 0)
            {
                // Pit volume summed over all set pits.
                var volume = pits.Sum(x => x.Pit.VolumeM3);
                // Pit sizes are grouped by text with their counts.
                var sizes = string.Join(Msg.Get("P.20"), pits.GroupBy(x => x.Pit.Text).Select(x => $"{x.Key}{Msg.Get("P.118")}{x.Count()}{Msg.Get("P.119")}"));
                Row(Msg.Get("P.79"), Msg.Get("P.75"), FormatMeters(volume), "",
                    (s.SoilGroup is int soil ? KlNorms.SoilGroupText(soil) + Msg.Get("P.20") : "") + sizes);
                // A second row repeats the same pit volume with the project's soil group.
                Row(Msg.Get("P.80"), Msg.Get("P.75"), FormatMeters(volume), "", SoilGroupName(s.SoilGroup));
            }
            foreach (var grp in groups)
            {
                // One row per closed group. The standard comes from its first run's pipe, and the
                // note adds the pipe count, a reserve above 0, a profile flag and the depth when
                // these are present.
                var standard = grp.Runs[0].Choice.Pipe?.Standard ?? "";
                var note = $"{grp.Title}{Msg.Get("P.84")}{grp.Pipes}"
                           + (grp.Data.Reserve <= 0 ? "" : $"{Msg.Get("P.85")}{grp.Data.Reserve}")
                           + (grp.Runs[0].ProfileLengthM.HasValue ? Msg.Get("P.86") : "")
                           + (grp.Data.DepthM is double depth ? Msg.Get("P.87") + App.Num(depth, Msg.Get("P.38")) + Msg.Get("P.39") : "");
                Row((grp.Data.Method == Msg.Get("P.71") ? Msg.Get("P.81") : Msg.Get("P.82")) + Msg.Get("P.83") + grp.PipeText,
                    Msg.Get("P.66"), FormatMeters(grp.DocLengthM), standard, note);
            }

            // прокладка кабелей по маркам
            foreach (var grp in lines.GroupBy(x => x.CableOne(rf)).OrderBy(x => x.Key, NaturalComparer.Instance))
            {
                // Cables are grouped by single-cable mark. Lengths per laying kind are multiplied
                // by cable count through SumPieceLength, and the standard text is normalised.
                var standard = CableLayout.NormalizeText(rf.Cable(grp.First().Mark)?.Standard ?? "");
                var total = grp.Sum(LineTotalLength);
                var inTrench = grp.Sum(x => SumPieceLength(x, p => p.Laying.Kind == Msg.Get("P.120")));
                var inPipe = grp.Sum(x => SumPieceLength(x, p => p.Laying.Kind == LayingKinds.Pipe));
                var third = grp.Sum(x => SumPieceLength(x, p => p.Laying.Kind == Msg.Get("P.121")));
                var fourth = grp.Sum(x => SumPieceLength(x, p => p.Laying.Kind == Msg.Get("P.122")));
                var fifth = grp.Sum(x => SumPieceLength(x, p => p.Laying.Kind == Msg.Get("P.123")));
                var ways = new List<string[]>();
                // A way row is kept only for a positive length. It has an empty first cell, so it
                // is not numbered.
                void Way(string name, double m, string unit, string note)
                {
                    if (m > 0) ways.Add(new[] { "", name, Msg.Get("P.66"), FormatMeters(m), unit, note });
                }
                Way(Msg.Get("P.88"), inTrench, "", "");
                Way(Msg.Get("P.89"), inPipe, "", "");
                Way(Msg.Get("P.90"), total, "", "");
                // The pole rise row uses the summed length, the rise numbers and the rise count
                // collected by CollectPoleRises.
                if (rises && poleRises.TryGetValue(grp.Key, out var rise))
                    Way(Msg.Get("P.91"), rise.Item1, Msg.Get("P.92") + string.Join(Msg.Get("P.68"), rise.Item3), $"{Msg.Get("P.93")}{rise.Item2}");
                Way(Msg.Get("P.94"), third, "", "");
                Way(Msg.Get("P.95"), fourth, "", "");
                Way(Msg.Get("P.96"), fifth, "", Msg.Get("P.97"));
                // The cable header row is written and kept with what follows only when at least
                // one way row exists.
                if (ways.Count != 0)
                {
                    t.Keep.Add(t.Rows.Count);
                    Row(Msg.Get("P.98") + grp.Key + Msg.Get("P.99"), "", "", standard, "");
                    // Way rows are added directly, not through Row, so they do not advance the row
                    // number.
                    t.Rows.AddRange(ways);
                }
            }

            // кирпич, лента, плиты
            var bricks = segs.Sum(x => x.BricksPcs);
            // Tape with known widths is listed per width, summed across segments.
            foreach (var grp in segs.SelectMany(x => x.TapeByWidth).GroupBy(x => x.Item1).OrderBy(x => x.Key))
                Row($"{Msg.Get("P.100")}{grp.Key}{Msg.Get("P.101")}", Msg.Get("P.66"), FormatMeters(grp.Sum(x => x.Item2)), norms.TapeDesignation, "");
            // Untyped tape is taken only from segments without width entries, so no tape is
            // counted twice.
            var tape = segs.Where(x => x.TapeWidthsMm.Count == 0).Sum(x => x.TapeM);
            if (tape > 0)
                Row(Msg.Get("P.102"), Msg.Get("P.66"), FormatMeters(tape), norms.TapeDesignation, "");
            // Bricks are written as a whole-number count.
            if (bricks > 0)
                Row(Msg.Get("P.103"), Msg.Get("P.104"), App.Num(bricks, "0"), norms.Document + Msg.Get("P.105"), "");
            // Slab rows are grouped by slab size, counting only segments that have slabs.
            foreach (var grp in segs.Where(x => x.SlabsPcs > 0).GroupBy(x => x.SlabSize))
                Row(Msg.Get("P.106") + grp.Key, Msg.Get("P.104"), App.Num(grp.Sum(x => x.SlabsPcs), "0"), norms.Document + Msg.Get("P.107"), "");

            // трубы вне закрытых переходов, с резервом
            foreach (var grp in runs.Where(x => x.Choice.Pipe != null && x.Closed == null && CableDescription(x.Line) == net).GroupBy(x => x.Choice.Pipe.Key))
            {
                // A pipe key's reserve is added only in the first network where that key appears,
                // because HashSet.Add returns false afterwards.
                var reserve = reserved.Add(grp.Key) ? reserves.Where(x => x.Pipe?.Key == grp.Key).Sum(x => x.TotalM) : 0;
                Row(Msg.Get("P.108") + grp.Key + Msg.Get("P.109"), Msg.Get("P.66"), FormatMeters(grp.Sum(x => x.PipeLengthM * x.Count) + reserve),
                    grp.First().Choice.Pipe.Standard,
                    Msg.Get("P.110") + string.Join(Msg.Get("P.68"), grp.Select(x => x.Line.Name).Distinct())
                    + (reserve > 0 ? Msg.Get("P.111") + FormatMeters(reserve) + Msg.Get("P.39") : ""));
            }

            // пересечения
            foreach (var grp in crossings.Where(c => c.Lines.Select(LineOfId).FirstOrDefault(x => x != null) is { } cl
                             ? CableDescription(cl) == net : net == NzKinds.Poles)
                         .GroupBy(c => (c.Title, c.VariantKey)))
            {
                // Crossings go to the network of their first line found in the plan, or to Poles
                // when none is found, and are grouped by title and variant. Each row counts them
                // and lists their numbers.
                var v = cat?.Find(grp.Key.VariantKey);
                Row(grp.Key.Title.Length > 0 ? grp.Key.Title : v?.TableName ?? Msg.Get("P.23"), Msg.Get("P.104"), grp.Count().ToString(App.Ru),
                    v != null && cat != null ? cat.DocText(v) : "",
                    Msg.Get("P.8") + string.Join(Msg.Get("P.68"), grp.Select(c => c.Number)));
            }

            // монтаж: муфты и концевые заделки
            var info = new InstallationInfo();
            // Poles are loaded once, on the first pole line, and reused.
            List<EnPoleRecord> poles = null;
            foreach (var line in lines)
            {
                if (PoleLayout.IsLine(line))
                {
                    // Pole lines get their installation rows from Commands.AddCableRows with the
                    // shared pole list.
                    Commands.AddCableRows(info, tr, line, poles ??= PoleLayout.AllPoles(db, tr), s);
                }
                else
                {
                    var mark = rf.Cable(line.Mark);
                    var size = mark?.Size(line.Section, line.Cores);
                    // Joint rows are added only when the line has joints and a known cable mark.
                    var joints = CableLayout.JointsOf(plan, line).Count;
                    if (joints > 0 && mark != null)
                        CableLayout.AddCableRows(info, rf, line, mark, Msg.Get("P.112"), "", joints,
                            Msg.Get("P.113") + App.Num(size.ConstructionLengthM.Value, "0") + Msg.Get("P.39"), s.JointMaker, "");
                    // A line has two end terminations. When it rises onto a pole, one of them is
                    // counted under the rise designation instead.
                    var riseEnds = line.PoleRiseM > 0 ? 1 : 0;
                    CableLayout.AddCableRows(info, rf, line, mark, Msg.Get("P.114"), Msg.Get("P.115"), 2 - riseEnds, "", s.JointMaker, "");
                    if (riseEnds > 0)
                        CableLayout.AddCableRows(info, rf, line, mark, Msg.Get("P.114"), Msg.Get("P.116"), riseEnds, "", s.JointMaker, "");
                }
            }
            // Installation rows are merged by name and designation. Names starting with P.117 go
            // last, then natural order applies. The first line of the designation is added to the
            // name, and the rest goes to the document column.
            foreach (var grp in info.Rows.GroupBy(x => (x.Name, x.Designation))
                         .OrderBy(x => x.Key.Name.StartsWith(Msg.Get("P.117"), StringComparison.Ordinal) ? 1 : 0)
                         .ThenBy(x => x.Key.Name, NaturalComparer.Instance)
                         .ThenBy(x => x.Key.Designation, NaturalComparer.Instance))
                Row(grp.Key.Designation.Length > 0 ? grp.Key.Name + Msg.Get("P.69") + grp.Key.Designation.Split('\n')[0] : grp.Key.Name,
                    Msg.Get("P.104"), App.Num(grp.Sum(x => x.Qty.GetValueOrDefault()), "0"),
                    grp.Key.Designation.Contains('\n') ? grp.Key.Designation.Substring(grp.Key.Designation.IndexOf('\n') + 1) : "",
                    string.Join(Msg.Get("P.20"), grp.Select(x => x.Note).Where(x => x.Length > 0).Distinct()));

            // The Poles section ends with the stored extra works.
            if (net == NzKinds.Poles)
                foreach (var it in KlClosed.ExtraWorks(db, tr, KlClosed.WorksKey, 5))
                    Row(it[0], it[1], it[2], it[3], it[4]);
        }
        // If every row is a section header, the table is emptied.
        if (t.Rows.Count > 0 && t.Rows.Count == t.Sections.Count) t.Rows.Clear();
        // An otherwise empty table still gets a Poles section when extra works exist.
        if (t.Rows.Count == 0 && KlClosed.ExtraWorks(db, tr, KlClosed.WorksKey, 5).Count > 0)
        {
            Section(NzKinds.Poles);
            foreach (var it in KlClosed.ExtraWorks(db, tr, KlClosed.WorksKey, 5))
                Row(it[0], it[1], it[2], it[3], it[4]);
        }
        // Two fixed notes close the table.
        t.Notes.Add(Msg.Get("P.48"));
        t.Notes.Add(Msg.Get("P.49"));
        return t;
    }

    /// Название типа траншеи для группировки.
    private static string TrenchTitle(TrenchSegment a)
    {
        // Grouping title: a typed trench by type name, a base type with its depth, a non-custom
        // trench under one message, and a custom trench by width and depth.
        if (a.Type != null) return Msg.Get("P.127") + a.Type.Name;
        if (a.BaseType != null)
            return $"{Msg.Get("P.127")}{a.BaseType.Name}{Msg.Get("P.128")}{a.TrenchDepthMm}{Msg.Get("P.101")}";
        if (!a.Custom) return Msg.Get("P.124");
        return $"{Msg.Get("P.125")}{a.WidthMm}{Msg.Get("P.126")}{a.TrenchDepthMm}{Msg.Get("P.101")}";
    }

    /// Форма слова после числа.
    static string Ord(int n) => n % 100 is >= 11 and <= 14 ? Msg.Get("P.6")
        : (n % 10) switch { 1 => Msg.Get("P.4"), 2 or 3 or 4 => Msg.Get("P.54"), _ => Msg.Get("P.6") };

    /// Подъёмы на опоры по маркам кабеля: длина, число и номера подъёмов.
    internal static SortedDictionary<string, (double, int, SortedSet<int>)> CollectPoleRises(Database db, Transaction tr, IEnumerable<KlLineRecord> lines)
    {
        // For each cable mark: the summed rise length, the rise count and the sorted rise numbers.
        // Both ends of every line are checked, and Parallel counts as at least 1. A start on a
        // pole with rise (8.0, 3) and Parallel 2 adds 16 m, a count of 2 and the number 3.
        var res = new SortedDictionary<string, (double, int, SortedSet<int>)>(StringComparer.Ordinal);
        foreach (var l in lines)
            foreach (var id in new[] { l.StartId, l.EndId })
            {
                var pole = Drawing.ReadPole(tr, id);
                // Ends that are not poles, or poles with no rise for their mark, are skipped.
                if (pole == null || CableLayout.PoleRise(pole.Mark) is not { } rise) continue;
                var key = l.CableOne(CableLayout.Reference);
                // A key not found leaves the default tuple with a null set, which the next line
                // creates.
                res.TryGetValue(key, out var x);
                x.Item3 ??= new SortedSet<int>();
                x.Item3.Add(rise.Item2);
                // Length and count both scale by the number of parallel cables.
                res[key] = (x.Item1 + rise.Item1 * Math.Max(1, l.Parallel), x.Item2 + Math.Max(1, l.Parallel), x.Item3);
            }
        return res;
    }

    /// <summary>
    /// Combined works table with its document field set.
    /// </summary>
    public static DocTable WorksAll(Database db, Transaction tr, ProjectSettings s)
    {
        var t = CombinedWorks(db, tr, s);
        t.Document = Msg.Get("P.146");
        return t;
    }

    /// Работы ВЛИ и кабельных линий в одной таблице.
    private static DocTable CombinedWorks(Database db, Transaction tr, ProjectSettings s)
    {
        // Works table and line works table merged into one. The line works table is told whether
        // the works table is empty. If either table has no rows, the other is returned as is.
        var works = Works(db, tr, s, true);
        var vli = VliWorks.Table(db, tr, s, works.Rows.Count == 0);
        if (works.Rows.Count == 0) return vli;
        if (vli.Rows.Count == 0) return works;
        // The merged table copies the works table's header and widths.
        var t = new DocTable { Title = works.Title, Head = works.Head, Widths = works.Widths, Left = works.Left, HeaderHeight = works.HeaderHeight };
        t.Rows.AddRange(vli.Rows);
        t.Sections.UnionWith(vli.Sections);
        // Works rows follow the line works rows, so their Sections, Keep and Bold indices are
        // shifted by that row count.
        var shift = t.Rows.Count;
        t.Rows.AddRange(works.Rows);
        t.Sections.UnionWith(works.Sections.Select(x => x + shift));
        t.Keep.UnionWith(vli.Keep);
        t.Keep.UnionWith(works.Keep.Select(x => x + shift));
        t.Bold.UnionWith(vli.Bold);
        t.Bold.UnionWith(works.Bold.Select(x => x + shift));
        // Line works notes starting with P.144 are dropped, and duplicate notes are added once.
        foreach (var note in vli.Notes.Where(x => !x.StartsWith(Msg.Get("P.144"), StringComparison.Ordinal)).Concat(works.Notes))
            if (!t.Notes.Contains(note)) t.Notes.Add(note);
        // Warnings from both tables are merged without repeats.
        t.Warnings.AddRange(vli.Warnings.Concat(works.Warnings).Distinct());
        return t;
    }

    /// Столбец таблицы (участок или траншея) для точки линии.
    private static string ColumnAt(KlPlan plan, ObjectId id, double stationM)
    {
        // Column name for a station in metres: empty when the line is not in the plan, then a
        // trench section, then the piece covering the station with 0.01 m slack. A shared piece
        // gives its trench's shown name; otherwise the line's own name is used.
        if (!plan.Layout.TryGetValue(id, out var layout)) return "";
        var name = CableLayout.FindTrenchSection(plan, id, stationM);
        if (!string.IsNullOrEmpty(name)) return name;
        var piece = layout.Pieces.FirstOrDefault(p => p.FromM - 0.01 <= stationM && stationM <= p.ToM + 0.01);
        return piece?.Shared == null ? layout.Line.Name : CableLayout.TrenchShown(plan, piece.Shared.Trench);
    }

    /// Ведомость объёмов по участкам: траншеи, пересечения, трубы.
    public static DocTable Table(Database db, Transaction tr, ProjectSettings s)
    {
        // Builds the quantities sheet: rows for trench types, crossings and pipes, and columns for
        // sections or trenches and lines, with closed crossings placed between them. Quantities
        // add up per (row, column) through AddQuantity.
        var rf = CableLayout.Reference;
        var cat = rf.Crossings;
        var plan = CableLayout.Plan(db, tr, s);
        // MetersPerUnit turns polyline distances into metres for ColumnAt.
        var k = s.MetersPerUnit ?? 1;
        // Rows are kept in insertion order, which becomes the table order. Count marks rows
        // printed as whole numbers.
        var rows = new List<(string Name, string Doc, Dictionary<string, double> Qty, bool Count)>();
        var numbers = new Dictionary<(string, string), List<int>>();
        // Finds or creates the row for a name and document pair. A default tuple has a null Qty,
        // which means the row was not found.
        Dictionary<string, double> RowQuantities(string name, string docText, bool count)
        {
            var row = rows.FirstOrDefault(x => x.Name == name && x.Doc == docText);
            if (row.Qty != null) return row.Qty;
            var qty = new Dictionary<string, double>(StringComparer.Ordinal);
            rows.Add((name, docText, qty, count));
            return qty;
        }

        // Segments are ordered by type name, with untyped ones under a message. Untyped,
        // non-custom segments are skipped. Length goes to the segment's section, or to its trench
        // name when it has none.
        foreach (var a in plan.Segments.OrderBy(x => x.Type?.Name ?? Msg.Get("P.145"), NaturalComparer.Instance))
        {
            if (a.Type == null && !a.Custom) continue;
            var name = a.Type == null
                ? $"{Msg.Get("P.130")}{a.WidthMm}{Msg.Get("P.126")}{a.TrenchDepthMm}{Msg.Get("P.131")}"
                : Msg.Get("P.132") + a.Type.Name + Msg.Get("P.133");
            AddQuantity(RowQuantities(name, a.Type == null ? Msg.Get("P.70") : cat?.TrenchDocText ?? rf.Norms.Document, false),
                a.Section.Length > 0 ? a.Section : a.TrenchName, a.LengthM);
        }
        // Each crossing counts 1 in the column at its station on its first line in the plan, and
        // its number is kept for the numbers column. Crossings with no plan line are skipped.
        foreach (var r in All(db, tr))
        {
            var v = cat?.Find(r.VariantKey);
            var id = r.Lines.FirstOrDefault(x => plan.Layout.ContainsKey(x));
            if (id.IsNull) continue;
            var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
            // DistAt returns drawing units, and multiplying by k gives metres for ColumnAt.
            var column = ColumnAt(plan, id, CableLayout.DistAt(pl, new Point2d(r.Position.X, r.Position.Y)) * k);
            var name = r.Title.Length > 0 ? r.Title : v?.TableName ?? Msg.Get("P.23");
            var docText = v != null && cat != null ? cat.DocText(v) : Msg.Get("P.70");
            AddQuantity(RowQuantities(name, docText, true), column, 1);
            if (!numbers.TryGetValue((name, docText), out var list))
                numbers[(name, docText)] = list = new List<int>();
            list.Add(r.Number);
        }

        var runs = CableLayout.PipeRuns(plan);
        var closed = KlClosed.Groups(tr, plan, s);
        // закрытый переход ставится рядом с участком перед ним или после него
        var anchors = new Dictionary<string, (string Column, bool Before)>(StringComparer.Ordinal);
        // A closed crossing's column goes after the section before it. It goes before the section
        // after it when it starts within 0.1 m of the line start or has no section before it.
        foreach (var g in closed.Where(x => x.Runs.Count > 0))
        {
            var run = g.Runs[0];
            var before = CableLayout.FindTrenchSection(plan, run.Line.Id, run.FromM - 0.01);
            var after = CableLayout.FindTrenchSection(plan, run.Line.Id, run.ToM + 0.01);
            anchors[g.Title] = run.FromM > 0.1 && before.Length > 0 ? (before, false) : (after, true);
        }
        // Pipes in a closed crossing are counted under the group title. Other pipes are spread
        // over their label columns and scaled by pipe length over run length: a 10 m run with 12 m
        // of pipe gives a ratio of 1.2, multiplied by Count.
        foreach (var run in runs.Where(x => x.Choice.Pipe != null))
        {
            var qty = RowQuantities(Msg.Get("P.134") + run.Choice.Pipe.Key + Msg.Get("P.133"), run.Choice.Pipe.Standard, false);
            if (run.Closed != null && closed.FirstOrDefault(x => x.Has(run)) is { } group)
            {
                AddQuantity(qty, group.Title, run.PipeLengthM * run.Count);
                continue;
            }
            var ratio = run.LengthM > 1e-9 ? run.PipeLengthM / run.LengthM : 1;
            foreach (var (column, m) in CableLayout.SplitPipeRunLabels(plan, run))
                AddQuantity(qty, column, m * ratio * run.Count);
        }
        // Reserves that are closed, or have no run, go to their own column. Others are spread in
        // proportion to the run's column lengths, or evenly when those lengths add up to 0.
        foreach (var rp in CableLayout.ReserveList(tr, plan, s, runs, closed).Where(x => x.Pipe != null))
        {
            var qty = RowQuantities(Msg.Get("P.134") + rp.Pipe.Key + Msg.Get("P.133"), rp.Pipe.Standard, false);
            if (rp.Closed || rp.Run == null)
                AddQuantity(qty, rp.Column, rp.TotalM);
            else
            {
                var parts = CableLayout.SplitPipeRunLabels(plan, rp.Run);
                var sum = parts.Sum(x => x.Item2);
                foreach (var (column, m) in parts)
                    AddQuantity(qty, column, sum > 1e-9 ? rp.TotalM * m / sum : rp.TotalM / parts.Count);
            }
        }

        // Only columns holding some quantity are shown.
        var used = new HashSet<string>(rows.SelectMany(x => x.Qty.Keys), StringComparer.Ordinal);
        // In section mode columns come from sections; otherwise from trenches, then lines, without
        // repeats.
        var columns = plan.BySections
            ? plan.Sections.Select(x => x.Name).Where(used.Contains).ToList()
            : plan.Trenches.Select(x => x.Name).Where(used.Contains)
                .Concat(plan.Lines.Select(x => x.Name).Where(used.Contains)).Distinct().ToList();
        // Closed crossing titles that carry quantities become their own columns.
        var closedColumns = closed.Select(x => x.Title).Where(used.Contains).Distinct().ToList();
        // A closed column is inserted at its anchor when it comes before it, or just after it when
        // it follows. The while loop skips closed columns already placed there, so they keep their
        // order. An unknown anchor puts the column at the end.
        foreach (var c in closedColumns)
        {
            var (anchor, before) = anchors.TryGetValue(c, out var a) ? a : ("", false);
            var at = columns.IndexOf(anchor);
            var i = at < 0 ? columns.Count : before ? at : at + 1;
            while (!before && i < columns.Count && closedColumns.Contains(columns[i])) i++;
            columns.Insert(i, c);
        }

        // The column group header spans the section columns and is left out when there are none.
        var table = new DocTable
        {
            Title = Msg.Get("P.135"),
            Head = new[] { Msg.Get("P.1"), Msg.Get("P.136"), Msg.Get("P.137") }.Concat(columns).Concat(new[] { Msg.Get("P.138") }).ToArray(),
            Widths = ColumnWidths(columns.Count),
            ColumnSplit = (3, 1, 12),
            PartWidths = ColumnWidths,
            Left = new[] { 1, columns.Count + 3 },
            HeaderHeight = 10,
            Groups = columns.Count <= 0 ? null : new List<(string, int)>
            {
                ("", 3),
                (closedColumns.Count > 0 ? Msg.Get("P.139") : Msg.Get("P.140"), columns.Count),
                ("", 1),
            },
        };
        var n = 0;
        // Each row shows its number with a suffix, the name, and number ranges for crossings.
        // Non-positive or NaN quantities are left blank. Counted rows are printed as whole
        // numbers, and the rest use the metre format.
        foreach (var (name, docText, qty, count) in rows)
            table.Rows.Add(new[]
                {
                    (++n).ToString(App.Ru) + Msg.Get("P.141"),
                    name,
                    numbers.TryGetValue((name, docText), out var list) ? JoinNumberRanges(list) : "",
                }
                .Concat(columns.Select(c => !qty.TryGetValue(c, out var q) || !(q > 0) ? ""
                    : count ? App.Num(q, "0") : App.Num(q, Msg.Get("P.129"))))
                .Concat(new[] { docText }).ToArray());
        // A note is added when plain line names are used as columns.
        if (plan.Lines.Any(x => columns.Contains(x.Name)))
            table.Notes.Add(Msg.Get("P.142"));
        return table;
    }

    /// Ширины столбцов ведомости по числу столбцов участков.
    private static double[] ColumnWidths(int count)
    {
        // Up to 4 columns share 51 mm after fixed 10/54/22, and the last column is 48 mm, or 99 mm
        // with none; 3 columns get 17 mm each. Beyond 4, w = 153/n clamped to 12..24, and the name
        // column is max(60, 253−n·w). For 8 columns w is 19.125 and the name column 100; for 20, w
        // is 12 and the name column 60.
        var n = Math.Max(1, count);
        if (count <= 4)
            return new[] { 10d, 54, 22 }.Concat(Enumerable.Repeat(51d / n, count)).Concat(new[] { 48d + (count == 0 ? 51 : 0) }).ToArray();
        var w = Math.Max(12, Math.Min(24, 153d / n));
        return new[] { 12, Math.Max(60, 253 - n * w), 50 }.Concat(Enumerable.Repeat(w, count)).Concat(new[] { 80d }).ToArray();
    }

    /// Номера через запятую, подряд идущие (от трёх) — диапазоном.
    internal static string JoinNumberRanges(IEnumerable<int> numbers)
    {
        // Numbers are made distinct and sorted first. Runs of three or more become ranges, pairs
        // are joined with the separator, and single numbers stand alone: {1, 2, 3, 5, 7, 8} gives
        // a range 1–3, then 5, then 7 and 8.
        var list = numbers.Distinct().OrderBy(x => x).ToList();
        var parts = new List<string>();
        for (var i = 0; i < list.Count; i++)
        {
            var j = i;
            while (j + 1 < list.Count && list[j + 1] == list[j] + 1) j++;
            parts.Add(j - i >= 2 ? $"{list[i]}{Msg.Get("P.143")}{list[j]}"
                : j > i ? $"{list[i]}{Msg.Get("P.68")}{list[j]}"
                : list[i].ToString(CultureInfo.InvariantCulture));
            // Skips to the end of the current run before the next part.
            i = j;
        }
        return string.Join(Msg.Get("P.68"), parts);
    }

    /// <summary>
    /// Metres formatted with the message-supplied number format.
    /// </summary>
    internal static string FormatMeters(double m) => App.Num(m, Msg.Get("P.129"));

    /// <summary>
    /// Empty text when no soil group is set.
    /// </summary>
    internal static string SoilGroupName(int? group) => group is int g ? KlNorms.SoilGroupText(g) : "";

    /// <summary>
    /// Adds m to the value under key, starting from 0 for a new key, so repeated calls accumulate.
    /// </summary>
    internal static void AddQuantity(Dictionary<string, double> qty, string key, double m)
    {
        qty.TryGetValue(key, out var v);
        qty[key] = v + m;
    }
}
