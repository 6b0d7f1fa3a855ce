/*
 * Builds a small overhead network to the right of the existing drawing and runs a fixed series of
 * checks on it, passing each result to the report callback. The ProjectPointMapper context carries
 * the database, settings, origin, template id and the cached route labels through every step.
 * Geometry is created and committed first, then poles are read back. After that, each check edits
 * poles in its own transaction, rereads labels or tables and reports. Settings changed for a check
 * are put back afterwards, and two bounds files are written to an export folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using Texts = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The report callback receives group, check name, expected text and actual text, except the
    /// label toggle check, which builds its expected text from a count. refresh is called only
    /// after the first two commits, before poles are looked up on the new routes.
    /// </summary>
    private static void BuildNetworkAndReport(Database db, ProjectSettings settings, Action<string, string, string, string> report, Func<bool> refresh)
    {
        var context = new ProjectPointMapper();
        context.Settings = settings;
        context.Database = db;
        ObjectId mainRoute, branchRoute, shortRoute;
        PoleRecord pole2, pole4, pole3, firstPole, lastPole, branchEnd, shortEnd;
        SpanLookup spans;
        string message;
        // Clamping Extmax.X at zero and adding 3000 converted units keeps the test geometry clear
        // of existing content. For example, Extmax.X of -50 gives OriginX = ToUnits(3000). Y is
        // fixed at -1000 whatever the drawing holds.
        context.OriginX = Math.Max(db.Extmax.X, 0d) + settings.ToUnits(3000d);
        context.OriginY = -1000d;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // The template id is kept on the context because FeedChecks.Read needs it much later
            // for the transformer and bus check.
            context.TemplateId = FeedChecks.Insert(db, tr, modelSpace, context.MapToModel(0d, 0d), Texts.TestTpName(), settings, false);
            var line = new Polyline
            {
                LayerId = Drawing.EnsureLayer(db, tr, Texts.RouteLayerName(), 5)
            };
            // The main route is a straight two-vertex polyline from mapper X 3 to X 303 at Y 0.
            // Each end is mapped once for X and once for Y.
            line.AddVertexAt(0, new Point2d(context.MapToModel(3d, 0d).X, context.MapToModel(3d, 0d).Y), 0d, 0d, 0d);
            line.AddVertexAt(1, new Point2d(context.MapToModel(303d, 0d).X, context.MapToModel(303d, 0d).Y), 0d, 0d, 0d);
            mainRoute = modelSpace.AppendEntity(line);
            tr.AddNewlyCreatedDBObject(line, true);
            // The route is marked and connected to the outlet before poles are placed on it,
            // inside the same transaction. The span and message outputs of PlacePoles are not used
            // here.
            Drawing.MarkRoute(tr, line, 50, false, ObjectId.Null, 4);
            ConnectKtpOutlet(db, tr, mainRoute, settings);
            Drawing.PlacePoles(db, tr, mainRoute, settings, true, 1, out spans, out message, false, null, null, null, null, null);
            tr.Commit();
        }

        // Poles are looked up by their index along the main route only after this commit and
        // refresh. Pole 3 is fetched again after grounding is applied.
        refresh();
        pole2 = context.FindPoleOnRoute(mainRoute, 2);
        pole4 = context.FindPoleOnRoute(mainRoute, 4);
        pole3 = context.FindPoleOnRoute(mainRoute, 3);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // The branch starts at pole 2 and runs to a single point ToUnits(100) below it. The
            // short branch starts at pole 4 and ends ToUnits(25) above it. Both use pole positions
            // captured before this transaction.
            PoleRecord branchFrom = Drawing.ReadPole(tr, pole2.Id);
            branchRoute = Network.CreateBranch
            (
                db, tr, branchFrom,
                new[] { new Point3d(pole2.Position.X, pole2.Position.Y - settings.ToUnits(100d), 0d) },
                settings, out message, 35, 4, false, false
            );
            Drawing.PlacePoles(db, tr, branchRoute, settings, true, 1, out spans, out message, false, null, null, null, null, null);
            PoleRecord shortFrom = Drawing.ReadPole(tr, pole4.Id);
            shortRoute = Network.CreateBranch
            (
                db, tr, shortFrom,
                new[] { new Point3d(pole4.Position.X, pole4.Position.Y + settings.ToUnits(25d), 0d) },
                settings, out message, 25, 4, false, false
            );
            Drawing.PlacePoles(db, tr, shortRoute, settings, true, 1, out spans, out message, false, null, null, null, null, null);
            // Only the short branch gets its route data updated, filtered by the shown flag
            // predicate, before the transaction commits.
            Drawing.UpdateRouteData
            (
                tr, (Polyline)tr.GetObject(shortRoute, OpenMode.ForWrite),
                d => DelegateCache.Instance.IsFlagSet(d)
            );
            // Pole 3 is reread inside this transaction, flagged as a ground crossing and saved, so
            // the grounding pass below sees the flag.
            PoleRecord crossing = Drawing.ReadPole(tr, pole3.Id);
            crossing.GroundCrossing = true;
            Drawing.UpdatePole(db, tr, crossing, settings);
            tr.Commit();
        }

        refresh();
        // Grounding runs after both branches exist and pole 3 is flagged. Every pole used in the
        // label checks is fetched after this call.
        context.ApplyGrounding();
        firstPole = context.FindPoleOnRoute(mainRoute, 0);
        lastPole = context.FindPoleOnRoute(mainRoute, -1);
        branchEnd = context.FindPoleOnRoute(branchRoute, -1);
        shortEnd = context.FindPoleOnRoute(shortRoute, -1);
        pole3 = context.FindPoleOnRoute(mainRoute, 3);
        string separator = Texts.Separator();
        // The actual value is five pole labels joined by the separator: first, third and last
        // main-route poles, then the ends of the long and short branches.
        report(Texts.TestGroup(), Texts.PoleLabelsCheck(), Texts.PoleLabelsExpected(),
            $"{context.ReadPoleLabel(firstPole.Id)}{separator}{context.ReadPoleLabel(pole3.Id)}{separator}{context.ReadPoleLabel(lastPole.Id)}{separator}{context.ReadPoleLabel(branchEnd.Id)}{separator}{context.ReadPoleLabel(shortEnd.Id)}");
        report(Texts.TestGroup(), Texts.NeighbourLabelsCheck(), Texts.NeighbourLabelsExpected(),
            string.Concat(context.ReadPoleLabel(context.FindPoleOnRoute(mainRoute, 1).Id), separator, context.ReadPoleLabel(context.FindPoleOnRoute(mainRoute, 2).Id)));

        // The read context owns an open-close transaction, and its GetBlockReference and kind
        // filters run inside it. Live entities in model space are split into owner-kind and
        // link-kind block lists.
        var blocks = new BlockReadContext();
        using (blocks.BlockTransaction = db.TransactionManager.StartOpenCloseTransaction())
        {
            double scale = Drawing.PoleBlockScale(settings);
            List<BlockReference> references = ((BlockTableRecord)blocks.BlockTransaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(DelegateCache.Instance.IsLiveFnEntity)
                .Select(blocks.GetBlockReference)
                .ToList();
            List<BlockReference> ownerBlocks = references.Where(blocks.IsOwnerKind).ToList();
            List<BlockReference> linkBlocks = references.Where(blocks.IsLinkKind).ToList();
            int overlapping = 0;
            int contained = 0;
            double maxRatio = 0d;
            foreach (BlockReference owner in ownerBlocks)
            {
                var matcher = new LinkedBlockMatcher();
                matcher.Context = blocks;
                matcher.pid = NzStore.ReadLink(matcher.Context.BlockTransaction, owner);
                PoleRecord pole = Drawing.ReadPole(matcher.Context.BlockTransaction, matcher.pid);
                // An owner block whose stored link does not resolve to a pole is skipped entirely
                // and adds nothing to any of the three counters.
                if (pole == null)
                {
                    continue;
                }

                Extents3d extents = owner.GeometricExtents;
                // The ratio is the owner block height divided by 1.6 pole-block scales, and only
                // the largest is kept. With scale 2 and a block 4 high, the ratio is 4 / 3.2 =
                // 1.25.
                maxRatio = Math.Max(maxRatio, (extents.MaxPoint.Y - extents.MinPoint.Y) / (1.6 * scale));
                // The count goes up when the block reaches above pole Y minus one scale and
                // overlaps the X band one scale either side of the pole. For a pole at (100, 50)
                // with scale 2, a block spanning X 99 to 105 with top at 49 counts, because 49 >
                // 48.
                if (extents.MaxPoint.Y > pole.Position.Y - scale &&
                    extents.MinPoint.X < pole.Position.X + scale &&
                    extents.MaxPoint.X > pole.Position.X - scale)
                {
                    overlapping++;
                }

                // Only link blocks the matcher ties to this owner's pole are tested. The negated
                // comparisons count boxes that intersect or merely touch along an edge.
                foreach (BlockReference link in linkBlocks.Where(matcher.IsLinkedTo))
                {
                    Extents3d linkExtents = link.GeometricExtents;
                    if (!(extents.MaxPoint.X < linkExtents.MinPoint.X) &&
                        !(extents.MinPoint.X > linkExtents.MaxPoint.X) &&
                        !(extents.MaxPoint.Y < linkExtents.MinPoint.Y) &&
                        !(extents.MinPoint.Y > linkExtents.MaxPoint.Y))
                    {
                        contained++;
                    }
                }
            }

            report(Texts.TestGroup(), Texts.PoleBlocksCheck(), Texts.PoleBlocksExpected(),
                $"{App.Num(maxRatio, Texts.RatioFormat())}{separator}{overlapping}{separator}{contained}");
            // Only the first owner block is used. The file holds a box ±GeoCorridorM in X and ±9
            // in Y around its pole, both converted to units. The folder comes from the environment
            // variable, or the temp path when that is unset. The invariant culture keeps a dot as
            // the decimal separator.
            if (ownerBlocks.Count > 0)
            {
                PoleRecord firstOwner = Drawing.ReadPole(blocks.BlockTransaction, NzStore.ReadLink(blocks.BlockTransaction, ownerBlocks[0]));
                if (firstOwner != null)
                {
                    string path = Path.Combine(Environment.GetEnvironmentVariable(Texts.ExportDirVariable()) ?? Path.GetTempPath(), Texts.PoleBoundsFileName());
                    File.WriteAllText(path, FormattableString.Invariant(FormattableStringFactory.Create
                    (
                        Texts.BoundsFormat(),
                        firstOwner.Position.X - settings.ToUnits(GeoCorridorM),
                        firstOwner.Position.Y - settings.ToUnits(9d),
                        firstOwner.Position.X + settings.ToUnits(GeoCorridorM),
                        firstOwner.Position.Y + settings.ToUnits(9d)
                    )));
                }
            }
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // The long branch end pole loses the matching installations and gets a key added to
            // its switched-off list. Grounding is then rerun so the branch end label reflects the
            // change.
            PoleRecord pole = Drawing.ReadPole(tr, branchEnd.Id);
            pole.Installations.RemoveAll(DelegateCache.Instance.HasKeyBqk);
            pole.InstallationsOff.Add(Texts.RemovedInstallationKey());
            Drawing.UpdatePole(db, tr, pole, settings);
            tr.Commit();
        }

        context.ApplyGrounding();
        report(Texts.TestGroup(), Texts.BranchEndCheck(), Texts.BranchEndExpected(), context.ReadPoleLabel(context.FindPoleOnRoute(branchRoute, -1).Id));
        // The label cache is reassigned after each pole edit, before FindLabelText is used for the
        // next report.
        context.labels = context.ReadRouteLabels();
        report(Texts.TestGroup(), Texts.FirstLabelCheck(), Texts.FirstLabelExpected(), context.FindLabelText(context.FindPoleOnRoute(mainRoute, 0).Id));
        // Each end label is reduced to its expected suffix when it ends with that suffix, using an
        // ordinal comparison. Otherwise the full text is reported so a mismatch shows what was
        // actually found.
        report(Texts.TestGroup(), Texts.EndLabelsCheck(), Texts.EndLabelsExpected(), string.Concat
        (
            context.FindLabelText(context.FindPoleOnRoute(mainRoute, 3).Id).EndsWith(Texts.ThirdLabelSuffix(), StringComparison.Ordinal)
                ? Texts.ThirdLabelSuffix()
                : context.FindLabelText(context.FindPoleOnRoute(mainRoute, 3).Id),
            separator,
            context.FindLabelText(context.FindPoleOnRoute(mainRoute, -1).Id).EndsWith(Texts.LastLabelSuffix(), StringComparison.Ordinal)
                ? Texts.LastLabelSuffix()
                : context.FindLabelText(context.FindPoleOnRoute(mainRoute, -1).Id)
        ));
        report(Texts.TestGroup(), Texts.LastLabelCheck(), Texts.LastLabelExpected(), context.FindLabelText(context.FindPoleOnRoute(mainRoute, -1).Id));
        report(Texts.TestGroup(), Texts.BranchLabelsCheck(), Texts.BranchLabelsExpected(),
            string.Concat(context.FindLabelText(context.FindPoleOnRoute(mainRoute, 1).Id), separator, context.FindLabelText(context.FindPoleOnRoute(branchRoute, -1).Id)));

        // The install check works on main-route pole 2. The label is read once with the current
        // settings and again after InstallLabelsOff is swapped. The original value is saved and
        // put back only after the report.
        ObjectId installPoleId = context.FindPoleOnRoute(mainRoute, 2).Id;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord pole = Drawing.ReadPole(tr, installPoleId);
            pole.Installations.Add(new PoleInstallation
            {
                Key = Texts.AddedInstallationKey(), Qty = 1, Note = Texts.AddedInstallationNote()
            });
            Drawing.UpdatePole(db, tr, pole, settings);
            tr.Commit();
        }

        context.labels = context.ReadRouteLabels();
        string labelBefore = context.FindLabelText(installPoleId);
        string savedLabelsOff = settings.InstallLabelsOff;
        settings.InstallLabelsOff = Texts.HiddenLabelsOff();
        context.labels = context.ReadRouteLabels();
        string specState;
        string tableState;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            List<PoleEntry> entries = Documents.Entries(db, tr, new[] { Drawing.ReadPole(tr, installPoleId) }, settings, null);
            // The first spec state is chosen when no assembly title matches or any installation
            // item matches. The second state is chosen only when both conditions pass.
            if (!entries.SelectMany(e => DelegateCache.Instance.PoleAssemblies(e)).Any(DelegateCache.Instance.TitleStartsWithCpx) ||
                entries.SelectMany(e => DelegateCache.Instance.PoleInstallations(e)).Any(DelegateCache.Instance.FirstItemIsBql))
            {
                specState = Texts.SpecFirstState();
            }
            else
            {
                specState = Texts.SpecSecondState();
            }

            // Spec and table are built while the added installation is still on the pole. It is
            // removed later in this same transaction, so the results reflect it and the drawing
            // does not keep it.
            tableState = VliWorks.Table(db, tr, settings, true).Rows.Count(DelegateCache.Instance.SecondFieldStartsDnz) == 0
                ? Texts.TableRowsMissing()
                : Texts.TableRowsPresent();
            PoleRecord pole = Drawing.ReadPole(tr, installPoleId);
            pole.Installations.RemoveAll(DelegateCache.Instance.NoteIsBqr);
            Drawing.UpdatePole(db, tr, pole, settings);
            tr.Commit();
        }

        // The earlier label is reported in full only if it contains the installation marker;
        // otherwise the missing text is shown. The second value is the label read under the
        // hidden-labels setting.
        report(Texts.TestGroup(), Texts.InstallationLabelCheck(), Texts.InstallationLabelExpected(),
            $"{(labelBefore.Contains(Texts.InstallationLabelMarker()) ? labelBefore : Texts.MissingText())}{separator}{context.FindLabelText(installPoleId)}{separator}{specState}{separator}{tableState}");
        settings.InstallLabelsOff = savedLabelsOff;

        // The lamp check repeats the same pattern on main-route pole 1, adding a lamp installation
        // and then reading the label under the lamp setting.
        ObjectId lampPoleId = context.FindPoleOnRoute(mainRoute, 1).Id;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord pole = Drawing.ReadPole(tr, lampPoleId);
            pole.Installations.Add(new PoleInstallation { Key = Texts.LampInstallationKey(), Qty = 1 });
            Drawing.UpdatePole(db, tr, pole, settings);
            tr.Commit();
        }

        context.labels = context.ReadRouteLabels();
        string lampLabelBefore = context.FindLabelText(lampPoleId);
        settings.InstallLabelsOff = Texts.LampLabelsOff();
        context.labels = context.ReadRouteLabels();
        string lampLabelAfter = context.FindLabelText(lampPoleId).Contains(Texts.LampLabelMarker())
            ? Texts.LampLabelMarker()
            : context.FindLabelText(lampPoleId);
        string lampRow;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            string[] row = VliWorks.Table(db, tr, settings, true).Rows.FirstOrDefault(DelegateCache.Instance.SecondFieldStartsDna);
            // The matching row must have at least five fields; fields 1 and 4 are joined. The
            // no-row text is reported when nothing matches.
            lampRow = row != null ? string.Concat(row[1], Texts.RowJoiner(), row[4]) : Texts.NoRow();
        }

        // The setting is restored before the lamp installation is removed and labels are reread,
        // so the next check starts from the saved state.
        settings.InstallLabelsOff = savedLabelsOff;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord pole = Drawing.ReadPole(tr, lampPoleId);
            pole.Installations.RemoveAll(DelegateCache.Instance.KeyIsBqw);
            Drawing.UpdatePole(db, tr, pole, settings);
            tr.Commit();
        }

        context.labels = context.ReadRouteLabels();
        report(Texts.TestGroup(), Texts.LampLabelCheck(), Texts.LampLabelExpected(), $"{lampLabelBefore}{separator}{lampLabelAfter}{separator}{lampRow}");

        string lampTable;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Lamp is set and the table built in one transaction, which is then aborted. The pole
            // change is rolled back, while the table object already built is still read after the
            // abort.
            PoleRecord pole = Drawing.ReadPole(tr, lampPoleId);
            pole.Lamp = true;
            Drawing.UpdatePole(db, tr, pole, settings);
            DocTable table = VliWorks.Table(db, tr, settings, true);
            tr.Abort();
            string[] row = table.Rows.FirstOrDefault(DelegateCache.Instance.SecondFieldEquals);
            bool hasCode = table.Rows.Any(DelegateCache.Instance.AnyFieldMatchesCodeKeyword);
            // The actual text is built from field 5 of the matched row, a marker for whether any
            // field matches the code keyword, and the count of matching warnings.
            lampTable = row != null
                ? $"{Texts.LampRowPrefix()}{row[5]}{Texts.LampRowMiddle()}{(hasCode ? Texts.SteelMarker() : Texts.GetString30())}{Texts.WarningsPrefix()}{table.Warnings.Count(DelegateCache.Instance.ContainsDnb)}"
                : Texts.NoRow();
        }

        // The pattern replacement normalises parts of the lamp table text before it is compared
        // with the expected value.
        report(Texts.TestGroup(), Texts.LampTableCheck(), Texts.LampTableExpected(), Regex.Replace(lampTable, Texts.LampTablePattern(), Texts.LampTableReplacement()));
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord pole = Drawing.ReadPole(tr, context.FindPoleOnRoute(mainRoute, 0).Id);
            // Switching off the ground key on the first pole should remove the ground marker from
            // its label. The expected text is reported when the marker is absent, and the failed
            // text when it is present. The key is removed again afterwards.
            pole.InstallationsOff.Add(Texts.HiddenGroundKey());
            Drawing.UpdatePole(db, tr, pole, settings);
            tr.Commit();
        }

        context.labels = context.ReadRouteLabels();
        report(Texts.TestGroup(), Texts.HiddenGroundCheck(), Texts.HiddenGroundExpected(),
            context.FindLabelText(context.FindPoleOnRoute(mainRoute, 0).Id).Contains(Texts.GroundMarker())
                ? Texts.HiddenGroundFailed()
                : Texts.HiddenGroundExpected());
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord pole = Drawing.ReadPole(tr, context.FindPoleOnRoute(mainRoute, 0).Id);
            pole.InstallationsOff.Remove(Texts.HiddenGroundKey());
            Drawing.UpdatePole(db, tr, pole, settings);
            tr.Commit();
        }

        context.labels = context.ReadRouteLabels();

        var leaders = new LeaderFilter();
        using (leaders.FilterTransaction = db.TransactionManager.StartOpenCloseTransaction())
        {
            // Each label leader is measured as a tuple of top-left point, width added to X and
            // height taken from Y. Every pair i < j is tested exactly once.
            var sizer = new LabelSizer();
            sizer.TextHeight = settings.ToUnits(settings.TextHeightM);
            List<(Point3d, double, double)> boxes = ((BlockTableRecord)leaders.FilterTransaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(DelegateCache.Instance.IsActiveWpEntity)
                .Select(leaders.GetLeaderById)
                .Where(leaders.IsLabelLeader)
                .Select(sizer.MeasureLabel)
                .ToList();
            int overlaps = 0;
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var other = boxes[j];
                    // A box j with point (10, 20), width 5 and height 2 becomes extents from (10,
                    // 18) to (15, 20). Box i is then tested against it by point and size.
                    var otherExtents = new Extents3d
                    (
                        new Point3d(other.Item1.X, other.Item1.Y - other.Item3, 0d),
                        new Point3d(other.Item1.X + other.Item2, other.Item1.Y, 0d)
                    );
                    if (InstallLabels.PointNearExtents(otherExtents, boxes[i].Item1, boxes[i].Item2, boxes[i].Item3))
                    {
                        overlaps++;
                    }
                }
            }

            report(Texts.TestGroup(), Texts.LabelOverlapCheck(), Texts.LabelOverlapExpected(), $"{Texts.LabelOverlapPrefix()}{overlaps}");
        }

        ObjectId leaderId;
        Point3d textBefore;
        Point3d firstVertex;
        int moved;
        var query = new LeaderQueryContext();
        using (query.ReaderTransaction = db.TransactionManager.StartOpenCloseTransaction())
        {
            var link = new LeaderLinkMatcher();
            link.Context = query;
            link.LinkId = context.FindPoleOnRoute(mainRoute, 0).Id;
            // First throws if no active leader links to the first pole, so this check needs that
            // leader to exist.
            MLeader leader = ((BlockTableRecord)link.Context.ReaderTransaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(DelegateCache.Instance.IsActiveWpEntityCopy)
                .Select(link.Context.GetLeaderById)
                .First(link.IsLinkedLeader);
            leaderId = leader.ObjectId;
            textBefore = leader.TextLocation;
            firstVertex = leader.GetFirstVertex(0);
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // CollectPeakLoads is given only this one leader id, and its return value is reported
            // as the moved count.
            moved = CollectPeakLoads(db, tr, settings, new[] { leaderId });
            tr.Commit();
        }

        context.ReadRouteLabels();
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            Point3d textAfter = ((MLeader)tr.GetObject(leaderId, OpenMode.ForRead)).TextLocation;
            // Flipped means the text moved to the other side of the first vertex, or its X changed
            // by more than 1e-6. The 0.001 added after the move makes text exactly at the vertex
            // count as right of it. For example, before X 5 and vertex 3, with after X 5, the text
            // is kept.
            bool flipped = Math.Sign(textBefore.X - firstVertex.X) != Math.Sign(textAfter.X + 0.001 - firstVertex.X) ||
                Math.Abs(textAfter.X - textBefore.X) > 1e-06;
            report(Texts.TestGroup(), Texts.LeaderMoveCheck(), Texts.LeaderMoveExpected(),
                $"{moved}{separator}{(flipped ? Texts.LeaderFlipped() : Texts.LeaderKept())}");
        }

        // The indexer lookup needs the sample key to be present in the reference installations.
        // The reported text is the leader line for quantity 1 and the row name with the sample
        // suffix.
        InstallationInfo installation = App.Reference.Installations[Texts.SampleInstallationKey()];
        report(Texts.TestGroup(), Texts.SpecTextCheck(), Texts.SpecTextExpected(),
            string.Concat(SpecBuilder.LeaderLine(installation, 1), separator, SpecBuilder.RowName(installation, Texts.SampleRowSuffix())));
        // InstallLabels is switched in both the stored project settings and the in-memory
        // settings. The off count takes every label read, while the on count keeps only those
        // passing HasLabel. Neither read is cached, so the expected count comes from the cache
        // filled before the leader checks.
        ProjectSettings labelsOffSettings = ProjectSettings.Load(db);
        labelsOffSettings.InstallLabels = false;
        labelsOffSettings.Save(db);
        settings.InstallLabels = false;
        int labelsOffCount = context.ReadRouteLabels().Count;
        ProjectSettings labelsOnSettings = ProjectSettings.Load(db);
        labelsOnSettings.InstallLabels = true;
        labelsOnSettings.Save(db);
        settings.InstallLabels = true;
        int labelsOnCount = context.ReadRouteLabels().Count(context.HasLabel);
        report(Texts.TestGroup(), Texts.LabelToggleCheck(), $"{Texts.LabelTogglePrefix()}{context.labels.Count}", $"{labelsOffCount}{separator}{labelsOnCount}");

        var attributes = new AttributeReadContext();
        using (attributes.AttributeTransaction = db.TransactionManager.StartOpenCloseTransaction())
        {
            var lookup = new AttributeLookup();
            lookup.Context = attributes;
            lookup.Pole11 = context.FindPoleOnRoute(mainRoute, 1);
            // Only blocks with the shown DXF name are examined, and the first one tied to
            // main-route pole 1 is taken. Its visible non-empty attribute texts are ordered from
            // highest Y to lowest.
            BlockReference poleBlock = ((BlockTableRecord)lookup.Context.AttributeTransaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(DelegateCache.Instance.HasFnDxfName)
                .Select(lookup.Context.GetDbObject)
                .OfType<BlockReference>()
                .FirstOrDefault(lookup.IsPoleBlockOfPole);
            string attributeText = poleBlock == null
                ? Texts.MissingText()
                : string.Join(Texts.AttributeSeparator(), poleBlock.AttributeCollection
                    .Cast<ObjectId>()
                    .Select(lookup.Context.GetAttributeReference)
                    .Where(DelegateCache.Instance.IsVisibleNonEmptyText)
                    .OrderByDescending(DelegateCache.Instance.TextPositionY)
                    .Select(DelegateCache.Instance.TextValue));
            report(Texts.TestGroup(), Texts.PoleAttributesCheck(), string.Concat(Texts.PoleAttributesPrefix(), lookup.Pole11.Mark), attributeText);
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            TpRecord tp = FeedChecks.Read(tr, context.TemplateId);
            // First throws if no reference transformer matches either predicate. The main-route
            // feeder 1 is moved to bus 2 before the calculation.
            tp.TransformerKey = App.Reference.Transformers.First(DelegateCache.Instance.IsTransformer160Kva).Key;
            tp.Transformer2Key = App.Reference.Transformers.First(DelegateCache.Instance.IsTransformer250KvaStrict).Key;
            FeedChecks.Write(db, tr, tp, settings);
            FeederData feeder = FeedChecks.ReadFeeder(tr, mainRoute, 1);
            feeder.Bus = 2;
            FeedChecks.WriteFeeder(tr, mainRoute, feeder, 1);
            tr.Commit();
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // The source input is picked before CalculateAll runs. Results for the template's
            // transformer are then split by bus section.
            CalcInput input = NetCalc.BuildInputs(db, tr, settings).First(context.MatchesSourceInput);
            NetCalc.CalculateAll(db, tr, settings);
            List<SubstationResult> results = NetCalc.Substations.Where(context.MatchesTransformer).ToList();
            SubstationResult secondBus = results.FirstOrDefault(DelegateCache.Instance.BusSectionIsTwo);
            SubstationResult firstBus = results.FirstOrDefault(DelegateCache.Instance.BusSectionIsOne);
            string busLines;
            // The result is OK when bus two has exactly one line and bus one is either absent or
            // has none. For example, bus one with 0 lines and bus two with 1 passes, while 1 and 0
            // gives the prefix text with 1 and 0 filled in.
            if (secondBus == null || secondBus.Lines.Count != 1 || firstBus != null && firstBus.Lines.Count != 0)
            {
                busLines = $"{Texts.BusLinesPrefix()}{firstBus?.Lines.Count}{Texts.BusLinesMiddle()}{secondBus?.Lines.Count}";
            }
            else
            {
                busLines = Texts.BusLinesOk();
            }

            report(Texts.TestGroup(), Texts.BusSplitCheck(), Texts.BusSplitExpected(),
                $"{input.BusSection}{separator}{App.Num(input.Transformer?.SnKva ?? 0d, Texts.KvaFormat())}{Texts.BusSplitMiddle()}{busLines}");
            // The second transformer key and feeder bus 1 are restored in the same transaction
            // after reporting, so the calculation saw the split setup.
            TpRecord tp = FeedChecks.Read(tr, context.TemplateId);
            tp.Transformer2Key = Texts.GetString30();
            FeedChecks.Write(db, tr, tp, settings);
            FeederData feeder = FeedChecks.ReadFeeder(tr, mainRoute, 1);
            feeder.Bus = 1;
            FeedChecks.WriteFeeder(tr, mainRoute, feeder, 1);
            tr.Commit();
        }

        // The network bounds file uses a mapper-coordinate box from (-10, -115) to (320, 45),
        // resolved to the same folder and written in the same format as the pole bounds.
        string boundsPath = Path.Combine(Environment.GetEnvironmentVariable(Texts.ExportDirVariable()) ?? Path.GetTempPath(), Texts.NetworkBoundsFileName());
        File.WriteAllText(boundsPath, FormattableString.Invariant(FormattableStringFactory.Create
        (
            Texts.BoundsFormat(),
            context.MapToModel(-10d, -115d).X,
            context.MapToModel(-10d, -115d).Y,
            context.MapToModel(320d, 45d).X,
            context.MapToModel(320d, 45d).Y
        )));
    }
}
