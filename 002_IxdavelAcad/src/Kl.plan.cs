using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using Txn = Autodesk.AutoCAD.DatabaseServices.Transaction;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    private static AmpacityEvaluation EvaluateLineChecks(Database d, Transaction f, ProjectSettings cj, ObjectId ck)
    {
        var cm = new AmpacityEvaluation();
        var cn = Plan(d, f, cj);
        var co = cn.Line(ck);
        if (co == null)
        {
            return cm;
        }

        // Nodes of the calculation are tagged "LINE_" plus the entity handle; this tag is how
        // results are matched back to the line.
        string cp = "LINE_" + HandleOf(ck);
        var cq = new Ixdavel.Core.Calc.NetworkCalculator(NetCalc.Reference);
        var cr = BuildInputsFor(d, f, cj, cn, ck);
        // Only inputs that contain this line are evaluated; if none do, InCalc stays false and the
        // result is empty.
        foreach (var cs in cr.Where(ct => ct.Nodes.Any(cw => cw.Tag == cp)))
        {
            cm.InCalc = true;
            var ct = cq.Calculate(cs);
            AddProtectionChecks(f, d, cs, ct, cn);
            var cu = cs.Nodes.First(cw => cw.Tag == cp);
            var cv = ct.Segments.FirstOrDefault(cw => cw.ToTag == cp);
            if (cv != null)
            {
                cm.CurrentA = System.Math.Max(cm.CurrentA, cv.CurrentA);
                double? da = cv.Ik1A;
                if (da != null)
                {
                    double cx = da!.Value;
                    cm.Ik1 = !cm.Ik1.HasValue ? cx : System.Math.Min(cm.Ik1.Value, cx);
                }

                double? db = cv.AllowableA;
                if (db != null)
                {
                    double cy = db!.Value;
                    cm.AllowA = !cm.AllowA.HasValue ? cy : System.Math.Min(cm.AllowA.Value, cy);
                }
            }

            if (ct.Segments.Count > 0)
            {
                // The overall drop is the largest drop from source over any segment of any input,
                // not just this line's segment.
                cm.DeltaU = System.Math.Max(cm.DeltaU ?? 0.0, ct.Segments.Max(cz => cz.DeltaUFromSourcePercent));
            }

            cm.Limit = cs.LossLimitPercent ?? NetCalc.Reference.VoltageLossLimitPercent;
            var cw = ct.Segments.FirstOrDefault(cx => cx.ToTag == cp);
            if (cw != null && (!cm.UpDu.HasValue || cw.DeltaUFromSourcePercent > cm.UpDu!.Value))
            {
                cm.UpDu = cw.DeltaUFromSourcePercent;
                cm.UpAt = cw.ToName;
                // The upstream node is the one this segment starts from; only a
                // "LINE_" tag maps back to a drawing line, and Substring(5) strips that prefix to
                // get the handle.
                var cx = cs.Nodes.FirstOrDefault(cy => cy.Id == cw.FromId)?.Tag ?? "";
                cm.UpLine = cx.StartsWith("LINE_", StringComparison.Ordinal)
                    ? cn.Line(HandleToId(d, cx.Substring(5)))?.Name ?? ""
                    : "";
            }

            bool cx2 = cs.Nodes.Any(cy => cy.Tag == cp);
            // Need is taken from the first input that has a check for this line and is never
            // overwritten after that.
            if (cm.Need.Length == 0)
            {
                var cy = ct.Checks.FirstOrDefault(cz => cz.ToTag == cp);
                if (cy != null)
                {
                    cm.Need = cy.Limit;
                }
            }

            // The line counts as fed if some node leads into it or its start has stored feed
            // checks; this decides whether untagged warnings are reported as its own.
            bool cy3 = cx2 || FeedChecks.Read(f, co.StartId) != null;
            foreach (var cz in ct.Checks.Where(cx => cx.ToTag == cp))
            {
                if (cz.Status == Ixdavel.Core.Calc.CheckStatus.Fail)
                {
                    cm.KzFail = true;
                    // A failed check whose name contains "5-жил" sets Kz5Fail; every other failure
                    // sets Kz3Fail.
                    if (cz.Name.IndexOf("5-жил", StringComparison.Ordinal) >= 0)
                    {
                        cm.Kz5Fail = true;
                    }
                    else
                    {
                        cm.Kz3Fail = true;
                    }
                }
                else if (cz.Status == Ixdavel.Core.Calc.CheckStatus.Warn)
                {
                    cm.KzOpen = true;
                }
                else if (cz.Status == Ixdavel.Core.Calc.CheckStatus.Ok)
                {
                    cm.KzPass = true;
                }
            }

            // Post-emergency inputs add " ПАВ" to the texts, so the same check from normal and
            // post-emergency inputs stays as two entries.
            string cz2 = cs.PostEmergency ? " ПАВ" : "";
            foreach (var da in ct.Checks.Where(cx => cx.Status == Ixdavel.Core.Calc.CheckStatus.Fail))
            {
                // Fails and Open collect failures and warnings from the whole input, not only this
                // line's, with duplicate texts skipped.
                string db = $"{da.Name}{cz2}: {da.Value}<{da.Limit}";
                if (!cm.Fails.Contains(db))
                {
                    cm.Fails.Add(db);
                }
            }

            foreach (var db in ct.Checks.Where(cx => cx.Status == Ixdavel.Core.Calc.CheckStatus.Warn))
            {
                string dc = db.Name + cz2 + ": " + db.Limit;
                if (!cm.Open.Contains(dc))
                {
                    cm.Open.Add(dc);
                }

                if (IsReportableOpenCheck(db, co.Name, ct.Segments.FirstOrDefault(dd => dd.ToTag == cp)?.ToName ?? "", cy3) && !cm.OwnOpen.Contains(dc))
                {
                    cm.OwnOpen.Add(dc);
                }
            }
        }

        return cm;
    }
    internal static bool IsReportableOpenCheck(Ixdavel.Core.Calc.CheckLine f, string h, string cj, bool ck)
    {
        // Only warnings qualify, and exempt ones never do. Inside that, a name without an excluded
        // prefix is reported unless a later rule drops it.
        if (f.Status == Ixdavel.Core.Calc.CheckStatus.Warn && !IsExemptCheck(f))
        {
            if (!HasExcludedPrefix(f.Name.StartsWith(h + ": ", StringComparison.Ordinal) ? f.Name.Substring(h.Length + 2) : f.Name))
            {
                // A voltage-loss warning for this line's own network name, or an inter-line
                // warning for this line, is always reported.
                if (cj.Length <= 0 || !f.Name.StartsWith("Потер.напр ", StringComparison.Ordinal) || !f.Name.Contains(" в сети " + cj + "."))
                {
                    if (!f.Name.StartsWith(h + " — между.", StringComparison.Ordinal))
                    {
                        // Other warnings are reported only for a fed line, and only when they name
                        // no object and are not low-voltage-loss ones.
                        return ck && !f.Name.Contains(": ") && !f.Name.StartsWith("Потер.нижк.", StringComparison.Ordinal);
                    }
                }

                return true;
            }
        }

        return false;
    }

    private static bool HasExcludedPrefix(string f)
    {
        return f.StartsWith("Ин.", StringComparison.Ordinal)
            || f.StartsWith("Iр(K)=", StringComparison.Ordinal)
            || f.StartsWith("Ip=", StringComparison.Ordinal);
    }
    internal static bool IsExemptCheck(Ixdavel.Core.Calc.CheckLine f)
    {
        return f.Name.IndexOf("Ток КЗ от известного источника", StringComparison.Ordinal) >= 0
            || f.Name.IndexOf("Советская подстанция — неизвестный источник", StringComparison.Ordinal) >= 0
            || !(f.Limit.IndexOf("~", StringComparison.Ordinal) < 0);
    }
    internal static string FormatCheckLabel(string f, string h)
    {
        if (f.IndexOf("Ток КЗ от известного источника", StringComparison.Ordinal) < 0
            && f.IndexOf(" токовая ступень больше", StringComparison.Ordinal) < 0
            && f.IndexOf("Советская подстанция — неизвестный источник", StringComparison.Ordinal) < 0
            && f.IndexOf(" по вн.провод", StringComparison.Ordinal) < 0)
        {
            return "Проверка — " + TrimDisplayName(f, h);
        }

        return "Превышение токовых РКЗ по 514.13330 (ТУ 1.7.03) — перетрассировать на L3";
    }
    private static string TrimDisplayName(string f, string h)
    {
        string cj = f.StartsWith(h + ": ", StringComparison.Ordinal) ? f.Substring(h.Length + 2) : f;
        // Long names are cut to 167 characters plus "...", so the result is never longer than 170.
        if (cj.Length <= 170)
        {
            return cj;
        }

        return cj.Substring(0, 167).TrimEnd() + "...";
    }

    /// <summary>Источник таблицы допустимых токов: часть строки до первого двоеточия.</summary>
    private static string GetAmpacitySource()
    {
        string? cj = Reference.Ampacity?.MixedSource.Split(':')[0];
        return (cj == null || cj.Length <= 0) ? "РД" : cj;
    }
    internal static bool MatchesBreakerMaker(BreakerInfo f, string h)
    {
        // An empty maker name matches any breaker.
        return h.Length == 0 || string.Equals(f.Maker, h, StringComparison.OrdinalIgnoreCase);
    }
    private static List<int> GetAllowedCableSizes(string f, int h, MassPickOptions cj)
    {
        var ck = Reference;
        var cl = ck.Cable(f);
        var cm = ck.Ampacity;
        if (cl == null || cm == null || !cl.HasElectrical)
        {
            // An unknown mark, missing ampacity table or cable without electrical data gives an
            // empty list.
            return new List<int>();
        }

        return cl.Sizes.Select(cn => cn.SectionMm2).Distinct().Where(cn => cj.FeederAllows(cn)).OrderBy(cn => cn)
            .ToList();
    }

    /// <summary>
    /// Подбор сечения и защиты для линии. Если подбор не прошёл или результат спорный,
    /// повторяет его в режиме петли и берёт этот вариант, когда он лучше; иначе записывает
    /// в линию подобранное (или прежнее) исполнение.
    /// </summary>
    private static MassPickRow PickBestFeederRow(Database d, Txn f, ProjectSettings h, ObjectId cj, MassPickOptions ck, bool cl, System.Func<string, bool> later = null)
    {
        var cm = ReadLine(f, cj);
        var cn = BuildRow(d, f, h, cj, ck, cl, later, null);
        // A manual feeder can still be reworked when the caller allows it or the options leave
        // this line's feeder free.
        bool co = cl || ck.FeederFree(HandleOf(cj));
        // Loop mode is skipped when it is off, when a deferred callback is given, when Unz is
        // already set, when the row was skipped, when the feeder is manual and locked, or when the
        // start has no feed checks.
        if (!ck.WithUnz || later != null || cm.Feeder.Unz
            || cn.Skipped || (cm.FeederManual && !co) || FeedChecks.Read(f, cm.StartId) == null)
        {
            return cn;
        }

        bool cp = cn.Passes && cn.Warn.StartsWith("Кзал в обоих ", StringComparison.Ordinal);
        // A retry is needed only after a failure, a doubtful pass, or a reason starting with
        // "Pkl=".
        if (!(!cn.Passes || cp || cn.Why.Any(cq => cq.StartsWith("Pkl=", StringComparison.Ordinal))))
        {
            return cn;
        }

        MassPickRow cq = BuildRow(d, f, h, cj, ck, cl, null, true);
        bool cr = cp || (cn.Passes && cn.Why.Any(cs => cs.Contains(" пкл<")));
        // The loop row wins when the first pick failed, or when its total section is smaller (for
        // example 2×95=190 < 240). A doubtful first pick also loses on an equal total.
        if (cq.Passes && cq.Feeder != null
            && (!cn.Passes || cq.Section * cq.Parallel < cn.Section * cn.Parallel
                || (cr && cq.Section * cq.Parallel <= cn.Section * cn.Parallel)))
        {
            cq.Why.Insert(0, "Петля ИТБ: " + (cn.Passes ? cn.Proposed : "противоречие " + cn.Reason)
                + " → " + cq.Proposed + " (РДУ за " + App.Num(NetCalc.Reference.DisconnectionTimeS) + " с)"
                + (cq.Feeder.UnzData ? "" : "; Unz = 0, полоса — чтобы схема прозвонилась"));
            return cq;
        }

        // The line is read again so that the fields changed inside BuildRow are kept and only the
        // chosen design is overwritten.
        var cs = ReadLine(f, cj);
        if (cn.Passes && cn.Feeder != null)
        {
            cs.Mark = cn.Mark;
            cs.Cores = cn.Cores;
            cs.Section = cn.Section;
            cs.Parallel = cn.Parallel;
            cs.Feeder = cn.Feeder;
        }
        else
        {
            cs.Mark = cm.Mark;
            cs.Cores = cm.Cores;
            cs.Section = cm.Section;
            cs.Parallel = cm.Parallel;
            cs.Feeder = cm.Feeder;
        }
        WriteLine(f, cs);
        return cn;
    }
}
