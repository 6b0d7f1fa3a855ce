/*
 * Holds nested helpers for a diagnostic run over cable labels, trenches, duplicate lines and layer
 * styles. DiagRun works through its shared Transaction: it reads each label's NzStore record,
 * text, position and shelf length. RunLabelUpdate first calls CableLayout.UpdateLabels and then
 * walks the valid label ids, writing one log line per label and adding entries to
 * options.BadLabels when a check fails. Most of the smaller classes keep the ids, polylines,
 * settings and owner references that their methods need when those methods are passed to LINQ as
 * predicates or projections. DuplicateFinder and LayerSummaryBuilder open and commit their own
 * transactions on a Database, while the others borrow a transaction or objects from an owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DiagRun
    {
        /// <summary>
        /// Returns true when either of two tests passes. The first is that the object's NzStore
        /// record holds GetString41 under key Text786. The second is that the link NzStore.ReadLink
        /// gives for the object is in lineIds.
        /// </summary>
        internal bool MatchesLabelFilter(DBObject obj)
        {
            Dictionary<string, string> record = NzStore.Read(Transaction, obj);
            string storedValue;
            // With no record the stored value stays null and the marker test fails, so only the
            // link test can make the result true.
            if (record == null)
            {
                storedValue = null;
            }
            else
            {
                storedValue = record.GetValueOrDefault(StringTable.Text786());
            }

            return storedValue == StringTable.GetString41() || lineIds.Contains(NzStore.ReadLink(Transaction, obj));
        }

        /// <summary>
        /// Returns the label's text in one of three ways. An MText gives its plain Text with two
        /// substitutions. A block reference gives its attributes, each as tag, GetString159 and
        /// value, joined by Bzx. Any other object gives GetString30.
        /// </summary>
        internal string ReadLabelText(ObjectId labelId)
        {
            DBObject obj = Transaction.GetObject(labelId, OpenMode.ForRead);
            MText mtext = obj as MText;
            if (mtext == null)
            {
                BlockReference block = obj as BlockReference;
                if (block == null)
                {
                    return StringTable.GetString30();
                }

                return string.Join(StringTable.Bzx(), from id in block.AttributeCollection.Cast<ObjectId>()
                    select GetAttribute(id)
                    into a
                    select a.Tag + StringTable.GetString159() + a.TextString into entry
                    where !string.IsNullOrWhiteSpace(entry)
                    select entry);
            }

            // The second Replace turns GetString63 into Bzx, the same separator used between block
            // attributes, so both kinds of label come out in one layout.
            return mtext.Text.Replace(StringTable.GetString159(), StringTable.GetString30()).Replace(StringTable.GetString63(), StringTable.Bzx());
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if the id opens as anything other than an
        /// AttributeReference. The object is opened read-only in the run's transaction.
        /// </summary>
        internal AttributeReference GetAttribute(ObjectId id)
        {
            return (AttributeReference)Transaction.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>
        /// Tries the object as a BlockReference first and, only if that fails, opens it a second
        /// time as MText. Either way X and Y are formatted with eY and joined by eu.
        /// </summary>
        internal string PositionText(ObjectId id)
        {
            BlockReference block = Transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
            MText mtext;
            if (block == null)
            {
                mtext = Transaction.GetObject(id, OpenMode.ForRead) as MText;
                if (mtext == null)
                {
                    return StringTable.GetString30();
                }

                return $"{mtext.Location.X.ToString(StringTable.eY())}{StringTable.eu()}{mtext.Location.Y.ToString(StringTable.eY())}";
            }

            return
                $"{block.Position.X.ToString(StringTable.eY())}{StringTable.eu()}{block.Position.Y.ToString(StringTable.eY())}";
        }

        /// <summary>
        /// Only a block reference for which Labels.GetShelfLength returns a value gets a number.
        /// Every other case, including a block with no shelf length, falls through to XD.
        /// </summary>
        internal string ValueText(ObjectId id)
        {
            BlockReference block = Transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
            if (block != null)
            {
                double? shelfLength = Labels.GetShelfLength(block);
                if (shelfLength.HasValue)
                {
                    return App.Num(shelfLength.GetValueOrDefault(), StringTable.eY());
                }
            }

            return StringTable.XD();
        }

        /// <summary>
        /// RunLabelUpdate treats any non-empty result as a problem. Non-blocks and blocks without a
        /// shelf length return GetString30 before DescribeShelfConflict is called, and that call is
        /// given 0.2.
        /// </summary>
        internal string LabelText(ObjectId id)
        {
            BlockReference block = Transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
            if (block == null || !Labels.GetShelfLength(block).HasValue)
            {
                return StringTable.GetString30();
            }

            return Labels.DescribeShelfConflict(Transaction, block, 0.2);
        }

        /// <summary>
        /// Returns each valid label id mapped to its position text, read after the update so that
        /// it shows where the labels ended up.
        /// </summary>
        internal Dictionary<ObjectId, string> RunLabelUpdate(bool namesOnly, ref CommandOptions options)
        {
            // This must be set before UpdateLabels, because that call receives the same Settings
            // object.
            Settings.KlLabelNamesOnly = namesOnly;
            (int created, int updated, int removed) tuple = CableLayout.UpdateLabels(options.Database2, Transaction, Settings);
            int createdCount = tuple.Item1;
            int updatedCount = tuple.Item2;
            int removedCount = tuple.Item3;
            options.Log.AppendLine(
                $"{StringTable.abl()}{((!namesOnly) ? StringTable.bac() : StringTable.baD())}{StringTable.DrU()}{createdCount}{StringTable.GetString10853()}{updatedCount}{StringTable.GetString10676()}{removedCount}");
            // Updates alone do not flag the run. Only created or removed labels add an entry, and
            // its prefix depends on the mode.
            if (createdCount != 0 || removedCount != 0)
            {
                options.BadLabels.Add((namesOnly ? StringTable.Dru() : StringTable.bjT()) + StringTable.DrV());
            }

            Dictionary<ObjectId, string> positions = new Dictionary<ObjectId, string>();
            // Ids that are no longer valid are skipped, so they get neither a log line nor a
            // position entry.
            foreach (ObjectId labelId in labels.Where((ObjectId id) => id.IsValid))
            {
                Dictionary<string, string> record = NzStore.Read(Transaction, Transaction.GetObject(labelId, OpenMode.ForRead));
                string storedValue;
                if (record == null)
                {
                    storedValue = null;
                }
                else
                {
                    storedValue = record.GetValueOrDefault(StringTable.Text786());
                }

                // This is the same marker test as in MatchesLabelFilter: the record's Text786
                // value compared with GetString41.
                bool hasMarker = storedValue == StringTable.GetString41();
                string text = ReadLabelText(labelId);
                string problem = LabelText(labelId);
                positions[labelId] = PositionText(labelId);
                options.Log.AppendLine(
                    $"{StringTable.mu()}{(hasMarker ? StringTable.Drv() : StringTable.Cjb())}{StringTable.GetString53()}{CableLayout.HandleOf(labelId)}{StringTable.Text815()}{text}{StringTable.DrW()}{PositionText(labelId)}{StringTable.LoadString17085()}{ValueText(labelId)}"
                    + ((problem.Length > 0) ? (StringTable.Drw() + problem) : StringTable.GetString30()));
                // A problem text is written both to the log line above and to BadLabels, prefixed
                // with the label's handle.
                if (problem.Length > 0)
                {
                    options.BadLabels.Add(CableLayout.HandleOf(labelId) + StringTable.DrX() + problem + StringTable.dd());
                }

                bool nl = text.Contains(StringTable.SU()) && (text.Contains(StringTable.Drx()) || text.Contains(StringTable.Drx()));
                // In names-only mode, a text is flagged when it meets the nl condition or contains
                // mW.
                if (namesOnly && (nl || text.Contains(StringTable.mW())))
                {
                    options.BadLabels.Add(CableLayout.HandleOf(labelId) + StringTable.DrY() + text);
                }

                // Outside names-only mode, every label text must contain Drx.
                if (!namesOnly && !text.Contains(StringTable.Drx()))
                {
                    options.BadLabels.Add(CableLayout.HandleOf(labelId) + StringTable.Dry() + text);
                }

                // This check applies only to marked labels in names-only mode. The text is split
                // on '⏎', and the label is flagged if any part contains Drw. The literal 4 is
                // written into the message between DrZ and Drz.
                if (namesOnly && hasMarker && text.Split('⏎').Any((string part) => part.Contains(StringTable.Drw())))
                {
                    options.BadLabels.Add(
                        $"{CableLayout.HandleOf(labelId)}{StringTable.DrZ()}{4}{StringTable.Drz()}");
                }
            }

            return positions;
        }
    }

    private sealed class RouteSampler
    {
        public Polyline Route;

        public TrenchRecord Trench11;

        public DiagRun Owner;

        internal Point3d PointAtFraction(int tenths)
        {
            // Takes the position in tenths of the route length, so 0 is the start and 10 is the
            // end. For example, tenths = 3 on a route 50 units long gives the point at 15 units.
            return Route.GetPointAtDist(Route.Length * tenths / 10.0);
        }

        /// <summary>
        /// Passes the trench and the point through unchanged, next to the lines CableLayout.LinesAt
        /// finds at that point in the owner's plan.
        /// </summary>
        internal (TrenchRecord, Point3d, List<KlLineRecord>) LinesAtPoint(Point3d point)
        {
            return (Trench11, point, CableLayout.LinesAt(Owner.Transaction, Owner.plan, point, Owner.Settings));
        }
    }

    private sealed class DuplicateFinder
    {
        public Database Database;

        public ProjectSettings Settings;

        public ObjectId leadId;

        public ObjectId folId;

        public double MetersPerUnit;

        public ObjectId dupId;

        public List<Commands.RowEntry> cand;

        /// <summary>
        /// Measures how far each interior vertex of the folder polyline lies from the lead
        /// polyline. Each distance is taken to the closest point on the lead, which is not
        /// extended, and is multiplied by MetersPerUnit. Only distances above 1.0 are kept. For
        /// example, kept gaps of 1.5 and 2.25 report a count of 2, a minimum of 1500 and a maximum
        /// of 2250.
        /// </summary>
        internal string LengthSummary()
        {
            DistanceScaler scaler = new DistanceScaler();
            scaler.Owner = this;
            using Transaction tr = this.Database.TransactionManager.StartTransaction();
            scaler.Lead2 = (Polyline)tr.GetObject(leadId, OpenMode.ForRead);
            scaler.Folder = (Polyline)tr.GetObject(folId, OpenMode.ForRead);
            // Indices start at 1 and stop at NumberOfVertices - 2, so the first and last vertices
            // are never measured. With five vertices, for example, the indices are 1, 2 and 3.
            // Math.Max makes a folder of two or fewer vertices produce an empty range and so the
            // GetString30 result.
            List<double> gaps = (from d in Enumerable.Range(1, Math.Max(0, scaler.Folder.NumberOfVertices - 2)).Select(scaler.ScaledDistance)
                where d > 1.0
                select d).ToList();
            // Only plain doubles remain after this point, so the summary string can be built after
            // the commit.
            tr.Commit();
            return (gaps.Count != 0)
                ? $"{gaps.Count}{StringTable.DSA()}{App.Num(gaps.Min() * 1000.0, StringTable.qB())}{StringTable.td()}{App.Num(gaps.Max() * 1000.0, StringTable.qB())}{StringTable.tM()}"
                : StringTable.GetString30();
        }

        /// <summary>
        /// Passes both ids to DescribeLeadRun, with the lead id also given as the reference id.
        /// </summary>
        internal string DescribeLeadAndFolder()
        {
            return Commands.DescribeLeadRun(this.Database, Settings, new List<ObjectId>
            {
                leadId,
                folId
            }, leadId);
        }

        /// <summary>
        /// A row can match only if its key starts with Blw under ordinal comparison. Such a row
        /// matches when its Show list contains dupId.
        /// </summary>
        internal bool MatchesDuplicate(Commands.RowEntry entry)
        {
            if (entry.Row.Key.StartsWith(StringTable.Blw(), StringComparison.Ordinal))
            {
                return entry.Show.Contains(dupId);
            }

            return false;
        }

        internal string SummarizeCandidates()
        {
            return Commands.ClassifySheets(this.Database, Settings, cand);
        }

        /// <summary>
        /// Returns true for groups whose id list does not contain dupId.
        /// </summary>
        internal bool NotInGroup((List<ObjectId>, double) g)
        {
            return !g.Item1.Contains(dupId);
        }
    }

    private sealed class ExcludeSelfFilter
    {
        public ObjectId self;

        public DuplicateFinder Finder;

        public Func<ObjectId, bool> Predicate;

        internal bool IsNotSelf(ObjectId id)
        {
            return id != self;
        }
    }

    private sealed class LeadProximityTest
    {
        public Polyline Lead3;

        public Polyline Folder;

        public ExcludeSelfFilter Owner;

        /// <summary>
        /// Reports whether the folder vertex at this index lies within the distance that
        /// Settings.ToUnits returns for 0.001 of the lead. The lead is not extended.
        /// </summary>
        internal bool IsNearLead(int index)
        {
            return Lead3.GetClosestPointTo(Folder.GetPoint3dAt(index), false).DistanceTo(Folder.GetPoint3dAt(index)) <
                   Owner.Finder.Settings.ToUnits(0.001);
        }
    }

    private sealed class FolCorrection
    {
        public Polyline Lead4;

        public Polyline Folder;

        public DuplicateFinder Owner;

        /// <summary>
        /// Performs the same vertex test as LeadProximityTest, but reaches the settings directly
        /// through its DuplicateFinder instead of through an ExcludeSelfFilter.
        /// </summary>
        internal bool IsNearFolder(int index)
        {
            return Lead4.GetClosestPointTo(Folder.GetPoint3dAt(index), false).DistanceTo(Folder.GetPoint3dAt(index)) <
                   Owner.Settings.ToUnits(0.001);
        }
    }

    private sealed class DistanceScaler
    {
        public Polyline Lead2;

        public Polyline Folder;

        public DuplicateFinder Owner;

        /// <summary>
        /// Returns the raw vertex-to-lead distance scaled by the owner's MetersPerUnit, with no
        /// threshold. LengthSummary applies the filtering.
        /// </summary>
        internal double ScaledDistance(int index)
        {
            return Lead2.GetClosestPointTo(Folder.GetPoint3dAt(index), false).DistanceTo(Folder.GetPoint3dAt(index)) * Owner.MetersPerUnit;
        }
    }

    private sealed class LayerSummaryBuilder
    {
        public Database Database;

        public ProjectSettings Settings;

        /// <summary>
        /// Scans model space for entities whose DXF name equals aaj and sorts them by NzStore.Kind
        /// into na (bjb) and nb (CoS); all other kinds are ignored. The summary then describes
        /// layer Cou and, in order, gives the na style groups, the nb scale groups, up to 30 na
        /// lengths and up to 3 na start points.
        /// </summary>
        internal string BuildLayerSummary(string title)
        {
            LinetypeDescriber describer = new LinetypeDescriber();
            describer.Owner = this;
            using Transaction tr = this.Database.TransactionManager.StartTransaction();
            describer.Transaction = tr;
            BlockTableRecord modelSpace =
                (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(this.Database),
                    OpenMode.ForRead);
            List<Polyline> na = new List<Polyline>();
            List<Polyline> nb = new List<Polyline>();
            foreach (ObjectId id in modelSpace)
            {
                // The class check reads ObjectClass without opening anything, so only matching
                // entities are opened and cast to Polyline.
                if (!(id.ObjectClass.DxfName != StringTable.aaj()))
                {
                    Polyline polyline = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                    switch (NzStore.Kind(tr, polyline))
                    {
                        case var kind when kind == StringTable.bjb():
                            na.Add(polyline);
                            break;
                        case var kind when kind == StringTable.CoS():
                            nb.Add(polyline);
                            break;
                    }
                }
            }

            LayerTable layerTable =
                (LayerTable)tr.GetObject(this.Database.LayerTableId, OpenMode.ForRead);
            // If layer Cou is missing, or its id does not open as a LayerTableRecord, the text
            // falls back to DSa.
            string layerText = (!layerTable.Has(StringTable.Cou())
                         || !(tr.GetObject(layerTable[StringTable.Cou()], OpenMode.ForRead) is LayerTableRecord layer))
                ? StringTable.DSa()
                : $"{StringTable.DSB()}{((LinetypeTableRecord)tr.GetObject(layer.LinetypeObjectId, OpenMode.ForRead)).Name}{StringTable.aJT()}{layer.LineWeight}";
            string summary = $"{title}{StringTable.mV()}{layerText}{StringTable.DSb()}{na.Count}{StringTable.DSC()}"
                        + string.Join(StringTable.GetString223(), from a in na.GroupBy(describer.DescribeStyle)
                            select a.Key + StringTable.YV() + a.First().LinetypeScale.ToString(StringTable.bjg()))
                        + StringTable.Fc() + StringTable.BGQ() + nb.Count + StringTable.bwm()
                        + string.Join(StringTable.GetString223(),
                            from a in nb.GroupBy((Polyline pl) => pl.LinetypeScale)
                            select a.Key.ToString(StringTable.bjg()) + StringTable.YV() + a.First().Linetype)
                        + StringTable.Fc() + StringTable.DSc() +
                        string.Join(StringTable.GetString53(), na.Select(DescribeLength).Take(30))
                        + StringTable.Fc() + StringTable.DSD() + string.Join(StringTable.GetString53(), from pl in na.Take(3)
                            select pl.StartPoint.ToString());
            // The summary is built before this commit because it reads properties of polylines
            // opened in tr.
            tr.Commit();
            return summary;
        }

        /// <summary>
        /// If MetersPerUnit is unset it defaults to 1.0, so the length stays in drawing units. With
        /// 0.5, for example, a length of 120 gives 60.
        /// </summary>
        internal string DescribeLength(Polyline pl)
        {
            return App.Num(pl.Length * Settings.MetersPerUnit.GetValueOrDefault(1.0), StringTable.eX());
        }

        /// <summary>
        /// Runs GroundDevice.Sync in a fresh transaction, commits it and returns the count that
        /// Sync reports.
        /// </summary>
        internal int SyncGround()
        {
            using Transaction tr = this.Database.TransactionManager.StartTransaction();
            int count = GroundDevice.Sync(this.Database, tr, Settings);
            tr.Commit();
            return count;
        }
    }

    private sealed class LinetypeDescriber
    {
        public Transaction Transaction;

        public LayerSummaryBuilder Owner;

        /// <summary>
        /// A ByLayer linetype returns bMx without looking up any record. Any other linetype is
        /// opened through Transaction, so BuildLayerSummary must set that field first.
        /// </summary>
        internal string LinetypeName(Polyline pl)
        {
            return pl.LinetypeId == this.Owner.Database.ByLayerLinetype
                ? StringTable.bMx()
                : ((LinetypeTableRecord)this.Transaction.GetObject(pl.LinetypeId, OpenMode.ForRead)).Name;
        }

        /// <summary>
        /// Used as the grouping key. Polylines that differ in linetype name, linetype scale or
        /// Plinegen therefore fall into separate groups.
        /// </summary>
        internal string DescribeStyle(Polyline pl)
        {
            return
                $"{this.LinetypeName(pl)}{StringTable.YV()}{pl.LinetypeScale.ToString(StringTable.bjg())}{StringTable.DSd()}{pl.Plinegen}";
        }
    }

    private sealed class TrenchFilter
    {
        public ObjectId TrenchId;
        public Func<LinePiece, bool> PieceFilter;

        internal bool MatchesTrench(TrenchRecord trench)
        {
            return trench.Id == this.TrenchId;
        }

        internal IEnumerable<string> PieceDescriptions(LineLayout layout)
        {
            PieceLabeler labeler = new PieceLabeler();
            labeler.Layout = layout;
            // If PieceFilter is null, the first call stores IsSharedWithTrench in it and later
            // calls reuse that delegate. A filter set beforehand is used instead.
            return labeler.Layout.Pieces.Where(this.PieceFilter ?? (this.PieceFilter = this.IsSharedWithTrench))
                .Select(labeler.DescribePiece);
        }

        /// <summary>
        /// Pieces that have no shared span are excluded.
        /// </summary>
        internal bool IsSharedWithTrench(LinePiece piece)
        {
            SharedSpan shared = piece.Shared;
            if (shared == null)
            {
                return false;
            }

            return shared.Trench.Id == this.TrenchId;
        }
    }

    private sealed class PieceLabeler
    {
        public LineLayout Layout;

        /// <summary>
        /// Converts the piece's FromM and ToM to trench positions through Shared.TrenchAt and
        /// prints the smaller first. If TrenchAt gives 12 and 5, for example, the text reads 5, td,
        /// then 12. Shared must not be null, and the default filter guarantees this.
        /// </summary>
        internal string DescribePiece(LinePiece piece)
        {
            return $"{Layout.Line.Name}{StringTable.GetString53()}"
                   + $"{App.Num(Math.Min(piece.Shared.TrenchAt(piece.FromM), piece.Shared.TrenchAt(piece.ToM)), StringTable.tl())}{StringTable.td()}"
                   + $"{App.Num(Math.Max(piece.Shared.TrenchAt(piece.FromM), piece.Shared.TrenchAt(piece.ToM)), StringTable.tl())}{StringTable.GetString53()}"
                   + $"{Ixdavel.Core.Kl.LayingKinds.Title(piece.Laying.Kind)}";
        }
    }

    private sealed class PlanState2
    {
        public KlPlan plan;

        /// <summary>
        /// Only the trench is used; the two lists of pairs in the tuple are ignored.
        /// </summary>
        internal (ObjectId, string) MapTrenchShown((TrenchRecord, List<(double, double)>, List<(double, double)>) o)
        {
            return (o.Item1.Id, CableLayout.TrenchShown(this.plan, o.Item1));
        }
    }

    private sealed partial class SelfTestSettings
    {
        public string TrenchId;

        public int slot;

        public double mid;

        public ProjectSettings Settings;

        public Point3d pinAt;

        public int Count;

        public ObjectId moved;

        public Point3d movedAt;

        public ObjectId TrenchObjectId;

        public int members;

        public Dictionary<ObjectId, Point3d> labels0;

        public string asked;

        internal bool MatchesTrenchId(Ixdavel.Core.Kl.TkSection section)
        {
            return section.TrenchId == this.TrenchId;
        }

        /// <summary>
        /// Both ends of the range are inclusive. A mid of 10, for example, matches a section from 5
        /// to 10 and also one from 10 to 15.
        /// </summary>
        internal bool MatchesTrenchSlotAtMid(Ixdavel.Core.Kl.TkSection section)
        {
            if (section.TrenchId == this.TrenchId && section.Slot == this.slot && section.FromM <= this.mid)
            {
                return this.mid <= section.ToM;
            }

            return false;
        }
    }
}
