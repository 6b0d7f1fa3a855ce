/*
 * Holds the command routines that replace sheet frames, place a sheet list, export sheets to a
 * single PDF and report a network calculation, along with the small context classes whose instance
 * methods serve as predicates and callbacks for the drawing, topology and renumbering helpers.
 * Each routine reads the shared database, settings and log through the enclosing runner and
 * appends its findings as text lines to that log. The context classes carry their state in public
 * fields that the caller must set before handing one of their methods to a LINQ query or helper;
 * otherwise those methods read null or default values. The pole renumberer keeps a running counter
 * and a set of visited routes across calls, so one instance spans a whole renumbering pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Obvovio.Acad;
using Obvovio.Acad.Sheets;
using Tp = Ixdavel.Acad.FeedChecks;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class CommandRunner
        {
            internal void ReplaceSheetFrames()
            {
                // Matching frames are gathered first and replaced only after the scanning
                // transaction closes, so the read pass never holds objects that the replace step
                // opens again.
                var frames = new List<(ObjectId Id, string Name)>();
                using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // Walks every block table record, but the layout check below keeps only model
                    // and paper space, so frames nested inside other block definitions are never
                    // collected.
                    foreach (ObjectId btrId in blockTable)
                    {
                        var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                        if (!btr.IsLayout)
                        {
                            continue;
                        }
                        foreach (ObjectId id in btr)
                        {
                            // Filtering on the DXF class name of the ObjectId avoids opening every
                            // entity; only candidates of the matching class are opened below.
                            if (id.ObjectClass.DxfName != StringTable.GetString599())
                            {
                                continue;
                            }
                            if (!(tr.GetObject(id, OpenMode.ForRead) is BlockReference br))
                            {
                                continue;
                            }
                            string name = SheetDrawing.BlockName(tr, br);
                            // A reference qualifies when its name starts with the first marker, or
                            // contains the second marker and is not a frame block that
                            // SheetFrameBlock recognises as its own, so frames this code has
                            // already placed are not replaced again.
                            if (name.StartsWith(StringTable.GetString17346(), StringComparison.OrdinalIgnoreCase)
                                || (name.IndexOf(StringTable.GetString5558(), StringComparison.OrdinalIgnoreCase) >= 0 && !SheetFrameBlock.IsOwn(name)))
                            {
                                frames.Add((id, name));
                            }
                        }
                    }
                    // Nothing was modified, so the commit only ends the read transaction.
                    tr.Commit();
                }

                // Builds a one-line summary of all found frames grouped by a key, before any
                // replacement happens, so the count reflects the drawing as scanned.
                string groups = string.Join(StringTable.GetString223(),
                    frames.GroupBy(DelegateCache.Instance.GetLineName).Select(DelegateCache.Instance.GetGroupKey2));
                log.AppendLine($"{StringTable.GetString18222()}{frames.Count}{StringTable.GetString1342()}{groups}");

                // Only the first three found frames are replaced per run; any others stay as they
                // are but still appear in the count above.
                foreach (var frame in frames.Take(3))
                {
                    PlaceResult result = SheetFrameBlock.Replace(db, frame.Id, StringTable.GetString18223());
                    string status = result.Ok ? StringTable.GetString30() : StringTable.GetString18224();
                    log.AppendLine($"{StringTable.GetString1341()}{frame.Name}{StringTable.GetString1342()}{status}{result.Report}");
                }
            }

            internal void PlaceSheetList()
            {
                // The scan result is used only for its count in the final log line.
                List<FoundFrame> frames = SheetDrawing.Scan(db);
                SheetList.Result result = SheetList.Put(db, null);
                // A non-empty Why means the sheet list could not be put; the code then places a
                // new frame in model space and retries once.
                if (result.Why.Length > 0)
                {
                    Extents3d extents = GetDrawingExtents(db);
                    // Frame size and gap scale with the label spacing; with scale 1 and extents
                    // starting at (0,0) the frame spans from (-450,0) to (-50,280), i.e. 400 by
                    // 280 units placed 50 units left of the drawing.
                    double scale = GetLabelSpacing(db, s);
                    double width = 400d * scale;
                    double height = 280d * scale;
                    Point3d min = extents.MinPoint;
                    PlaceResult placed = SheetFrameBlock.PlaceInModel(db,
                        new Point3d(min.X - width - 50d * scale, min.Y, 0d),
                        new Point3d(min.X - 50d * scale, min.Y + height, 0d),
                        StringTable.GetString538());
                    log.AppendLine($"{StringTable.GetString18225()}{result.Why}{StringTable.GetString18226()}{placed.Report}");
                    // Second and last attempt; if it still fails, its Why is reported in the
                    // summary below instead of the figures.
                    result = SheetList.Put(db, null);
                }

                string summary;
                if (result.Why.Length != 0)
                {
                    summary = StringTable.GetString18228() + result.Why;
                }
                else
                {
                    summary = StringTable.GetString18229() + result.Sheets
                        + StringTable.GetString4577() + result.FirstMm.ToString(StringTable.GetString342())
                        + StringTable.GetString18230() + result.Columns
                        + StringTable.GetString18231() + result.SheetMm
                        + StringTable.GetString13389() + result.Fits;
                }
                log.AppendLine($"{StringTable.GetString18227()}{frames.Count}{StringTable.GetString6670()}{summary}");
            }

            /* ===== лист пакета: все чертежи пакета в один PDF ===== */
            internal void ExportSheetsPdf()
            {
                // The PDF is written next to the drawing file, with the same name and only the
                // extension swapped.
                string pdfPath = Path.ChangeExtension(doc.Name, StringTable.GetString391());
                List<SheetPdf.Page> pages = SheetPdf.Pages(db);
                // With more than four pages the export is skipped and only the page count and the
                // first eight page summaries are logged.
                if (pages.Count > 4)
                {
                    string listed = string.Join(StringTable.GetString525(), pages.Take(8).Select(DelegateCache.Instance.PageSummary));
                    log.AppendLine($"{StringTable.GetString18232()}{pages.Count}{StringTable.GetString18233()}{listed}");
                    return;
                }

                // Failure is reported through result.Error rather than an exception, so the log
                // line below is written in both cases.
                SheetPdf.Result result = SheetPdf.Export(doc, pdfPath, false);
                string exported = string.Join(StringTable.GetString525(), result.Pages.Take(6).Select(DelegateCache.Instance.PageDescription));
                string tail;
                if (result.Error.Length != 0)
                {
                    tail = StringTable.GetString9446() + result.Error;
                }
                else
                {
                    // Integer division truncates the size, e.g. 1536 bytes reports as 1 KB; a
                    // missing file reports 0.
                    long sizeKb = File.Exists(pdfPath) ? new FileInfo(pdfPath).Length / 1024L : 0L;
                    tail = StringTable.GetString18234() + sizeKb + StringTable.GetString8523();
                }
                log.AppendLine($"{StringTable.GetString18232()}{result.Pages.Count}{StringTable.GetString1342()}{exported}{StringTable.GetString525()}{tail}");
            }
        }

        /// <summary>
        /// Collects warnings after replacing one substring in each; the caller must assign the list
        /// before use.
        /// </summary>
        private sealed class SanitizedWarnings
        {
            public List<string> warnings;

            internal void AddSanitizedWarning(string warning)
            {
                warnings.Add(warning.Replace(StringTable.GetString63(), StringTable.GetString2726()));
            }
        }

        /// <summary>
        /// Runs the network calculation with a chosen load method and logs a per-line digest;
        /// method and job must be set first.
        /// </summary>
        private sealed class CalculationRunner
        {
            public string method;
            public CommandRunner job;

            internal void RunCalculation()
            {
                ProjectSettings settings = ProjectSettings.Load(job.db);
                // Overrides the load method only on this loaded settings instance; nothing here
                // saves it back.
                settings.LoadMethod = method;
                using (Transaction tr = job.db.TransactionManager.StartTransaction())
                {
                    // Results are calculated inside a transaction that is aborted at the end, so
                    // any changes the calculation makes to the database are discarded.
                    List<CalcResult> results = NetCalc.CalculateAll(job.db, tr, settings);
                    // Only the first eight results get a detail line; the total count is still
                    // logged below.
                    foreach (CalcResult result in results.Take(8))
                    {
                        List<string> failed = result.Checks
                            .Where(DelegateCache.Instance.IsFailedCheck)
                            .Select(DelegateCache.Instance.CheckName)
                            .ToList();
                        int infoCount = result.Checks.Count(DelegateCache.Instance.IsInfoCheck);
                        // With no segments the largest voltage drop defaults to 0 so Max does not
                        // throw.
                        double maxDeltaU = result.Segments.Select(DelegateCache.Instance.DeltaUPercent).DefaultIfEmpty(0d).Max();
                        // Segments without a short-circuit current value are skipped; if none has
                        // one, NaN is reported instead of throwing on an empty sequence.
                        double minIk = result.Segments
                            .Select(DelegateCache.Instance.Ik1AValue)
                            .Where(DelegateCache.Instance.HasOptionalValue)
                            .Select(DelegateCache.Instance.GetOptionalValue)
                            .DefaultIfEmpty(double.NaN)
                            .Min();
                        string failedText = failed.Count == 0 ? StringTable.GetString2398() : string.Join(StringTable.GetString223(), failed);

                        job.log.AppendLine(
                            $"{StringTable.GetString1341()}{result.Kind}{StringTable.GetString53()}{result.LineName}" +
                            $"{StringTable.GetString3472()}{result.Segments.Count}" +
                            $"{StringTable.GetString3625()}{result.Total.Kw.ToString(StringTable.GetString1718())}" +
                            $"{StringTable.GetString18235()}{maxDeltaU.ToString(StringTable.GetString2051())}{StringTable.LookupString16531()}" +
                            $"{StringTable.GetString18236()}{minIk.ToString(StringTable.GetString342())}" +
                            $"{StringTable.GetString18237()}{failedText}" +
                            $"{StringTable.GetString18238()}{infoCount}" +
                            $"{StringTable.LoadString11297()}{string.Join(StringTable.GetString1377(), result.Problems.Take(2))}");
                    }

                    // Appends the total result count, a marker when more than eight were computed,
                    // and a summary of each substation from NetCalc.
                    job.log.AppendLine(string.Concat(
                        StringTable.GetString18239() + results.Count,
                        results.Count > 8 ? StringTable.GetString18240() : StringTable.GetString30(),
                        StringTable.GetString18241(),
                        string.Join(StringTable.GetString525(), NetCalc.Substations.Select(DelegateCache.Instance.SubstationSummary))));
                    tr.Abort();
                }
            }
        }

        private sealed class RecordNameLookup
        {
            public Transaction tr;

            /// <summary>
            /// The id must refer to a symbol table record, otherwise the cast throws; tr must be
            /// open.
            /// </summary>
            internal string GetRecordName(ObjectId id)
            {
                return ((SymbolTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name;
            }
        }

        private sealed class RouteFilter
        {
            public ProjectSettings s;
            public Transaction tr;

            internal bool HasRoute(ObjectId id)
            {
                // A route counts only when Drawing.ReadRoute returns a non-null value for it under
                // the current settings.
                return Drawing.ReadRoute(tr, id, s) != null;
            }
        }

        private sealed class RouteSpanContext
        {
            public Polyline pl;

            internal void WriteVerts(Dictionary<string, string> data)
            {
                // Stores the polyline's vertex text under a fixed key, overwriting any earlier
                // value there.
                data[StringTable.GetString11889()] = Drawing.VertsText(pl);
            }
        }

        /// <summary>
        /// Numbers poles route by route with one shared counter; next, done, tr, db, s and was must
        /// be set before the first call.
        /// </summary>
        private sealed class PoleRenumberer
        {
            public HashSet<ObjectId> done;
            public Transaction tr;
            public Database db;
            public ProjectSettings s;
            public int next;
            public Dictionary<ObjectId, string> was;

            internal void RenumberRoute(ObjectId routeId)
            {
                // HashSet.Add returns false for a route already handled, which makes repeat calls
                // for the same route do nothing.
                if (!done.Add(routeId))
                {
                    return;
                }

                var route = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                List<(PoleRecord, double)> own = Drawing.OwnPolesOnRoute(db, tr, route, s);
                // Each own pole gets the next counter value in numbering order, e.g. with next = 5
                // three poles become 5, 6 and 7, and next ends at 8.
                foreach (var entry in Drawing.NumberingOrder(own))
                {
                    PoleRecord pole = entry.Item1;
                    string number = next.ToString(CultureInfo.InvariantCulture);
                    next++;
                    // The pole is rewritten only when its number actually changes, but
                    // RenumberFrom runs for every pole regardless.
                    if (pole.Number != number)
                    {
                        pole.Number = number;
                        Drawing.UpdatePole(db, tr, pole, s);
                    }
                    Drawing.RenumberFrom(db, tr, pole, s, null);
                }

                // Any other route whose start pole belongs to this route is marked done, so a
                // later call for it returns at once and does not renumber its poles a second time.
                foreach (ObjectId otherId in Drawing.AllRoutes(db, tr))
                {
                    var filter = new HeadPoleFilter();
                    filter.head = Drawing.StartPoleOf(tr, (Polyline)tr.GetObject(otherId, OpenMode.ForRead));
                    // A route without a start pole yields a null id and is never marked here.
                    if (!filter.head.IsNull && own.Any(filter.HeadMatches))
                    {
                        done.Add(otherId);
                    }
                }
            }

            internal bool PoleNumberChanged(PoleRecord pole)
            {
                // A pole missing from the before snapshot counts as changed, as does one whose
                // number differs from its recorded value.
                return !was.TryGetValue(pole.Id, out string oldNumber) || oldNumber != pole.Number;
            }
        }

        private sealed class HeadPoleFilter
        {
            public ObjectId head;

            /// <summary>
            /// Matches a pole record against the head id set by the caller.
            /// </summary>
            internal bool HeadMatches((PoleRecord, double) x)
            {
                return x.Item1.Id == head;
            }
        }

        private sealed class RouteContext4
        {
            public RouteInfo route;
            public ProjectSettings s;
            public double mpu;

            /// <summary>
            /// Looks up the maximum span for one vertex index of the stored route.
            /// </summary>
            internal SpanLookup SpanForIndex(int index)
            {
                return Drawing.MaxSpanForRoute(route, index, s);
            }

            /// <summary>
            /// Converts drawing units to placement units by multiplying both coordinates by mpu,
            /// e.g. mpu 0.001 turns (2000, 500) into (2, 0.5); Z is dropped.
            /// </summary>
            internal Pt ToPlacementPoint(Point3d point)
            {
                return new Pt(point.X * mpu, point.Y * mpu);
            }
        }

        private sealed class PoleNearPointSearch
        {
            public List<(PoleRecord, double)> own;
            public Polyline pl;
            public double tol;

            /// <summary>
            /// Returns the index of the first own pole within tol of the point, or -1 if none is.
            /// </summary>
            internal int FindOwnPoleIndex(Point3d point)
            {
                var test = new PointProximityTest();
                test.search = this;
                test.p = point;
                return own.FindIndex(test.IsNearPoint);
            }
        }

        private sealed class PointProximityTest
        {
            public Point3d p;
            public PoleNearPointSearch search;

            internal bool IsNearPoint((PoleRecord, double) x)
            {
                Point3d position = x.Item1.Position;
                // Both points are moved to the polyline's elevation, so only the horizontal
                // distance is compared against tol.
                var polePoint = new Point3d(position.X, position.Y, search.pl.Elevation);
                return polePoint.DistanceTo(new Point3d(p.X, p.Y, search.pl.Elevation)) <= search.tol;
            }
        }

        private sealed class WarningCollector4
        {
            public List<string> warnings;

            internal void AddMessage(string message)
            {
                warnings.Add(message);
            }
        }

        private sealed class PoleWalkFilter
        {
            public RouteEnd end;
            public double station;
            public Transaction tr;
            public HashSet<ObjectId> heads;
            public HashSet<ObjectId> vruPoles;

            /// <summary>
            /// Stations within 0.2 of the given station never count as beyond; at the route start,
            /// beyond means a smaller station, otherwise a larger one.
            /// </summary>
            internal bool IsBeyondStation((PoleRecord, double) x)
            {
                if (!end.AtStart)
                {
                    return x.Item2 > station + 0.2;
                }
                return x.Item2 < station - 0.2;
            }

            internal bool IsNotRoute(ObjectId id)
            {
                return id != end.RouteId;
            }

            /// <summary>
            /// Reads the start pole of any route by id; the id must be a polyline, otherwise the
            /// cast throws.
            /// </summary>
            internal ObjectId StartPoleId(ObjectId routeId)
            {
                return Drawing.StartPoleOf(tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead));
            }

            internal bool IsHead(PoleRecord pole)
            {
                return heads.Contains(pole.Id);
            }

            /// <summary>
            /// A pole qualifies when it has at least one consumer or is in the set of poles
            /// carrying a VRU.
            /// </summary>
            internal bool HasConsumersOrVru(PoleRecord pole)
            {
                return pole.Consumers.Count > 0 || vruPoles.Contains(pole.Id);
            }
        }

        private sealed class CorridorRequest
        {
            public Database db;
            public ProjectSettings s;
            public List<ObjectId> ids;
            public ObjectId leadId;

            /// <summary>
            /// Delegates to BuildCorridorReport with the fields set by the caller, so the label can
            /// be built lazily.
            /// </summary>
            internal string BuildLabel()
            {
                return BuildCorridorReport(db, s, ids, leadId);
            }
        }

        private sealed class ShortenResult
        {
            public List<string> warnings;

            internal void AddWarning(string warning)
            {
                warnings.Add(warning);
            }
        }

        private sealed class PoleCandidate
        {
            public PoleRecord p;
            public Func<VruRecord, bool> vruFilter;

            /// <summary>
            /// Matches a VRU record to the pole held in p; vruFilter is not read here.
            /// </summary>
            internal bool MatchesPole(VruRecord vru)
            {
                return vru.PoleId == p.Id;
            }
        }

        private sealed class IssueCollector
        {
            public List<string> warnings;

            internal void AddIssue(string issue)
            {
                warnings.Add(issue);
            }
        }

        private sealed class FeederLineSet
        {
            public List<(Tp.TpLine, string, string)> lines;

            /// <summary>
            /// Wraps the third tuple element of the line at the given index between two fixed
            /// strings; an index outside the list throws.
            /// </summary>
            internal string LineLabel(int index)
            {
                return StringTable.GetString1937() + lines[index].Item3 + StringTable.GetString203();
            }
        }

        private sealed class SelectionFilter2
        {
            public PromptSelectionResult sel;

            /// <summary>
            /// Compares against the first selected object only; an empty selection makes the
            /// indexer throw.
            /// </summary>
            internal bool MatchesSelectedRoute(((Tp.TpLine, string, string), int) x)
            {
                return x.Item1.Item1.RouteId == sel.Value.GetObjectIds()[0];
            }
        }

        private sealed class PoleTableExport
        {
            public int rows;
            public int badCount;
            public StringBuilder log;
            public Database db;

            /// <summary>
            /// Each call counts one row; an ordinal mismatch between expected and actual also
            /// counts as bad and is marked so in the log line.
            /// </summary>
            internal void LogRow(string key, string field, string expected, string actual)
            {
                rows++;
                bool same = expected == actual;
                if (!same)
                {
                    badCount++;
                }
                string separator = StringTable.GetString1377();
                string verdict = same ? StringTable.GetString337() : StringTable.GetString519();
                log.AppendLine($"{key}{separator}{field}{separator}{expected}{separator}{actual}{separator}{verdict}");
            }

            internal string SerializePoles()
            {
                var formatter = new PoleLabelFormatter2();
                // The transaction is stored on the formatter so FormatPoleLabel can read through
                // it; the using block disposes it after the joined string is built.
                formatter.Transaction = db.TransactionManager.StartOpenCloseTransaction();
                using (formatter.Transaction)
                {
                    // Poles are sorted by handle so the serialized text has a stable order across
                    // runs.
                    return string.Join(StringTable.GetString63(),
                        Drawing.ReadPoles(db, formatter.Transaction, null)
                            .OrderBy(DelegateCache.Instance.GetPoleHandle)
                            .Select(formatter.FormatPoleLabel));
                }
            }
        }

        private sealed partial class LayoutContext3
        {
            public ProjectSettings s;
            public ObjectId lineA;
            public ObjectId lineB;
            public ObjectId branch;
            public ObjectId bare;
            public PoleTableExport Report;

            /// <summary>
            /// Synchronises all topology through the database held by Report, which must be set
            /// first; the three delegates are passed on to Topology.SyncAll as its name callbacks.
            /// </summary>
            internal bool SyncTopology()
            {
                return Topology.SyncAll(Report.db, s,
                    DelegateCache.Instance.AcceptAllNames,
                    DelegateCache.Instance.ClearNameSlot,
                    DelegateCache.Instance.DiscardName);
            }
        }
    }
}
