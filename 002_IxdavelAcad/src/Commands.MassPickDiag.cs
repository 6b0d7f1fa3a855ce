/*
 * Two diagnostic commands run against the active drawing's database, and each writes a text report
 * to a temporary folder and then shows its path. RunMassPick takes the first feed check line,
 * collects its pick lines and runs a mass pick with an optional maker from the environment. It
 * reports every resulting row, then applies the passing rows inside a second transaction that is
 * aborted at the end. That second transaction also carries an optional forced-section probe and a
 * check of expected names against the first passing candidates. RunVruUpdate selects distribution
 * boards whose title contains a filter string, rewrites their load scope, commits, and then syncs
 * the drawing layers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;
using Ixdavel.Core.Calc;
using static Ixdavel.Acad.App;

namespace Ixdavel.Acad;

public partial class Commands
{
    internal static void RunMassPick()
    {
        var dbm = Doc.Database;
        var s = ProjectSettings.Load(dbm);
        var sb = new System.Text.StringBuilder();

        // The maker filter is applied later only when this value is non-empty; an unset variable
        // falls back to the table string.
        var maker = System.Environment.GetEnvironmentVariable(StringTable.GetString16851()) ?? StringTable.GetString30();
        // This is a comma-separated list of names, trimmed and with empty entries dropped, so " A,
        // B,," becomes [A, B].
        var testSpecials = (System.Environment.GetEnvironmentVariable(StringTable.GetString16852()) ?? StringTable.GetString30())
            .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToList();

        ObjectId lineId;
        List<ObjectId> pickIds;
        // This transaction only reads the reference line and its pick lines, so committing it
        // changes nothing.
        using (var tr = dbm.TransactionManager.StartTransaction())
        {
            // First() throws if no feed check exists, so the command needs at least one.
            lineId = FeedChecks.All(dbm, tr).First().Id;
            pickIds = CableLayout.PickLines(dbm, tr, s, lineId).Select(l => l.Id).ToList();
            tr.Commit();
        }
        // Elapsed is read after MassPick returns, so the reported time covers only the mass pick.
        var sw = Stopwatch.StartNew();
        var rows = CableLayout.MassPick(dbm, s, lineId, pickIds, new CableLayout.MassPickOptions { Maker = maker });
        sb.AppendLine(StringTable.GetString16853() + (maker.Length > 0 ? maker : StringTable.GetString14696()) + StringTable.GetString16854() + rows.Count + StringTable.GetString223() + sw.Elapsed.TotalSeconds.ToString(StringTable.GetString1718()) + StringTable.GetString7789());
        // A proposal appears only for passing rows, and a null DeltaU or Ik1 adds no digits. The
        // status is chosen in order: skipped, then failing with its reason, then changed, then
        // unchanged.
        foreach (var r in rows)
            sb.AppendLine(r.Name + StringTable.GetString1342() + r.Now + StringTable.GetString1935()
                          + (r.Passes ? r.Proposed : StringTable.GetString2398()) + StringTable.GetString11570() + r.CurrentA.ToString(StringTable.GetString1718()) + StringTable.GetString8635()
                          + r.DeltaU?.ToString(StringTable.GetString2051()) + StringTable.GetString8636()
                          + r.Ik1?.ToString(StringTable.GetString342()) + StringTable.GetString525()
                          + (r.Skipped ? StringTable.GetString7465() + r.Reason : !r.Passes ? StringTable.GetString5316() + r.Reason : r.Changes ? StringTable.GetString7464() : StringTable.GetString7463())
                          + (r.Warn.Length > 0 ? StringTable.GetString525() + r.Warn : StringTable.GetString30()));
        // All of a row's Why lines are dumped only when at least one of them contains the marker
        // string.
        foreach (var r in rows)
            foreach (var w in r.Why.Any(w => w.Contains(StringTable.GetString16868())) ? r.Why : new List<string>())
                sb.AppendLine(StringTable.GetString16855() + r.Name + StringTable.GetString1342() + w);

        // The finally block aborts this transaction, so the line writes below are rolled back and
        // the drawing keeps its values.
        using (var tr = dbm.TransactionManager.StartTransaction())
        {
            try
            {
                // Only passing rows that have a feeder are written back onto their lines.
                foreach (var row in rows.Where(r => r.Passes && r.Feeder != null))
                {
                    var ln = CableLayout.ReadLine(tr, row.LineId);
                    ln.Mark = row.Mark; ln.Cores = row.Cores; ln.Section = row.Section; ln.Feeder = row.Feeder;
                    CableLayout.WriteLine(tr, ln);
                }
                {
                    // The optional value has the form "name=section:other". For example, "X=35:Y"
                    // sets row X's section to 35 and then lists row Y's section candidates up to
                    // 70. Any other shape is ignored, and int.Parse throws on a non-numeric
                    // section.
                    var force = (System.Environment.GetEnvironmentVariable(StringTable.GetString16856()) ?? StringTable.GetString30()).Split(':');
                    if (force.Length == 2)
                    {
                        var f = force[0].Split('=');
                        if (f.Length == 2)
                        {
                            var lr = rows.FirstOrDefault(r => r.Name == f[0]);
                            if (lr != null)
                            {
                                var pinr = rows.FirstOrDefault(r => r.Name == force[1]);
                                if (pinr != null)
                                {
                                    var pl = CableLayout.ReadLine(tr, lr.LineId);
                                    pl.Section = int.Parse(f[1]);
                                    CableLayout.WriteLine(tr, pl);
                                    // Each failure text is cut to 200 characters to keep the
                                    // report readable.
                                    foreach (var c in CableLayout.SectionCandidates(dbm, tr, s, pinr.LineId, out _).Where(c => c.Section <= 70))
                                        sb.AppendLine(StringTable.GetString16857() + f[0] + StringTable.GetString53() + f[1] + StringTable.GetString16858() + pinr.Name + StringTable.GetString53() + c.Section + StringTable.GetString12099() + CableLayout.FeederText(CableLayout.ReadLine(tr, pinr.LineId).Feeder) + StringTable.GetString2243() + (c.Fails.Count == 0 ? StringTable.GetString9906() : string.Join(StringTable.GetString1377(), c.Fails.Select(f => f.Length > 200 ? f.Substring(0, 200) : f))));
                                }
                            }
                        }
                    }
                }
                // Each expected name is checked against fresh candidates. A missing or failing row
                // is reported and skipped.
                foreach (var exp in testSpecials)
                {
                    var r = rows.FirstOrDefault(x => x.Name == exp);
                    if (r == null || !r.Passes) { sb.AppendLine(StringTable.GetString16859() + exp + StringTable.GetString16860()); continue; }
                    // When no section candidate passes, the out value firstS is printed in place
                    // of a choice.
                    var chosen = CableLayout.SectionCandidates(dbm, tr, s, r.LineId, out var firstS).FirstOrDefault(c => c.Passes)?.Section;
                    // The feeder search uses the maker predicate only when a maker was given, and
                    // firstF is reported if nothing passes.
                    var auto = CableLayout.FeederCandidates(dbm, tr, s, r.LineId, out var firstF, out _, maker.Length > 0 ? (c => CableLayout.MatchesBreakerMaker(c, maker)) : null, null, null)
                        .FirstOrDefault(c => c.Passes);
                    // the feeder is checked independently of the section: an oversized section must not hide a wrong feeder pick
                    bool okS = chosen == r.Section, okF = auto != null && CableLayout.SameFeeder(auto.Feeder, r.Feeder);
                    sb.AppendLine(StringTable.GetString16859() + exp + StringTable.GetString16861() + r.Section + StringTable.GetString16862() + (chosen.HasValue ? chosen.Value.ToString() : StringTable.GetString9628() + firstS + StringTable.GetString371()) + StringTable.GetString1935() + (okS ? StringTable.GetString5170() : StringTable.GetString16863()) + StringTable.GetString16864() + CableLayout.FeederText(r.Feeder) + StringTable.GetString16865() + (auto != null ? CableLayout.FeederText(auto.Feeder) : StringTable.GetString9628() + firstF + StringTable.GetString371()) + StringTable.GetString1935() + (okF ? StringTable.GetString5170() : StringTable.GetString16863()));
                }
            }
            finally { tr.Abort(); }
        }
        // The report goes to the folder named by an environment variable, or to the system temp
        // path when that variable is unset or empty. It is written as UTF-8 with a byte-order
        // mark.
        var tmp = Environment.GetEnvironmentVariable(StringTable.GetString2088());
        var dir = tmp != null && tmp.Length > 0 ? tmp : Path.GetTempPath();
        File.WriteAllText(Path.Combine(dir, StringTable.GetString16866()), sb.ToString(), new System.Text.UTF8Encoding(true));
        Message(StringTable.GetString16867() + Path.Combine(dir, StringTable.GetString16866()));
    }

    /// <summary>
    /// The board load scopes are rewritten and committed, so unlike the mass-pick probe this change
    /// persists.
    /// </summary>
    internal static void RunVruUpdate()
    {
        var dbm = Doc.Database;
        var s = ProjectSettings.Load(dbm);
        var envWant = Environment.GetEnvironmentVariable(StringTable.GetString5843());
        // An empty or unset variable falls back to the default title filter.
        var want = envWant != null && envWant.Length > 0 ? envWant : StringTable.GetString16869();
        var sb = new System.Text.StringBuilder();
        using (var tr = dbm.TransactionManager.StartTransaction())
        {
            var plan = CableLayout.Plan(dbm, tr, s);
            foreach (var v in DistributionBoard.All(dbm, tr).Where(v => DistributionBoard.Title(v).Contains(want)))
            {
                // FedLoad returns a nullable tuple. When it has a value, its first, third and
                // second items are formatted into the line; otherwise a fallback text is used.
                var load = CableLayout.FedLoad(tr, plan, s, v) is var L && L.HasValue
                    ? StringTable.GetString7718() + L.Value.Item1.ToString(StringTable.GetString1718()) + StringTable.GetString16871() + L.Value.Item3 + StringTable.GetString1344() + L.Value.Item2.ToString(StringTable.GetString1718()) + StringTable.GetString2411()
                    : StringTable.GetString16870();
                // The scope is set before Write so that the stored board carries the new value.
                v.LoadScope = StringTable.GetString5200();
                DistributionBoard.Write(dbm, tr, v, s);
                sb.AppendLine(DistributionBoard.Title(v) + StringTable.GetString16872() + load);
            }
            tr.Commit();
        }
        // Layers are synced only after the commit, so they see the updated boards.
        SyncDrawingLayers(dbm, s);
        var tmp = Environment.GetEnvironmentVariable(StringTable.GetString2088());
        var dir = tmp != null && tmp.Length > 0 ? tmp : Path.GetTempPath();
        File.WriteAllText(Path.Combine(dir, StringTable.GetString16873()), sb.ToString(), new System.Text.UTF8Encoding(true));
        Message(StringTable.GetString16874() + Path.Combine(dir, StringTable.GetString16873()));
    }
}
