/*
 * Commands for cable work in an AutoCAD drawing: placing a distribution board at a free cable end,
 * drawing a trench axis point by point, turning selected polylines into trenches, and fixing a
 * trench segment from its warning. The commands load ProjectSettings from the drawing and stop
 * when EnsureMetersPerUnit reports false. Drawing records are read and written in short
 * transactions. Jigs and windows show the data to the user, and their results go into later
 * writes. EditTrench is shared by trench creation and the segment fix: it only edits a
 * TrenchRecord in memory, and the caller writes it. PickLineWithJig and PickLineAt return a chosen
 * cable line id. In console mode the windows are skipped.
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
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    // Places a distribution board at a free end of a cable line.  The free ends
    // of the lines are offered to the jig, each signed with the line name.
    private void PlaceVru2()
    {
        Document document = Doc;
        Editor editor = document.Editor;
        Database database = document.Database;
        ProjectSettings projectSettings = ProjectSettings.Load(database);
        if (!EnsureMetersPerUnit(projectSettings))
        {
            return;
        }
        // Collects the free cable ends. A line with a null EndId offers its end point, and a line
        // with a null StartId offers its start point, so a line free at both ends gives two
        // entries.
        List<PlaceVruJig.EndView> ends = [];
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            foreach (KlLineRecord line in CableLayout.AllLines(database, transaction))
            {
                Polyline polyline = (Polyline)transaction.GetObject(line.Id, OpenMode.ForRead);
                // A polyline with fewer than two vertices has no usable start and end, so it
                // offers no ends.
                if (polyline.NumberOfVertices < 2)
                {
                    continue;
                }
                if (line.EndId.IsNull)
                {
                    ends.Add(new PlaceVruJig.EndView
                    {
                        Point = polyline.EndPoint,
                        Text = StringTable.BEK() + line.Name
                    });
                }
                if (line.StartId.IsNull)
                {
                    ends.Add(new PlaceVruJig.EndView
                    {
                        Point = polyline.StartPoint,
                        Text = StringTable.BEk() + line.Name
                    });
                }
            }

            // This transaction only reads, and committing it closes it before the drag starts.
            transaction.Commit();
        }

        PlaceVruJig placeVruJig = new PlaceVruJig(ends, projectSettings);
        // Any status other than OK ends the command before anything is written.
        if (editor.Drag(placeVruJig).Status != PromptStatus.OK)
        {
            return;
        }
        VruRecord vruRecord;
        List<string> messages;
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            BlockTableRecord btr = (BlockTableRecord)transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(database), OpenMode.ForWrite);
            // The board takes the jig's Target as its position and the project's default entry
            // ground, and it is marked as a cable board.
            vruRecord = new VruRecord
            {
                Position = placeVruJig.Target,
                Name = StringTable.GetString30(),
                Cable = true,
                EntryGround = projectSettings.EntryGroundDefault
            };
            DistributionBoard.Insert(database, transaction, btr, vruRecord, projectSettings);
            // Sync runs in the same transaction right after the insert, and its messages are
            // listed in the report below.
            messages = CableLayout.Sync(database, transaction, projectSettings);
            // The record is read back by Id after the sync, so later steps see what was stored. A
            // null result skips the changes window below.
            vruRecord = DistributionBoard.Read(transaction, vruRecord.Id);
            transaction.Commit();
        }
        editor.UpdateScreen();
        // With messages, they are joined between two fixed strings. With none, a different fixed
        // string is appended.
        App.Message(StringTable.BEL() + ((messages.Count > 0) ? (StringTable.GetString53() + string.Join(StringTable.Fc(), messages) + StringTable.GetString203()) : StringTable.BEl()));
        // The changes window opens only outside console mode and only when the board was read
        // back.
        if (!App.IsConsole && vruRecord != null)
        {
            ApplyVruChanges(document, vruRecord, projectSettings, false);
        }
    }

    [CommandMethod("NZ_KL_TRANSHEYA")]
    public void KlTrench()
    {
        ErrorLog.Run(StringTable.BEM(), CreateTrench);
    }

    // The axis of the trench is clicked on the plan, point by point.
    private void CreateTrench()
    {
        Document document = Doc;
        Editor editor = document.Editor;
        Database database = document.Database;
        ProjectSettings projectSettings = ProjectSettings.Load(database);
        if (!EnsureMetersPerUnit(projectSettings))
        {
            return;
        }
        // A null result ends the command silently. A route of fewer than two points is reported,
        // because a polyline needs at least two vertices.
        List<Point3d> points = CollectRoutePoints(editor, projectSettings, null, null, StringTable.BEm(), null, null, 1, null, null);
        if (points == null)
        {
            return;
        }
        if (points.Count < 2)
        {
            Report(StringTable.BEN());
            return;
        }

        TrenchRecord t;
        bool confirmed;
        ObjectId id;
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            // Vertices are two-dimensional, so the Z of each clicked point is dropped. Bulge and
            // widths are zero, so every segment is straight.
            Polyline polyline = new Polyline();
            for (int i = 0; i < points.Count; i++)
            {
                polyline.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0.0, 0.0, 0.0);
            }
            polyline.LayerId = Drawing.EnsureLayer(database, transaction, StringTable.agj(), 4);
            // The width is SameAxisM in metres, converted to drawing units by ToUnits.
            polyline.ConstantWidth = projectSettings.ToUnits(SameAxisM);
            BlockTableRecord btr = (BlockTableRecord)transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(database), OpenMode.ForWrite);
            id = btr.AppendEntity(polyline);
            transaction.AddNewlyCreatedDBObject(polyline, true);
            // LengthM is the drawing length times MetersPerUnit, with 1.0 used when the scale has
            // no value. For example, 250 units at 0.02 m per unit gives 5 m.
            t = new TrenchRecord
            {
                Id = id,
                Name = CableLayout.NextTrenchName(database, transaction, projectSettings),
                LengthM = polyline.Length * projectSettings.MetersPerUnit.GetValueOrDefault(1.0),
                Drawn = true
            };
            // Cancelling the window does not undo the trench: the polyline and its record are
            // still written and committed, and confirmed only changes the wording of the report.
            confirmed = EditTrench(transaction, t, out bool _);
            // Stores the record, which EditTrench may have changed, against the new polyline's id.
            CableLayout.WriteTrench(transaction, t, false);
            transaction.Commit();
        }
        // Layers are synchronised after the commit, outside the transaction.
        SyncDrawingLayers(database, projectSettings);
        string prefix = (confirmed ? StringTable.GetString30() : StringTable.BEn());
        // The report ends with the size. When Custom is set it gives the custom width and depth in
        // millimetres. Otherwise it gives the type name, or a fixed string when the type name is
        // empty.
        Report(prefix + StringTable.BEO() + CableLayout.TrenchShown(database, projectSettings, t) + StringTable.BEo() + App.Num(t.LengthM, StringTable.qB()) + StringTable.BAk() + (t.Settings.Custom ? (StringTable.BEp() + t.Settings.CustomWidthMm + StringTable.GetString343() + t.Settings.CustomDepthMm + StringTable.tM()) : ((t.Settings.TypeName.Length > 0) ? t.Settings.TypeName : StringTable.BEP())) + StringTable.BEQ());
    }

    // Offers the fixes for a trench segment: a report on its lines, or the
    // settings window of its trench.
    private void ApplyTrenchSegment(Database database, ProjectSettings projectSettings, KlPlan plan, TrenchSegment segment)
    {
        SegmentContext3 context = new SegmentContext3();
        context.Segment = segment;
        context.plan = plan;
        // The reason is the first warning that matches HasTagPair. If there is none it is the
        // first warning, and if the list is empty it is a fixed string.
        string reason = context.Segment.Warnings.FirstOrDefault(DelegateCache.Instance.HasTagPair) ?? context.Segment.Warnings.FirstOrDefault() ?? StringTable.BEq();
        // The segment's trench is looked up in the plan. A null trench removes the trench option
        // below.
        TrenchRecord trench = context.plan.Trenches.FirstOrDefault(context.MatchesSegmentTrench);
        // Cables that pass HasReserve are mapped to their lines. The lines that are found give the
        // object ids for the lead report.
        List<ObjectId> lineIds = context.Segment.Cables
            .Where(DelegateCache.Instance.HasReserve)
            .Select(context.FindLine)
            .Where(DelegateCache.Instance.IsLinePresent)
            .Select(DelegateCache.Instance.LineObjectId2)
            .ToList();
        string title = StringTable.BER() + context.Segment.Title + StringTable.BEr() + reason + StringTable.GetString203();
        // In console mode only the title is reported and no window is shown.
        if (App.IsConsole)
        {
            Report(title);
            return;
        }
        // Option 1 is the line report, offered only when there are line ids. Option 2 is the
        // trench window, offered only when the trench was found. With neither option no window is
        // shown and choice stays null.
        List<(string Text, int Value)> options = new List<(string, int)>();
        if (lineIds.Count > 0)
        {
            options.Add((StringTable.BES(), 1));
        }
        if (trench != null)
        {
            options.Add((StringTable.BEs(), 2));
        }
        int? choice = (options.Count != 0) ? ChooseOption(StringTable.BET(), title, StringTable.Sd(), options, null) : null;
        // GetValueOrDefault turns a null choice into 0, which matches no branch.
        if (choice.GetValueOrDefault() == 1)
        {
            string report = BuildLeadReport(database, projectSettings, lineIds, null, null, out string warning);
            // The report falls back in order: the report plus a suffix, then the warning, then the
            // title.
            Report((report.Length > 0) ? (report + StringTable.BEt()) : ((warning.Length > 0) ? warning : title));
            return;
        }
        if (choice.GetValueOrDefault() == 2 && trench != null)
        {
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                // The trench is reread from the drawing instead of using the plan's copy. Its
                // length is recomputed from the current polyline, so the window shows the current
                // length.
                TrenchRecord record = CableLayout.ReadTrench(transaction, trench.Id);
                if (record == null)
                {
                    return;
                }
                record.LengthM = ((Polyline)transaction.GetObject(trench.Id, OpenMode.ForRead)).Length * projectSettings.MetersPerUnit.GetValueOrDefault(1.0);
                // Cancelling returns before Commit. The transaction is then disposed uncommitted,
                // and nothing is stored.
                if (!EditTrench(transaction, record, out bool layOnAxis))
                {
                    return;
                }
                CableLayout.WriteTrench(transaction, record, false);
                if (layOnAxis)
                {
                    // Members are laid on the axis only when the window's option was set.
                    CableLayout.LayMembersOnAxis(transaction, record, projectSettings);
                }
                // A failure while updating labels is logged and does not stop the trench change
                // from being committed.
                try
                {
                    CableLayout.UpdateLabels(database, transaction, projectSettings, false, null);
                }
                catch (System.Exception ex)
                {
                    ErrorLog.Note(ex, StringTable.BEU(), StringTable.BDw());
                }
                transaction.Commit();
                App.Message(StringTable.BEO() + CableLayout.TrenchShown(database, projectSettings, record) + StringTable.BEu());
            }
        }
        else if (options.Count == 0)
        {
            Report(title);
        }
    }

    // Shows the trench settings window.  Returns false when the user cancels.
    private static bool EditTrench(Transaction transaction, TrenchRecord trench, out bool layOnAxis)
    {
        // The context carries the transaction, so ToHandleName and NotKept can read objects
        // through it.
        TrenchEditContext context = new TrenchEditContext();
        context.tr = transaction;
        layOnAxis = false;
        // In console mode the record is left unchanged, layOnAxis stays false, and the result
        // counts as confirmed.
        if (App.IsConsole)
        {
            return true;
        }
        // Members become handle and name pairs, filtered by CalcResultOf. These are the window's
        // rows, each passed with a third value of 1.
        List<(string, string)> members = trench.Members
            .Select(context.ToHandleName)
            .Where(DelegateCache.Instance.CalcResultOf)
            .ToList();
        // The note's wording depends on whether any members are listed. Both wordings include the
        // trench length.
        string note = (members.Count <= 0)
            ? (StringTable.BEV() + App.Num(trench.LengthM, StringTable.qB()) + StringTable.BEv())
            : (StringTable.BEW() + App.Num(trench.LengthM, StringTable.qB()) + StringTable.BEw() + CableLayout.Reference.Norms.Document + StringTable.BEX());
        Database database = trench.Id.Database;
        ProjectSettings projectSettings = ProjectSettings.Load(database);
        string shown = CableLayout.TrenchShown(database, context.tr, projectSettings, trench);
        // With TrenchSections on, an extra note is appended, the window gets false as its last
        // argument, and a name typed in the window is not taken.
        if (projectSettings.TrenchSections)
        {
            note += StringTable.BEx();
        }
        context.Window = new TrenchWindow(trench.Settings, CableLayout.Reference.Norms, StringTable.TY() + shown, note, trench.Name, trench.LengthM, members.Select(m => (m.Item1, m.Item2, 1)).ToList(), !projectSettings.TrenchSections);
        // A null or false result counts as a cancel, and the trench is left untouched.
        if (!Modal.Show(context.Window).GetValueOrDefault())
        {
            return false;
        }
        if (!projectSettings.TrenchSections)
        {
            trench.Name = context.Window.NameText;
        }
        // Members the window did not keep are removed from the record's own list.
        trench.Members.RemoveAll(context.NotKept);
        layOnAxis = context.Window.LayOnAxis;
        return true;
    }

    [CommandMethod("NZ_KL_TRANSHEYA_POLY", CommandFlags.UsePickSet)]
    public void KlTrenchFromPolyline()
    {
        ErrorLog.Run(StringTable.BEY(), ConvertPolylinesToTrenches);
    }

    // The selected polylines become trench axes.  A polyline that already
    // carries a record, has fewer than two vertices or lies on a locked layer
    // is skipped.
    private void ConvertPolylinesToTrenches()
    {
        Document document = Doc;
        Editor editor = document.Editor;
        Database database = document.Database;
        ProjectSettings projectSettings = ProjectSettings.Load(database);
        if (!EnsureMetersPerUnit(projectSettings))
        {
            return;
        }

        List<ObjectId> ids = SelectObjectIds(editor, StringTable.BEy());
        if (ids.Count == 0)
        {
            return;
        }
        int converted = 0;
        int locked = 0;
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                Polyline polyline = (Polyline)transaction.GetObject(id, OpenMode.ForRead);
                // A non-null Kind means the polyline already carries a record.
                if (NzStore.Kind(transaction, polyline) != null || polyline.NumberOfVertices < 2)
                {
                    continue;
                }
                // Locked layers are checked before UpgradeOpen. Their polylines are counted for
                // the report and left as they are.
                if (((LayerTableRecord)transaction.GetObject(polyline.LayerId, OpenMode.ForRead)).IsLocked)
                {
                    locked++;
                    continue;
                }
                // The polyline was opened for read; only polylines being converted are switched to
                // write.
                polyline.UpgradeOpen();
                polyline.LayerId = Drawing.EnsureLayer(database, transaction, StringTable.agj(), 4);
                polyline.ConstantWidth = projectSettings.ToUnits(SameAxisM);
                ResetEntityStyle(database, polyline);
                // Each name comes from NextTrenchName inside the same transaction as the earlier
                // writes in this loop.
                TrenchRecord t = new TrenchRecord
                {
                    Id = id,
                    Name = CableLayout.NextTrenchName(database, transaction, projectSettings),
                    Drawn = true
                };
                CableLayout.WriteTrench(transaction, t, false);
                converted++;
            }
            transaction.Commit();
        }
        // The locked count is added to either report only when it is above zero.
        string lockedNote = ((locked > 0) ? (StringTable.ud() + locked + StringTable.uE()) : StringTable.GetString30());
        Report(((converted != 0) ? (StringTable.BEZ() + converted + StringTable.BEz() + lockedNote) : (StringTable.uG() + lockedNote)));
    }

    /// <summary>
    /// On cancel, or when there are no lines, the result is Cancel with a null id, a default point
    /// and a zero station. None is returned only for empty input when allowEmpty is set.
    /// </summary>
    private static (PromptStatus Status, ObjectId LineId, Point3d Target, double StationM) PickLineWithJig(Document document, ProjectSettings projectSettings, string statusMessage, string message, IEnumerable<ObjectId> only = null, bool allowEmpty = false, double? referencePoint = null)
    {
        Database database = document.Database;
        List<KlPickJig.LineView> views;
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            // Views are built in a short read transaction that is committed before any drag.
            views = KlPickJig.Views(database, transaction, projectSettings, only);
            transaction.Commit();
        }
        if (views.Count == 0)
        {
            Report(StringTable.BeA());
            return (PromptStatus.Cancel, ObjectId.Null, default, 0.0);
        }
        do
        {
            KlPickJig klPickJig = new KlPickJig(views, statusMessage, message, projectSettings, allowEmpty, referencePoint);
            PromptResult promptResult = document.Editor.Drag(klPickJig);
            // Empty input without allowEmpty falls through to the non-OK branch and returns
            // Cancel.
            if (promptResult.Status == PromptStatus.None & allowEmpty)
            {
                return (PromptStatus.None, ObjectId.Null, default, 0.0);
            }
            if (promptResult.Status != PromptStatus.OK)
            {
                return (PromptStatus.Cancel, ObjectId.Null, default, 0.0);
            }
            // A successful drag with no line under the cursor does not return. It shows a message
            // and loops.
            if (!klPickJig.LineId.IsNull)
            {
                return (PromptStatus.OK, klPickJig.LineId, klPickJig.Target, klPickJig.StationM);
            }
            // Clicked over nothing: a message, and the prompt goes again.
            App.Message(StringTable.Bea());
        }
        while (!App.IsConsole);
        return (PromptStatus.Cancel, ObjectId.Null, default, 0.0);
    }

    // Several lines at one point are chosen from a window; with fewer than two
    // lines the given line is returned as it is.
    private static ObjectId PickLineAt(Database database, ProjectSettings projectSettings, Point3d point, ObjectId head, string message)
    {
        // In console mode the given line is kept without looking for others.
        if (App.IsConsole)
        {
            return head;
        }
        List<ObjectId> lineIds = new List<ObjectId>();
        List<(string Text, int Value)> options = new List<(string, int)>();
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            // Only ids that have a line record are collected.
            foreach (ObjectId id in CrossingMarks.LinesAt(database, transaction, point, projectSettings))
            {
                KlLineRecord klLineRecord = CableLayout.ReadLine(transaction, id);
                if (klLineRecord != null)
                {
                    lineIds.Add(id);
                    // The value is the index into lineIds, so the chosen option maps straight back to
                    // its ObjectId.
                    options.Add((klLineRecord.Name + StringTable.mW() + klLineRecord.CableText(CableLayout.Reference), lineIds.Count - 1));
                }
            }

            transaction.Commit();
        }
        // With zero or one line found, head is returned, even when it is not among them.
        if (lineIds.Count < 2)
        {
            return head;
        }
        int? choice = ChooseOption(StringTable.Pd(), StringTable.BeB() + message, StringTable.Ss(), options, null);
        // Cancelling the window returns ObjectId.Null. This differs from the case of fewer than
        // two lines, which returns head.
        if (!choice.HasValue)
        {
            return ObjectId.Null;
        }
        return lineIds[choice.Value];
    }
}
