/*
 * Implements the AutoCAD commands for KL lines: renumbering, the crossing and works tables,
 * picking a line's section and feeder, editing the extra works list, and the trench section. Most
 * commands run their body through ErrorLog.Run, load ProjectSettings, and stop early if
 * EnsureMetersPerUnit returns false. Each command reads what it needs in a short transaction,
 * commits it, and only then shows a window or preview, so no transaction is open during user
 * interaction. Changes are written in a second transaction; SyncDrawingLayers runs after that
 * commit, and Report gives the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad
{
    /// <summary>
    /// Класс команд AutoCAD, используемых в плагине Ixdavel.Acad.
    /// </summary>
    public partial class Commands
    {
        /// <summary>
        /// Перенумерует позиции КЛ. Если номера изменились, обновляет чертёж; в обоих случаях
        /// сообщает итог.
        /// </summary>
        void RenumberLines2()
        {
            Database db = Doc.Database;
            ProjectSettings p = ProjectSettings.Load(db);
            // EnsureLabelBlock is called on the database before the renumbering transaction opens,
            // so it has already run when the marks are read.
            EnsureLabelBlock(db);
            int count, moved;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The marks are counted first so that Renumber is only called when at least one
                // mark exists; with none, moved stays 0.
                count = CrossingMarks.All(db, tr).Count;
                moved = count > 0 ? CrossingMarks.Renumber(db, tr, p) : 0;
                // The commit also runs when count is 0, which ends the read-only case the same way
                // as the changing one.
                tr.Commit();
            }
            // With no marks at all the command reports and leaves before any drawing update.
            if (count == 0)
            {
                Report(StringTable.GetString6171());
                return;
            }
            // The drawing is updated only when Renumber returned a positive value, and only after
            // the commit, so the update sees the committed numbers.
            if (moved > 0)
            {
                SyncDrawingLayers(db, p);
            }
            // The message depends on whether moved is non-zero; for example, with moved = 3 and
            // count = 10 the first message is built from 3 and 10, while with moved = 0 only count
            // goes into the second.
            Report(moved != 0
                ? StringTable.GetString6172() + moved + StringTable.GetString559() + count + StringTable.GetString6173()
                : StringTable.GetString6174() + count + StringTable.GetString6175());
        }

        /// <summary>
        /// Кросс-таблица КЛ: таблица собирается, показывается для просмотра и вставляется в чертёж.
        /// </summary>
        [CommandMethod("NZ_KL_TABLICA")]
        public void KlCrossingTable()
        {
            // The command body is a delegate handed to ErrorLog.Run together with a caption
            // string.
            ErrorLog.Run(StringTable.GetString6176(), () =>
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Doc;
                Database db = doc.Database;
                ProjectSettings p = ProjectSettings.Load(db);
                // If EnsureMetersPerUnit returns false, the command stops before any transaction
                // is opened.
                if (!EnsureMetersPerUnit(p))
                {
                    return;
                }
                DocTable t;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The table is built and the transaction committed before the preview, so the
                    // preview and placement run with no open transaction.
                    t = CrossingMarks.Table(db, tr, p);
                    tr.Commit();
                }
                // An empty table is reported and never previewed or inserted.
                if (t.Rows.Count == 0)
                {
                    Report(StringTable.GetString6177());
                    return;
                }
                // When ShowPreview returns false, nothing is placed in the drawing.
                if (!ShowPreview(t))
                {
                    return;
                }
                PlaceDocTable(doc, p, t, StringTable.GetString6178(), null);
            });
        }

        /// <summary>
        /// Выбор сечения линии КЛ: линия берётся из предвыбора или указывается, сечение выбирается
        /// в окне (в консольном режиме — первое подходящее) и записывается в линию.
        /// </summary>
        [CommandMethod("NZ_KL_SECHENIE", CommandFlags.UsePickSet)]
        public void KlPickSection()
        {
            ErrorLog.Run(StringTable.GetString6179(), () =>
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Doc;
                Editor ed = doc.Editor;
                Database db = doc.Database;
                ProjectSettings p = ProjectSettings.Load(db);
                if (!EnsureMetersPerUnit(p))
                {
                    return;
                }
                ObjectId id = ObjectId.Null;
                // SelectImplied reads the preselection, which the UsePickSet flag on this command
                // keeps available.
                PromptSelectionResult sel = ed.SelectImplied();
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    if (sel.Status == PromptStatus.OK)
                    {
                        // Among the preselected objects, only the first one for which ReadLine
                        // returns a record is used; objects that are not KL lines and any further
                        // lines are ignored.
                        id = sel.Value.GetObjectIds().FirstOrDefault(i => CableLayout.ReadLine(tr, i) != null);
                    }
                    tr.Commit();
                }
                // Without a usable preselection, the line is picked interactively; a cancelled
                // pick or a point where PickLineAt finds no line ends the command silently.
                if (id.IsNull)
                {
                    var pt = PickLineWithJig(doc, p, StringTable.GetString6180(), StringTable.GetString6181(), null, false, null);
                    if (pt.Item1 != PromptStatus.OK)
                    {
                        return;
                    }
                    // The third tuple item is passed before the second to PickLineAt.
                    id = PickLineAt(db, p, pt.Item3, pt.Item2, StringTable.GetString6182());
                    if (id.IsNull)
                    {
                        return;
                    }
                }
                string name;
                string summary;
                List<CableLayout.SectionCandidate> candidates;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // If the record cannot be read, the name falls back to GetString30 so the
                    // messages below still concatenate.
                    name = CableLayout.ReadLine(tr, id)?.Name ?? StringTable.GetString30();
                    // SectionCandidates also fills summary, which is used only in the message for
                    // an empty candidate list.
                    candidates = CableLayout.SectionCandidates(db, tr, p, id, out summary);
                    tr.Commit();
                }
                if (candidates.Count == 0)
                {
                    Report(StringTable.GetString1930() + name + StringTable.GetString6183() + summary + StringTable.GetString203());
                    return;
                }
                var chosen = candidates[0].Section;
                // In console mode no window is shown: list order decides, and the first candidate
                // with Passes set wins; if none passes, the command reports and writes nothing.
                if (App.IsConsole)
                {
                    CableLayout.SectionCandidate first = candidates.FirstOrDefault(x => x.Passes);
                    if (first is null)
                    {
                        Report(StringTable.GetString1803() + name + StringTable.GetString6184());
                        return;
                    }
                    chosen = first.Section;
                }
                else
                {
                    SectionPickWindow win = new SectionPickWindow(name, candidates);
                    // Show returns a nullable bool, and ! keeps null as null, so with ?? true the
                    // command leaves unless the window returned exactly true (false or null both
                    // cancel).
                    if (!Modal.Show(win) ?? true)
                    {
                        return;
                    }
                    chosen = win.Chosen;
                }
                // The candidate with the chosen section is looked up again to get its cable,
                // currents and failures for the messages.
                CableLayout.SectionCandidate picked = candidates.First(x => x.Section == chosen);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The line is read again in a fresh transaction, so the write works on the
                    // record as stored now, not on the copy read before the window.
                    KlLineRecord r = CableLayout.ReadLine(tr, id);
                    // If the section is unchanged, the command reports and returns without
                    // committing, and SyncDrawingLayers is skipped because nothing was written.
                    if (r.Section == chosen)
                    {
                        Report(StringTable.GetString1803() + name + StringTable.GetString6185() + picked.Cable + StringTable.GetString203()
                            + (picked.Passes ? StringTable.GetString30() : StringTable.GetString6186() + string.Join(StringTable.GetString525(), picked.Fails) + StringTable.GetString203()));
                        return;
                    }
                    r.Section = chosen;
                    CableLayout.WriteLine(tr, r);
                    tr.Commit();
                }
                // The drawing update runs only after the new section has been committed.
                SyncDrawingLayers(db, p);
                // AllowableA, DeltaUPercent and Ik1A are nullable; each adds its fragment only
                // when it has a value, and otherwise GetString30 is concatenated in its place. The
                // failure list is added only when the candidate does not pass.
                Report(string.Concat(
                    StringTable.GetString1803(), name, StringTable.GetString6187(), picked.Cable,
                    StringTable.GetString6188(), App.Num(picked.CurrentA, StringTable.GetString1718()), StringTable.GetString2246(),
                    picked.AllowableA is double q ? StringTable.GetString6189() + App.Num(q, StringTable.GetString514()) + StringTable.GetString2246() : StringTable.GetString30(),
                    picked.DeltaUPercent is double d ? StringTable.GetString6190() + App.Num(d, StringTable.GetString2051()) + StringTable.Text1024() : StringTable.GetString30(),
                    picked.Ik1A is double ik ? StringTable.GetString6191() + App.Num(ik, StringTable.GetString342()) + StringTable.GetString2246() : StringTable.GetString30(),
                    StringTable.GetString203(),
                    picked.Passes ? StringTable.GetString30() : StringTable.GetString6192() + string.Join(StringTable.GetString525(), picked.Fails) + StringTable.GetString203(),
                    StringTable.GetString6193()));
            });
        }

        /// <summary>
        /// Выбор питающего аппарата линии КЛ: линия берётся из предвыбора или указывается,
        /// аппарат выбирается в окне (в консольном режиме — первый подходящий) и записывается в линию.
        /// </summary>
        [CommandMethod("NZ_KL_APPARAT", CommandFlags.UsePickSet)]
        public void KlPickFeeder()
        {
            ErrorLog.Run(StringTable.GetString6194(), () =>
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Doc;
                Editor ed = doc.Editor;
                Database db = doc.Database;
                ProjectSettings p = ProjectSettings.Load(db);
                if (!EnsureMetersPerUnit(p))
                {
                    return;
                }
                ObjectId id = ObjectId.Null;
                PromptSelectionResult sel = ed.SelectImplied();
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    if (sel.Status == PromptStatus.OK)
                    {
                        id = sel.Value.GetObjectIds().FirstOrDefault(i => CableLayout.ReadLine(tr, i) != null);
                    }
                    tr.Commit();
                }
                if (id.IsNull)
                {
                    var pt = PickLineWithJig(doc, p, StringTable.GetString6195(), StringTable.GetString6196(), null, false, null);
                    if (pt.Item1 != PromptStatus.OK)
                    {
                        return;
                    }
                    id = PickLineAt(db, p, pt.Item3, pt.Item2, StringTable.GetString6197());
                    if (id.IsNull)
                    {
                        return;
                    }
                }
                string name;
                string summary;
                double maxA;
                List<CableLayout.FeederCandidate> candidates;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    name = CableLayout.ReadLine(tr, id)?.Name ?? StringTable.GetString30();
                    // FeederCandidates returns summary and maxA through out parameters; the three
                    // trailing arguments are null here.
                    candidates = CableLayout.FeederCandidates(db, tr, p, id, out summary, out maxA, null, null, null);
                    tr.Commit();
                }
                if (candidates.Count == 0)
                {
                    // For an empty list, the summary is shown if it has text; otherwise the
                    // message is built from maxA instead.
                    Report(StringTable.GetString6198() + name + StringTable.GetString6199() + (summary.Length > 0 ? summary : StringTable.GetString6200() + App.Num(maxA, StringTable.GetString1718()) + StringTable.GetString2246()) + StringTable.GetString203());
                    return;
                }
                CableLayout.FeederCandidate chosen;
                if (App.IsConsole)
                {
                    // In console mode the first candidate with Passes set is taken; if none
                    // passes, the message quotes maxA and nothing is written.
                    chosen = candidates.FirstOrDefault(x => x.Passes);
                    if (chosen is null)
                    {
                        Report(StringTable.GetString1803() + name + StringTable.GetString6201() + App.Num(maxA, StringTable.GetString1718()) + StringTable.GetString6202());
                        return;
                    }
                }
                else
                {
                    FeederPickWindow win = new FeederPickWindow(name, maxA, candidates);
                    if (!Modal.Show(win) ?? true)
                    {
                        return;
                    }
                    // The window can close with true but no chosen candidate; that case also
                    // leaves without writing.
                    chosen = win.Chosen;
                    if (chosen is null)
                    {
                        return;
                    }
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Unlike the section command, there is no unchanged check here: the feeder is
                    // always written and the drawing updated.
                    KlLineRecord r = CableLayout.ReadLine(tr, id);
                    r.Feeder = chosen.Feeder;
                    CableLayout.WriteLine(tr, r);
                    tr.Commit();
                }
                SyncDrawingLayers(db, p);
                // At most three entries from Open are joined into the message, and that fragment
                // appears only when Open is non-empty.
                Report(string.Concat(
                    StringTable.GetString1803(), name, StringTable.GetString6203(), chosen.Text, StringTable.GetString6204(), App.Num(maxA, StringTable.GetString1718()), StringTable.GetString6202(),
                    chosen.Passes ? StringTable.GetString30() : StringTable.GetString6192() + string.Join(StringTable.GetString525(), chosen.Fails) + StringTable.GetString203(),
                    chosen.Open.Count > 0 ? StringTable.GetString6205() + string.Join(StringTable.GetString525(), chosen.Open.Take(3)) + StringTable.GetString203() : StringTable.GetString30(),
                    StringTable.GetString6206()));
            });
        }

        /// <summary>
        /// Редактирование списка дополнительных работ КЛ в окне; в консольном режиме сообщается
        /// только число строк.
        /// </summary>
        [CommandMethod("NZ_KL_SVOI_RABOTY")]
        public void KlExtraWorks()
        {
            ErrorLog.Run(StringTable.GetString6207(), () =>
            {
                Database db = Doc.Database;
                List<string[]> raws;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The same string key and the number 5 are passed to SaveExtraWorks below, so
                    // reading and saving use the same arguments.
                    raws = KlClosed.ExtraWorks(db, tr, StringTable.GetString6208(), 5);
                    tr.Commit();
                }
                // In console mode the list is not edited; only its row count is printed through
                // App.Message, and nothing is saved.
                if (App.IsConsole)
                {
                    App.Message(StringTable.GetString6209() + raws.Count + StringTable.GetString203());
                    return;
                }
                ExtraWorksWindow win = new ExtraWorksWindow(raws, StringTable.GetString6210());
                // If the window does not return true, the edited rows are discarded and the stored
                // list stays as it was.
                if (!Modal.Show(win) ?? true)
                {
                    return;
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The rows saved are the window's Rows, not the raws read earlier, so edits
                    // made in the window are what gets stored.
                    KlClosed.SaveExtraWorks(db, tr, win.Rows, StringTable.GetString6208(), 5);
                    tr.Commit();
                }
                // The reported count is that of the saved rows, which can differ from the number
                // read at the start.
                Report(StringTable.GetString6209() + win.Rows.Count + StringTable.GetString6211());
            });
        }

        /// <summary>
        /// Таблица объёмов работ: таблица собирается, показывается для просмотра и вставляется в чертёж.
        /// </summary>
        [CommandMethod("NZ_KL_RABOTY")]
        public void KlWorks()
        {
            ErrorLog.Run(StringTable.GetString6212(), () =>
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Doc;
                Database db = doc.Database;
                ProjectSettings p = ProjectSettings.Load(db);
                if (!EnsureMetersPerUnit(p))
                {
                    return;
                }
                DocTable t;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // WorksAll builds the works table inside the transaction; the empty check,
                    // preview and placement follow the same pattern as the crossing table.
                    t = CrossingMarks.WorksAll(db, tr, p);
                    tr.Commit();
                }
                if (t.Rows.Count == 0)
                {
                    Report(StringTable.GetString6213());
                    return;
                }
                if (!ShowPreview(t))
                {
                    return;
                }
                PlaceDocTable(doc, p, t, StringTable.GetString6214(), null);
            });
        }

        /// <summary>
        /// Разрез траншеи КЛ.
        /// </summary>
        [CommandMethod("NZ_KL_RAZREZ", CommandFlags.UsePickSet)]
        public void KlTrenchSection()
        {
            // CreateSection is passed as an Action to ErrorLog.Run with its caption; unlike the
            // other commands here, no settings are loaded and no meters-per-unit check runs before
            // it.
            ErrorLog.Run(StringTable.GetString6215(), new Action(CreateSection));
        }
    }
}
