/*
 * Two AutoCAD commands manage luminaires on poles. NZ_SVETILNIK_TIP opens the lighting window
 * through ConfigureLamps. After a confirmed choice, one transaction saves the lamp list, replaces
 * marks, redraws every pole and syncs lamp symbols. NZ_SVETILNIKI offers five actions, collects
 * poles from a picked route or from a block selection, and asks for a direction point when
 * switching lamps on. It then writes the poles through ApplyLampsToPoles and reports the count,
 * mounting height and angle note. It calls ConfigureLamps first whenever no lamp type is set yet.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad;

/// <summary>Освещение опор: выбор светильника и установка светильников на опоры.</summary>
public partial class Commands
{
    /// <summary>Выбор и настройка светильников проекта.</summary>
    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_SVETILNIK_TIP")]
    public void LampSettingsCommand()
    {
        ErrorLog.Run(LampsLang.Command, RunLampSettings);
    }
    private void RunLampSettings()
    {
        // In console mode nothing happens, because the settings window cannot be shown there.
        if (App.IsConsole) return;
        ConfigureLamps(ProjectSettings.Load(Doc.Database));
    }

    /// <summary>Выбор светильника; true — сохранено, опоры перерисованы по новым параметрам</summary>
    internal static bool ConfigureLamps(ProjectSettings s)
    {
        // Returns false without touching the drawing in console mode or when the settings carry no
        // database, so callers read false as cancelled.
        if (App.IsConsole || s.Db == null) return false;

        // Прежние записи светильников — в словарь чертежа, затем использование марок для окна.
        Dictionary<string, int> usage;
        // Legacy lamp records are stored and per-mark usage counts computed before the window
        // opens, because the window receives these counts in its constructor.
        using (Transaction tr = s.Db.TransactionManager.StartTransaction())
        {
            LampList.StoreLegacy(s.Db, tr, s.Lamps);
            usage = LampList.Usage(s.Db, tr, s.Lamps);
            tr.Commit();
        }

        var window = new LightingWindow(s, usage);
        // Any result other than an explicit true, such as cancel or closing the window, leaves
        // both settings and drawing unchanged.
        if (Modal.Show(window) != true) return false;

        s.Save(s.Db);

        // Сохранение перечня, замена марок и перерисовка опор по выбранным светильникам.
        int legacy;
        using (Transaction tr = s.Db.TransactionManager.StartTransaction())
        {
            LampList.Save(s.Db, tr, s.Lamps);
            // Replace returns a count of legacy records, which is reported after commit only when
            // it is above zero.
            legacy = LampList.Replace(s.Db, tr, window.Replacements, s.Lamps);

            // Every pole returned by AllPoles is redrawn, not only those whose mark changed, so
            // all poles follow the new lamp parameters.
            foreach (EnPoleRecord e in PoleLayout.AllPoles(s.Db, tr, s.Lamps))
                PoleLayout.Update(s.Db, tr, e);

            // Symbols are synced after all poles are updated and inside the same transaction, so
            // one commit applies everything together.
            Lighting.SyncSymbols(s.Db, tr, s);
            tr.Commit();
        }

        if (legacy > 0)
            App.Message(LampsLang.LegacyLamps + legacy + KlLang.OutParens);

        return true;
    }

    /// <summary>Ставит или снимает светильники на опорах; возвращает число изменённых опор.</summary>
    internal static int ApplyLampsToPoles(Database db, Transaction tr, IEnumerable<PoleRecord> polesList,
                           bool set, Point3d arm, ProjectSettings s)
    {
        int n = 0;
        foreach (PoleRecord pole in polesList)
        {
            if (set)
            {
                pole.Lamp = true;
                pole.LampDir = Lighting.Direction(tr, pole, arm);
            }
            else
            {
                // When removing, poles without a lamp are skipped and not counted. When setting,
                // every pole is rewritten and counted even if it already had a lamp, and its
                // direction is recomputed toward arm.
                if (!pole.Lamp) continue;
                pole.Lamp = false;
            }

            // pole.Id is cast to BlockReference, so it must refer to a block insert or the cast
            // throws.
            Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
            n++;
        }

        // Знаки светильников — по опорам.
        Lighting.SyncSymbols(db, tr, s);
        return n;
    }

    /// <summary>Ставит или снимает светильники на опорах трассы или на выбранных опорах.</summary>
    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_SVETILNIKI", Autodesk.AutoCAD.Runtime.CommandFlags.Modal)]
    public void LampsCommand()
    {
        ErrorLog.Run(LampsLang.LampsCommand, RunLamps);
    }
    private void RunLamps()
    {
        Document doc = Doc;
        Editor editor = doc.Editor;
        Database db = doc.Database;
        ProjectSettings s = ProjectSettings.Load(db);

        if (!CheckSettingsComplete(s)) return;
        if (App.IsConsole) return;

        // Нет типа светильника — сначала выбор и запись.
        if (Lighting.TypeMissing(s) && !ConfigureLamps(s)) return;

        // The values drive the branches below: 0 switches on along a route, 1 on picked poles, 2
        // off on picked poles, 3 off along a route, and 4 opens settings. Route mode covers 0 and
        // 3, and switching on covers 0 and 1.
        var actions = new List<(string Name, int Value)>
        {
            (LampsLang.ActionOnRoute, 0), (LampsLang.ActionOnPick, 1),
            (LampsLang.ActionOffPick, 2), (LampsLang.ActionOffRoute, 3),
            (LampsLang.ActionSettings, 4)
        };
        Photometry lamp = Lighting.Load(s, out string missing);
        // When photometry cannot be loaded, the prompt shows the returned missing text instead of
        // the lamp name, power and flux.
        string spec = lamp == null ? missing
            : LampsLang.SpecPrefix + lamp.Name + KlLang.Comma + App.Num(lamp.PowerW, KlLang.UnitKw)
              + LampsLang.SpecFlux + App.Num(lamp.LuminaireFluxLm, KlLang.UnitLumens) + LampsLang.SpecEnd;
        string armText = s.LampByBracket ? LampsLang.ArmBracket
            : LampsLang.ArmTilt + App.Num(s.LampTiltDeg, KlLang.UnitKw)
              + LampsLang.ArmLength + App.Num(s.LampArmM, KlLang.UnitKw) + LampsLang.ArmEnd;
        int? action = ChooseOption(LampsLang.ActionClass, spec + LampsLang.ActionBrackets + armText + LampsLang.ActionClose,
                                   LampsLang.ActionAll, actions, a => a.ToString());
        if (action == null) return;
        // RunLampSettings reloads settings from the database and returns without touching any
        // pole.
        if (action == 4) { RunLampSettings(); return; }            // сменить тип светильника

        List<PoleRecord> polesList;
        bool byRoute = action == 0 || action == 3;
        bool set = action <= 1;                       // ВКЛ/ВЫКЛ
        if (byRoute)
        {
            ObjectId routeId = PickRouteId(editor, db, s);
            if (routeId.IsNull) return;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // OwnPolesOnRoute yields tuples, and only their first item, the pole record, is
                // kept.
                polesList = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s)
                    .Select(o => o.Item1).ToList();
                tr.Commit();
            }
            if (polesList.Count == 0)
            {
                SendCommandToEditor(LampsLang.NoPolesPick, LampsLang.NoPolesCaption, LampsLang.NoPolesHint); return;
            }
        }
        else
        {
            // Только блоки опор.
            var filter = new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, DxfNames.Insert) });
            // The filter only limits the selection to block inserts. Poles are then read by
            // Drawing.ReadPoles, and an empty result ends with a report.
            PromptSelectionResult ss = editor.GetSelection(
                new PromptSelectionOptions { MessageForAdding = LampsLang.PickPole }, filter);
            if (ss.Status != PromptStatus.OK) return;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                polesList = Drawing.ReadPoles(db, tr, ss.Value.GetObjectIds());
                tr.Commit();
            }
            if (polesList.Count == 0)
            {
                Report(LampsLang.NoPoles); return;
            }
        }

        // When removing lamps arm stays at the origin, and ApplyLampsToPoles does not use it in
        // that case.
        Point3d arm = Point3d.Origin;                 // точка направления светильника
        if (set)
        {
            PromptPointResult r = editor.GetPoint(new PromptPointOptions(LampsLang.PickPoint));
            if (r.Status != PromptStatus.OK) return;
            // The picked point comes in user coordinates, and transforming it by the current UCS
            // matrix gives world coordinates that match the drawing.
            arm = r.Value.TransformBy(editor.CurrentUserCoordinateSystem);
        }

        int n;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            n = ApplyLampsToPoles(db, tr, polesList, set, arm, s);
            tr.Commit();
        }

        // Removal reports only the number of poles that actually lost a lamp.
        if (!set)
        {
            Report(LampsLang.BadgePoles + n + KlLang.OutParens); return;
        }

        // Height is taken from the first pole only, which exists because both branches return on
        // an empty list. It is labelled as hardware height when s.LampHeightM is set, or as an
        // estimate otherwise.
        double? mount = Lighting.HeightM(polesList[0], s);
        string mountText = mount != null
            ? LampsLang.HeightPrefix + App.Num(mount.Value, KlLang.UnitKw) + LampsLang.HeightOpen
              + (s.LampHeightM != null ? LampsLang.Hardware : LampsLang.Estimate) + LampsLang.HeightClose
            : LampsLang.HeightUnknown;
        string pvToText = LampsLang.LampsPrefix + n + LampsLang.LampsUnit + mountText + LampsLang.Pitch;
        // Photometry is loaded again only to choose the angle note, or the missing text when
        // loading fails.
        string angles = Lighting.Load(s, out string missingAngles) != null
            ? (s.LampCos == null ? LampsLang.Angles : KlLang.Normalized)
            : LampsLang.ActionBrackets + missingAngles;
        Report(pvToText + angles);
    }
}
