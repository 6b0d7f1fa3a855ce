using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The query is turned into a list inside the using block, so all filtering finishes before the
    /// transaction is disposed.
    /// </summary>
    private static List<string[]> LoadRows(ref DatabaseHolderMg context)
    {
        using (OpenCloseTransaction transaction = context.db.TransactionManager.StartOpenCloseTransaction())
        {
            return CrossingMarks.Works(context.db, transaction, ProjectSettings.Load(context.db), true).Rows
                .Where(new Func<string[], bool>(DelegateCache.Instance.SecondColumnEqualsCb))
                .ToList<string[]>();
        }
    }

    internal static string DescribeIdList(List<string[]> rows)
    {
        // An empty list gives the no-rows text instead of an empty joined string.
        if (rows.Count != 0)
        {
            return string.Join(StringTable.RowSeparator(), rows.Select(new Func<string[], string>(DelegateCache.Instance.GetFifthOrDefault)));
        }
        return StringTable.NoRowsText();
    }

    private static string BuildPoleSummary(ref IdListContext context)
    {
        // One open-close transaction serves every pole read and the common-ground lookup. It is
        // disposed in the finally block even if a read throws.
        PoleReader2 reader = new PoleReader2();
        reader.Transaction = context.db.TransactionManager.StartOpenCloseTransaction();
        try
        {
            // The poles are read once into a list, so the joined text and the grounded count use
            // the same records without reading them again.
            List<PoleRecord> poles = context.ids.Select(new Func<ObjectId, PoleRecord>(reader.ReadPole)).ToList<PoleRecord>();
            return string.Join(StringTable.Text775(), poles.Select(new Func<PoleRecord, string>(DelegateCache.Instance.GetGroundOrDefault)))
                + StringTable.GroundedCountLabel()
                + poles.Count(new Func<PoleRecord, bool>(DelegateCache.Instance.IsGrounded2))
                + StringTable.CommonGroundLabel()
                + (GetCommonGround(reader.Transaction, context.ids) ?? StringTable.EmptyValue());
        }
        finally
        {
            if (reader.Transaction != null)
            {
                ((IDisposable)reader.Transaction).Dispose();
            }
        }
    }

    private static double ComputeScale(Transaction transaction, ObjectId blockId, ref PoleScaleContext context)
    {
        // A zero pole diameter makes this a double division by zero, giving infinity or NaN rather
        // than an exception.
        return ((BlockReference)transaction.GetObject(blockId, OpenMode.ForRead)).ScaleFactors.X * 1.38 / context.Settings.ToUnits(context.Settings.PoleDiameterM);
    }

    private static MText FindSpanText(Transaction transaction, ref RouteDbState state)
    {
        ObjectReader reader = new ObjectReader();
        reader.ActiveTransaction = transaction;
        // The route's handle string is the key used to find its span marks in model space.
        string handle = reader.ActiveTransaction.GetObject(state.routeId, OpenMode.ForRead).Handle.ToString();
        // Single throws if the span marks hold no MText or more than one.
        return Drawing.SpanMarks(reader.ActiveTransaction, SymbolUtilityServices.GetBlockModelSpaceId(state.db), handle)
            .Select(new Func<ObjectId, DBObject>(reader.GetObjectForRead))
            .OfType<MText>()
            .Single<MText>();
    }

    private static string DescribeRoute(ref RouteBuildState state)
    {
        NonDefaultStyleFilter filter = new NonDefaultStyleFilter();
        filter.transaction = state.db.TransactionManager.StartOpenCloseTransaction();
        try
        {
            // Linked handles are stored as hex strings separated by semicolons. Convert.ToInt64
            // throws FormatException on an entry that is not hex.
            Dictionary<string, string> dictionary = NzStore.Read(filter.transaction, filter.transaction.GetObject(state.routeId, OpenMode.ForRead));
            string text = ((dictionary != null) ? dictionary.GetValueOrDefault(StringTable.LinkedHandlesKey()) : null) ?? StringTable.GetString30();
            int styled = 0;
            int total = 0;
            string[] handles = text.Split(new char[]
            {
                ';'
            }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < handles.Length; i++)
            {
                ObjectId objectId;
                // Handles that no longer resolve or point to erased objects are skipped, and they
                // are not counted in the total.
                if (!state.db.TryGetObjectId(new Handle(Convert.ToInt64(handles[i], 16)), out objectId) || objectId.IsErased)
                {
                    continue;
                }
                Entity entity = filter.transaction.GetObject(objectId, OpenMode.ForRead) as Entity;
                if (entity == null)
                {
                    continue;
                }
                total++;
                // An entity counts as styled if either its colour or its lineweight is set away
                // from ByLayer.
                if (!entity.Color.IsByLayer || entity.LineWeight != LineWeight.ByLayer)
                {
                    styled++;
                }
            }
            BlockTable blockTable = (BlockTable)filter.transaction.GetObject(state.db.BlockTableId, OpenMode.ForRead);
            // Loose lines are counted only when that block exists; otherwise the count is zero.
            int loose = blockTable.Has(StringTable.LooseLinesBlockName())
                ? ((BlockTableRecord)filter.transaction.GetObject(blockTable[StringTable.LooseLinesBlockName()], OpenMode.ForRead)).Cast<ObjectId>().Count(new Func<ObjectId, bool>(filter.HasNonDefaultStyle))
                : 0;
            string result;
            // With no live linked entities, the no-linked text is returned even if loose lines
            // carry overrides.
            if (total != 0)
            {
                if (styled != 0 || loose != 0)
                {
                    result = StringTable.StyleOverridesPrefix() + styled + StringTable.OfTotalLabel() + total + StringTable.LooseLinesLabel() + loose;
                }
                else
                {
                    result = StringTable.AllByLayerText();
                }
            }
            else
            {
                result = StringTable.NoLinkedEntitiesText();
            }
            return result;
        }
        finally
        {
            if (filter.transaction != null)
            {
                ((IDisposable)filter.transaction).Dispose();
            }
        }
    }

    internal static string RowText(Table table, int row)
    {
        CellReader reader = new CellReader();
        reader.Table = table;
        reader.Row5 = row;
        return string.Join(StringTable.CellSeparator(), Enumerable.Range(0, reader.Table.Columns.Count).Select(new Func<int, string>(reader.ReadCell)));
    }

    private void ClearSelection()
    {
        this.RunUpdate((ObjectId[])null);
    }

    private void PickEntities()
    {
        ObjectId[] ids = SelectionHelper.GetImpliedSelection(Doc.Editor);
        // The implied (pickfirst) selection is used when present. The prompt appears only when
        // nothing is preselected, and a cancelled prompt skips the update.
        if (ids.Length == 0)
        {
            PromptEntityResult promptEntityResult = Doc.Editor.GetEntity(new PromptEntityOptions(StringTable.SelectObjectPrompt()));
            if (promptEntityResult.Status != PromptStatus.OK)
            {
                return;
            }
            ids = new ObjectId[]
            {
                promptEntityResult.ObjectId
            };
        }
        this.RunUpdate(ids);
    }

    internal static object SnapshotTable(DocTable table)
    {
        // Bold indices are sorted so equal sets give the same sequence whatever order they were
        // added in.
        return new TableBlock<string, string[], List<string[]>, int[], List<string>>(table.Title, table.Head, table.Rows, (from x in table.Bold
        orderby x
        select x).ToArray<int>(), table.Notes);
    }

    private static void ExpandBounds(Point3d point, ref BoundsAccumulator bounds)
    {
        // The bounds are kept in the rotated frame. Start values only shrink and End values only
        // grow, so the accumulator must begin from values that any point will replace.
        Point3d rotated = point.TransformBy(bounds.rot);
        bounds.StartX = Math.Min(bounds.StartX, rotated.X);
        bounds.StartY = Math.Min(bounds.StartY, rotated.Y);
        bounds.EndX = Math.Max(bounds.EndX, rotated.X);
        bounds.EndY = Math.Max(bounds.EndY, rotated.Y);
    }

    private static TrenchSection BuildTrenchSection(List<KlLineRecord> group, PairPlace partnerSide, out TrenchSegment segment, ref SplitContext2 context)
    {
        PartnerPlacement placement = new PartnerPlacement();
        placement.partnerSide = partnerSide;
        // The 10 m trench length matches the 0..10 range given to every occupancy, so each cable
        // spans the whole trial trench.
        TrenchInput trenchInput = new TrenchInput
        {
            TrenchId = (placement.partnerSide == PairPlace.AD) ? StringTable.LeftTrenchId() : StringTable.RightTrenchId(),
            Name = StringTable.GetString30(),
            LengthM = 10.0
        };
        // Group must be non-empty; its first line supplies the trench settings for all cables.
        // SlopeM is set after Apply, so it overrides anything Apply writes there.
        group[0].Own.Apply(trenchInput);
        trenchInput.SlopeM = group[0].Own.SlopeFor(context.Settings);
        foreach (KlLineRecord line in group)
        {
            trenchInput.Cables.Add(CableLayout.MakeOccupancy(line, 0.0, 10.0, false));
        }
        // The segment holding the most cables is chosen.
        segment = TrenchPlanner.Segments(trenchInput, context.Reference.Norms)
            .OrderByDescending(new Func<TrenchSegment, int>(DelegateCache.Instance.SegmentCableCount2))
            .FirstOrDefault<TrenchSegment>();
        // Segment is still returned through the out parameter, possibly null, when no section is
        // built.
        if (segment == null || segment.WidthMm <= 0)
        {
            return null;
        }
        // Partners come from the opposite half of the split to the side being built.
        List<KlLineRecord> partners = (placement.partnerSide == PairPlace.AD) ? context.split.Second : context.split.First;
        placement.other = new HashSet<string>(partners.Select(new Func<KlLineRecord, string>(DelegateCache.Instance.LineHandle)));
        return TrenchSectionBuilder.Build(segment, context.Reference.Norms, KlSection.Rules(group[0].Own), (Func<CableOccupancy, ValueTuple<double, double, string>?>)null, (IReadOnlyList<ValueTuple<double, double, string>>)null, new Func<CableOccupancy, ValueTuple<PairPlace, string>>(placement.ResolvePartner));
    }


    internal static bool HasAssetRecord(Transaction transaction, ObjectId id)
    {
        // The checks short-circuit, so later readers run only when the earlier ones find nothing.
        return DistributionBoard.Read(transaction, id) != null || FeedChecks.Read(transaction, id) != null || PoleLayout.ReadPole(transaction, id) != null || EnOut.Read(transaction, id, null) != null;
    }


    private void SetPickMode()
    {
        this.RunKerbCommand(KerbMode.Pick);
    }

    private void SetDrawMode()
    {
        this.RunKerbCommand(KerbMode.Draw);
    }

    private void SetLayerMode()
    {
        this.RunKerbCommand(KerbMode.Layer);
    }

    private void SetPartMode()
    {
        this.RunKerbCommand(KerbMode.Part);
    }


    private void EnableMode()
    {
        this.RunSlackEdit(true);
    }

    private void DisableMode()
    {
        this.RunSlackEdit(false);
    }

}
