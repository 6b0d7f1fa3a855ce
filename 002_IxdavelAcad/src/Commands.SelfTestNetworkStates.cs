using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Texts = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure states of BuildNetworkAndReport (Commands.SelfTestNetwork.cs), their only user.
public partial class Commands
{
    /// <summary>
    /// State of BuildNetworkAndReport: the sample network's drawing, settings and origin, its
    /// substation, and the install labels read at the last assignment.
    /// </summary>
    private sealed class ProjectPointMapper
    {
        public Database Database;
        public ProjectSettings Settings;
        public double OriginX;
        public double OriginY;
        public ObjectId TemplateId;
        public List<(ObjectId PoleId, string Text)> labels = new();

        /// <summary>A point of the sample given in metres from its origin.</summary>
        public Point3d MapToModel(double x, double y) =>
            new Point3d(OriginX + Settings.ToUnits(x), OriginY + Settings.ToUnits(y), 0d);

        /// <summary>The pole at <paramref name="index"/> in order along the route (negative: from the end, -1 the last).</summary>
        public PoleRecord FindPoleOnRoute(ObjectId routeId, int index)
        {
            using var tr = Database.TransactionManager.StartOpenCloseTransaction();
            var poles = Drawing.OwnPolesOnRoute(Database, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), Settings)
                .OrderBy(p => p.Item2).ToList();
            return poles[index < 0 ? poles.Count + index : index].Item1;
        }

        /// <summary>The automatic grounding pass over the sample's substations, committed.</summary>
        public void ApplyGrounding()
        {
            using var tr = Database.TransactionManager.StartTransaction();
            Grounding.Apply(Database, tr, Settings, out _);
            tr.Commit();
        }

        /// <summary>The texts of the pole's leader label (top, then bottom); empty without a label.</summary>
        public string ReadPoleLabel(ObjectId poleId)
        {
            using var tr = Database.TransactionManager.StartOpenCloseTransaction();
            if (!Labels.Map(Database, tr, out _).TryGetValue(poleId, out var ids) || ids.Count == 0)
                return Texts.GetString30();
            var br = (BlockReference)tr.GetObject(ids[0], OpenMode.ForRead);
            return string.Join(Texts.GetString63(), br.AttributeCollection.Cast<ObjectId>()
                .Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<AttributeReference>()
                .Select(a => a.TextString));
        }

        /// <summary>
        /// Brings the install labels up to date with the settings in hand and reads them: the pole
        /// each one points at and its text.
        /// </summary>
        public List<(ObjectId PoleId, string Text)> ReadRouteLabels()
        {
            var list = new List<(ObjectId, string)>();
            using var tr = Database.TransactionManager.StartTransaction();
            InstallLabels.Sync(Database, tr, Settings);
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForRead))
            {
                if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not MLeader leader) continue;
                if (NzStore.Kind(tr, leader) != InstallLabels.Kind) continue;
                using MText mt = leader.MText;
                list.Add((NzStore.ReadLink(tr, leader), mt.Contents));
            }
            tr.Commit();
            return list;
        }

        /// <summary>The install label text of the pole in <see cref="labels"/>; empty without one.</summary>
        public string FindLabelText(ObjectId poleId) =>
            labels.Where(l => l.PoleId == poleId).Select(l => l.Text).FirstOrDefault() ?? Texts.GetString30();

        public bool HasLabel((ObjectId PoleId, string Text) label) => label.Text.Length > 0;

        /// <summary>A calculation input fed by the sample's substation.</summary>
        public bool MatchesSourceInput(CalcInput input) => input.SourceId == CableLayout.HandleOf(TemplateId);

        /// <summary>A substation result of the sample's substation.</summary>
        public bool MatchesTransformer(SubstationResult result) => result.Id == CableLayout.HandleOf(TemplateId);
    }

    /// <summary>
    /// State of the pole-block check: owner blocks are the poles' leader labels, link blocks the
    /// house labels (meter and service-branch) that point at a pole.
    /// </summary>
    private sealed class BlockReadContext
    {
        public Transaction BlockTransaction;

        public BlockReference GetBlockReference(ObjectId id) => (BlockReference)BlockTransaction.GetObject(id, OpenMode.ForRead);

        public bool IsOwnerKind(BlockReference br) => NzStore.Kind(BlockTransaction, br) == NzStore.LabelKind;

        public bool IsLinkKind(BlockReference br) =>
            NzStore.Kind(BlockTransaction, br) is HouseLabels.MeterKind or HouseLabels.BranchKind;
    }

    /// <summary>The link blocks that point at the same pole as the owner block.</summary>
    private sealed class LinkedBlockMatcher
    {
        public BlockReadContext Context;
        public ObjectId pid;

        public bool IsLinkedTo(BlockReference br) => NzStore.ReadLink(Context.BlockTransaction, br) == pid;
    }

    /// <summary>The install-label leaders of model space.</summary>
    private sealed class LeaderFilter
    {
        public Transaction FilterTransaction;

        public MLeader GetLeaderById(ObjectId id) => FilterTransaction.GetObject(id, OpenMode.ForRead) as MLeader;

        public bool IsLabelLeader(MLeader leader) => leader != null && NzStore.Kind(FilterTransaction, leader) == InstallLabels.Kind;
    }

    /// <summary>The box of a label's text: its corner at the text location, width and height as InstallLabels sizes them.</summary>
    private sealed class LabelSizer
    {
        public double TextHeight;

        public (Point3d, double, double) MeasureLabel(MLeader leader)
        {
            using MText mt = leader.MText;
            var (w, h) = InstallLabels.TextSize(mt.Contents.Split(Styles.LineBreak), TextHeight, 0);
            return (leader.TextLocation, w, h);
        }
    }

    private sealed class LeaderQueryContext
    {
        public Transaction ReaderTransaction;

        public MLeader GetLeaderById(ObjectId id) => ReaderTransaction.GetObject(id, OpenMode.ForRead) as MLeader;
    }

    /// <summary>The install-label leader of one pole.</summary>
    private sealed class LeaderLinkMatcher
    {
        public LeaderQueryContext Context;
        public ObjectId LinkId;

        public bool IsLinkedLeader(MLeader leader) =>
            leader != null && NzStore.Kind(Context.ReaderTransaction, leader) == InstallLabels.Kind
            && NzStore.ReadLink(Context.ReaderTransaction, leader) == LinkId;
    }

    private sealed class AttributeReadContext
    {
        public Transaction AttributeTransaction;

        public DBObject GetDbObject(ObjectId id) => AttributeTransaction.GetObject(id, OpenMode.ForRead);

        public AttributeReference GetAttributeReference(ObjectId id) => (AttributeReference)AttributeTransaction.GetObject(id, OpenMode.ForRead);
    }

    /// <summary>The block of one pole.</summary>
    private sealed class AttributeLookup
    {
        public AttributeReadContext Context;
        public PoleRecord Pole11;

        public bool IsPoleBlockOfPole(BlockReference br) => br.ObjectId == Pole11.Id;
    }
}
