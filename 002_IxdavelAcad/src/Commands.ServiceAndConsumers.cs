/*
 * Handles service-entry commands: placing a new VRU beside a pole, editing and copying consumer
 * loads, describing where a route is fed from, and mirroring entry multileaders. Each command
 * reloads ProjectSettings from the database, reads drawing data in one transaction, shows prompts
 * or modal windows outside it, then writes in another transaction that ends with
 * DistributionBoard.SyncLines or Labels.Sync so derived lines and labels follow the edited
 * records. PlaceServicePole snapshots model space before inserting, so a cancelled edit can be
 * rolled back with EraseUnlisted. GetRouteLines sets its route id only for multi-circuit routes,
 * and SetRouteCircuit writes a pick back only to such a route.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Loads;
namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Resolves a VRU from the current selection or, failing that, from one picked entity, and
    /// hands it to ConnectServiceBranch; it stops early when the project settings are incomplete or
    /// the pick is cancelled.
    /// </summary>
    void UpdateServiceLabel()
    {
        var doc = Doc!;
        var ed = doc.Editor;
        var db = doc.Database;
        var settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings)) return;
        EnsureLabelBlock(db);
        var vru = FindVruOnSelection(doc);
        if (vru == null)
        {
            var r = ed.GetEntity(new PromptEntityOptions(
                "\nВыберите ВРУ или линию подводки ввода"));
            if (r.Status != PromptStatus.OK) return;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The picked entity may be the VRU block itself or the service line leading to it;
                // OfService is tried only when Read finds no VRU.
                vru = DistributionBoard.Read(tr, r.ObjectId) ?? DistributionBoard.OfService(tr, r.ObjectId);
                tr.Commit();
                if (vru == null) { Report("Выбери ВРУ или линию подводки ввода."); return; }
            }
        }
        ConnectServiceBranch(doc, vru.Id, settings);
    }

    /// <summary>
    /// Builds the report shown when a new VRU would land on an existing house; when the feeding
    /// pole cannot be read, the parentheses stay empty.
    /// </summary>
    internal static string BuildServiceCaption(Transaction tr, VruRecord vru)
    {
        var pole = Drawing.ReadPole(tr, vru.PoleId)?.Number;
        var where = pole != null ? $"подводка от опоры № {pole}" : "";
        return $"{DistributionBoard.Caption(vru)} ({where}) уже на этом месте. Новый ввод не добавлен.";
    }

    [CommandMethod("NZ_VVOD", CommandFlags.UsePickSet)]
    public void DrawService() => ErrorLog.Run("Новый ввод", PlaceServicePole);

    /// <summary>
    /// Flow: pick the feeding pole, place the VRU with a jig, optionally switch to a nearer service
    /// pole, snapshot model space, insert the record, then open the VRU editor and undo the
    /// insertion if that editor is cancelled.
    /// </summary>
    void PlaceServicePole()
    {
        var doc = Doc!;
        var ed = doc.Editor;
        var db = doc.Database;
        var settings = ProjectSettings.Load(db);
        // Stops when meters-per-unit cannot be established, because the distance shown below
        // depends on it.
        if (!EnsureMetersPerUnit(settings)) return;
        EnsureLabelBlock(db);
        var fromPole = PickPole(doc, "Фидерный ВРУ");
        if (fromPole == null) return;

        var start = PlaceJig.Pick(ed, $"\nВРУ на опоре № {fromPole.Number}" +
            "\nУкажите место ВРУ ", PlaceJig.VruSign(settings, $"Опора № {fromPole.Number}"),
            fromPole.Position);
        if (start == null) return;
        var at = start.Value;

        PoleRecord? to;
        using (var scan = db.TransactionManager.StartOpenCloseTransaction())
            to = DistributionBoard.NearestServicePole(db, scan, fromPole.Id, at, settings);
        if (to != null)
        {
            // The distance is measured in the XY plane and converted to metres; for example 25
            // drawing units at 0.5 m per unit gives 12.5, printed as "12.5" with the "0.#" format.
            var moved = new Point2d(to.Position.X, to.Position.Y)
                .GetDistanceTo(new Point2d(at.X, at.Y)) *
                settings.MetersPerUnit.GetValueOrDefault(1);
            // In console mode the switch to the nearer pole is accepted without asking.
            if (App.IsConsole || Confirm("Новый фидер будет запитан столбом № " +
                    to.Number + " (" + to.Mark + ", переход на новую ветку магистрали, расстояние от ВРУ № " +
                    fromPole.Number + ": " + App.Num(moved, "0.#") + " м" + ").\nНачать новый ввод от столба № " +
                    to.Number + " вместо № " + fromPole.Number + "?"))
                fromPole = to;
        }

        // Ids of every model-space entity before the insertion; EraseUnlisted later keeps only
        // these if the user cancels.
        HashSet<ObjectId> before;
        using (var scan = db.TransactionManager.StartOpenCloseTransaction())
            before = ((BlockTableRecord)scan.GetObject(
                SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().ToHashSet();

        VruRecord vru;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var house = DistributionBoard.HouseAt(db, tr, at, settings);
            // An existing house VRU at the point is reported and opened for editing instead;
            // returning without Commit leaves the drawing unchanged.
            if (house != null)
            {
                Report(BuildServiceCaption(tr, house));
                if (!App.IsConsole) ApplyVruChanges(doc, house, settings, false);
                return;
            }
            var pole = (BlockReference)tr.GetObject(fromPole.Id, OpenMode.ForRead);
            var owner = (BlockTableRecord)tr.GetObject(pole.OwnerId, OpenMode.ForWrite);
            // The VRU takes the pole's Z so it lies in the same plane as the pole block, and it
            // starts unnamed with the project's default entry grounding.
            vru = new VruRecord
            {
                Position = new Point3d(at.X, at.Y, pole.Position.Z),
                Name = "",
                PoleId = fromPole.Id,
                End = "",
                EntryGround = settings.EntryGroundDefault
            };
            // A new VRU starts with exactly one default house consumer so the load calculation has
            // something to work with.
            vru.Consumers.Add(App.HouseDefaults(new Consumer
            {
                Kind = ConsumerKind.House,
                Count = 1,
                Phases = 1,
                HeatingKw = 10,
                Source = "117-ТМ-24"
            }));

            DistributionBoard.Insert(db, tr, owner, vru, settings);
            DistributionBoard.SyncLines(db, tr, settings);
            tr.Commit();
        }
        ed.UpdateScreen();
        // The transaction is already committed here, so a cancelled editor is undone by erasing
        // every entity that was not in the earlier snapshot.
        if (!App.IsConsole && !ApplyVruChanges(doc, vru, settings, true))
        {
            EraseUnlisted(db, settings, before);
            App.Message("Перемещение отменено.");
        }
    }

    [CommandMethod("NZ_VYNOSKA_OTRAZIT", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void FlipLeader() => ErrorLog.Run("Линия ввода", DelegateCache.Instance.SelectAndApply);

    /// <summary>
    /// Mirrors the text of entry multileaders across their first leader vertex and marks each one
    /// as manually placed; it returns how many were changed.
    /// </summary>
    internal static int CollectPeakLoads(Database db, Transaction tr, ProjectSettings settings,
        IEnumerable<ObjectId> ids)
    {
        var flipped = 0;
        // Text height is converted from metres to drawing units so the measured width matches the
        // coordinates used below.
        var cap = settings.ToUnits(settings.TextHeightM);
        foreach (var id in ids)
        {
            // Checking the DXF class name first avoids opening objects that are not multileaders.
            if (id.IsErased || id.ObjectClass.DxfName != "MULTILEADER") continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not MLeader ml) continue;
            var data = NzStore.Read(tr, ml);
            var kind = data?.GetValueOrDefault("kind");
            // Only leaders tagged "vvod" or "fider" in the stored data are mirrored; all others
            // are left untouched.
            if (kind is not ("vvod" or "fider")) continue;
            if (ml.ContentType != ContentType.MTextContent) continue;
            var src = ml.MText;

            // Width is measured over each MText paragraph, split on the "\P" paragraph code.
            var (width, _) = InstallLabels.TextSize(
                src.Contents.Split(["\\P"], StringSplitOptions.None), cap, 0);
            src.Dispose();

            Point3d firstVertex;
            // When the leader has no readable first vertex, the linked pole's position is used,
            // and failing that the text location itself.
            try
            {
                firstVertex = ml.GetFirstVertex(0);
            }
            catch
            {
                var poleId = NzStore.ReadLink(tr, ml);
                firstVertex = Drawing.ReadPole(tr, poleId)?.Position ?? ml.TextLocation;
            }
            var rest = ml.TextLocation;
            // Reflects the text block about the vertex: with vertex X 10, text X 12 and width 3,
            // the text spans 12 to 15 and moves to 5, so it spans 5 to 8 on the other side.
            var newX = 2 * firstVertex.X - rest.X - width;
            ml.UpgradeOpen();
            ml.TextLocation = new Point3d(newX, rest.Y, rest.Z);
            // Automatic placement keys are dropped and "manual" is set, so later automatic layout
            // can tell this leader was placed by hand; data is non-null because kind matched
            // above.
            data!.Remove("kind");
            data.Remove("hook");
            data.Remove("pick");
            data.Remove("pickMoved");
            data["manual"] = "1";
            NzStore.Write(tr, ml, kind, data, NzStore.ReadLink(tr, ml));
            flipped++;
        }
        return flipped;
    }

    /// <summary>
    /// Erases every model-space entity whose id is not in the given set, then resyncs lines and
    /// labels, and returns how many were erased.
    /// </summary>
    internal static int EraseUnlisted(Database db, ProjectSettings settings,
        HashSet<ObjectId> after)
    {
        var removed = 0;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            foreach (var id in (BlockTableRecord)tr.GetObject(
                        SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (after.Contains(id) || id.IsErased) continue;
                tr.GetObject(id, OpenMode.ForWrite).Erase();
                removed++;
            }
            DistributionBoard.SyncLines(db, tr, settings);
            Labels.Sync(db, tr, settings);
            tr.Commit();
            return removed;
        }
    }

    [CommandMethod("NZ_POTREBITELI", CommandFlags.UsePickSet)]
    public void Consumers() => ErrorLog.Run("Нагрузки",
        EditConsumers);

    /// <summary>
    /// Resolution order: a VRU in the selection opens the VRU editor; otherwise exactly one
    /// selected pole is used; otherwise one picked entity is tried as a VRU, then as a label of a
    /// pole, then as a pole.
    /// </summary>
    void EditConsumers()
    {
        var doc = Doc!;
        var db = doc.Database;
        var settings = ProjectSettings.Load(db);
        EnsureLabelBlock(db);

        var vru = FindVruOnSelection(doc);
        if (vru != null) { ApplyVruChanges(doc, vru, settings, false); return; }

        var supported = CollectPoles(doc, true);
        var pole = supported.Count == 1 ? supported[0] : null;
        if (pole == null)
        {
            var r = doc.Editor.GetEntity(new PromptEntityOptions(
                "\nВыберите ВРУ или линию подводки ввода (столбик или табличку)"));
            if (r.Status != PromptStatus.OK) return;
            VruRecord? picked;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                picked = DistributionBoard.Read(tr, r.ObjectId);
                var owner = Labels.PoleOf(tr, r.ObjectId);
                // Labels.PoleOf gives a null id when the pick is not a label, in which case the
                // picked entity itself is read as a pole.
                pole = picked != null ? null : Drawing.ReadPole(tr,
                    owner.IsNull ? r.ObjectId : owner);
                tr.Commit();
            }
            if (picked != null) { ApplyVruChanges(doc, picked, settings, false); return; }
            if (pole == null) { Report("Выбери ВРУ или линию подводки ввода — столбик или табличку."); return; }
        }

        string spot;
        ObjectId routeId;
        ConsumersWindow.LinesData? picker;
        // The route description and circuit list are gathered before the modal dialog so that no
        // transaction stays open while it is shown.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var rid = FindRouteForPole(db, tr, pole, settings);
            spot = rid.IsNull ? "" : DescribeRouteSource(db, tr, rid, settings);
            picker = GetRouteLines(db, tr, pole.Id, settings, out routeId);
            tr.Commit();
        }

        var header = $"Опора № {pole.Number} {pole.Mark}.";
        var consumers = ShowConsumersDialog(header, spot, pole.Consumers,
            settings.LoadMethod, settings.Ice, lines: picker);
        if (consumers == null) return;
        // A changed load method is a project-wide setting, so it is saved to the database
        // immediately.
        if (consumers.Value.Method != settings.LoadMethod)
        {
            settings.LoadMethod = consumers.Value.Method;
            settings.Save(db);
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // The pole is read again because it may have been erased while the dialog was open.
            var myPole = Drawing.ReadPole(tr, pole.Id);
            if (myPole == null) { Report("Опора больше не в чертеже."); return; }
            myPole.Consumers = consumers.Value.List;
            // Picked is written back only when the route offered more than one circuit, which is
            // also the only case in which routeId is set.
            if (picker != null && picker.Picked > 0)
                SetRouteCircuit(tr, routeId, picker.Picked);
            Drawing.WritePole(tr, (BlockReference)tr.GetObject(myPole.Id, OpenMode.ForWrite),
                myPole);
            Labels.Sync(db, tr, settings);
            tr.Commit();
        }
        // The count is the sum of consumer counts, so consumers with counts 3 and 1 report 4.
        App.Message($"Опора № {pole.Number}: потребители обновлены " +
            $"({consumers.Value.List.Sum(c => c.Count)} шт.).");
    }

    /// <summary>
    /// Walks upstream from a route, at most 50 hops, following each route's start pole to the route
    /// that pole sits on, until a source substation is found.
    /// </summary>
    internal static string DescribeRouteSource(Database db, Transaction tr, ObjectId routeId,
        ProjectSettings settings)
    {
        // The first start pole met on the way up; when set, the text reads as feeding through that
        // pole rather than directly.
        string? firstPole = null;
        for (var step = 0; step < 50; step++)
        {
            var route = Drawing.ReadRoute(tr, routeId, settings);
            if (route == null) break;
            var tp = FeedChecks.Read(tr, route.SourceId);
            if (tp != null)
            {
                if (firstPole != null)
                    return $"{StringTable.ViaPole()}{firstPole}{StringTable.AlongLine()}" +
                        $"{route.LineName}{StringTable.FromSubstation()}{tp.Name}";
                return $"{(route.Circuits.Count > 1 ? StringTable.CircuitsOfLines() : StringTable.CircuitOfLine())}" +
                    $"{StringTable.GetString53()}{route.LineNames}{StringTable.FromSubstation()}{tp.Name}";
            }
            // A route with no start pole may be fed by cable; the first cable feed whose source
            // reads as a substation is used.
            if (route.StartPoleId.IsNull)
            {
                var feed = CableLayout.CableFeeds(db, tr, routeId)
                    .FirstOrDefault(f => FeedChecks.Read(tr, f.Item3) != null);
                if (feed.Item1 != null)
                {
                    var feedTp = FeedChecks.Read(tr, feed.Item3);
                    if (feedTp != null)
                    {
                        if (firstPole != null)
                            return $"{StringTable.ViaPole()}{firstPole}{StringTable.AlongLine()}" +
                                $"{feed.Item1.Name}{StringTable.FromSubstation()}{feedTp.Name}";
                        return $"{StringTable.CableLine()}{feed.Item1.Name}{StringTable.FromSubstation()}" +
                            $"{feedTp.Name}{StringTable.AtPole()}{feed.Item2.Number}{StringTable.CloseParen()}";
                    }
                }
            }
            var startPole = route.StartPoleId.IsNull ? null : Drawing.ReadPole(tr, route.StartPoleId);
            // The walk ends when there is no start pole or that pole is not on another route.
            if (startPole == null || startPole.RouteId.IsNull) break;
            firstPole ??= startPole.Number;
            routeId = startPole.RouteId;
        }
        return firstPole != null
            ? StringTable.ViaPole() + firstPole + StringTable.SubstationNotFound()
            : StringTable.SourceNotFound();
    }

    /// <summary>
    /// Returns null when the window is closed with anything but a true result; otherwise the edited
    /// list and the chosen load method.
    /// </summary>
    static (List<Consumer> List, string Method)? ShowConsumersDialog(string header, string sub,
        List<Consumer> consumers, string method, string ice,
        ConsumersWindow.VruData? vru = null, ConsumersWindow.LinesData? lines = null)
    {
        var window = new ConsumersWindow(header, sub, consumers, method, ice, vru, lines);
        if (!Modal.Show(window).GetValueOrDefault()) return null;
        return (window.Result, window.MethodValue);
    }

    /// <summary>
    /// Returns circuit choices only for a route with more than one circuit; for no route, an erased
    /// route or a single circuit it returns null and routeId stays null.
    /// </summary>
    internal static ConsumersWindow.LinesData? GetRouteLines(Database db, Transaction tr,
        ObjectId poleId, ProjectSettings settings, out ObjectId routeId)
    {
        routeId = ObjectId.Null;
        var pole = Drawing.ReadPole(tr, poleId);
        if (pole == null) return null;
        // A pole without a stored route id is matched to a route by FindRouteForPole.
        var rid = pole.RouteId.IsNull ? FindRouteForPole(db, tr, pole, settings) : pole.RouteId;
        if (rid.IsNull || rid.IsErased) return null;
        var route = Drawing.ReadRoute(tr, rid, settings);
        if (route?.Circuits is not { Count: > 1 }) return null;
        routeId = rid;
        return new ConsumersWindow.LinesData
        {
            Lines = route.Circuits.Select(c => (c.Number, c.LineName)).ToList(),
            Default = route.PickedCircuit
        };
    }

    /// <summary>
    /// Stores the chosen circuit number on the route polyline; null ids and numbers below 1 are
    /// ignored, and 2 is stored as "2" in invariant culture.
    /// </summary>
    internal static void SetRouteCircuit(Transaction tr, ObjectId routeId, int circuit)
    {
        if (routeId.IsNull || circuit < 1) return;
        Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(routeId, OpenMode.ForWrite),
            data => data["circuit"] = circuit.ToString(CultureInfo.InvariantCulture));
    }

    [CommandMethod("NZ_POTREBITELI_KOPIYA", CommandFlags.UsePickSet)]
    public void CopyConsumers() => ErrorLog.Run("Копия потребителей",
        CopyConsumersToPoles);

    /// <summary>
    /// Copies the source pole's consumers as clones onto every selected pole except the source;
    /// existing consumers on targets are replaced after confirmation.
    /// </summary>
    void CopyConsumersToPoles()
    {
        var doc = Doc!;
        var ed = doc.Editor;
        var db = doc.Database;
        var settings = ProjectSettings.Load(db);
        EnsureLabelBlock(db);

        var src = PickPole(doc, "копий (потребителей и разворота)");
        if (src == null) return;
        if (src.Consumers.Count == 0)
        {
            Report($"У ВРУ № {src.Number} нет потребителей — нечего копировать.");
            return;
        }

        // The implied selection is cleared so the pick set used for the source is not reused as
        // the targets.
        ed.SetImpliedSelection(Array.Empty<ObjectId>());
        var sel = ed.GetSelection(new PromptSelectionOptions
        {
            MessageForAdding = $"\nВыберите ВРУ для копирования потребителей № {src.Number}" +
                " — на опорах или вводы от них (клавишей Esc)"
        }, new SelectionFilter([new TypedValue(0, "INSERT")]));
        if (sel.Status != PromptStatus.OK) return;

        var applied = 0;
        var withOwn = 0;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var targets = sel.Value.GetObjectIds()
                .Where(id => id != src.Id)
                .Select(id => Drawing.ReadPole(tr, id))
                .Where(p => p != null).Select(p => p!)
                .ToList();
            // Returning inside the transaction without Commit discards it, and nothing has been
            // written yet.
            if (targets.Count == 0)
            {
                Report("Выбранные ВРУ не подходят для копирования (или выбран сам источник — " +
                    "его нельзя заменить самим собой).");
                return;
            }

            var overwritten = targets.Count(p => p.Consumers.Count > 0);
            if (overwritten > 0)
                if (!Confirm($"У {overwritten} из выбранных вводов уже есть свои " +
                        $"потребители — они будут заменены на потребители ВРУ № {src.Number}. " +
                        "Продолжить?")) return;

            var srcRoute = src.RouteId.IsNull ? FindRouteForPole(db, tr, src, settings) : src.RouteId;
            foreach (var pole in targets)
            {
                if (pole.Consumers.Count > 0) withOwn++;
                pole.Consumers = src.Consumers.Select(c => c.Clone()).ToList();
                var rid = pole.RouteId.IsNull ? FindRouteForPole(db, tr, pole, settings) : pole.RouteId;
                // When a target sits on a different route, or on none, copied circuit numbers
                // would not match its lines, so every consumer gets that route's default circuit,
                // or 1.
                if (rid != srcRoute || rid.IsNull)
                {
                    var picker = GetRouteLines(db, tr, pole.Id, settings, out _);
                    var circuit = picker != null && picker.Default > 0 ? picker.Default : 1;
                    foreach (var consumer in pole.Consumers)
                        consumer.Circuit = circuit;
                }
                Drawing.WritePole(tr,
                    (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
                applied++;
            }
            Labels.Sync(db, tr, settings);
            tr.Commit();
        }
        // withOwn counts the targets that had consumers of their own before the copy.
        var message = $"Потребители ВРУ № {src.Number} теперь у всех {applied} выбранных вводов";
        var suffix = withOwn <= 0 ? "" : $", у {withOwn} из них нагрузки собственные";
        Report(message + suffix + ".");
    }

    [CommandMethod("NZ_RASCHET", CommandFlags.UsePickSet)]
    public void Calculate() => ErrorLog.Run("Расчет",
        ShowCalcSummary);
}
