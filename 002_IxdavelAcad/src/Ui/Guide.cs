/*
 * Turns a read-only look at the drawing into the next training hint. Read gathers counts of
 * substations, routes, poles, distribution boards and cable lines into a GuideState, using the
 * caller's open transaction. Overhead and Cable then run their checks in a fixed order and return
 * the first unmet step, so an earlier problem always hides the ones after it.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Подсказки обучения: по состоянию чертежа говорят, что сделать дальше. Шаги
/// строго по порядку — следующий не назван, пока предыдущий не выполнен. Просмотр
/// только читает чертёж, данные не меняет.
/// </summary>
public static class Guide
{
    /// <summary>Воздушная линия.</summary>
    public static GuideStep Overhead(GuideState s)
    {
        // Settings come first: while any are missing, the hint lists them through Missing and no
        // drawing check is reported.
        if (!s.SettingsComplete)
            return new GuideStep("Не заполнены настройки: " + s.Missing
                + ". Откройте папку и проверьте вкладку «Чертёж».", StringTable.Uv());
        // The drawing counts as empty only when there is neither a substation nor a route. With
        // routes but no substation, this check is passed over.
        if (s.Tps == 0 && s.Routes == 0)
            return new GuideStep("Вставьте трансформаторную подстанцию.", StringTable.vA());
        if (s.Routes == 0)
            return new GuideStep("Трассы ВЛ-0,4 кВ ещё не нарисованы — начните с линии.", StringTable.Sw());
        // Example: with 5 routes and poles on 3 of them, the hint reads "На 2 трассах…".
        if (s.RoutesWithoutPoles > 0)
            return new GuideStep($"На {s.RoutesWithoutPoles} трассах нет опор — нарисуйте их все.", StringTable.ug());
        if (!s.HasLoads)
            return new GuideStep("Расставьте нагрузки: количество абонентов у опор и что стоит в ТП.", StringTable.Wi());
        // This is returned only after every earlier check has passed.
        return new GuideStep("Когда воздух готов, откройте «Контур» и собирайте линию от ТП.", StringTable.wG());
    }

    /// <summary>Кабельная линия — до собранного контура.</summary>
    public static GuideStep Cable(GuideState s)
    {
        // This flow checks only UnitsSet, not SettingsComplete, so other missing settings do not
        // block the cable hints.
        if (!s.UnitsSet)
            return new GuideStep("Сначала задайте единицы рисунка командой НарузкаЕди на вкладке «Чертёж» — до этого контур не сложится.", StringTable.Uv());
        if (s.KlLines == 0)
            return new GuideStep("Нарисуйте кабельную линию от ТП — lwp-полилинию на слое кабеля.", StringTable.BEA());
        // A line with neither a start nor an end is counted in both KlNoSource and KlNoEnd, but
        // the missing source is reported first.
        if (s.KlNoSource > 0)
            return new GuideStep($"У {s.KlNoSource} кабельных линий не задан источник — такие плановые кабеля в контур не войдут. Наведите: первая вершина совпадает с началом линии ТП.", StringTable.vA());
        if (s.KlNoEnd > 0)
            return new GuideStep($"{s.KlNoEnd} кабельных линий без конца — приведите конец в начало потребителя или ВРУ.", StringTable.BEj());
        if (s.KlVruNoLoad > 0)
            return new GuideStep($"У ВРУ без РП не указаны нагрузка и коэффициент спроса (у {s.KlVruNoLoad}).", StringTable.GetString30());
        return new GuideStep("Когда ВЛ готова, откройте «Контур» и соберите схему.", StringTable.wG());
    }

    /// <summary>
    /// The caller owns the transaction and must keep it open for the whole call, since every query
    /// reads through it.
    /// </summary>
    public static GuideState Read(Database db, Transaction tr, ProjectSettings s)
    {
        GuideState r = new GuideState
        {
            SettingsComplete = s.IsComplete,
            UnitsSet = s.MetersPerUnit != null,
            Missing = s.IsComplete ? StringTable.GetString30() : s.MissingText(),
        };

        // Tps is simply the number of records FeedChecks.All returns.
        r.Tps = FeedChecks.All(db, tr).Count;

        List<ObjectId> routes = Drawing.AllRoutes(db, tr);
        List<PoleRecord> poles = Drawing.ReadPoles(db, tr, null);
        // A route counts as covered as soon as any pole refers to it by RouteId. Duplicate
        // references collapse in the set.
        HashSet<ObjectId> withPoles = new HashSet<ObjectId>(poles.Select(b => b.RouteId));
        r.Routes = routes.Count;
        r.Poles = poles.Count;
        r.RoutesWithoutPoles = routes.Count(x => !withPoles.Contains(x));

        List<VruRecord> vrus = DistributionBoard.All(db, tr);
        // Loads exist if any pole has consumers or any board is attached to a pole.
        r.HasLoads = poles.Any(b => b.Consumers.Count > 0) || vrus.Any(x => !x.PoleId.IsNull);

        List<KlLineRecord> lines = CableLayout.AllLines(db, tr);
        r.KlLines = lines.Count;
        r.KlNoSource = lines.Count(b => b.StartId.IsNull);
        r.KlNoEnd = lines.Count(b => b.EndId.IsNull);
        // A board is flagged only if it has no pole, has no consumers, and at least one cable line
        // ends at it. For each board, every line is scanned.
        r.KlVruNoLoad = vrus.Count(v => v.PoleId.IsNull && v.Consumers.Count == 0
            && lines.Any(b => b.EndId == v.Id));

        return r;
    }
}
