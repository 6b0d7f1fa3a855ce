/*
 * Reports and edits cable lines and trenches in an AutoCAD drawing. It flags user-edited lines
 * that have neighbours, builds line descriptions and hover tips, matches old and new route
 * vertices, splits a trench polyline into kept ranges, writes trench data back to its polyline,
 * lists trenches and looks up pole rises. SplitTrench builds its report text with FindFreeSegments
 * and CumulativeLengths, and stores membership through ReadTrench and WriteTrench. Shared state
 * sits in EditState (the user-edited set, the pending lone-edit offer, declined keys and
 * per-database hover tips) and in the lazily filled _rises cache. All database reads and writes go
 * through the caller's Transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Изменённые пользователем линии (кроме перенесённых): для каждой — сообщение о соседних
    /// линиях, а первая такая линия предлагается к копированию, если её ещё не отклоняли.
    /// </summary>
    internal static List<string> OfferLoneEdits(Database db, Transaction tr, ProjectSettings settings, ISet<ObjectId> carried)
    {
        // The filter holds both the carried set and the edited set, so IsEditedNotCarried can test
        // each line against both as a method group.
        EditedLineFilter filter = new EditedLineFilter();
        filter.carried = carried;
        List<string> messages = new List<string>();
        filter.edited = EditState.UserEdited;
        // With no user edits nothing is scanned: the empty list is returned before any lines or
        // trenches are read from the database.
        if (filter.edited == null || filter.edited.Count <= 0)
        {
            return messages;
        }

        List<KlLineRecord> lines = AllLines(db, tr);
        List<TrenchRecord> trenches = AllTrenches(db, tr, settings);
        // Each edited line that was not carried is checked against every line and trench; a line
        // with no neighbours adds no message and no offer.
        foreach (KlLineRecord line in lines.Where(filter.IsEditedNotCarried))
        {
            List<(KlLineRecord, double)> nearby = FindNearbyLines(tr, settings, line, lines, trenches);
            if (nearby.Count == 0)
            {
                continue;
            }

            string names = string.Join(StringTable.GetString223(), nearby.Select(DelegateCache.Instance.CrossingOf));
            // The prompt is built for every such line but is kept only if this line becomes the
            // offer below.
            string prompt = $"{StringTable.LoneEditPart1()}{line.Name}{StringTable.LoneEditPart2()}{App.Num(1d, StringTable.CountFormat())}{StringTable.LoneEditPart3()}{(nearby.Count == 1 ? StringTable.LoneEditOne() : StringTable.LoneEditMany())}{StringTable.GetString53()}{names}{StringTable.LoneEditPart4()}{line.Name}{StringTable.GetString203()}";
            messages.Add($"{StringTable.LinePrefix()}{line.Name}{StringTable.LoneEditNotePart1()}{(nearby.Count == 1 ? StringTable.LoneEditOne() : StringTable.LoneEditMany())}{StringTable.GetString53()}{string.Join(StringTable.GetString223(), nearby.Select(DelegateCache.Instance.DescribeGap))}{StringTable.LoneEditNotePart2()}");
            // The FeederFailCount selector maps each neighbour to an ObjectId; with the line id
            // these form the key that is checked against declined offers.
            List<ObjectId> ids = nearby.Select(DelegateCache.Instance.FeederFailCount).ToList();
            // Only one offer is kept. Once LoneEditOffer has a value, later lines are skipped, and
            // a line whose key is in LoneDeclined is never offered again. A message is still added
            // for every line with neighbours.
            if (!EditState.LoneEditOffer.HasValue && !EditState.LoneDeclined.Contains(BuildMemberKey(line.Id, ids)))
            {
                EditState.LoneEditOffer = (line.Id, ids, prompt);
            }
        }

        return messages;
    }

    /// <summary>
    /// Описание линии: в каких траншеях она проложена и (по запросу) какие линии рядом.
    /// </summary>
    internal static string DescribeLine(Transaction tr, ProjectSettings settings, KlLineRecord line, KlPlan plan, bool withNearby)
    {
        // The context carries the line and the plan, so HasSharedLine and BuildTitle can be passed
        // as method groups.
        LineContext2 context = new LineContext2();
        context.Line5 = line;
        context.plan = plan;
        List<TrenchRecord> trenches = context.plan.Trenches.Where(context.HasSharedLine).ToList();
        // NoTrenchText is used when no trench of the plan shares the line; otherwise the trench
        // titles are wrapped in the list start and end texts.
        string text = trenches.Count == 0
            ? StringTable.NoTrenchText()
            : StringTable.TrenchListStart() + string.Join(StringTable.TrenchSeparator(), trenches.Select(context.BuildTitle)) + StringTable.TrenchListEnd();
        // Nearby lines are searched only on request. UpdateHoverTips passes false, so hover tips
        // list trenches only.
        if (withNearby)
        {
            List<(KlLineRecord, double)> nearby = FindNearbyLines(tr, settings, context.Line5, context.plan.Lines, context.plan.Trenches);
            if (nearby.Count > 0)
            {
                text = text + StringTable.NearbyListStart() + string.Join(StringTable.GetString223(), nearby.Select(DelegateCache.Instance.FeederCountProduct)) + StringTable.NearbyListEnd();
            }
        }

        return text;
    }

    /// <summary>Подсказки при наведении для всех линий плана — по одной на линию.</summary>
    internal static void UpdateHoverTips(Database db, Transaction tr, ProjectSettings settings, KlPlan plan)
    {
        // Tips are built in a fresh dictionary outside the lock. The lock guards only the swap
        // into EditState.HoverTips, so readers that lock the same object see either the old set
        // for this database or the complete new one.
        Dictionary<ObjectId, string> tips = new Dictionary<ObjectId, string>();
        foreach (KlLineRecord line in plan.Lines)
        {
            tips[line.Id] = StringTable.HoverTipPrefix() + line.Name + StringTable.HoverTipSeparator() + DescribeLine(tr, settings, line, plan, false);
        }

        lock (EditState.HoverTips)
        {
            EditState.HoverTips[db] = tips;
        }
    }

    /// <summary>
    /// Сопоставление вершин старого и нового маршрута: наибольшая общая подпоследовательность
    /// совпадающих точек, а между парами — вершины один к одному, если их поровну.
    /// </summary>
    internal static List<(int, int)> MatchRoutePoints(IReadOnlyList<Ixdavel.Core.Kl.RoutePoint> oldPoints,
        IReadOnlyList<Ixdavel.Core.Kl.RoutePoint> current, double toleranceM)
    {
        PointPairContext context = default;
        context.old = oldPoints;
        context.cur = current;
        context.ToleranceMeters = toleranceM;
        int oldCount = context.old.Count;
        int curCount = context.cur.Count;
        // common[i, j] is the length of the longest common subsequence of old[i..] and cur[j..],
        // where two points match when NodesCoincide within the tolerance. The extra zero row and
        // column are the empty-suffix base case.
        int[,] common = new int[oldCount + 1, curCount + 1];
        for (int i = oldCount - 1; i >= 0; i--)
        {
            for (int j = curCount - 1; j >= 0; j--)
            {
                // The table is filled from the end backwards, so both [i + 1, j + 1] and the two
                // neighbours are ready when needed.
                common[i, j] = NodesCoincide(i, j, ref context)
                    ? common[i + 1, j + 1] + 1
                    : Math.Max(common[i + 1, j], common[i, j + 1]);
            }
        }

        // This walks forward through both lists. A pair is taken when the points coincide and
        // taking it keeps the optimal length; otherwise it skips on the side that keeps the larger
        // value, preferring to skip an old point on ties.
        List<(int, int)> anchors = new List<(int, int)>();
        int oi = 0;
        int ci = 0;
        while (oi < oldCount && ci < curCount)
        {
            if (NodesCoincide(oi, ci, ref context) && common[oi, ci] == common[oi + 1, ci + 1] + 1)
            {
                anchors.Add((oi, ci));
                oi++;
                ci++;
            }
            else if (common[oi + 1, ci] >= common[oi, ci + 1])
            {
                oi++;
            }
            else
            {
                ci++;
            }
        }

        List<(int, int)> pairs = new List<(int, int)>();
        int prevOld = -1;
        int prevCur = -1;
        // A sentinel (oldCount, curCount) closes the last gap, and prevOld and prevCur start at -1
        // to open the first gap, so the vertices before the first anchor and after the last one
        // are handled too.
        foreach ((int anchorOld, int anchorCur) in anchors.Concat(new[] { (oldCount, curCount) }))
        {
            int oldGap = anchorOld - prevOld - 1;
            int curGap = anchorCur - prevCur - 1;
            // Example: anchors (0,0) and (4,4) leave gaps of 3 and 3, giving (1,1), (2,2), (3,3).
            // If the old side had 3 points in a gap and the current side had 2, those vertices
            // stay unmatched.
            if (oldGap == curGap)
            {
                for (int k = 1; k <= oldGap; k++)
                {
                    pairs.Add((prevOld + k, prevCur + k));
                }
            }

            // The sentinel itself is not a real vertex and is never added; the result is ascending
            // on both indexes.
            if (anchorOld < oldCount)
            {
                pairs.Add((anchorOld, anchorCur));
            }

            prevOld = anchorOld;
            prevCur = anchorCur;
        }

        return pairs;
    }

    /// <summary>Какие линии проложены в траншее — для текста отчёта.</summary>
    internal static string DescribeTrenchLayout(KlPlan plan, TrenchRecord trench)
    {
        TrenchContext2 context = new TrenchContext2();
        context.Trench = trench;
        // This collects the names of layout lines for which HasTrenchSpansWithoutPieces holds for
        // this trench, sorted with NaturalComparer so numbered names sort in numeric order.
        List<string> names = plan.Layout.Values
            .Where(context.HasTrenchSpansWithoutPieces)
            .Select(DelegateCache.Instance.LayoutLineName)
            .OrderBy(DelegateCache.Instance.PassthroughThird, NaturalComparer.Instance)
            .ToList();
        // Several names use the plural wrapper and one name the singular; with no lines
        // GetString30 is returned.
        if (names.Count != 0)
        {
            if (names.Count != 1)
            {
                return StringTable.LinesPrefix() + string.Join(StringTable.GetString223(), names) + StringTable.LinesSuffix();
            }

            return StringTable.LinePrefix() + names[0] + StringTable.LineSuffix();
        }

        return StringTable.GetString30();
    }

    internal static string CumulativeLengths(List<(double, double)> drop)
    {
        // Each range is formatted by DescribeRange and joined with RangeSeparator; an empty list
        // gives an empty string.
        return string.Join(StringTable.RangeSeparator(), drop.Select(DelegateCache.Instance.DescribeRange));
    }

    /// <summary>
    /// Оставляет от траншеи только участки keep: первый — на месте, остальные — новыми
    /// траншеями с теми же настройками; без участков траншея снимается с линий.
    /// </summary>
    internal static string SplitTrench(Database db, Transaction tr, KlPlan plan, TrenchRecord trench, List<(double, double)> keep)
    {
        TrenchMemberFinder finder = new TrenchMemberFinder();
        finder.plan = plan;
        finder.trench = trench;
        // The shown name and the gap text are taken from the trench and the unfiltered keep list
        // before ranges shorter than a metre are dropped.
        string shown = TrenchShown(finder.plan, finder.trench);
        string gaps = CumulativeLengths(FindFreeSegments(keep, finder.trench.LengthM));
        // This flag separates "nothing requested" from "every range was dropped by the filter".
        // Only in the first case does the removal message list the trench's lines.
        bool keepWasEmpty = keep.Count == 0;
        keep = keep.Where(DelegateCache.Instance.IsAtLeastOneMeter).ToList();
        finder.rec = ReadTrench(tr, finder.trench.Id);
        // If the trench record cannot be read, GetString30 is returned and nothing is changed.
        if (finder.rec == null)
        {
            return StringTable.GetString30();
        }

        if (keep.Count == 0)
        {
            string layout = keepWasEmpty ? DescribeTrenchLayout(finder.plan, finder.trench) : StringTable.GetString30();
            // Every member is detached through RemoveMembers; the polyline geometry is left
            // untouched on this path.
            RemoveMembers(db, tr, finder.rec, finder.rec.Members.ToList(), new List<string>(), shown);
            if (layout.Length <= 0)
            {
                return $"{StringTable.TrenchPrefix()}{shown}{StringTable.TrenchRemovedPart()}{App.Num(1d, StringTable.CountFormat())}{StringTable.TrenchRemovedEnd()}";
            }

            return $"{StringTable.TrenchPrefix()}{shown}{StringTable.TrenchRemovedWithPart()}{layout}{StringTable.TrenchRemovedWithEnd()}";
        }

        Polyline polyline = (Polyline)tr.GetObject(finder.trench.Id, OpenMode.ForWrite);
        // The scale converts metres to drawing units. A 500-unit polyline stored as 250 m gives 2,
        // so the range (10, 40) m is cut at 20..80 units. A zero stored length falls back to 1.
        double scale = finder.trench.LengthM > 0d ? polyline.Length / finder.trench.LengthM : 1d;
        double width = 0d;
        // Any exception from ConstantWidth leaves the width at 0, which is then used for every
        // vertex added below.
        try
        {
            width = polyline.ConstantWidth;
        }
        catch
        {
        }

        List<string> added = new List<string>();
        // Ranges after the first become new polylines in the same owner block with the original
        // elevation and layer. Their settings are copied by saving to a dictionary and loading
        // back.
        for (int i = 1; i < keep.Count; i++)
        {
            Polyline piece = new Polyline { Elevation = polyline.Elevation, LayerId = polyline.LayerId };
            foreach ((Point2d point, double bulge) in StretchVerts(polyline, keep[i].Item1 * scale, keep[i].Item2 * scale))
            {
                piece.AddVertexAt(piece.NumberOfVertices, point, bulge, width, width);
            }

            ObjectId pieceId = ((BlockTableRecord)tr.GetObject(polyline.OwnerId, OpenMode.ForWrite)).AppendEntity(piece);
            tr.AddNewlyCreatedDBObject(piece, true);
            Dictionary<string, string> stored = new Dictionary<string, string>();
            finder.rec.Settings.Save(stored, StringTable.GetString30());
            TrenchRecord created = new TrenchRecord
            {
                Id = pieceId,
                Name = NextTrenchName(db, tr, ProjectSettings.Load(db)),
                Settings = TrenchSettings.Load(stored, StringTable.GetString30()),
                Drawn = finder.rec.Drawn,
                Work = finder.rec.Work
            };
            // Members of each new piece are those FindMembersInRange picks for that range. The
            // record is written before MoveBelowFirstMatch is called with the new entity.
            created.Members.AddRange(finder.FindMembersInRange(keep[i]));
            WriteTrench(tr, created, false);
            MoveBelowFirstMatch(db, tr, pieceId, created.Members);
            added.Add(StringTable.NewTrenchRangePrefix() + App.Num(keep[i].Item1, StringTable.LengthFormat()) + StringTable.RangeDash() + App.Num(keep[i].Item2, StringTable.LengthFormat()));
        }

        // The first range stays on the original entity. Its membership is rewritten only when the
        // trench was split; with a single range the members stay as they were.
        List<ObjectId> firstMembers = finder.FindMembersInRange(keep[0]);
        if (keep.Count > 1)
        {
            finder.rec.Members.Clear();
            finder.rec.Members.AddRange(firstMembers);
            WriteTrench(tr, finder.rec, false);
        }

        // The new vertices are computed from the unmodified geometry. They are appended after the
        // existing ones, and the original oldCount vertices are then removed from the front, so
        // the entity keeps its ObjectId and is never emptied mid-edit.
        var vertices = StretchVerts(polyline, keep[0].Item1 * scale, keep[0].Item2 * scale);
        int oldCount = polyline.NumberOfVertices;
        for (int k = 0; k < vertices.Count; k++)
        {
            polyline.AddVertexAt(oldCount + k, vertices[k].Item1, vertices[k].Item2, width, width);
        }

        for (int k = 0; k < oldCount; k++)
        {
            polyline.RemoveVertexAt(0);
        }

        // The message says "split" when new trenches were created and "trimmed" otherwise; both
        // list the uncovered gaps.
        if (added.Count != 0)
        {
            return $"{StringTable.TrenchPrefix()}{shown}{StringTable.TrenchSplitPart()}{gaps}{StringTable.TrenchSplitNewPart()}{string.Join(StringTable.GetString223(), added)}{StringTable.TrenchSplitEnd()}";
        }

        return $"{StringTable.TrenchPrefix()}{shown}{StringTable.TrenchTrimPart()}{gaps}{StringTable.TrenchTrimEnd()}";
    }

    /// <summary>Промежутки длиннее OverhangM, не покрытые участками keep, на длине траншеи.</summary>
    internal static List<(double, double)> FindFreeSegments(List<(double, double)> keep, double lengthM)
    {
        List<(double, double)> gaps = new List<(double, double)>();
        double reached = 0d;
        // Ranges are taken in the order given by RangeStartThird, and reached tracks the furthest
        // covered end, so overlapping or nested ranges never create a gap. Example: length 100
        // with keep (20,40) and (60,100) gives gaps (0,20) and (40,60), each kept only if longer
        // than OverhangM. An empty keep gives (0, lengthM).
        foreach ((double, double) range in keep.OrderBy(DelegateCache.Instance.RangeStartThird))
        {
            if (range.Item1 - reached > OverhangM)
            {
                gaps.Add((reached, range.Item1));
            }

            reached = Math.Max(reached, range.Item2);
        }

        if (lengthM - reached > OverhangM)
        {
            gaps.Add((reached, lengthM));
        }

        return gaps;
    }

    /// <summary>
    /// Запись траншеи в полилинию: имя, состав, флаги, вершины траншеи и её линий
    /// (сохранённые снимки вершин линий берутся, пока не требуются новые), закрепления.
    /// </summary>
    public static void WriteTrench(Transaction tr, TrenchRecord t, bool snapshots = false)
    {
        TrenchMemberCheck check = new TrenchMemberCheck();
        check.trench = t;
        Polyline polyline = (Polyline)tr.GetObject(check.trench.Id, OpenMode.ForWrite);
        // The data already stored on the polyline is read before being overwritten, so earlier
        // member vertex snapshots can be carried over.
        Dictionary<string, string> stored = NzStore.Read(tr, polyline);
        Dictionary<string, string> values = new Dictionary<string, string>
        {
            [StringTable.KeyName()] = check.trench.Name,
            [StringTable.KeyMembers()] = string.Join(StringTable.GetString149(), check.trench.Members.Where(DelegateCache.Instance.IsValidIdAlt).Select(HandleOf))
        };
        // Flags are written only when true, so a missing key stands for false.
        if (check.trench.Drawn)
        {
            values[StringTable.KeyDrawn()] = StringTable.GetString13();
        }

        if (check.trench.Work)
        {
            values[StringTable.KeyWork()] = StringTable.GetString13();
        }

        if (check.trench.OneTrench)
        {
            values[StringTable.KeyOneTrench()] = StringTable.GetString13();
        }

        values[StringTable.KeyVertices()] = SerializeVertices(polyline);
        foreach (ObjectId member in check.trench.Members.Where(DelegateCache.Instance.IsUsableId))
        {
            // Unless snapshots is requested, a previously saved vertex snapshot of the member is
            // kept as it is. The current vertices are serialized only when no snapshot exists or
            // snapshots is true, and members that are not polylines get no entry.
            if (!snapshots)
            {
                string saved = stored?.GetValueOrDefault(StringTable.KeyMemberVerticesPrefix() + HandleOf(member));
                if (!string.IsNullOrEmpty(saved))
                {
                    values[StringTable.KeyMemberVerticesPrefix() + HandleOf(member)] = saved;
                    continue;
                }
            }

            if (tr.GetObject(member, OpenMode.ForRead) is Polyline memberPolyline)
            {
                values[StringTable.KeyMemberVerticesPrefix() + HandleOf(member)] = SerializeVertices(memberPolyline);
            }
        }

        // Pins are written only for ids that IsMemberOfTrench accepts, and the key is omitted when
        // none remain.
        List<KeyValuePair<ObjectId, int>> pins = check.trench.Pins.Where(check.IsMemberOfTrench).ToList();
        if (pins.Count > 0)
        {
            values[StringTable.KeyPins()] = string.Join(StringTable.GetString149(), pins.Select(DelegateCache.Instance.DescribeHandleCount));
        }

        // The settings are saved into the same dictionary as the fixed keys before everything is
        // written under TrenchStoreName.
        check.trench.Settings.Save(values, StringTable.GetString30());
        NzStore.Write(tr, polyline, StringTable.TrenchStoreName(), values, StoreMembers(values, check.trench.Id, check.trench.Members));
        check.trench.Copied = false;
    }

    /// <summary>Все траншеи пространства модели с длиной в метрах, по имени.</summary>
    public static List<TrenchRecord> AllTrenches(Database db, Transaction tr, ProjectSettings s)
    {
        List<TrenchRecord> trenches = new List<TrenchRecord>();
        BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in modelSpace)
        {
            // Only entities with the polyline DXF name are tried, and ReadTrench returns null for
            // those without trench data.
            if (id.ObjectClass.DxfName == StringTable.PolylineDxfName())
            {
                TrenchRecord trench = ReadTrench(tr, id);
                if (trench != null)
                {
                    // The length in metres is the drawing length times MetersPerUnit, with 1 used
                    // when that setting is unset.
                    trench.LengthM = ((Polyline)tr.GetObject(id, OpenMode.ForRead)).Length * s.MetersPerUnit.GetValueOrDefault(1d);
                    trenches.Add(trench);
                }
            }
        }

        return trenches.OrderBy(DelegateCache.Instance.TrenchName2, NaturalComparer.Instance).ToList();
    }

    /// <summary>
    /// Отметка столба по марке из справочника: (отметка, номер строки, имя). Справочник
    /// загружается при первом обращении; нечитаемый файл даёт пустой справочник.
    /// </summary>
    public static (double, int, string)? PoleRise(string mark)
    {
        // The cache is assigned before loading, so the file is read at most once. A failed read
        // leaves an empty or partly filled dictionary for every later call.
        if (_rises == null)
        {
            // Keys are compared ordinally, so marks are case-sensitive, and a duplicate mark in
            // the file overwrites the earlier entry.
            _rises = new Dictionary<string, (double, int, string)>(StringComparer.Ordinal);
            try
            {
                using JsonDocument document = JsonDocument.Parse(File.ReadAllText(Path.Combine(App.RootDir,
                    StringTable.GetString190(), StringTable.GetString107(), StringTable.PoleRisesFileName())));
                foreach (JsonElement item in document.RootElement.GetProperty(StringTable.PoleRisesArrayKey()).EnumerateArray())
                {
                    string name = item.GetProperty(StringTable.MarkKey()).GetString() ?? StringTable.GetString30();
                    double rise = item.GetProperty(StringTable.RiseKey()).GetDouble();
                    int number = item.GetProperty(StringTable.NumberKey()).GetInt32();
                    _rises[name] = (rise, number, item.GetProperty(StringTable.GetString42()).GetString() ?? StringTable.GetString30());
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is KeyNotFoundException)
            {
            }
        }

        if (!_rises.TryGetValue(mark, out var found))
        {
            return null;
        }

        return found;
    }
}
