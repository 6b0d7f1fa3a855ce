/*
 * Builds and maintains multileader labels in model space that list each pole's equipment, one line
 * per reference entry, filtered by the group settings. Lines gathers entries from the pole's own
 * installations and from automatically added ones, sorts them by position number and removes
 * duplicates; Contents joins them into leader text. Rebuild, run through Sync, first indexes
 * existing labels by the pole linked in their xdata and erases orphans and duplicates. It then
 * updates each kept label (text, mask, following a moved pole, re-placing on overlap) or creates a
 * new one at a free spot. Placed rectangles accumulate during the pass, so each placement depends
 * on the labels handled before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>
/// Подписи оборудования узлов: у каждой опоры — выноска MLEADER со строками ведомости
/// (новая группа — новая строка), уложенная в свободное место чертежа.
/// </summary>
public static class InstallLabels
{
    /// <summary>Маркер подписи (xdata <see cref="NzStore"/>).</summary>
    public const string Kind = "instlabel";

    /// <summary>Группы ведомости, которые по умолчанию не подписываются.</summary>
    public const string DefaultOff = "освещение|перемычка";

    /// <summary>Группа ведомости, к которой относится оборудование.</summary>
    public static string Group(InstallationInfo inst) => inst.Kind switch
    {
        InstallationInfo.KindDeadend => "натяжная",
        InstallationInfo.KindStrain => "анкерная",
        _ => inst.Kind,
    };

    /// <summary>Группы подписей: ключ группы, заголовок и признак «подписывается по умолчанию».</summary>
    public static readonly (string Group, string Caption, bool OnByDefault)[] Groups =
    [
        ("натяжная", StringTable.DeadendGroupCaption(), true),
        (StringTable.InstallGroup2(), StringTable.InstallGroup2Caption(), true),
        (StringTable.InstallGroup3(), StringTable.InstallGroup3(), true),
        (StringTable.InstallGroup4(), StringTable.InstallGroup4Caption(), true),
        ("анкерная", StringTable.StrainGroupCaption(), true),
        (StringTable.InstallGroup6(), StringTable.InstallGroup6Caption(), false),
        (InstallationInfo.KindSelf, StringTable.InstallGroup7Caption(), false),
    ];

    /// <summary>Набор групп, не подлежащих подписи.</summary>
    public static HashSet<string> Off(ProjectSettings s) => new(
        s.InstallLabelsOff.Split('|').Where(x => x.Length > 0), StringComparer.Ordinal);

    /// <summary>Текст выноски: строки через перенос, каждая переломлена у последнего маркера.</summary>
    public static string Contents(IEnumerable<string> lines)
        => string.Join(Styles.LineBreak, lines.Select(BreakAtMarker));

    private static string BreakAtMarker(string line)
    {
        // Ordinal search for the last marker, so one break is inserted per line however many
        // markers it holds.
        var at = line.LastIndexOf(StringTable.LineBreakMarker(), StringComparison.Ordinal);
        // Keeps text through index at+1, adds a break and resumes at at+3, so the character at
        // at+2 is dropped. Example: marker found at 10 gives characters 0–11, a break, then
        // characters from 13 on.
        if (at >= 0) return line.Substring(0, at + 2) + Styles.LineBreak + line.Substring(at + 3);
        return line;
    }

    /// <summary>
    /// Строки подписи узла: его собственное оборудование и оборудование, добавляемое автоматически,
    /// без групп из <paramref name="off"/>, по номеру позиции, без повторов.
    /// </summary>
    public static List<string> Lines(PoleRecord pole, Dictionary<ObjectId, int> cableEnds,
            ICollection<ObjectId>? airExitFirst = null, ISet<string>? off = null)
    {
        // Each entry carries its position number as sort key, parsed from the installation key
        // rather than taken from reference data.
        var entries = new List<(int Key, string Line)>();

        foreach (var inst in pole.Installations)
        {
            // Grounding devices are recognised by their note and get a fixed caption under the
            // self group, without a reference lookup.
            if (inst.Note == NzNotes.GroundingDevice)
            {
                if (Wanted(InstallationInfo.KindSelf))
                    entries.Add((ParseIntOrMax(inst.Key), Styles.GroundingSelfCaption));
            }
            else
            {
                // Keys absent from the reference table are skipped silently, as are entries whose
                // LeaderLine is null.
                if (!App.Reference.Installations.TryGetValue(inst.Key, out var info)) continue;
                if (!Wanted(InstallLabels.Group(info))) continue;
                var line = Ixdavel.Core.Spec.SpecBuilder.LeaderLine(info, inst.Qty);
                if (line is null) continue;
                entries.Add((ParseIntOrMax(inst.Key), line));
            }
        }

        // Automatic installations derived from the pole and cable ends pass the same filter; a
        // code already among the pole's own gets a second entry, which collapses below if its text
        // is identical.
        foreach (var (code, qty) in Documents.AutoInstallations(pole, cableEnds, null, airExitFirst))
        {
            if (!App.Reference.Installations.TryGetValue(code, out var info)) continue;
            if (!Wanted(InstallLabels.Group(info))) continue;
            var line = Ixdavel.Core.Spec.SpecBuilder.LeaderLine(info, qty);
            if (line is null) continue;
            entries.Add((ParseIntOrMax(code), line));
        }

        // OrderBy is stable, so equal keys keep insertion order with own entries before automatic
        // ones; Distinct then keeps the first occurrence of each text in that order.
        return entries
            .OrderBy(e => e.Key)
            .Select(e => e.Line)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        // With no off set every group is wanted; group keys are compared as the set was built.
        bool Wanted(string group) => off is null || !off.Contains(group);
    }

    /// <summary>Номер позиции как число; нечисловые ключи — в хвост.</summary>
    internal static int ParseIntOrMax(string key)
        => int.TryParse(key, System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : int.MaxValue;

    /// <summary>Ширина и высота многострочного текста;
    /// <paramref name="wrap"/> &gt; 0 — перенос длинных абзацев по ширине.</summary>
    public static (double W, double H) TextSize(IReadOnlyList<string> paragraphs, double h, double wrap)
    {
        double w = 0;
        int lines = 0;
        foreach (var p in paragraphs)
        {
            // An estimate, not a measurement: each character counts as 0.7 of the text height
            // wide.
            var single = p.Length * h * 0.7;
            // Example: 10 characters at h=2 give 14; with wrap 5 that is ceil(2.8)=3 lines and
            // width 5, with wrap 0 one line of width 14.
            int n = wrap > 1e-9 ? Math.Max(1, (int)Math.Ceiling(single / wrap)) : 1;
            lines += n;
            w = Math.Max(w, wrap > 1e-9 ? Math.Min(single, wrap) : single);
        }
        // Each line counts as 1.6 heights; an empty paragraph list still counts as one line, so
        // the height is at least 1.6·h.
        return (w, Math.Max(1, lines) * h * 1.6);
    }

    /// <summary>Приводит выноски-подписи в пространстве модели в соответствие с опорами.</summary>
    public static void Sync(Database db, Transaction tr, ProjectSettings s)
    {
        // Rebuild runs inside the scope returned by SymbolEdits.Program; the using disposes it
        // even when Rebuild throws.
        using (SymbolEdits.Program())
        {
            Rebuild(db, tr, s);
        }
    }

    private static void Rebuild(Database db, Transaction tr, ProjectSettings s)
    {
        // Model space is opened for read only to enumerate; erasures below upgrade each object on
        // its own.
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        // Maps pole id to its surviving label id, so at most one label per pole survives this
        // loop.
        var existing = new Dictionary<ObjectId, ObjectId>();
        var hidden = SymbolEdits.Hidden(db, tr);
        foreach (ObjectId id in ms)
        {
            // Entities other than multileaders are filtered by DXF name without being opened.
            if (id.IsErased || !(id.ObjectClass.DxfName == "MLEADER")) continue;
            var obj = tr.GetObject(id, OpenMode.ForRead);
            if (NzStore.Kind(tr, obj) != InstallLabels.Kind) continue;
            var apex = NzStore.ReadLink(tr, obj);
            // Erased when labels are switched off, the link is null, erased, invalid or from
            // another database, or a label met earlier already claimed the same pole.
            if (!s.InstallLabels || apex.IsNull || apex.IsErased || !apex.IsValid
                || apex.Database != db || existing.ContainsKey(apex))
            {
                obj.UpgradeOpen(); obj.Erase();
            }
            else
            {
                existing[apex] = id;
            }
        }

        // With labels off, the loop above has already erased every label of this kind.
        if (!s.InstallLabels) return;

        var cableEnds = Documents.CableEnds(db, tr);
        var exitFirst = Documents.AirExitFirstPoles(db, tr, s);
        var off = InstallLabels.Off(s);
        var wanted = new Dictionary<ObjectId, (PoleRecord Pole, List<string> Lines)>();
        foreach (var pole in Drawing.ReadPoles(db, tr))
        {
            var lines = InstallLabels.Lines(pole, cableEnds, exitFirst, off);
            // Poles whose lines are all filtered out get no label.
            if (lines.Count > 0) wanted[pole.Id] = (pole, lines);
        }

        // ToList snapshots the pairs before erasing; labels of poles that now have no lines are
        // removed.
        foreach (var kv in existing.Where(kv => !wanted.ContainsKey(kv.Key)).ToList())
        {
            tr.GetObject(kv.Value, OpenMode.ForWrite).Erase();
        }

        if (wanted.Count == 0) return;

        // Text height in drawing units, shared by size estimates and new labels.
        var h = s.U(s.TextHeightM);
        var style = Labels.EnsureTextStyle(tr, db);
        // Model space is reopened for write lazily, only when a new label is actually created.
        BlockTableRecord? cs = null;
        // Rectangles of labels handled so far in this pass; later labels avoid them.
        var nbr = new List<Extents3d>();
        foreach (var (poleId, (pole, lines)) in wanted.Select(kv => (kv.Key, kv.Value)))
        {
            var content = FontSafe.Clean(Contents(lines));
            if (existing.TryGetValue(poleId, out var existingId)
                && tr.GetObject(existingId, OpenMode.ForRead) is MLeader keep)
            {
                // A kept label of a hidden pole is shown again; the predicate unhides only that
                // pole's key.
                if (hidden.Contains(SymbolEdits.Key(poleId))) SymbolEdits.Unhide(db, tr, code => code == SymbolEdits.Key(poleId));
                var stored = NzStore.Read(tr, keep) ?? new Dictionary<string, string>();
                // Missing anchor keys fall back to the pole's current position, which gives a zero
                // slide.
                var anchorP = new Point3d(ReadDouble(stored, NzStore.Anchor.X, pole.Position.X),
                    ReadDouble(stored, NzStore.Anchor.Y, pole.Position.Y), pole.Position.Z);
                var slide = pole.Position - anchorP;     // опора переехала — подпись едет с ней
                var mt = keep.MText;
                // A width above zero also triggers an update, which resets the width to 0 so the
                // text is not wrapped.
                if (mt.Contents != content || slide.Length > 1e-9 || mt.BackgroundFill != s.LabelMasks || mt.Width > 1e-9)
                {
                    keep.UpgradeOpen();
                    // The text keeps its offset from the pole: new location is the old one plus
                    // the pole's displacement.
                    var moved = keep.TextLocation + slide;
                    mt.Contents = content;
                    mt.Width = 0;
                    HouseLabels.ApplyLabelMask(mt, s.LabelMasks);
                    keep.MText = mt;
                    keep.TextLocation = moved;
                    // The vertex index comes from stored xdata, default 0; any exception is
                    // ignored so the rest of the update still runs.
                    try { keep.SetFirstVertex((int)ReadDouble(stored, NzStore.NbLinkLead, 0), pole.Position); } catch { }
                    stored.Remove(NzStore.AnchorCap); stored.Remove(NzStore.AnchorCapY);   // устаревшие имена
                    stored[NzStore.Anchor.X] = FormatNumber(pole.Position.X);
                    stored[NzStore.Anchor.Y] = FormatNumber(pole.Position.Y);
                    // The placement record is refreshed only if present, so it keeps matching the
                    // moved text and the label still counts as at its saved spot.
                    if (stored.ContainsKey(NzStore.InstallRehome))
                    {
                        stored[NzStore.InstallRehome] = FormatNumber(moved.X);
                        stored[NzStore.InstallRehomeY] = FormatNumber(moved.Y);
                    }
                    NzStore.Write(tr, keep, InstallLabels.Kind, stored, poleId);
                }
                mt.Dispose();

                // Полка стоит на месте, сохранённом при укладке.
                var where = keep.TextLocation;
                // True only when a placement record exists and the text sits on it within 1e-6; a
                // missing key reads as NaN, which fails both comparisons.
                var keepSaved = stored.ContainsKey(NzStore.InstallRehome)
                    && Math.Abs(ReadDouble(stored, NzStore.InstallRehome, double.NaN) - where.X) < 1e-6
                    && Math.Abs(ReadDouble(stored, NzStore.InstallRehomeY, double.NaN) - where.Y) < 1e-6;
                var nbSize = InstallLabels.TextSize(content.Split(Styles.LineBreak), h, 0);
                var nbW = nbSize.W;
                var nbH = nbSize.H;
                // Overlap with any label already placed in this pass.
                var settled = nbr.Any(n2 => InstallLabels.PointNearExtents(n2, where, nbW, nbH));

                // Re-placed when a label still at its saved spot crosses the route, or when it
                // overlaps an earlier label and is either at its saved spot or has neither a
                // placement record nor a Resident key. A label whose text no longer matches its
                // record stays where it is.
                if ((keepSaved && InstallLabels.IsAreaOccupied(db, tr, where, nbW, nbH))
                    || ((keepSaved || (!stored.ContainsKey(NzStore.InstallRehome) && !stored.ContainsKey(Housekeeper.Resident)))
                        && settled))
                {
                    var anchor = HouseLabels.FindFreeLabelSpot(db, tr, s, pole, [], nbW, nbH, h, nbr);
                    // The new spot is taken only if clear of both route and earlier labels;
                    // otherwise the label is left in place.
                    if (!InstallLabels.IsAreaOccupied(db, tr, anchor, nbW, nbH) && !nbr.Any(n2 => InstallLabels.PointNearExtents(n2, anchor, nbW, nbH)))
                    {
                        if (!keep.IsWriteEnabled) keep.UpgradeOpen();
                        keep.TextLocation = anchor;
                        where = anchor;
                        stored.Remove(NzStore.AnchorCap); stored.Remove(NzStore.AnchorCapY);   // устаревшие имена
                        stored[NzStore.InstallRehome] = FormatNumber(anchor.X);
                        stored[NzStore.InstallRehomeY] = FormatNumber(anchor.Y);
                        NzStore.Write(tr, keep, InstallLabels.Kind, stored, poleId);
                    }
                }
                // The text location is treated as the top-left corner, matching PointNearExtents
                // and IsAreaOccupied.
                nbr.Add(new Extents3d(new Point3d(where.X, where.Y - nbH, 0), new Point3d(where.X + nbW, where.Y, 0)));
                continue;
            }

            // Hidden poles get no new label.
            if (!hidden.Contains(SymbolEdits.Key(poleId)))
            {
                cs ??= (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var sz = InstallLabels.TextSize(content.Split(Styles.LineBreak), h, 0);
                var w = sz.W;
                var hh = sz.H;
                // The free spot is searched against the rectangles recorded so far, and this
                // label's rectangle is recorded before creation.
                var placed = HouseLabels.FindFreeLabelSpot(db, tr, s, pole, [], w, hh, h, nbr);
                nbr.Add(new Extents3d(new Point3d(placed.X, placed.Y - hh, 0), new Point3d(placed.X + w, placed.Y, 0)));
                var ml = new MLeader();
                ml.SetDatabaseDefaults(db);
                ml.ContentType = ContentType.MTextContent;
                var mtxt = new MText();
                mtxt.SetDatabaseDefaults(db);
                mtxt.TextStyleId = style;
                mtxt.TextHeight = h;
                mtxt.Contents = content;
                mtxt.Location = placed;
                // Text follows the view angle; a nonzero angle switches the leader to InsertAngle
                // so that angle is kept.
                DrawingMath.SetTextAngle(mtxt, DrawingMath.GetViewAngle(db));
                HouseLabels.ApplyLabelMask(mtxt, s.LabelMasks);
                if (System.Math.Abs(DrawingMath.GetTextAngle(mtxt)) > 1e-12) ml.TextAngleType = TextAngleType.InsertAngle;
                ml.MText = mtxt;
                ml.TextStyleId = style;
                ml.TextHeight = h;
                ml.EnableLanding = true;
                ml.EnableDogleg = false;
                // Gap and arrow scale with text height: 0.3·h and 0.8·h.
                ml.LandingGap = h * 0.3;
                ml.ArrowSize = h * 0.8;
                // The layer is ensured with color index 7.
                ml.LayerId = Drawing.EnsureLayer(db, tr, Styles.Layers.InstallLabels, 7);
                ml.SetTextAttachmentType(TextAttachmentType.AttachmentMiddleOfTop, LeaderDirectionType.LeftLeader);
                ml.SetTextAttachmentType(TextAttachmentType.AttachmentMiddleOfTop, LeaderDirectionType.RightLeader);
                // The returned index is stored as NbLinkLead so the update path moves the same
                // vertex later.
                var leaderIndex = ml.AddLeaderLine(pole.Position);
                ml.TextLocation = placed;
                cs.AppendEntity(ml);
                tr.AddNewlyCreatedDBObject(ml, add: true);
                // Xdata records the anchor for slide detection, the leader index, and the
                // placement spot that later decides keepSaved.
                NzStore.Write(tr, ml, InstallLabels.Kind, new Dictionary<string, string>
                {
                    [NzStore.Anchor.X] = FormatNumber(pole.Position.X),
                    [NzStore.Anchor.Y] = FormatNumber(pole.Position.Y),
                    [NzStore.NbLinkLead] = leaderIndex.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    [NzStore.InstallRehome] = FormatNumber(placed.X),
                    [NzStore.InstallRehomeY] = FormatNumber(placed.Y),
                }, poleId);
            }
        }
    }

    /// <summary>Пересекается ли прямоугольник с левым верхним углом <paramref name="corner"/> с габаритом.</summary>
    internal static bool PointNearExtents(Extents3d box, Point3d corner, double width, double height)
        => !(corner.X + width < box.MinPoint.X)
            && !(corner.X > box.MaxPoint.X)
            && !(corner.Y < box.MinPoint.Y)
            && !(corner.Y - height > box.MaxPoint.Y);

    /// <summary>Пересекает ли прямоугольник подписи какой-либо участок трассы.</summary>
    internal static bool IsAreaOccupied(Database db, Transaction tr, Point3d corner, double width, double height)
        => HouseLabels.CollectRouteSegments(db, tr)
            .Any(seg => HouseLabels.SegmentIntersectsRect(seg, corner.X, corner.Y - height, corner.X + width, corner.Y));

    /// <summary>
    /// A missing key yields null, which fails parsing and returns the fallback; invariant culture
    /// matches FormatNumber.
    /// </summary>
    private static double ReadDouble(Dictionary<string, string> values, string key, double fallback)
        => double.TryParse(values.GetValueOrDefault(key), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;

    /// <summary>
    /// Invariant culture keeps the decimal separator stable between writing and ReadDouble.
    /// </summary>
    internal static string FormatNumber(double value)
        => value.ToString(StringTable.NumberFormat(), System.Globalization.CultureInfo.InvariantCulture);
}
