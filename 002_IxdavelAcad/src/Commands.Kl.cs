/*
 * Runs the AutoCAD bore-profile command for a closed cable group. The user picks a line, and the
 * code finds the closed group under the pick. It loads that group's saved profile or builds a new
 * one. A modal window then loops, and in each round the user can add ground points, add obstacles,
 * or count line obstacles. After that the profile is bound to the group and saved, calculated, and
 * inserted as a block, either replacing earlier blocks or placed by a jig. A report follows, with
 * an optional update of the group's depth. Helpers read numbers from drawing text, check that a
 * station lies on the section, collect points and obstacles, and sum a per-segment value over the
 * plan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;
using Ixdavel.Core.Kl;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad;

public partial class Commands
{
    // подпись точки - число из текста под курсором и сам текст под выноску
    private static (string code, string label) ReadPickedText(Document doc, string prompt)
    {
        // A nested pick lets the user choose text inside a block reference too. AllowNone lets
        // Enter finish without a selection, and any status other than OK returns the default pair
        // for both code and label.
        PromptNestedEntityResult r = doc.Editor.GetNestedEntity(
            new PromptNestedEntityOptions(prompt) { AllowNone = true });
        if (r.Status != PromptStatus.OK)
            return (StringTable.GetString30(), StringTable.GetString30());

        string text = StringTable.GetString30();
        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
        {
            // MText gives its Text and DBText gives its TextString. Any other entity type falls
            // back to the table default, so the regex below decides what happens next.
            text = tr.GetObject(r.ObjectId, OpenMode.ForRead) switch
            {
                MText mt => mt.Text,
                DBText db => db.TextString,
                _ => StringTable.GetString30(),
            };
            tr.Commit();
        }

        // A null text is replaced by the table default before matching. Only the first match is
        // taken as the number.
        Match m = Regex.Match(text ?? StringTable.GetString30(), StringTable.CellNumberPattern());
        if (!m.Success)
        {
            // When the picked text has content, the message quotes it with an example. Otherwise
            // only a pick hint is shown.
            Report(text is { Length: > 0 }
                ? StringTable.CellTextMissing() + text + StringTable.CellTextExample()
                : StringTable.CellPickHint());
            return (StringTable.GetString30(), StringTable.GetString30());
        }
        // The number keeps a comma as its decimal mark, so "12.35" becomes "12,35".
        // CollectObstacles turns it back into a dot before parsing. The label is the whole picked
        // text, trimmed.
        return (m.Value.Replace('.', ','), text.Trim());
    }

    [CommandMethod("NZ_KL_PROFIL", CommandFlags.Modal)]
    public void KlBoreProfile()
    {
        ErrorLog.Run(StringTable.BoreProfileTitle(), RunBoreProfile);
    }

    private void RunBoreProfile()
    {
        // The runner holds the state shared by the whole command and by the window callbacks: Db4,
        // Settings, lineId, fromM and lengthM. Its CalcBore, PipeText and SuggestBottomElev are
        // handed to ProfileWindow.
        var run = new ProfileBoreRunner();
        Document doc = Doc;
        Editor ed = doc.Editor;
        run.Db4 = doc.Database;
        run.Settings = ProjectSettings.Load(run.Db4);
        // The command stops here when EnsureMetersPerUnit returns false.
        if (!EnsureMetersPerUnit(run.Settings))
            return;

        bool hasPlan;
        using (Transaction tr = run.Db4.TransactionManager.StartTransaction())
        {
            // This transaction only checks that the plan has at least one closed group. The plan
            // is built again for the real work below.
            hasPlan = KlClosed.Groups(tr, CableLayout.Plan(run.Db4, tr, run.Settings), run.Settings).Count > 0;
            tr.Commit();
        }
        if (!hasPlan)
        {
            SendCommandToEditor(StringTable.NoPlanTitle(), StringTable.NoPlanBody(), StringTable.WarningKind());
            return;
        }

        (PromptStatus status, ObjectId pick, _, double station) = PickLineWithJig(
            doc, run.Settings,
            StringTable.ProfilePickPrompt(), StringTable.ProfileNothingFound(),
            null, false, null);
        if (status != PromptStatus.OK)
            return;

        var notes = new List<string>();
        string title, gtext;
        bool drill;
        ProfileData work;
        using (Transaction tr = run.Db4.TransactionManager.StartTransaction())
        {
            KlPlan plan = CableLayout.Plan(run.Db4, tr, run.Settings);
            // The result is null when the picked point does not belong to a closed group.
            ClosedGroup group = FindGroupByLine(tr, plan, run.Settings, pick, station);
            if (group == null)
            {
                Report(StringTable.NotOnClosedGroup());
                return;
            }

            // The group's first run sets the line and start station. Every later lookup goes
            // through lineId and fromM, so they must be set before the window loop.
            CableLayout.PipeRun first = group.Runs[0];
            run.lineId = first.Line.Id;
            run.fromM = first.FromM;
            run.lengthM = group.LengthM;
            title = group.Title;
            // Only for the drilling method does the window receive GnbPipe. For other methods it
            // gets null.
            drill = group.Data.Method == StringTable.DrillingMethod();

            gtext = group.Title + StringTable.HeaderAfterTitle() + group.Lines
                    + StringTable.HeaderAfterLines() + App.Num(group.LengthM, StringTable.LengthFormat())
                    + StringTable.HeaderAfterLength() + group.Pipes
                    + StringTable.HeaderAfterPipes() + group.PipeText
                    + StringTable.HeaderAfterPipeText() + first.Line.Name
                    + StringTable.HeaderAfterLine() + App.Num(first.FromM, StringTable.LengthFormat())
                    + StringTable.HeaderEnd();

            // A saved profile is reused, with the depth rules applied to it again. Without one, a
            // new profile is built from the plan. Both paths add their remarks to notes.
            ProfileData loaded = KlProfile.Load(run.Db4, tr, group.Data.ProfileId);
            if (loaded != null)
            {
                work = loaded;
                ApplyDepthRules(work, group, notes, false);
            }
            else
                work = BuildProfile(run.Db4, tr, run.Settings, group, plan, notes);
            tr.Commit();
        }
        if (notes.Count > 0)
            gtext = gtext + StringTable.NotesHeader() + string.Join(StringTable.ListSeparator(), notes) + StringTable.GetString203();

        List<ObstacleKind> kinds = CableLayout.Reference.ObstacleKinds;
        ProfileAction action = ProfileAction.Draw;
        // The window is rebuilt each round. Peek, PickGround, PickObstacle and FindGeo do their
        // work and reopen it. Any other action leaves the loop. Cancelling the window ends the
        // command without saving anything.
        while (true)
        {
            var pw = new ProfileWindow(work, title, gtext, run.lengthM, kinds,
                run.CalcBore, drill ? CableLayout.Reference.GnbPipe : null,
                run.PipeText, run.SuggestBottomElev,
                CableLayout.Reference.ProfileDefaults.RadiusText);
            Modal.PlaceRight(pw, 10);
            if (Modal.Show(pw) != true)
                return;
            // The edited data replaces work each round, so changes carry into the next window and
            // into the save.
            work = pw.Data;
            action = pw.Action;
            if (action == ProfileAction.Peek)
                ed.GetString(new PromptStringOptions(StringTable.PeekPrompt()) { AllowSpaces = false });
            else if (action == ProfileAction.PickGround)
                CollectGroundPoints(doc, run.Settings, work, run.lineId, run.fromM, run.lengthM);
            else if (action == ProfileAction.PickObstacle)
                CollectObstacles(doc, run.Settings, work, run.lineId, run.fromM, run.lengthM, kinds);
            else
            {
                if (action != ProfileAction.FindGeo)
                    break;
                int made;
                using (Transaction tr = run.Db4.TransactionManager.StartTransaction())
                {
                    // The group is looked up again by the midpoint of the section. For example,
                    // with fromM 120 and lengthM 40 the station is 140.
                    ClosedGroup g = FindGroupByLine(tr, CableLayout.Plan(run.Db4, tr, run.Settings),
                        run.Settings, run.lineId, run.fromM + run.lengthM / 2);
                    made = g != null ? CountLineObstacles(run.Db4, tr, run.Settings, work, g) : 0;
                    tr.Commit();
                }
                Report(made <= 0
                    ? StringTable.GeoNone()
                    : StringTable.GeoMadePrefix() + made + StringTable.GeoMadeSuffix());
            }
        }

        // профиль сохраняется до расчёта и вставки
        ClosedGroup end;
        // The group is found again after the window loop. When the lookup fails, the command
        // reports that the group is gone and stops without saving.
        BoreResult r;
        int existing;
        using (Transaction tr = run.Db4.TransactionManager.StartTransaction())
        {
            ClosedGroup g = FindGroupByLine(tr, CableLayout.Plan(run.Db4, tr, run.Settings),
                run.Settings, run.lineId, run.fromM + run.lengthM / 2);
            if (g == null)
            {
                Report(StringTable.GroupDeleted());
                return;
            }
            // An id is created on first save, and the group is bound only when its stored id
            // differs. The profile is saved before Calc, so the Save action also keeps the data.
            if (work.Id.Length == 0)
                work.Id = KlProfile.NewId();
            if (g.Data.ProfileId != work.Id)
                KlProfile.Bind(tr, g, work.Id);

            KlProfile.Save(run.Db4, tr, work);
            // The plan is rebuilt after Bind and Save so that end sees the updated group data. If
            // this lookup fails, the earlier g is used.
            end = FindGroupByLine(tr, CableLayout.Plan(run.Db4, tr, run.Settings),
                run.Settings, run.lineId, run.fromM + run.lengthM / 2) ?? g;
            r = KlProfile.Calc(work, end);
            // Blocks already inserted for this profile id are counted here. The count decides
            // whether to ask between replacing and stacking.
            existing = KlProfile.Existing(run.Db4, tr, work.Id).Count;
            tr.Commit();
        }

        // With Save the command ends after persisting. Nothing is drawn.
        if (action == ProfileAction.Save)
        {
            App.Message(StringTable.ProfileSavedPrefix() + title + StringTable.ProfileSavedSuffix());
            return;
        }

        if (!r.Built)
        {
            Report(StringTable.ProfileFailPrefix() + string.Join(StringTable.ListSeparator(), r.Errors) + StringTable.GetString203());
            return;
        }

        List<string> profileNotes = KlProfile.Notes(work, end, r,
            KlProfile.Datum(work, end, r));

        // вставка: заменить прежний профиль или поставить новый ниже
        bool replace = false;
        // The choice is asked only when earlier blocks exist. A null answer cancels, 0 means
        // replace and 1 means place a new block.
        if (existing > 0)
        {
            var options = new List<(string, int)>
            {
                (StringTable.ReplaceOption(), 0),
                (StringTable.StackUnderOption(), 1),
            };
            int? which = ChooseOption(StringTable.ProfileTitlePrefix() + title,
                StringTable.ProfileExistsBody(), StringTable.ApplyButton(), options, null);
            if (which is null)
                return;
            replace = which == 0;
        }
        Point3d target;
        if (replace)
        {
            using Transaction pq = run.Db4.TransactionManager.StartTransaction();
            List<ObjectId> found = KlProfile.Existing(run.Db4, pq, work.Id);
            if (found.Count == 0)
            {
                Report(StringTable.ProfileBlockMissing());
                return;
            }
            // The replacement goes to the position of the first block found.
            target = ((BlockReference)pq.GetObject(found[0], OpenMode.ForRead)).Position;
            pq.Commit();
        }
        else
        {
            // Without replacement, a jig lets the user drag the new profile into place. It is
            // given the note count.
            var jig = new KlProfileJig(work, end, r, run.Settings, profileNotes.Count);
            if (ed.Drag(jig).Status != PromptStatus.OK)
                return;
            target = jig.Target;
        }

        using (Transaction tr = run.Db4.TransactionManager.StartTransaction())
        {
            // The old blocks are erased in the same transaction as the insert, so they are swapped
            // together.
            if (replace)
                foreach (ObjectId old in KlProfile.Existing(run.Db4, tr, work.Id))
                    tr.GetObject(old, OpenMode.ForWrite).Erase();
            KlProfile.Insert(run.Db4, tr, run.Settings, work, end, r, target, run.fromM);
            tr.Commit();
        }

        string depthNote = StringTable.GetString30();
        // A stored depth and the calculated maximum count as different only beyond 0.05 m. For
        // example, stored 1.20 against calculated 1.263 gives 0.063, and 1.26 is offered. In
        // console mode no question is asked, and the stored depth is kept and noted.
        if (end.Data.DepthM is double truth && Math.Abs(truth - r.MaxDepthM) > 0.05)
        {
            double use = Math.Round(r.MaxDepthM, 2);
            if (!App.IsConsole && Confirm(StringTable.DepthQuestionPrefix()
                    + App.Num(truth, StringTable.DepthFormat())
                    + StringTable.DepthQuestionMiddle()
                    + App.Num(use, StringTable.RoundedDepthFormat())
                    + StringTable.DepthQuestionSuffix()))
            {
                using (Transaction kq = run.Db4.TransactionManager.StartTransaction())
                {
                    KlProfile.SetDepth(kq, end, use);
                    kq.Commit();
                }
                // After the new depth is written, the drawing layers are synced with the settings.
                SyncDrawingLayers(run.Db4, run.Settings);
                depthNote = StringTable.DepthUsedPrefix() + App.Num(use, StringTable.RoundedDepthFormat()) + StringTable.DepthUsedSuffix();
            }
            else
                depthNote = StringTable.DepthLeftPrefix() + App.Num(truth, StringTable.DepthFormat()) + StringTable.DepthLeftSuffix();
        }

        // The two filtered check lists feed the object and geo parts of the summary.
        List<ObstacleCheck> objLines = r.Checks.Where(DelegateCache.Instance.IsCheckNotOkExplicit).ToList();
        List<ObstacleCheck> geoLines = r.Checks.Where(DelegateCache.Instance.LacksClearance).ToList();

        // When UseProfileLength is set, the summary shows the profile length and that length plus
        // both pipe ends. For example, 52.4 + 2 × 1.5 = 55.4.
        string s15 =
            StringTable.ProfileTitlePrefix() + title
            + StringTable.DrawnAfterTitle() + work.ScaleH
            + StringTable.DrawnAfterScaleH() + work.ScaleV
            + StringTable.DrawnAfterScaleV() + App.Num(r.LengthM, StringTable.LengthFormat())
            + StringTable.DrawnAfterLength() + App.Num(run.lengthM, StringTable.LengthFormat())
            + StringTable.DrawnAfterGroupLength() + App.Num(r.MaxDepthM, StringTable.RoundedDepthFormat())
            + StringTable.DrawnEnd()
            + (objLines.Count > 0
                ? StringTable.ObjectsSummaryPrefix()
                  + string.Join(StringTable.ListSeparator(), objLines.Select(DelegateCache.Instance.CheckTextDescription))
                  + StringTable.GetString203()
                : StringTable.GetString30())
            + (geoLines.Count > 0
                ? StringTable.GeoSummaryPrefix() + geoLines.Count + StringTable.GetString203()
                : StringTable.GetString30())
            + (r.Warnings.Count > 0
                ? StringTable.WarningsPrefix() + string.Join(StringTable.ListSeparator(), r.Warnings) + StringTable.GetString203()
                : StringTable.GetString30())
            + depthNote
            + (work.UseProfileLength
                ? StringTable.OwnLengthPrefix() + App.Num(r.LengthM, StringTable.LengthFormat())
                  + StringTable.OwnLengthMiddle() + App.Num(r.LengthM + 2 * work.PipeEndsM, StringTable.LengthFormat())
                  + StringTable.OwnLengthSuffix()
                : StringTable.ProfileLengthNote())
            + StringTable.HowToAdd();
        Report(s15);
    }

    // пикет точки от начала участка; вне участка - сообщение и null
    private static double? ValidateStation(double station, double fromM, double length)
    {
        // Offsets up to 0.05 m outside the section are accepted and clamped, then rounded to 2
        // decimals. For example, with fromM 100 and length 30, station 99.97 gives 0 and 130.04
        // gives 30, while 130.1 is reported and returns null.
        double offset = station - fromM;
        if (offset < -0.05 || offset > length + 0.05)
        {
            Report(StringTable.StationOutsidePrefix() + App.Num(fromM, StringTable.LengthFormat())
                + StringTable.RangeSeparator() + App.Num(fromM + length, StringTable.LengthFormat())
                + StringTable.StationOutsideSuffix());
            return null;
        }
        return Math.Round(Math.Max(0, Math.Min(length, offset)), 2);
    }

    // точки местности: клик на линии, отметка в окне или из текста на чертеже
    private static void CollectGroundPoints(Document doc, ProjectSettings s,
        ProfileData data, ObjectId lineId, double fromM, double length)
    {
        while (true)
        {
            // A fresh state is made for each clicked point.
            var state = new GroundPointState();
            (PromptStatus status, _, _, double station) = PickLineWithJig(
                doc, s,
                StringTable.GroundPickPrompt(),
                StringTable.GroundNothingHere(),
                new[] { lineId }, true, null);
            if (status != PromptStatus.OK)
                return;

            double? st = ValidateStation(station, fromM, length);
            // An out-of-range click is reported and the pick is asked again. The collection does
            // not end.
            if (st is null)
                continue;
            state.Station = st.Value;

            string value = StringTable.GetString30();
            string label = StringTable.GetString30();
            ProfilePointWindow window;
            // PickText reads drawing text and reopens the window with value and label filled in.
            // Cancelling leaves the method, and points already added stay in data.
            while (true)
            {
                window = new ProfilePointWindow(state.Station, value, label);
                Modal.PlaceRight(window, 110);
                if (Modal.Show(window) != true)
                    return;
                if (window.Action != PointAction.PickText)
                    break;
                (value, label) = ReadPickedText(doc, StringTable.GroundTextPrompt());
            }

            // Ground points matching state.IsNearStation are removed first. Picking the same
            // station again therefore replaces the point instead of adding a second one.
            data.Ground.RemoveAll(state.IsNearStation);
            data.Ground.Add(new GroundPoint { StationM = state.Station, ElevM = window.ElevM });
            // Finish ends the collection. Any other accepted action goes on to the next pick.
            if (window.Action == PointAction.Finish)
                break;
        }
    }

    // препятствия: один клик - один объект, вид берётся из подписи у линии
    private static void CollectObstacles(Document doc, ProjectSettings s,
        ProfileData data, ObjectId lineId, double from, double len,
        IReadOnlyList<ObstacleKind> kindsList)
    {
        var obstacleRun = new ObstacleRun();
        obstacleRun.fromM = from;
        while (true)
        {
            // A new finder is made for each click. It shares the ObstacleRun that holds the
            // section start.
            var finder = new LineHitDistanceFinder();
            finder.Start = obstacleRun;
            (PromptStatus status, _, _, double station) = PickLineWithJig(
                doc, s,
                StringTable.ObstaclePickPrompt(),
                StringTable.ObstacleNothingHere(),
                new[] { lineId }, true, null);
            if (status != PromptStatus.OK)
                return;

            double? st = ValidateStation(station, finder.Start.fromM, len);
            if (st is null)
                continue;
            finder.Offset = st.Value;

            // The first kind in the list is the default, or null when the list is empty.
            ObstacleKind? prev = kindsList.Count > 0 ? kindsList[0] : null;
            string layer = StringTable.GetString30();

            try
            {
                using Transaction tr = doc.Database.TransactionManager.StartTransaction();
                // Line hits are searched within 1 m on either side of the absolute station, fromM
                // + offset, and ordered by finder.StationDistance. A hit passing HasHitLookup is
                // preferred, then the first of the sorted list.
                List<KlAuto.LineHit> hits = KlAuto.AlongLine(doc.Database, tr, s, lineId,
                    finder.Start.fromM + finder.Offset - 1, finder.Start.fromM + finder.Offset + 1, false)
                    .OrderBy(finder.StationDistance).ToList();
                KlAuto.LineHit? hit = hits.FirstOrDefault(DelegateCache.Instance.HasHitLookup)
                    ?? hits.FirstOrDefault();
                if (hit is not null)
                {
                    // The kind is classified from the layer and the hit text. When classification
                    // fails, the previous default stays. The hit's layer becomes the obstacle
                    // name.
                    prev = ClassifyObstacle(hit.Layer + StringTable.GetString53() + hit.What) ?? prev;
                    layer = hit.Layer;
                }
                tr.Commit();
            }
            catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.LabelReadFail(), StringTable.LabelReadContext()); }

            var obs = new ProfileObstacle
            {
                StationM = finder.Offset, Name = layer
            };
            obs.Kind = prev?.Kind ?? StringTable.GetString30();
            obs.Surface = prev?.Surface ?? false;
            obs.ClearanceM = prev?.ClearanceM;
            obs.Known = false;
            // The obstacle is measured by depth when the profile has no ground points yet.
            obs.ByDepth = data.Ground.Count == 0;

            string fromLayer = StringTable.GetString30();
            ProfileObstacleWindow window;
            while (true)
            {
                window = new ProfileObstacleWindow(obs, kindsList, fromLayer);
                Modal.PlaceRight(window, 110);
                if (Modal.Show(window) != true)
                    return;
                obs = window.Obstacle;
                if (window.Action != PointAction.PickText)
                    break;
                (string pick, string pickLabel) = ReadPickedText(doc, StringTable.ObstacleTextPrompt());
                if (pick.Length > 0)
                {
                    // The comma from ReadPickedText is turned back into a dot and parsed with the
                    // invariant culture, so "3,75" gives 3.75. Text that cannot be parsed leaves
                    // the obstacle unchanged.
                    if (double.TryParse(pick.Replace(',', '.'),
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture, out double pv))
                    {
                        obs.Value = pv;
                        obs.Known = true;
                        fromLayer = pickLabel;
                    }
                }
            }

            // The obstacle is added only after the window closes with an action other than
            // PickText. Cancelling drops it.
            data.Obstacles.Add(obs);
            if (window.Action == PointAction.Finish)
                break;
        }
    }

    internal static double TotalTrenchLength(Database db, ProjectSettings s)
    {
        using Transaction tr = db.TransactionManager.StartTransaction();
        // The value from DelegateCache.Instance.SegmentDigVolume2 is summed over every segment of
        // the plan, inside a transaction used only for reading.
        double t = CableLayout.Plan(db, tr, s).Segments.Sum(DelegateCache.Instance.SegmentDigVolume2);
        tr.Commit();
        return t;
    }
}
