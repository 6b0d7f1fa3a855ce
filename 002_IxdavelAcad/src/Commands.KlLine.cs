/*
 * Creates cable line records from drawn or selected polylines and describes how pairs of lines
 * relate to each other and to trenches. DrawLineInteractive collects route points and may offer to
 * extend a nearby line instead. Otherwise it builds a model-space polyline, binds its ends, writes
 * the record, lets the user edit settings and commits through CommitLine. ConvertPolylinesToLines
 * restyles and registers existing polylines in the same way. Both commands commit their
 * transaction before building the text reports that read the saved records. CommitLine stores the
 * last-used cable parameters in the shared _klLast field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Scores every other line by the share of sample points, projected onto pairPl, that
        /// candidate.IsAtOffset accepts, and returns the best scorer. A line is returned only if it
        /// reaches at least half of the samples. For example, two parts give 18 samples, so 9 hits
        /// (share 0.5) are enough. On equal shares the later line in AllLines wins, because the
        /// comparison uses &gt;=.
        /// </summary>
        private static KlLineRecord FindBestMatchingLine(Database db, Transaction tr, KlLineRecord line, KlLineRecord pair,
                                                         Polyline linePl, Polyline pairPl, List<(double, double)> parts,
                                                         double distM, ProjectSettings s)
        {
            FilterContext ctx = new FilterContext();
            ctx.pair = pair;
            ctx.Settings = s;
            ctx.distM = distM;
            // With no overlap ranges there is nothing to sample, so null is returned before the
            // trenches are read.
            if (parts.Count == 0)
            {
                return null;
            }
            List<TrenchRecord> trenches = CableLayout.AllTrenches(db, tr, ctx.Settings);
            List<Point3d> samples = new List<Point3d>();
            foreach ((double from, double to) in parts)
            {
                // i runs from 1 to 9, which samples at 10%..90% of each range and skips its ends.
                // For a range from 10 to 20 the distances are 11, 12, …, 19.
                for (int i = 1; i <= 9; i++)
                {
                    Point3d p = linePl.GetPointAtDist(from + (to - from) * i / 10.0);
                    // Passing extend=false keeps each projected sample on pairPl itself rather
                    // than on its extension.
                    samples.Add(pairPl.GetClosestPointTo(p, false));
                }
            }
            KlLineRecord best = null;
            // Starting bestShare at 0.5 makes half the samples the minimum score for any match.
            double bestShare = 0.5;
            foreach (KlLineRecord other in CableLayout.AllLines(db, tr))
            {
                LineCandidate2 candidate = new LineCandidate2();
                candidate.PairContext = ctx;
                candidate.Line42 = other;
                CandidateCheck check = new CandidateCheck();
                check.Membership = candidate;
                // Skips the line itself, its pair, either side of the pair's reserve link, and any
                // candidate that ctx finds already forming a pair inside a trench.
                if (other.Id == line.Id || other.Id == pair.Id || other.ReserveId == pair.Id || pair.ReserveId == other.Id
                    || trenches.Any(candidate.ContainsLinePair))
                {
                    continue;
                }
                // Entities that are not polylines cannot be measured by offset, so they are
                // skipped.
                check.Polyline = tr.GetObject(other.Id, OpenMode.ForRead) as Polyline;
                if (check.Polyline == null)
                {
                    continue;
                }
                int hits = samples.Count(check.IsAtOffset);
                double share = samples.Count == 0 ? 0.0 : (double)hits / samples.Count;
                if (share >= bestShare)
                {
                    best = other;
                    bestShare = share;
                }
            }
            return best;
        }

        /// <summary>
        /// Returns an empty string when no trench holds lineId. Otherwise it wraps
        /// CableLayout.TrenchShown for the first trench that contains the line in fixed table text.
        /// </summary>
        private static string DescribeTrenchForLine(Database db, Transaction tr, ProjectSettings s, ObjectId lineId)
        {
            LineTrenchFilter filter = new LineTrenchFilter();
            filter.lineId = lineId;
            TrenchRecord trench = CableLayout.AllTrenches(db, tr, s).FirstOrDefault(filter.ContainsLine);
            if (trench == null)
            {
                return "";
            }
            return StringTable.Text710() + CableLayout.TrenchShown(db, tr, s, trench) + StringTable.dd();
        }

        /// <summary>
        /// Finds the span along mate where line runs within toleranceM, given in meters and
        /// converted to drawing units. It then describes either the whole trench that holds mate or
        /// just that shared span. The read transaction is committed before any text is built. An
        /// empty string is returned when either record is absent from the plan.
        /// </summary>
        internal static string DescribeLineConnection(Database db, ProjectSettings s, ObjectId mateId, ObjectId lineId,
                                                      bool force = false, double toleranceM = 0.3)
        {
            MateLookup lookup = new MateLookup();
            lookup.mateId = mateId;
            KlLineRecord mate, line;
            TrenchRecord trench;
            double from = 0.0;
            double to = 0.0;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                KlPlan plan = CableLayout.Plan(db, tr, s);
                mate = plan.Line(lookup.mateId);
                line = plan.Line(lineId);
                // The trench is looked up by the mate's membership, not by lineId.
                trench = plan.Trenches.FirstOrDefault(lookup.ContainsMate);
                Polyline matePl = tr.GetObject(lookup.mateId, OpenMode.ForRead) as Polyline;
                if (matePl != null)
                {
                    Polyline linePl = tr.GetObject(lineId, OpenMode.ForRead) as Polyline;
                    if (linePl != null)
                    {
                        List<(double, double)> near = KlStack.Near(matePl, linePl, s.ToUnits(toleranceM), s.ToUnits(0.25), s.ToUnits(1.0), s.ToUnits(5.0));
                        if (near.Count > 0)
                        {
                            // The span covers all near ranges, gaps included. For ranges (2,5) and
                            // (8,12), from=2 and to=12.
                            from = near.Min(p => p.Item1);
                            to = near.Max(p => p.Item2);
                        }
                        // to > from excludes the case where no range was found, which leaves both
                        // values at 0.
                        if (to > from)
                        {
                            // Widening is skipped when mate already names lineId as its reserve,
                            // unless force is set.
                            if ((mate == null || mate.ReserveId != lineId) || force)
                            {
                                (double, double) widened = KlStack.Widen(matePl, linePl, s.ToUnits(toleranceM), s.ToUnits(0.25), from, to);
                                from = widened.Item1;
                                to = widened.Item2;
                            }
                        }
                    }
                }
                tr.Commit();
            }
            if (mate == null || line == null)
            {
                return "";
            }
            string text;
            bool unused;
            if (trench == null)
            {
                // With no trench and no shared span, a fixed message is returned instead of a
                // layout description.
                if (!(to > from))
                {
                    text = StringTable.BdY();
                }
                else
                {
                    // The span length is converted to meters using MetersPerUnit, which defaults
                    // to 1. For example, 40 units at 0.5 m per unit give 20 m. Math.Max(5.0, 0.5)
                    // evaluates to 5.0.
                    text = DescribeLayout(db, s, new List<KlLineRecord> { mate, line }, mate, from, to,
                        (to - from) * s.MetersPerUnit.GetValueOrDefault(1.0), true, null, out unused,
                        Math.Max(5.0, 0.5), null, null, force, false);
                }
            }
            else
            {
                // Inside a trench only line is described, with a zero span and the trench's own
                // LengthM.
                text = DescribeLayout(db, s, new List<KlLineRecord> { line }, line, 0.0, 0.0, trench.LengthM, true, trench,
                    out unused, Math.Max(5.0, 0.5), null, null, force, false);
            }
            SyncDrawingLayers(db, s);
            return text;
        }

        /// <summary>
        /// Lists one id per reserve-linked pair of lines that meets the proximity or trench rules.
        /// A pair is processed from the side whose name does not sort before its partner's under
        /// the natural comparer.
        /// </summary>
        internal static List<ObjectId> CollectPairedLineIds(Database db, Transaction tr, ProjectSettings s)
        {
            PlanHolder4 holder = new PlanHolder4();
            List<ObjectId> result = new List<ObjectId>();
            holder.plan = CableLayout.Plan(db, tr, s);
            // A reserve spacing of zero or less in the norms falls back to 1.0 m.
            double reserveM = CableLayout.Reference.Norms.ReserveBetweenTrenchesM > 0.0
                ? CableLayout.Reference.Norms.ReserveBetweenTrenchesM
                : 1.0;
            foreach (KlLineRecord current in holder.plan.Lines)
            {
                LineScan scan = new LineScan();
                scan.PlanHolder = holder;
                scan.Left = current;
                if (scan.Left.ReserveId.IsNull)
                {
                    continue;
                }
                scan.Right = scan.PlanHolder.plan.Line(scan.Left.ReserveId);
                // Also skips links whose ReserveId does not resolve to a line in the plan.
                if (scan.Right == null || Ixdavel.Core.Spec.NaturalComparer.Instance.Compare(scan.Left.Name, scan.Right.Name) < 0)
                {
                    continue;
                }
                List<TrenchRecord> trenches = scan.PlanHolder.plan.Trenches.Where(scan.ContainsPair).ToList();
                bool inTrench = trenches.Count > 0;
                // Pairs are skipped only when they lie in at least one trench and every such
                // trench passes HasJoint.
                if (inTrench && trenches.All(scan.HasJoint))
                {
                    continue;
                }
                if (!CableLayout.PairCatI(scan.Left, scan.Right))
                {
                    bool near = false;
                    // Pairs that fail PairCatI are reported only when they lie outside any trench
                    // and run within 0.1 m of each other.
                    if (!inTrench)
                    {
                        Polyline leftPl = tr.GetObject(scan.Left.Id, OpenMode.ForRead) as Polyline;
                        if (leftPl != null)
                        {
                            Polyline rightPl = tr.GetObject(scan.Right.Id, OpenMode.ForRead) as Polyline;
                            if (rightPl != null)
                            {
                                near = KlStack.Near(leftPl, rightPl, s.ToUnits(0.1), s.ToUnits(0.5), s.ToUnits(5.0), s.ToUnits(5.0)).Count > 0;
                            }
                        }
                    }
                    if (near)
                    {
                        result.Add(scan.Left.Id);
                    }
                }
                else
                {
                    bool near = false;
                    Polyline leftPl = tr.GetObject(scan.Left.Id, OpenMode.ForRead) as Polyline;
                    if (leftPl != null)
                    {
                        Polyline rightPl = tr.GetObject(scan.Right.Id, OpenMode.ForRead) as Polyline;
                        if (rightPl != null)
                        {
                            // The tolerance is the reserve spacing minus 0.01 m. With the 1.0 m
                            // default this is 0.99 m.
                            near = KlStack.Near(leftPl, rightPl, s.ToUnits(reserveM - 0.01), s.ToUnits(0.25), s.ToUnits(0.5), s.ToUnits(5.0)).Count > 0;
                        }
                    }
                    // Pairs that pass PairCatI are reported when they share a trench, even if they
                    // are not near each other.
                    if (inTrench || near)
                    {
                        result.Add(scan.Left.Id);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks one of two texts by which side of other the midpoint of line falls on. It uses the
        /// sign of the 2D cross product of other's direction and the offset. For dir (1,0) and
        /// offset (0,2) the value is 2 &gt; 0, giving BdZ. Zero or a negative value gives Bdy.
        /// </summary>
        private static string DescribeSide(Polyline line, Polyline other)
        {
            Point3d mid = line.GetPointAtDist(line.Length / 2.0);
            Point3d closest = other.GetClosestPointTo(mid, false);
            Vector3d dir = other.GetFirstDerivative(other.GetParameterAtPoint(closest));
            Vector3d offset = mid - closest;
            if (!(dir.X * offset.Y - dir.Y * offset.X > 0.0))
            {
                return StringTable.Bdy();
            }
            return StringTable.BdZ();
        }

        /// <summary>
        /// Writes the record and syncs its reserve and VRU data within the caller's transaction,
        /// then remembers the line's mark, cores, section and parallel count in _klLast. A failure
        /// while updating labels is logged and swallowed, so the caller can still commit the line.
        /// </summary>
        private static void CommitLine(Database db, Transaction tr, KlLineRecord line, ProjectSettings s)
        {
            CableLayout.WriteLine(tr, line);
            CableLayout.SyncReserve(db, tr, line);
            CableLayout.SyncVru(db, tr, line, s);
            _klLast = (line.Mark, line.Cores, line.Section, line.Parallel);
            try
            {
                CableLayout.UpdateLabels(db, tr, s, false, null);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, StringTable.Bdz(), StringTable.BDw());
            }
        }

        [CommandMethod("NZ_KL_LINIA")]
        public void KlLine()
        {
            // The command body runs inside ErrorLog.Run under the name KL_LINIA.
            ErrorLog.Run("KL_LINIA", DrawLineInteractive);
        }

        private void DrawLineInteractive()
        {
            CorridorSnap snap = new CorridorSnap();
            Document doc = Doc;
            Editor ed = doc.Editor;
            snap.Database = doc.Database;
            snap.Settings = ProjectSettings.Load(snap.Database);
            // Nothing is drawn until the drawing's meters-per-unit is settled, because lengths
            // below depend on it.
            if (!EnsureMetersPerUnit(snap.Settings))
            {
                return;
            }

            List<Point3d> pts = CollectRoutePoints(ed, snap.Settings, null, null, StringTable.BEa(), null, null, 1, null, snap.SnapPoint);
            // A null point list means the input was cancelled, so the command ends silently.
            if (pts == null)
            {
                return;
            }
            if (pts.Count < 2)
            {
                Report("Нужно минимум две точки.");
                return;
            }
            // Outside console mode, a line nearest the first picked point can be extended instead.
            // Choice 1 hands the remaining points to DrawNewSpan, a cancelled choice ends the
            // command, and 0 falls through to create a new line.
            if (!App.IsConsole)
            {
                ObjectId edit = FindNearestLine(snap.Database, pts[0], snap.Settings, false);
                if (!edit.IsNull)
                {
                    string editName;
                    using (Transaction tr0 = snap.Database.TransactionManager.StartTransaction())
                    {
                        editName = CableLayout.ReadLine(tr0, edit).Name;
                        tr0.Commit();
                    }
                    int? ch = ChooseOption(StringTable.Bbs(), StringTable.BEB() + editName + StringTable.GetString203(), StringTable.aqP(),
                        new List<(string, int)>
                        {
                            (StringTable.aqp() + editName + StringTable.BEb(), 1),
                            (StringTable.BEC(), 0)
                        },
                        null);
                    if (!ch.HasValue)
                    {
                        return;
                    }
                    if (ch.GetValueOrDefault() == 1)
                    {
                        DrawNewSpan(edit, pts.Skip(1).ToList());
                        return;
                    }
                }
            }

            KlLineRecord ln;
            List<string> bridgeFails;
            double lenM;
            bool withCable;
            using (Transaction tr = snap.Database.TransactionManager.StartTransaction())
            {
                Polyline pl = new Polyline();
                for (int i = 0; i < pts.Count; i++)
                {
                    // Only X and Y are kept, with zero bulge and widths. ConstantWidth below sets
                    // the final width.
                    pl.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), 0.0, 0.0, 0.0);
                }
                pl.LayerId = Drawing.EnsureLayer(snap.Database, tr, StringTable.qJ(), 6);
                pl.ConstantWidth = CableLayout.LineWidth(snap.Settings);
                BlockTableRecord myBtr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(snap.Database), OpenMode.ForWrite);
                ln = CabinetLine(snap.Database, tr);
                // The record gets its Id from AppendEntity, so it must be assigned before
                // BindLineEnds and WriteLine use it.
                ln.Id = myBtr.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                // End-binding failures are collected here and listed in the final report.
                bridgeFails = BindLineEnds(snap.Database, tr, pl, ln, snap.Settings);
                lenM = pl.Length * snap.Settings.MetersPerUnit.GetValueOrDefault(1.0);
                CableLayout.WriteLine(tr, ln);
                // The record is written before EditLineSettings and then again in CommitLine after
                // the settings are edited.
                withCable = EditLineSettings(snap.Database, tr, ln, lenM, snap.Settings, null);
                CommitLine(snap.Database, tr, ln, snap.Settings);
                tr.Commit();
            }
            // The route report is built after the commit, so it reads the saved line.
            string route = BuildLineReport(snap.Database, snap.Settings, ln.Id, null);
            string where = "";

            string startText, endText;
            using (Transaction tr = snap.Database.TransactionManager.StartTransaction())
            {
                startText = CableLayout.TerminalText(tr, ln.StartId, ln.StartText);
                endText = CableLayout.TerminalText(tr, ln.EndId, ln.EndText);
                // A pole at the end terminal is preferred, and the start terminal is the fallback.
                PoleRecord cp = CableLayout.PoleEnd(tr, ln.EndId) ?? CableLayout.PoleEnd(tr, ln.StartId);
                if (cp != null)
                {
                    string head = StringTable.BEc() + cp.Number + StringTable.Text710() + cp.Mark + StringTable.BED();
                    (double, int, string)? rise = CableLayout.PoleRise(cp.Mark);
                    string riseText;
                    if (rise.HasValue)
                    {
                        (double, int, string) r = rise.GetValueOrDefault();
                        // The rise text is added only when PoleRise recognizes the pole mark.
                        riseText = StringTable.BEd() + App.Num(r.Item1, StringTable.qB()) + StringTable.qh() + r.Item2 + StringTable.dd();
                    }
                    else
                    {
                        riseText = "";
                    }
                    SupportInfo support;
                    where = head + riseText + StringTable.BEE() +
                            (App.Reference.Supports.TryGetValue(cp.Mark, out support) && support.TypeCode != StringTable.QZ() ? StringTable.BEe() : "");
                }
                tr.Commit();
            }

            // The report is seven segments concatenated in order, and empty segments drop out.
            string[] sum = new string[7];
            sum[0] = StringTable.qO() + ln.Name + StringTable.mV() + (startText.Length > 0 ? startText : StringTable.BEF()) +
                     StringTable.sf() + (endText.Length > 0 ? endText : StringTable.BEF()) +
                     StringTable.GetString223() + ln.CableText(CableLayout.Reference) +
                     StringTable.GetString223() + App.Num(lenM, StringTable.qB()) + StringTable.BEf();
            sum[1] = where;
            sum[2] = withCable ? "" : StringTable.BEG();
            sum[3] = bridgeFails.Count > 0
                ? StringTable.GetString63() + string.Join(StringTable.GetString63(), bridgeFails) + StringTable.GetString203()
                : "";
            // This segment stays empty only when both ends are bound to terminals.
            sum[4] = !ln.StartId.IsNull && !ln.EndId.IsNull ? "" : StringTable.BEg();
            sum[5] = StringTable.BEH();
            sum[6] = route.Length > 0 ? StringTable.Text795() + route : "";
            Report(string.Concat(sum));
        }

        [CommandMethod("NZ_KL_POLY", CommandFlags.UsePickSet)]
        public void KlLineFromPolyline()
        {
            ErrorLog.Run(StringTable.BEh(), ConvertPolylinesToLines);
        }

        /// <summary>
        /// Turns selected polylines into cable lines in one transaction. Polylines already known to
        /// NzStore and those with fewer than two vertices are counted as skipped. Those on locked
        /// layers are counted separately. All others move to the line layer with ByLayer color,
        /// linetype and weight.
        /// </summary>
        private void ConvertPolylinesToLines()
        {
            Document doc = Doc;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            if (!EnsureMetersPerUnit(s))
            {
                return;
            }
            List<ObjectId> ids = SelectObjectIds(ed, StringTable.BEI());
            if (ids.Count == 0)
            {
                return;
            }
            List<string> names = new List<string>();
            int skipped = 0;
            int locked = 0;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Polyline pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                    if (NzStore.Kind(tr, pl) != null || pl.NumberOfVertices < 2)
                    {
                        skipped++;
                    }
                    else if (((LayerTableRecord)tr.GetObject(pl.LayerId, OpenMode.ForRead)).IsLocked)
                    {
                        locked++;
                    }
                    else
                    {
                        // The polyline was opened for read, so it must be upgraded before its
                        // properties change.
                        pl.UpgradeOpen();
                        pl.LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6);
                        pl.ConstantWidth = CableLayout.LineWidth(s);
                        pl.ColorIndex = 256;
                        pl.LinetypeId = db.ByLayerLinetype;
                        pl.LineWeight = LineWeight.ByLayer;
                        KlLineRecord ln = CabinetLine(db, tr);
                        ln.Id = id;
                        // The binding-failure list is ignored here, unlike in the interactive
                        // command.
                        BindLineEnds(db, tr, pl, ln, s);
                        CableLayout.WriteLine(tr, ln);
                        names.Add(ln.Name);
                    }
                }
                tr.Commit();
            }
            List<string> reports = new List<string>();
            // Reports are built only if at least one polyline was converted. They are requested
            // for every selected id, and empty reports are dropped.
            foreach (ObjectId id in ids)
            {
                if (names.Count > 0)
                {
                    string report = BuildLineReport(db, s, id, null);
                    if (report != null && report.Length > 0)
                    {
                        reports.Add(report);
                    }
                }
            }
            // The locked count note is shared by both the success and the nothing-converted
            // messages.
            string lockedNote = locked <= 0 ? "" : StringTable.ud() + locked + StringTable.uE();
            string message;
            if (names.Count != 0)
            {
                string[] sum = new string[5];
                sum[0] = StringTable.BEi() + names.Count + StringTable.Text710() + string.Join(StringTable.GetString223(), names) + StringTable.Oj();
                sum[1] = skipped <= 0 ? "" : StringTable.uf() + skipped + StringTable.GetString203();
                sum[2] = lockedNote;
                sum[3] = StringTable.BEJ();
                sum[4] = reports.Count > 0 ? StringTable.Text795() + string.Join(StringTable.Text795(), reports) : "";
                message = string.Concat(sum);
            }
            else
            {
                message = StringTable.uG() + lockedNote;
            }
            Report(message);
        }

        [CommandMethod("NZ_VRU")]
        public void PlaceVru()
        {
            // The VRU placement runs inside ErrorLog.Run like the other commands.
            ErrorLog.Run(StringTable.BEj(), PlaceVru2);
        }
    }
}
