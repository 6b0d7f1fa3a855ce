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
        internal bool MatchesLabelFilter(DBObject my)
        {
            Dictionary<string, string> mz = NzStore.Read(Transaction, my);
            string na;
            if (mz == null)
            {
                na = null;
            }
            else
            {
                na = mz.GetValueOrDefault(StringTable.Text786());
            }

            // A label passes either when its stored Text786 value equals GetString41 or when its
            // link is one of lineIds. If nothing is stored, only the link test can pass.
            return na == StringTable.GetString41() || lineIds.Contains(NzStore.ReadLink(Transaction, my));
        }

        internal string ReadLabelText(ObjectId my)
        {
            DBObject mz = Transaction.GetObject(my, OpenMode.ForRead);
            MText na = mz as MText;
            if (na == null)
            {
                BlockReference nb = mz as BlockReference;
                if (nb == null)
                {
                    return StringTable.GetString30();
                }

                return string.Join(StringTable.Bzx(), from id in nb.AttributeCollection.Cast<ObjectId>()
                    select GetAttribute(id)
                    into a
                    select a.Tag + StringTable.GetString159() + a.TextString into item
                    where !string.IsNullOrWhiteSpace(item)
                    select item);
            }

            return na.Text.Replace(StringTable.GetString159(), StringTable.GetString30()).Replace(StringTable.GetString63(), StringTable.Bzx());
        }

        internal AttributeReference GetAttribute(ObjectId my)
        {
            return (AttributeReference)Transaction.GetObject(my, OpenMode.ForRead);
        }

        internal string PositionText(ObjectId my)
        {
            BlockReference mz = Transaction.GetObject(my, OpenMode.ForRead) as BlockReference;
            MText na;
            // Block references take priority, and MText is tried only when the object is not a
            // block. Any other kind gives the GetString30 text.
            if ((object)mz == null)
            {
                na = Transaction.GetObject(my, OpenMode.ForRead) as MText;
                if ((object)na == null)
                {
                    return StringTable.GetString30();
                }

                return $"{na.Location.X.ToString(StringTable.eY())}{StringTable.eu()}{na.Location.Y.ToString(StringTable.eY())}";
            }

            return
                $"{mz.Position.X.ToString(StringTable.eY())}{StringTable.eu()}{mz.Position.Y.ToString(StringTable.eY())}";
        }

        internal string ValueText(ObjectId my)
        {
            BlockReference mz = Transaction.GetObject(my, OpenMode.ForRead) as BlockReference;
            if (mz != null)
            {
                // A block without a shelf length falls through to the same XD text as any other
                // kind of object.
                double? num = Labels.GetShelfLength(mz);
                if (num.HasValue)
                {
                    return App.Num(num.GetValueOrDefault(), StringTable.eY());
                }
            }

            return StringTable.XD();
        }

        internal string LabelText(ObjectId my)
        {
            BlockReference mz = Transaction.GetObject(my, OpenMode.ForRead) as BlockReference;
            // Only block references that have a shelf length are checked. Everything else gives
            // the GetString30 text, which the caller treats as "no problem" when it is empty.
            if (mz == null || !Labels.GetShelfLength(mz).HasValue)
            {
                return StringTable.GetString30();
            }

            return Labels.DescribeShelfConflict(Transaction, mz, 0.2);
        }

        internal Dictionary<ObjectId, string> RunLabelUpdate(bool my, ref CommandOptions mz)
        {
            // The mode is set on the shared Settings before UpdateLabels reads it, and it stays
            // set after this method returns.
            Settings.KlLabelNamesOnly = my;
            (int num, int num2, int num3) tuple = CableLayout.UpdateLabels(mz.Database2, Transaction, Settings);
            int item = tuple.Item1;
            int item2 = tuple.Item2;
            int item3 = tuple.Item3;
            mz.Log.AppendLine(
                $"{StringTable.abl()}{((!my) ? StringTable.bac() : StringTable.baD())}{StringTable.DrU()}{item}{StringTable.GetString10853()}{item2}{StringTable.GetString10676()}{item3}");
            // Only the first and third counts from UpdateLabels mark the whole run as bad. The
            // second count is only logged.
            if (item != 0 || item3 != 0)
            {
                mz.BadLabels.Add((my ? StringTable.Dru() : StringTable.bjT()) + StringTable.DrV());
            }

            Dictionary<ObjectId, string> dictionary = new Dictionary<ObjectId, string>();
            // Invalid ids are skipped. Each id gets one position entry, and the last write wins.
            foreach (ObjectId item4 in labels.Where((ObjectId id) => id.IsValid))
            {
                Dictionary<string, string> dictionary2 = NzStore.Read(Transaction, Transaction.GetObject(item4, OpenMode.ForRead));
                string nv;
                if (dictionary2 == null)
                {
                    nv = null;
                }
                else
                {
                    nv = dictionary2.GetValueOrDefault(StringTable.Text786());
                }

                bool ni = nv == StringTable.GetString41();
                string nj = ReadLabelText(item4);
                string nk = LabelText(item4);
                dictionary[item4] = PositionText(item4);
                mz.Log.AppendLine(
                    $"{StringTable.mu()}{(ni ? StringTable.Drv() : StringTable.Cjb())}{StringTable.GetString53()}{CableLayout.HandleOf(item4)}{StringTable.Text815()}{nj}{StringTable.DrW()}{PositionText(item4)}{StringTable.LoadString17085()}{ValueText(item4)}"
                    + ((nk.Length > 0) ? (StringTable.Drw() + nk) : StringTable.GetString30()));
                // A non-empty LabelText result is the problem text for that label, and it is both
                // logged and reported.
                if (nk.Length > 0)
                {
                    mz.BadLabels.Add(CableLayout.HandleOf(item4) + StringTable.DrX() + nk + StringTable.dd());
                }

                bool nl = nj.Contains(StringTable.SU()) && (nj.Contains(StringTable.Drx()) || nj.Contains(StringTable.Drx()));
                // This check applies only in names-only mode. The check below applies only in the
                // other mode.
                if (my && (nl || nj.Contains(StringTable.mW())))
                {
                    mz.BadLabels.Add(CableLayout.HandleOf(item4) + StringTable.DrY() + nj);
                }

                if (!my && !nj.Contains(StringTable.Drx()))
                {
                    mz.BadLabels.Add(CableLayout.HandleOf(item4) + StringTable.Dry() + nj);
                }

                // Looks at each '⏎'-separated line of the label text separately, and only for
                // labels that carry the GetString41 marker.
                if (my && ni && nj.Split('⏎').Any((string part) => part.Contains(StringTable.Drw())))
                {
                    mz.BadLabels.Add(
                        $"{CableLayout.HandleOf(item4)}{StringTable.DrZ()}{4}{StringTable.Drz()}");
                }
            }

            return dictionary;
        }
    }

    /// <summary>
    /// Samples points along a route and collects the KL lines found at each point, using the
    /// owner's transaction, plan and settings.
    /// </summary>
    private sealed class RouteSampler
    {
        public Polyline Route;

        public TrenchRecord Trench11;

        public DiagRun Owner;

        internal Point3d PointAtFraction(int my)
        {
            // Takes the position in tenths of the route length, so 0 is the start and 10 is the
            // end. For example, my = 3 on a route 50 units long gives the point at 15 units.
            return Route.GetPointAtDist(Route.Length * my / 10.0);
        }

        internal (TrenchRecord, Point3d, List<KlLineRecord>) LinesAtPoint(Point3d my)
        {
            return (Trench11, my, CableLayout.LinesAt(Owner.Transaction, Owner.plan, my, Owner.Settings));
        }
    }

    /// <summary>
    /// Holds the ids of the lead and follower polylines and reports how far the follower strays
    /// from the lead.
    /// </summary>
    private sealed class DuplicateFinder
    {
        public Database Database;

        public ProjectSettings Settings;

        public ObjectId leadId;

        public ObjectId folId;

        public double MetersPerUnit;

        public ObjectId dupId;

        public List<Commands.RowEntry> cand;

        internal string LengthSummary()
        {
            DistanceScaler my = new DistanceScaler();
            my.Owner = this;
            using Transaction tr = this.Database.TransactionManager.StartTransaction();
            my.Lead2 = (Polyline)tr.GetObject(leadId, OpenMode.ForRead);
            my.Folder = (Polyline)tr.GetObject(folId, OpenMode.ForRead);
            // Checks only the inner vertices of the follower. A polyline with 5 vertices checks
            // vertices 1, 2 and 3. Math.Max keeps the count at zero for polylines with fewer than
            // 2 vertices, because Enumerable.Range throws on a negative count.
            List<double> na = (from d in Enumerable.Range(1, Math.Max(0, my.Folder.NumberOfVertices - 2)).Select(my.ScaledDistance)
                where d > 1.0
                select d).ToList();
            // Nothing is written here, but the transaction is committed anyway, because disposing
            // it without Commit would abort it.
            tr.Commit();
            // Min and max are reported multiplied by 1000. When no gap passes the threshold, the
            // GetString30 text is returned instead of a range.
            return (na.Count != 0)
                ? $"{na.Count}{StringTable.DSA()}{App.Num(na.Min() * 1000.0, StringTable.qB())}{StringTable.td()}{App.Num(na.Max() * 1000.0, StringTable.qB())}{StringTable.tM()}"
                : StringTable.GetString30();
        }

        internal string DescribeLeadAndFolder()
        {
            return Commands.DescribeLeadRun(this.Database, Settings, new List<ObjectId>
            {
                leadId,
                folId
            }, leadId);
        }

        internal bool MatchesDuplicate(Commands.RowEntry my)
        {
            // Only rows whose key starts with the Blw prefix, compared ordinally, can match. All
            // other rows never match.
            if (my.Row.Key.StartsWith(StringTable.Blw(), StringComparison.Ordinal))
            {
                return my.Show.Contains(dupId);
            }

            return false;
        }

        internal string SummarizeCandidates()
        {
            return Commands.ClassifySheets(this.Database, Settings, cand);
        }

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

        internal bool IsNotSelf(ObjectId my)
        {
            return my != self;
        }
    }

    private sealed class LeadProximityTest
    {
        public Polyline Lead3;

        public Polyline Folder;

        public ExcludeSelfFilter Owner;

        internal bool IsNearLead(int my)
        {
            // A vertex counts as lying on the lead when its distance is below ToUnits(0.001).
            // Passing false means the lead is not extended past its ends.
            return Lead3.GetClosestPointTo(Folder.GetPoint3dAt(my), false).DistanceTo(Folder.GetPoint3dAt(my)) <
                   Owner.Finder.Settings.ToUnits(0.001);
        }
    }

    private sealed class FolCorrection
    {
        public Polyline Lead4;

        public Polyline Folder;

        public DuplicateFinder Owner;

        internal bool IsNearFolder(int my)
        {
            // Uses the same tolerance and the same no-extension rule as
            // LeadProximityTest.IsNearLead.
            return Lead4.GetClosestPointTo(Folder.GetPoint3dAt(my), false).DistanceTo(Folder.GetPoint3dAt(my)) <
                   Owner.Settings.ToUnits(0.001);
        }
    }

    private sealed class DistanceScaler
    {
        public Polyline Lead2;

        public Polyline Folder;

        public DuplicateFinder Owner;

        internal double ScaledDistance(int my)
        {
            // Converts the gap from drawing units with MetersPerUnit. For example, a gap of 2.5
            // units at 0.4 per unit gives 1.0, which does not pass the "d > 1.0" test in
            // LengthSummary.
            return Lead2.GetClosestPointTo(Folder.GetPoint3dAt(my), false).DistanceTo(Folder.GetPoint3dAt(my)) * Owner.MetersPerUnit;
        }
    }

    private sealed class LayerSummaryBuilder
    {
        public Database Database;

        public ProjectSettings Settings;

        internal string BuildLayerSummary(string my)
        {
            LinetypeDescriber mz = new LinetypeDescriber();
            mz.Owner = this;
            using Transaction tr = this.Database.TransactionManager.StartTransaction();
            mz.Transaction = tr;
            BlockTableRecord nl =
                (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(this.Database),
                    OpenMode.ForRead);
            List<Polyline> na = new List<Polyline>();
            List<Polyline> nb = new List<Polyline>();
            foreach (ObjectId ng in nl)
            {
                // Only entities whose DXF name equals aaj are opened, and the Polyline cast relies
                // on that. Polylines of any other kind are ignored.
                if (!(ng.ObjectClass.DxfName != StringTable.aaj()))
                {
                    Polyline nh = (Polyline)tr.GetObject(ng, OpenMode.ForRead);
                    switch (NzStore.Kind(tr, nh))
                    {
                        case var ni when ni == StringTable.bjb():
                            na.Add(nh);
                            break;
                        case var ni when ni == StringTable.CoS():
                            nb.Add(nh);
                            break;
                    }
                }
            }

            LayerTable nc =
                (LayerTable)tr.GetObject(this.Database.LayerTableId, OpenMode.ForRead);
            // Falls back to DSa text when the layer is missing or its record cannot be read as a
            // LayerTableRecord.
            string nd = (!nc.Has(StringTable.Cou())
                         || !(tr.GetObject(nc[StringTable.Cou()], OpenMode.ForRead) is LayerTableRecord ne))
                ? StringTable.DSa()
                : $"{StringTable.DSB()}{((LinetypeTableRecord)tr.GetObject(ne.LinetypeObjectId, OpenMode.ForRead)).Name}{StringTable.aJT()}{ne.LineWeight}";
            // The length list is capped at 30 entries and the start points at 3. In the second
            // grouping, the linetype shown comes from the first polyline of each scale group only.
            string ny = $"{my}{StringTable.mV()}{nd}{StringTable.DSb()}{na.Count}{StringTable.DSC()}"
                        + string.Join(StringTable.GetString223(), from a in na.GroupBy(mz.DescribeStyle)
                            select a.Key + StringTable.YV() + a.First().LinetypeScale.ToString(StringTable.bjg()))
                        + StringTable.Fc() + StringTable.BGQ() + nb.Count + StringTable.bwm()
                        + string.Join(StringTable.GetString223(),
                            from a in nb.GroupBy((Polyline pl) => ((Entity)pl).LinetypeScale)
                            select a.Key.ToString(StringTable.bjg()) + StringTable.YV() + a.First().Linetype)
                        + StringTable.Fc() + StringTable.DSc() +
                        string.Join(StringTable.GetString53(), na.Select(DescribeLength).Take(30))
                        + StringTable.Fc() + StringTable.DSD() + string.Join(StringTable.GetString53(), from pl in na.Take(3)
                            select pl.StartPoint.ToString());
            tr.Commit();
            return ny;
        }

        internal string DescribeLength(Polyline my)
        {
            // When MetersPerUnit is not set, lengths are taken as already in metres (a factor of
            // 1.0).
            return App.Num(my.Length * Settings.MetersPerUnit.GetValueOrDefault(1.0), StringTable.eX());
        }

        /// <summary>
        /// Runs GroundDevice.Sync in its own transaction and returns its count after committing.
        /// </summary>
        internal int SyncGround()
        {
            using Transaction my = this.Database.TransactionManager.StartTransaction();
            int na = GroundDevice.Sync(this.Database, my, Settings);
            my.Commit();
            return na;
        }
    }

    private sealed class LinetypeDescriber
    {
        public Transaction Transaction;

        public LayerSummaryBuilder Owner;

        internal string LinetypeName(Polyline my)
        {
            // ByLayer polylines get the bMx text without opening a linetype record.
            return ((Entity)my).LinetypeId == this.Owner.Database.ByLayerLinetype
                ? StringTable.bMx()
                : ((LinetypeTableRecord)this.Transaction.GetObject(((Entity)my).LinetypeId, OpenMode.ForRead)).Name;
        }

        internal string DescribeStyle(Polyline my)
        {
            return
                $"{this.LinetypeName(my)}{StringTable.YV()}{((Entity)my).LinetypeScale.ToString(StringTable.bjg())}{StringTable.DSd()}{my.Plinegen}";
        }
    }

    /// <summary>
    /// Selects the trench pieces of a line that share the trench TrenchId.
    /// </summary>
    private sealed class TrenchFilter
    {
        public ObjectId TrenchId;
        public Func<LinePiece, bool> PieceFilter;

        internal bool MatchesTrench(TrenchRecord my)
        {
            return my.Id == this.TrenchId;
        }

        internal IEnumerable<string> PieceDescriptions(LineLayout my)
        {
            PieceLabeler mz = new PieceLabeler();
            mz.Layout = my;
            // The default filter is created on the first call and kept in PieceFilter. A filter
            // that was set beforehand is used as it is.
            return mz.Layout.Pieces.Where(this.PieceFilter ?? (this.PieceFilter = this.IsSharedWithTrench))
                .Select(mz.DescribePiece);
        }

        internal bool IsSharedWithTrench(LinePiece my)
        {
            SharedSpan shared = my.Shared;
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

        internal string DescribePiece(LinePiece my)
        {
            // Shared must not be null here. The default filter guarantees this, but a
            // caller-supplied PieceFilter must as well. Min and Max make the range read low to
            // high whichever way the piece runs.
            return $"{Layout.Line.Name}{StringTable.GetString53()}"
                   + $"{App.Num(Math.Min(my.Shared.TrenchAt(my.FromM), my.Shared.TrenchAt(my.ToM)), StringTable.tl())}{StringTable.td()}"
                   + $"{App.Num(Math.Max(my.Shared.TrenchAt(my.FromM), my.Shared.TrenchAt(my.ToM)), StringTable.tl())}{StringTable.GetString53()}"
                   + $"{Ixdavel.Core.Kl.LayingKinds.Title(my.Laying.Kind)}";
        }
    }

    private sealed class PlanState2
    {
        public KlPlan plan;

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

        internal bool MatchesTrenchId(Ixdavel.Core.Kl.TkSection my)
        {
            return my.TrenchId == this.TrenchId;
        }

        internal bool MatchesTrenchSlotAtMid(Ixdavel.Core.Kl.TkSection my)
        {
            // Both ends are inclusive, so a mid that falls exactly on a boundary matches the
            // sections on both sides of it.
            if (my.TrenchId == this.TrenchId && my.Slot == this.slot && my.FromM <= this.mid)
            {
                return this.mid <= my.ToM;
            }

            return false;
        }
    }
}
