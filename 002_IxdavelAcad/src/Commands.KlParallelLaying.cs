/*
 * Lays copies of an existing cable line parallel to it. A seed line comes from the pickset, a
 * console prompt or a jig pick. The user sets spacing and count, marks a stretch or the whole
 * line, and drags an offset preview. Accepted polylines go into model space as new line records
 * that inherit the seed's cable data. The plan is then rebuilt so that the report and the
 * joint-laying dialog see the new lines. CableSizeInfo converts the spacing into a clearance
 * between cable sheaths.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Runs in stages, each in its own transaction: seed selection, reading the seed, geometry and
    /// record creation, then planning. Any cancelled prompt or dialog returns without writing
    /// anything, except after the final dialog, where a cancellation note is reported.
    /// </summary>
    private void LayParallelLines()
    {
        var doc = Doc;
        var editor = doc.Editor;
        var db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(settings))
            return;

        // With no scale stored, one drawing unit counts as one meter.
        double meters = settings.MetersPerUnit ?? 1.0;

        ObjectId seed = ObjectId.Null;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            IEnumerable<ObjectId> ids;
            // Interactively, only an existing pickset is used. In the console, the user is
            // prompted for objects instead.
            if (!App.IsConsole)
            {
                PromptSelectionResult pre = editor.SelectImplied();
                ids = pre != null && pre.Status == PromptStatus.OK
                    ? pre.Value.GetObjectIds().ToList()
                    : new List<ObjectId>();
            }
            else ids = SelectObjectIds(editor, StringTable.ParallelSelectPrompt());
            // Lines without a positive section are ignored. Among the rest, the first by natural
            // name order becomes the seed, so L2 wins over L10.
            seed = ids.Select(id => CableLayout.ReadLine(tr, id)).Where(kl => kl != null && kl.Section > 0)
                      .OrderBy(kl => kl.Name, NaturalComparer.Instance).FirstOrDefault()?.Id ?? ObjectId.Null;
            tr.Commit();
        }

        (PromptStatus, ObjectId, Point3d, double) pick;
        // An empty selection falls back to a jig pick only interactively.
        if (seed.IsNull && !App.IsConsole)
        {
            pick = PickLineWithJig(doc, settings, StringTable.ParallelPickLinePrompt(), StringTable.ParallelPickLineHint(), null, false, null);
            if (pick.Item1 != PromptStatus.OK) return;
            seed = PickLineAt(db, settings, pick.Item3, pick.Item2, StringTable.ParallelPickLineTitle());
            if (seed.IsNull) return;
        }

        KlLineRecord seedLine;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            seedLine = CableLayout.ReadLine(tr, seed);
            tr.Commit();
        }
        if (seedLine == null) { Report(StringTable.ParallelLineNotFound()); return; }

        // In the console, the normative trench spacing and one copy are used without asking.
        double step = CableLayout.Reference.Norms.BetweenParallelTrenchesM;
        int copies = 1;
        if (!App.IsConsole)
        {
            var pw = new ParallelWindow(seedLine.Name, CableLayout.Reference.Norms);
            if (Modal.Show(pw) != true) return;
            step = pw.DistanceM; copies = pw.Count;
        }

        pick = PickLineWithJig(doc, settings, StringTable.ParallelFromPointPromptStart() + seedLine.Name + StringTable.ParallelFromPointPromptEnd(),
                  StringTable.ParallelFromPointHint(), new[] { seedLine.Id }, true, null);
        if (pick.Item1 != PromptStatus.OK && pick.Item1 != PromptStatus.Keyword) return;
        // A keyword answer at the first point selects the whole seed line instead of a stretch.
        bool markAll = pick.Item1 == PromptStatus.Keyword;
        Point3d agreed1 = default, agreed2 = default;
        if (!markAll)
        {
            // The first pick's fourth value is handed to the second jig as its starting context.
            var second = PickLineWithJig(doc, settings, StringTable.ParallelToPointPrompt(), StringTable.ToPointHint(), new[] { seedLine.Id }, false, pick.Item4);
            if (second.Item1 != PromptStatus.OK) return;
            agreed1 = pick.Item3; agreed2 = second.Item3;
        }

        var chosen = new List<KlLineRecord>();
        double fromM, toM;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var seedPl = (Polyline)tr.GetObject(seed, OpenMode.ForRead);
            // fromM and toM are distances along the seed polyline in drawing units. The whole-line
            // case spans from 0 to the polyline length.
            fromM = markAll ? 0 : CableLayout.DistAt(seedPl, new Point2d(agreed1.X, agreed1.Y));
            toM = markAll ? seedPl.Length : CableLayout.DistAt(seedPl, new Point2d(agreed2.X, agreed2.Y));
            // The span must reach half a meter. For example, at 0.001 m per unit, a 400-unit
            // stretch is 0.4 m and is rejected.
            if (Math.Abs(toM - fromM) * meters < 0.5)
            {
                Report(StringTable.ParallelTooShortStart() + seedLine.Name + StringTable.ParallelTooShortEnd());
                return;
            }

            Polyline template;
            // The template is either a full copy of the seed or a new polyline holding only the
            // vertices and bulges between the two marked distances.
            if (markAll)
                template = (Polyline)seedPl.Clone();
            else
            {
                template = new Polyline { Elevation = seedPl.Elevation };
                foreach (var (p, bulge) in CableLayout.StretchVerts(seedPl, fromM, toM))
                    template.AddVertexAt(template.NumberOfVertices, p, bulge, 0, 0);
            }

            // The label shows the spacing in meters and the copy count, as shown on the drag
            // preview.
            string label = $"{App.Num(step, StringTable.MetersFormat())}{StringTable.ParallelCountSeparator()}{copies}";
            // The spacing is converted from meters to drawing units because the jig offsets in
            // drawing geometry.
            var jig = new KlOffsetJig(template, settings.ToUnits(step), copies, label, settings);
            try
            {
                template.Dispose();
                if (!jig.Ready) { Report(StringTable.ParallelJigNotReady()); return; }
                PromptResult pr = editor.Drag(jig);
                if (pr.Status != PromptStatus.OK) return;

                {
                    var btr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    ObjectId plLayer = Drawing.EnsureLayer(db, tr, StringTable.CableLayerName(), 6);
                    var created = new List<(ObjectId id, Polyline pl)>();
                    foreach (Polyline p in jig.Chosen)
                    {
                        // Color index 256 is ByLayer, so the new polylines take the cable layer's
                        // color.
                        p.ColorIndex = 256;
                        p.LayerId = plLayer;
                        p.ConstantWidth = CableLayout.LineWidth(settings);
                        // Each polyline is appended before its record is built, because the record
                        // needs the new ObjectId.
                        created.Add((btr.AppendEntity(p), p));
                        tr.AddNewlyCreatedDBObject(p, true);
                    }
                    jig.Dispose(true);
                    foreach (var (id, pl) in created)
                    {
                        // Cable properties are copied from the seed, and the Own data is cloned
                        // rather than shared. Each copy gets a fresh name.
                        var kl = new KlLineRecord
                        {
                            Id = id, Name = CableLayout.NextLineName(db, tr), Mark = seedLine.Mark,
                            Cores = seedLine.Cores, Section = seedLine.Section, Parallel = seedLine.Parallel,
                            CategoryI = seedLine.CategoryI, Overload = seedLine.Overload,
                            SlackPercent = seedLine.SlackPercent, EndsExtraM = seedLine.EndsExtraM,
                            Own = seedLine.Own.Clone(),
                        };
                        // Ends are bound before the record is written, so the stored record
                        // includes the binding result.
                        BindLineEnds(db, tr, pl, kl, settings);
                        CableLayout.WriteLine(tr, kl);
                        chosen.Add(kl);
                    }
                    tr.Commit();
                }
            }
            finally { jig.Dispose(); }
        }

        // sameMark is the marked span in meters. It is the length that every new line shares with
        // the seed.
        double sameMark = Math.Abs(toM - fromM) * meters;
        var allLines = new List<KlLineRecord> { seedLine };
        allLines.AddRange(chosen);

        KlPlan plan;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            plan = CableLayout.Plan(db, tr, settings);
            tr.Commit();
        }
        // Lines are replaced by their versions from the fresh plan where the plan knows them;
        // otherwise the local record stays.
        allLines = allLines.Select(x => plan.Line(x.Id) ?? x).ToList();

        string section1 = StringTable.ParallelReportStart() + seedLine.Name + StringTable.ParallelReportStep()
            + App.Num(step, StringTable.MetersFormat()) + StringTable.ParallelReportNewLines()
            + string.Join(StringTable.GetString223(), chosen.Select(q => q.Name)) + StringTable.ParallelReportLength()
            + App.Num(sameMark, StringTable.LengthFormat()) + StringTable.ParallelReportEnd();
        // For a partial stretch, the note gives the marked range in meters with the smaller end
        // first, whichever direction it was picked in.
        string section2 = markAll
            ? StringTable.WholeLineNote()
            : StringTable.RangeStart() + App.Num(Math.Min(fromM, toM) * meters, StringTable.GetString342()) + StringTable.RangeSeparator()
                + App.Num(Math.Max(fromM, toM) * meters, StringTable.GetString342()) + StringTable.GetString203();
        string stats = section1 + section2;

        // The spacing is turned into the clearance between sheaths of the seed's cable size.
        var (splitNeedMm, splitSuggest) = CableSizeInfo(seedLine, step);
        var dlg = BuildJointLayingInfo(plan, allLines, null, sameMark, stats, settings, splitNeedMm, splitSuggest);

        // One shared trench is proposed only if nothing blocks it and the spacing is below the
        // normative trench spacing. The small epsilon keeps a spacing equal to the norm out of the
        // one-trench case.
        bool oneTrench = dlg.OneBlocked.Length == 0 && step < CableLayout.Reference.Norms.BetweenParallelTrenchesM - 1e-9;
        int clearMm = dlg.ClearMm;
        if (!App.IsConsole)
        {
            // The window may override the trench choice and the clearance. In the console, the
            // computed values stand.
            var win = new JointLayingWindow(dlg, !oneTrench);
            if (Modal.Show(win) != true)
            {
                Report(stats + StringTable.LayingCancelledNote());
                return;
            }
            oneTrench = win.OneTrench; clearMm = win.ClearMm;
        }

        bool wirePlaced;
        string slackNote = DescribeLayout(db, settings, allLines, allLines[0], fromM, toM, sameMark,
            oneTrench, null, out wirePlaced,
            Math.Max(5.0, step * copies + 0.5), chosen.Select(q => q.Id).ToList(),
            clearMm, false, false);
        // The report ends with the one-trench text, followed by the per-line entries when there
        // are any, or with the beside-each-other text otherwise.
        Report(stats + StringTable.GetString63() + slackNote + StringTable.Text795() + (oneTrench
            ? dlg.One + (dlg.OneByLine.Count > 0 ? StringTable.GetString63() + string.Join(StringTable.GetString63(), dlg.OneByLine) : StringTable.GetString30())
            : dlg.Beside));
	}

	/// <summary>
	/// Takes the spacing between line axes in meters and returns the clearance in millimeters with
	/// an explanatory note.
	/// </summary>
	internal static (int mm, string why) CableSizeInfo(KlLineRecord line, double meters)
	{
		double mm = meters * 1000.0;
		double? od = CableLayout.Reference.Cable(line.Mark)?.Size(line.Section, line.Cores)?.DiameterMm;
		// The clearance is the axis spacing minus the cable diameter, rounded and at least 1. For
		// example, 0.1 m gives 100 mm, and a 35 mm cable leaves 65. With no known size, the full
		// 100 is returned.
		int min = (int)Math.Round(Math.Max(1.0, mm - (od ?? 0)));
		string why = od.HasValue
			? $"{StringTable.SpacingNoteStart()}{App.Num(mm, StringTable.GetString342())}{StringTable.SpacingNoteCable()}{line.CableOne(CableLayout.Reference)}{StringTable.GetString53()}{App.Num(od.Value, StringTable.DiameterFormat())}{StringTable.SpacingNoteClearance()}{min}{StringTable.SpacingNoteEnd()}"
			: $"{StringTable.SpacingNoteStart()}{App.Num(mm, StringTable.GetString342())}{StringTable.SpacingNoteNoSize()}{line.Mark}{StringTable.SpacingNoteNoSizeEnd()}";
		return (min, why);
	}

	/// <summary>
	/// UsePickSet lets the command see objects selected before it starts. Errors from the handler
	/// are caught by ErrorLog.Run under the given title.
	/// </summary>
	[CommandMethod("NZ_KL_SPOSOB", CommandFlags.UsePickSet)]
	public void KlLaying() => ErrorLog.Run(StringTable.KlLayingTitle(), AddLegendNoteA);

	[CommandMethod("NZ_KL_PEREHOD", CommandFlags.UsePickSet)]
	public void KlClosedCrossing() => ErrorLog.Run(StringTable.KlClosedCrossingTitle(), AddLegendNoteB);

}
