/*
 * Handles the lighting (EN) cable commands: drawing a new line through picked points or extending
 * an existing one, editing a line's card, picking a line, and sorting spare poles into empty ones
 * (erased after confirmation) and busy ones (layer restored). When drawing, collected points go to
 * CreateLine inside one transaction, EditLineData applies the card, the record is written again
 * and committed, and only then does SyncProject run, because it opens its own transaction and
 * creates the label block only when no transaction is active. The card values the user accepts are
 * kept in _enLastLine and become the defaults for the next line that CreateLine builds. The
 * one-shot EmptyDeleteNext flag is cleared after each console use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;

using Ixdavel.Core.En;
using IoPath = System.IO.Path;

namespace Ixdavel.Acad;

public partial class Commands {

  /// <summary>Splits spare poles into empty and busy ones. Empty poles are erased after confirmation
  ///   (console: EmptyDeleteNext or IXDAVEL_EMPTY_DELETE=yes) and question numbers are renumbered;
  ///   busy poles are reported.</summary>
  private static Ui.UpdateReport ProcessSpares(Database db, ProjectSettings settings, List<(string Name, ObjectId Ref)> spare, List<string> notes) {
    // ClassifySheets splits the spare list into Empty and Busy tuples: Item1 is the pole's
    // ObjectId, Item2 its sheet number and Item3 the layer name used later to restore busy poles.
    CableSlots slots = ClassifySheets(db, settings, spare);
    UpdateReport report = new UpdateReport { Title = "Aktualizacja przewodów" };
    // Distinct collapses repeated names, so two entries named P_A print as a single "P_A".
    string spareNames = string.Join("; ", spare.Select(pole => pole.Name).Distinct());
    string busyNames = string.Join(", ", slots.Busy.Select(pole => pole.Item2));
    // Stays false unless a confirmation is given, so with no empty poles nothing is erased.
    bool delete = false;
    if (slots.Empty.Count > 0) {
      if (App.IsConsole) {
        // Console mode has no prompt. The one-shot EmptyDeleteNext flag or
        // IXDAVEL_EMPTY_DELETE=yes authorizes deletion, and any other value keeps the poles.
        delete = EmptyDeleteNext || Environment.GetEnvironmentVariable("IXDAVEL_EMPTY_DELETE") == "yes";
        // Cleared so that the flag authorizes only the run that consumed it.
        EmptyDeleteNext = false;
      } else {
        // Only button index 1 means delete; any other button, or closing the dialog, keeps the
        // poles.
        delete = Dialogs.Buttons("Aktualizacja przewodów",
          SpareText(spareNames, FormatSheetNumbers(slots.Empty.Select(pole => pole.Item2)), slots.Empty.Count, busyNames),
          SpareActions(slots.Empty.Count)) == 1;
      }
      if (delete) {
        // The numbers are formatted before the erase loop so that the report can still list them.
        string emptyNumbers = FormatSheetNumbers(slots.Empty.Select(pole => pole.Item2));
        using (Transaction tr = db.TransactionManager.StartTransaction()) {
          foreach (var pole in slots.Empty) {
            // Ids that are already erased are skipped, so they are never opened for write or
            // erased a second time.
            if (!pole.Item1.IsErased) tr.GetObject(pole.Item1, OpenMode.ForWrite).Erase();
          }
          // The erase is committed before renumbering so that Renumber reads a database without
          // the deleted poles.
          tr.Commit();
        }
        // A renumbering failure does not roll back the deletion; it only becomes a warning line
        // with a hint to renumber by hand.
        try {
          Obvovio.Acad.Sheets.SheetDrawing.Renumber(db, Tables.ReadStamp(db));
        } catch (System.Exception ex) {
          ErrorLog.Note(ex, "Obvovio", "renumbering Q numbers after removal");
          report.Lines.Add(new UpdateLine { Text = "Question numbers: " + ex.Message +". Run IXDAVEL or click in the table.", Warn = true });
        }
        report.Lines.Add(new UpdateLine { Text = $"Delete: {slots.Empty.Count} empty pole(s): {emptyNumbers}. Numbering question renumbered." });
        notes.Add($"deleted {slots.Empty.Count}");
      } else if (slots.Empty.Count > 0) {
        report.Lines.Add(new UpdateLine { Text = $"Empty pole(s) ({slots.Empty.Count}): {FormatSheetNumbers(slots.Empty.Select(pole => pole.Item2))}; {spareNames} - no cable.\nDelete: Ixdavel.Acad.Entities.FindEmptyPoles + Database.Erase, or the pole in the drawing.", Warn = true });
        notes.Add($"{spareNames} -{FormatSheetNumbers(slots.Empty.Select(pole => pole.Item2))}- pusty (bez przewodu)");
      }
    }
    if (slots.Busy.Count > 0) {
      using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction()) {
        // Poles on N0_FLAGA, N0_ETYK or N0_OPIS are left out of the list and are not touched.
        // Every other busy pole gets its layer set back to Item3, unless Item3 is the NRW layer.
        // The layer change happens inside Select, so ToList must run before Commit, while the
        // transaction is still open.
        List<string> listed = slots.Busy.Where(pole => pole.Item3 is not ("N0_FLAGA" or "N0_ETYK" or "N0_OPIS")).Select(pole => { if (tr.GetObject(pole.Item1, OpenMode.ForWrite) is Entity entity && pole.Item3 != Entities.NrwLayer) entity.Layer = pole.Item3; return pole.Item2; }).ToList();
        tr.Commit();
        // Lists only the poles that passed the layer filter, so this line can read "Busy poles
        // (cable): " with no names after it.
        report.Lines.Add(new UpdateLine { Text = "Busy poles (cable): "+ string.Join(", ", listed), Warn = true });
        notes.Add("busy: "+ string.Join(", ", listed) +" - layer restored");
      }
    }
    return report;
  }

  /// <summary>
  /// Uses the TEMP environment variable when it is set, otherwise the system temp path; the
  /// self-tests read this file if it exists.
  /// </summary>
  private static string EmptyReportPath
    => IoPath.Combine(Environment.GetEnvironmentVariable("TEMP") ?? IoPath.GetTempPath(), "Ixdavel_empty.txt");

  private static List<ObjectId> GetFrameIds(Database db, Transaction tr) {
    // A model space without an "OPRY" group gives an empty list instead of failing; erased frames
    // are filtered out.
    if (!GroupModelSpaceByKey(db, tr).TryGetValue("OPRY", out DocGroup docGroup)) return [];
    return docGroup.Frames.Where(frameId => !frameId.IsErased).ToList();
  }

  /// <summary>Empty-pole deletion: confirmation Yes.</summary>
  [CommandMethod("NZ_SELFTEST_EMPTY1")]
  public void SelfTestEmpty1()
    => ErrorLog.Run("NZ_SELFTEST_EMPTY1",
      () => {
        // An unsaved drawing has an empty Filename, so a placeholder is shown instead.
        string drawingName = Doc.Database.Filename is { Length: > 0 } fileName ? fileName : "(niezapisany)";
        // One spare named P_A with a null reference is passed in; whether it is erased depends on
        // ClassifySheets and, in the console, on EmptyDeleteNext or IXDAVEL_EMPTY_DELETE.
        Ui.UpdateReport report = ProcessSpares(Doc.Database, ProjectSettings.Load(Doc.Database),
          [("P_A", ObjectId.Null)], []);
        App.Message($"NZ_SELFTEST_EMPTY1: 1/0 (empty pole deleted)\r\rTab: {drawingName}\rLines:\r  "
          + string.Join("\r  ", report.Lines.Select(line => line.Text)));
      });

  /// <summary>Empty-pole deletion: Decline.</summary>
  [CommandMethod("NZ_SELFTEST_EMPTY2")]
  public void SelfTestEmpty2()
    => ErrorLog.Run("NZ_SELFTEST_EMPTY2",
      () => {
        string drawingName = Doc.Database.Filename is { Length: > 0 } fileName ? fileName : "(niezapisany)";
        Ui.UpdateReport report = ProcessSpares(Doc.Database, ProjectSettings.Load(Doc.Database),
          [("P_B", ObjectId.Null)], []);
        // Shows the temp report text if the file exists, otherwise a placeholder.
        string emptyText = File.Exists(EmptyReportPath) ? File.ReadAllText(EmptyReportPath).Trim() : "(brak pliku)";
        App.Message($"NZ_SELFTEST_EMPTY2: 0/1 (empty pole left)\r\rEmpty: {emptyText}\rTab: {drawingName}\rLines:\r  "
          + string.Join("\r  ", report.Lines.Select(line => line.Text)));
      });

  /// <summary>Mixed empty+busy poles - warning only.</summary>
  [CommandMethod("NZ_SELFTEST_EMPTY3")]
  public void SelfTestEmpty3()
    => ErrorLog.Run("NZ_SELFTEST_EMPTY3",
      () => {
        Ui.UpdateReport report = ProcessSpares(Doc.Database, ProjectSettings.Load(Doc.Database),
          [("P_B", ObjectId.Null)], []);
        string emptyText = File.Exists(EmptyReportPath) ? File.ReadAllText(EmptyReportPath).Trim() : "(brak pliku)";
        App.Message($"NZ_SELFTEST_EMPTY3: 0/1 (mixed empty+busy - both end up with) empty: {emptyText}\rLine: {report.Lines[0].Text}");
      });

  /// <summary>Syncs the lighting data of the drawing, then the drawing layers.</summary>
  private static void SyncProject(Database db, ProjectSettings settings) {
    // Failures while creating the label block or syncing poles are logged and swallowed, so the
    // layer sync below still runs.
    try {
      // The label block is only created outside an active transaction.
      if (db.TransactionManager.NumberOfActiveTransactions == 0) {
        Labels.EnsureBlock(db);
      }
      // The style scope is disposed at the end of the try block, after the sync transaction has
      // been committed or abandoned.
      using var enStyle = OwnStyle.Scope(db);
      using Transaction tr = db.TransactionManager.StartTransaction();
      PoleLayout.Sync(db, tr, settings);
      tr.Commit();
    } catch (System.Exception ex) {
      ErrorLog.Note(ex, "EN: synchro", "bring down ends/cable text");
    }

    SyncDrawingLayers(db, settings);
  }

  /// <summary>
  ///   Creates a lighting cable polyline through the points, binds its ends and writes the line record.
  /// </summary>
  internal static KlLineRecord CreateLine(
    Database db, Transaction tr, IReadOnlyList<Point3d> points, ProjectSettings settings,
    out Polyline pl, out List<string> bindNotes) {
    pl = new Polyline();
    // Each point becomes a straight vertex with no bulge or width and loses its Z value; three
    // points give a two-segment polyline.
    for (int i = 0; i < points.Count; i++)
      pl.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0.0, 0.0, 0.0);
    pl.LayerId = Drawing.EnsureLayer(db, tr, "NZL_LINIA_KABLA", 6);
    pl.ConstantWidth = CableLayout.LineWidth(settings);
    BlockTableRecord blockTableRecord = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
    EnReference enRef = PoleLayout.Reference;
    // Defaults come from the EN reference data; an empty default mark falls back to "YAKY", and
    // the section is rounded to a whole number, so 24.6 mm² becomes 25.
    KlLineRecord line = new() {
      Name = PoleLayout.NextLineName(db, tr),
      Mark = enRef.DefaultCableMark.Length > 0 ? enRef.DefaultCableMark : "YAKY",
      Cores = enRef.DefaultCableCores,
      Section = (int)Math.Round(enRef.PenMinAlMm2)
    };
    EnLineData data = new() { RiseStartM = enRef.CableRiseDefaultM };
    // Once a card has been accepted, its mark, cores, section and phase setting replace the
    // reference defaults.
    if (_enLastLine is (string mark, int cores, int section, bool three)) {
      line.Mark = mark;
      line.Cores = cores;
      line.Section = section;
      data.ThreePhase = three;
    }
    // The polyline is added to model space first, so line.Id is a valid id before the ends are
    // bound and the record is written.
    line.Id = blockTableRecord.AppendEntity(pl);
    tr.AddNewlyCreatedDBObject(pl, add: true);
    bindNotes = CableLayout.BindEnds(db, tr, pl, line, settings, false);
    PoleLayout.SetData(line, data);
    CableLayout.WriteLine(tr, line);
    return line;
  }

  /// <summary>Line card dialog; in the console the data stays unchanged. Returns true when accepted.</summary>
  private static bool EditLineData(Transaction tr, KlLineRecord line, double lengthM) {
    // The console has no card, so the data stays as it is and counts as accepted.
    if (App.IsConsole) {
      return true;
    }

    EnLineData data = PoleLayout.Data(line);
    // Only an explicit true result accepts the card; cancelling returns false and leaves the
    // stored data and _enLastLine unchanged.
    if (Modal.Show(
      new EnLineWindow(line, data, CableLayout.Reference, PoleLayout.Reference,
        PoleLayout.StartText(tr, line, data), lengthM)) != true) {
      return false;
    }

    PoleLayout.SetData(line, data);
    // Remembered so that the next CreateLine starts from these values.
    _enLastLine = (line.Mark, line.Cores, line.Section, data.ThreePhase);
    return true;
  }

  /// <summary>NZ_EN_LINIA - draws a lighting line.</summary>
  [CommandMethod("NZ_EN_LINIA")]
  public void EnLine() => ErrorLog.Run("NZ_EN_LINIA", DrawLineCore);

  private void DrawLineCore() {
    Document doc = Doc;
    Editor editor = doc.Editor;
    Database database = doc.Database;
    ProjectSettings projectSettings = ProjectSettings.Load(database);
    if (!EnsureMetersPerUnit(projectSettings)) {
      return;
    }
    List<Point3d>? points = CollectRoutePoints(editor, projectSettings, null, null, "\nOprawy latarniowe: nr: ", null, null, 1, null, null);
    // A null result means the point prompt was cancelled.
    if (points is null) {
      return;
    }

    if (points.Count < 2) {
      Report("\nŚlad musi mieć co najmniej 2 punkty.");
      return;
    }

    // A start on an existing line offers to extend it instead of creating a new one.
    if (!App.IsConsole) {
      // Only interactive sessions are offered the choice to extend; the console always creates a
      // new line.
      ObjectId id = FindNearestLine(database, points[0], projectSettings, true);
      if (!id.IsNull) {
        string endName = "";
        string oldName;
        using (Transaction tr = database.TransactionManager.StartTransaction()) {
          KlLineRecord? line = CableLayout.ReadLine(tr, id);
          oldName = line.Name;
          List<(EnPoleRecord Pole, double Dist)> on = PoleLayout.PolesOn(tr, line, PoleLayout.AllPoles(database, tr), projectSettings);
          Polyline pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
          // The line counts as ending at a pole when the farthest pole lies within 0.5 m of the
          // line's length. For example, 120 units at 0.5 m per unit gives 60 m, so a pole at 59.7
          // m qualifies. A missing MetersPerUnit is treated as 1.
          if (on.Count > 0 && Math.Abs(on.Max(entry => entry.Dist) - pl.Length * (projectSettings.MetersPerUnit ?? 1.0)) < 0.5) {
            // Ordering by distance and taking the last entry picks the farthest pole, which is the
            // one at the line's end.
            endName = on.OrderBy(entry => entry.Dist).Last().Pole.Number;
          }

          tr.Commit();
        }

        int? choice = ChooseOption("EN: nowa pętla",
          "Punkt startowy leży na linii " + oldName + (endName.Length > 0 ? " (koniec przy słupie " + endName + ")" : "") + ".",
          "Co zrobić?",
          new List<(string, int)> {
            ("Przedłużyć linię " + oldName + " o nowe punkty", 1),
            (endName.Length > 0 ? "Nowa linia zasilona od słupa " + endName + " (odgałęzienie)" : "Nowa osobna linia", 0)
          },
          null);
        // Cancelling the choice ends the command without drawing anything.
        if (choice is null) {
          return;
        }

        if (choice == 1) {
          // The first point is dropped because it lies on the existing line; only the remaining
          // points are added as the new span.
          DrawNewSpan(id, points.Skip(1).ToList());
          return;
        }
      }
    }

    KlLineRecord created;
    List<string> bindNotes;
    double dist;
    bool accepted;
    // Creation and the card share one transaction, so the line is committed even if the card is
    // cancelled; it then keeps its defaults and only the report notes it.
    using (Transaction tr2 = database.TransactionManager.StartTransaction()) {
      created = CreateLine(database, tr2, points, projectSettings, out Polyline pl2, out bindNotes);
      dist = pl2.Length * (projectSettings.MetersPerUnit ?? 1.0);
      accepted = EditLineData(tr2, created, dist);
      // Written again after the card, because CreateLine stored the record before the user edited
      // it.
      CableLayout.WriteLine(tr2, created);
      tr2.Commit();
    }

    // Runs after the commit because SyncProject opens its own transaction and creates the label
    // block only when no transaction is active.
    SyncProject(database, projectSettings);
    string all = BuildLineReport(database, projectSettings, created.Id, null);
    string text;
    using (Transaction tr3 = database.TransactionManager.StartTransaction()) {
      // Read again because the sync may have changed the stored record; if it cannot be read, the
      // in-memory copy is used.
      created = CableLayout.ReadLine(tr3, created.Id) ?? created;
      text = PoleLayout.StartText(tr3, created, PoleLayout.Data(created));
      tr3.Commit();
    }

    // The five parts are simply concatenated, so an empty part adds nothing to the message.
    string[] extra = new string[5];
    extra[0] = $"Обозначение: {created.Name}, начало {text}, кабель {created.CableText(CableLayout.Reference)}; {App.Num(dist, "m")} m.";
    extra[1] = accepted ? "" : "Not attached (separate; see # KL_LIN)";
    extra[2] = bindNotes.Count > 0 ? "\n" + string.Join("\n", bindNotes) : "";
    extra[3] = "";
    extra[4] = all.Length > 0 ? "a: "+ all : "";
    Report(string.Concat(extra));
  }

  /// <summary>Selects an existing lighting line. → ObjectId.Null when nothing suitable was picked.</summary>
  private static ObjectId PickLineObject(Editor ed, Database db, string prompt = "\nУкажите линию освещения: ") {
    using Transaction transaction = db.TransactionManager.StartTransaction();
    // The pickfirst set is tried first: the first EN line, or the line of the first bound pole
    // found in it, is returned.
    PromptSelectionResult promptSelectionResult = ed.SelectImplied();
    if (promptSelectionResult.Status == PromptStatus.OK) {
      ObjectId[] selectedIds = promptSelectionResult.Value.GetObjectIds();
      foreach (ObjectId id in selectedIds) {
        KlLineRecord? klLineRecord = CableLayout.ReadLine(transaction, id);
        if (klLineRecord != null && PoleLayout.IsLine(klLineRecord)) {
          return id;
        }

        EnPoleRecord enPoleRecord = PoleLayout.ReadPole(transaction, id);
        if (enPoleRecord != null) {
          if (!enPoleRecord.LineId.IsNull) {
            return enPoleRecord.LineId;
          }
        }
      }
    }

    // When the drawing has exactly one line, it is chosen without prompting.
    List<KlLineRecord> lines = PoleLayout.AllLines(db, transaction);
    if (lines.Count == 1) {
      return lines[0].Id;
    }

    if (lines.Count == 0) {
      SendCommandToEditor("EN: brak linii", "W rysunku nie ma linii oświetlenia. Narysuj ją poleceniem NZ_EN_LINIA.", "NZ_EN_LINIA");
      return ObjectId.Null;
    }

    PromptEntityOptions promptEntityOptions = new(prompt);
    promptEntityOptions.SetRejectMessage("To nie line.");
    // exactMatch accepts only lightweight Polyline, not classes derived from it.
    promptEntityOptions.AddAllowedClass(typeof(Polyline), exactMatch: true);
    PromptEntityResult pickResult = ed.GetEntity(promptEntityOptions);
    if (pickResult.Status != PromptStatus.OK) {
      return ObjectId.Null;
    }
    KlLineRecord? pickedLine = CableLayout.ReadLine(transaction, pickResult.ObjectId);
    if (pickedLine == null || !PoleLayout.IsLine(pickedLine)) {
      Report("\nWybrany obiekt nie jest linią EN. Ukaż linię kabla oświetlenia.");
      return ObjectId.Null;
    }

    return pickResult.ObjectId;
  }

  /// <summary>NZ_EN_LINIA_KARTA - line edit card (Mark/Cores/Section); a non-EN line can be converted to EN.</summary>
  [CommandMethod("NZ_EN_LINIA_KARTA", CommandFlags.UsePickSet)]
  public void EnLineCard() => ErrorLog.Run("NZ_EN_LINIA_KARTA", EditLineCard);

  private void EditLineCard() {
    Document doc = Doc;
    Editor editor = doc.Editor;
    Database database = doc.Database;
    ProjectSettings projectSettings = ProjectSettings.Load(database);
    if (!EnsureMetersPerUnit(projectSettings)) {
      return;
    }
    ObjectId selected = ObjectId.Null;
    using (Transaction tran = database.TransactionManager.StartTransaction()) {
      PromptSelectionResult sel = editor.SelectImplied();
      if (sel.Status == PromptStatus.OK) {
        // The first preselected EN line wins; if there is none, the line of the first selected
        // pole that is bound to a line is used.
        selected = sel.Value.GetObjectIds().FirstOrDefault(
          id => CableLayout.ReadLine(tran, id) is KlLineRecord l && PoleLayout.IsLine(l));
      }
      if (selected.IsNull && sel.Status == PromptStatus.OK)
        selected = sel.Value.GetObjectIds().Select(id => PoleLayout.ReadPole(tran, id)?.LineId ?? ObjectId.Null)
          .FirstOrDefault(lineId => !lineId.IsNull);
      tran.Commit();
    }

    if (selected.IsNull) {
      PromptEntityOptions peo = new PromptEntityOptions("\nUkaż kabel (YaKY-O...) do edycji: ");
      peo.SetRejectMessage("To nie line.");
      peo.AddAllowedClass(typeof(Polyline), exactMatch: true);
      PromptEntityResult per = editor.GetEntity(peo);
      if (per.Status != PromptStatus.OK) {
        return;
      }

      selected = per.ObjectId;
    }

    string display;
    bool converted;
    using (Transaction transaction = database.TransactionManager.StartTransaction()) {
      KlLineRecord? record = CableLayout.ReadLine(transaction, selected);
      if (record == null) {
        Report("\nNie znaleziono linii."+ " Ukaż № KL_1 kabla.");
        return;
      }

      // A record without EN data is converted only after confirmation, by giving it EN data with
      // the reference's default rise.
      converted = !PoleLayout.IsLine(record);
      if (converted && !Confirm($"Linia {record.Name} (N0_L, wewnątrz EN) is not registered."+ " Change to EN (extend/disconnect)?")) {
        return;
      }

      if (converted) {
        PoleLayout.SetData(record, new EnLineData { RiseStartM = PoleLayout.Reference.CableRiseDefaultM });
      }

      Polyline polyline = (Polyline)transaction.GetObject(selected, OpenMode.ForRead);
      // Cancelling the card returns before Commit, so the transaction is disposed uncommitted and
      // the conversion data is discarded too.
      if (!EditLineData(transaction, record, polyline.Length * (projectSettings.MetersPerUnit ?? 1.0))) {
        return;
      }

      CableLayout.WriteLine(transaction, record);
      display = record.Name;
      transaction.Commit();
    }

    SyncProject(database, projectSettings);
    App.Message(converted ? "Линия " + display + " converted to EN." : "EN: линия " + display + " changed.");
  }

  /// <summary>Pole card dialog. Console: no UI, accepted as is.</summary>
  private static bool ShowPoleDialog(EnPoleRecord pole, int count, KlLineRecord? line, ProjectSettings settings) {
    if (App.IsConsole) {
      return true;
    }
    string text = (line == null) ? "без cable" : $"связан с {line.Name} ({line.CableText(CableLayout.Reference)})";
    // Without a line, the pole card gets 0 cores and 0 section; the lamp list is passed both
    // directly and as a callback that reads settings.Lamps.
    return Modal.Show(new EnPoleWindow(pole, PoleLayout.Reference, count, line?.Cores ?? 0, line?.Section ?? 0, text, settings.Lamps, () => settings.Lamps)) == true;
  }
}
