/*
 * Turns pole records and cable lines into specification rows: ranked installation rows,
 * five-column bill-of-materials rows, and joint and termination rows for one cable line.
 * BuildInstallationRows groups poles into InstallationRow objects, one block per item type.
 * BuildBillOfMaterials reads poles and lines through the caller's Database and Transaction, reuses
 * BuildInstallationRows for its first panel block, and shares SumPoleWireM and ReserveNote with it
 * for the wire row. AddCableRows appends to an existing InstallationInfo and then re-ranks only
 * the rows its own calls added. Reference data comes from the static PoleLayout.Reference and
 * CableLayout.Reference properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Spec;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Табличная часть ведомости монтажных работ: столбы, кронштейны, фундаменты, вводные панели.
        /// </summary>
        internal static List<Ixdavel.Core.Reference.InstallationRow> BuildInstallationRows(IReadOnlyList<EnPoleRecord> poles)
        {
            // The reference is read once and used by the foundation, panel and wire steps; the
            // pole and bracket steps take their data straight from the pole records.
            Ixdavel.Core.En.EnReference enRef = Ixdavel.Acad.PoleLayout.Reference;
            List<Ixdavel.Core.Reference.InstallationRow> rows = new List<Ixdavel.Core.Reference.InstallationRow>();
            // Groups are ordered by their summed Count, smallest first. OrderBy is stable, so
            // marks with equal totals keep the order in which they first appear.
            foreach (IGrouping<string, EnPoleRecord> poleGroup in poles.Where(pole => pole.LampInfo == null).GroupBy(pole => pole.Mark).OrderBy(group => group.Sum(pole => pole.LampInfo == null ? pole.Count : 0)))
            {
                // Unlike the later blocks, the quantity here is the sum of each record's Count,
                // not the number of records. Records with Count 2 and 3 give 5, and a group
                // totalling zero adds no row.
                int count = poleGroup.Sum(pole => pole.LampInfo == null ? pole.Count : 0);
                if (count != 0)
                {
                    Ixdavel.Core.Lighting.LampMark lamp = poleGroup.First().LampInfo;
                    rows.Add(lamp == null
                        ? CreateInstallationRow(SpecBuilder.RankEnLamp, StringTable.arX(), "", "", count, null, "Опора для оттяжки/службы")
                        : CreateInstallationRow(SpecBuilder.RankEnLamp, StringTable.arX() + (lamp.PowerW > 0.0 ? " " + App.Num(lamp.PowerW, StringTable.eX()) + StringTable.arY() : ""), lamp.Mark, lamp.Maker, count, null, ""));
                }
            }
            // One row per pair of series marking and height, so the same series at 8 m and 10 m
            // gives two rows. Poles without series data are left out, and Qty is the number of
            // records, not their summed Count.
            foreach (IGrouping<(string, double), EnPoleRecord> poleGroup in from pole in poles
                where pole.LampInfo == null && pole.SeriesInfo != null
                group pole by (pole.SeriesInfo.Marking, pole.SizeInfo.HeightM))
            {
                // Series and size come from the first record only; the other records in the group
                // are used just for the count.
                EnPoleRecord first = poleGroup.First();
                Ixdavel.Core.En.PoleSeries series = first.SeriesInfo;
                Ixdavel.Core.En.PoleSize size = first.SizeInfo;
                // The built-in bracket text takes precedence over the welded fork text, and any
                // other series adds no bracket text.
                string bracketText = series.Builtin ? "со встроенным кронштейном" : series.Kind == "vorsha" ? "с приварной вилкой" : "";
                rows.Add(CreateInstallationRow(
                    11,
                    $"Опора {series.Shape} {(series.Flange ? "фланцевая" : "свариваемая")}{bracketText}{StringTable.aSa()}{App.Num(size.HeightM, StringTable.eX())} м",
                    series.MarkOf(size) + ((series.Tu.Length > 0) ? StringTable.GetString63() + series.Tu : ""),
                    series.Manufacturer,
                    poleGroup.Count(),
                    size.MassKg,
                    $"шт.  СТО {series.Page}"));
            }
            // Bracket rows are grouped by the pole's Mark, not by bracket data, so one bracket
            // type on two pole marks gives two rows. Name, mass and manufacturer come from the
            // first pole.
            foreach (IGrouping<string, EnPoleRecord> poleGroup in poles.Where(pole => pole.BracketInfo != null).GroupBy(pole => pole.Mark))
            {
                EnPoleRecord first = poleGroup.First();
                Ixdavel.Core.En.Bracket bracket = first.BracketInfo;
                string name = (bracket == null) ? "Строительство без кронштейна" : $"Кронштейн {((bracket.Arms == 1) ? "одинарный" : bracket.Arms + "-х рожковый")} для консоли {App.Num(bracket.ReachM, StringTable.eW())} м";
                // The note stays empty unless the bracket has a positive page number.
                string note = (bracket == null || bracket.Page <= 0) ? "" : $"шт.  СТО {bracket.Page}";
                rows.Add(CreateInstallationRow(SpecBuilder.RankEnBracket, name, poleGroup.Key, first.SeriesInfo?.Manufacturer ?? "", poleGroup.Count(), bracket?.MassKg, note));
            }
            // Poles are grouped by foundation type, but the reference entry is found by the Id of
            // the first record's foundation. With no matching entry, kind is null, the fallback
            // name is used, mass is null and the note is empty.
            foreach (IGrouping<string, EnPoleRecord> poleGroup in from pole in poles
                where pole.FoundationInfo != null
                group pole by pole.FoundationInfo.Type)
            {
                EnPoleRecord first = poleGroup.First();
                Ixdavel.Core.En.FoundationItem foundation = enRef.Foundations.FirstOrDefault(entry => entry.Id == first.FoundationInfo.Id);
                string kind = foundation?.Kind;
                string name;
                // Only three kind codes get their own names; any other kind, null included, falls
                // through to the last branch.
                if (kind == "buronabivnoy")
                {
                    name = "фундамент буронабивной (грунты II-III кат.)";
                }
                else if (kind == "zhbzavorn")
                {
                    name = StringTable.aSf();
                }
                else if (kind == "zhbroliki")
                {
                    name = StringTable.aSG();
                }
                else
                {
                    name = StringTable.aSg();
                }
                // The page note comes first and the mass note is joined to it with ". ". Page 12
                // and mass note T give "шт.  СТО 12. T"; without a page, the mass note stands
                // alone. The mass note needs a positive mass.
                string note = ((foundation != null) && (foundation.Page > 0)) ? $"шт.  СТО {foundation.Page}" : "";
                if (foundation is { MassKg: > 0.0 } && !string.IsNullOrEmpty(foundation.MassNote))
                {
                    note = ((note.Length > 0) ? (note + ". " + foundation.MassNote) : foundation.MassNote);
                }
                rows.Add(CreateInstallationRow(SpecBuilder.RankEnFoundation, name, poleGroup.Key, first.SeriesInfo?.Manufacturer ?? "", poleGroup.Count(), foundation?.MassKg, note));
            }
            // Panel rows are grouped by pole Mark, and the reference panel is looked up by the
            // first record's panel mark.
            foreach (IGrouping<string, EnPoleRecord> poleGroup in poles.Where(pole => pole.PanelInfo != null).GroupBy(pole => pole.Mark))
            {
                EnPoleRecord first = poleGroup.First();
                Ixdavel.Core.En.InletPanel panel = enRef.Panels.FirstOrDefault(entry => entry.Mark == first.PanelInfo.Mark);
                string panelText;
                if (panel != null)
                {
                    // Any protection code other than the gate code is written as the window text.
                    string protection = ((panel.Protection == "kalitka") ? "калитка" : "окно");
                    double? ratedA = panel.RatedA;
                    // The rating is added only when RatedA has a value, and the device count only
                    // when it is above one. A single-device panel without a rating shows just the
                    // protection word.
                    string ratingText = ratedA.HasValue
                        ? StringTable.GetString53() + App.Num(ratedA.GetValueOrDefault(), StringTable.eX()) + " А"
                        : "";
                    string devicesText = (panel.Devices > 1) ? $"{StringTable.arp()}{panel.Devices}" : "";
                    panelText = protection + ratingText + devicesText;
                }
                else
                {
                    // Without a reference entry, the name is only the prefix with its trailing
                    // space, the mass is null and the note is empty.
                    panelText = "";
                }
                rows.Add(CreateInstallationRow(SpecBuilder.RankEnPanel, "Вводная панель " + panelText, poleGroup.Key, first.SeriesInfo?.Manufacturer ?? "", poleGroup.Count(), panel?.MassKg, ((panel != null) && (panel.Page > 0)) ? $"шт.  СТО {panel.Page}" : ""));
            }
            // The wire row is skipped when the sum is zero, which includes a reference with no
            // wire mark. The quantity is rounded to one decimal, so 12.34 m becomes 12.3.
            double wireM = SumPoleWireM(poles);
            if (wireM > 0.0)
            {
                rows.Add(new Ixdavel.Core.Reference.InstallationRow
                {
                    Rank = SpecBuilder.RankEnWire,
                    Name = enRef.PoleWireName,
                    Designation = enRef.PoleWireMark + ((enRef.PoleWireStandard.Length > 0) ? (StringTable.GetString63() + enRef.PoleWireStandard) : ""),
                    Unit = "м",
                    Qty = Math.Round(wireM, 1),
                    Note = ReserveNote()
                });
            }
            return rows;
        }
        /// <summary>
        /// Returns 0 whenever the reference has an empty wire mark, whatever the poles hold.
        /// Otherwise each record's wire length is multiplied by its Count: 3.5 m on records with
        /// Count 2 and 1 gives 10.5 m.
        /// </summary>
        internal static double SumPoleWireM(IReadOnlyList<EnPoleRecord> poles)
        {
            return (Ixdavel.Acad.PoleLayout.Reference.PoleWireMark.Length != 0) ? poles.Sum((EnPoleRecord pole) => pole.PoleWireM * pole.Count) : 0.0;
        }
        /// <summary>
        /// Both tables call this, so their wire rows carry the same reserve text. The reserve
        /// length comes from the reference, not from the poles.
        /// </summary>
        private static string ReserveNote()
        {
            return "нормат. запас " + App.Num(Ixdavel.Acad.PoleLayout.Reference.PoleWireReserveM, StringTable.aSK()) + " м вчтч";
        }
        /// <summary>
        /// Each row holds five strings: name, unit, quantity, a designation or standard, and a mass
        /// or note. Settings are used only to split each line into segments.
        /// </summary>
        internal static List<string[]> BuildBillOfMaterials(Database db, Transaction tr, ProjectSettings settings)
        {
            List<string[]> rows = new List<string[]>();
            List<EnPoleRecord> poles = Ixdavel.Acad.PoleLayout.AllPoles(db, tr);
            // With no poles, nothing else is read, including the cable lines, so no rise row is
            // produced either.
            if (poles.Count == 0)
            {
                return rows;
            }
            Ixdavel.Core.En.EnReference enRef = Ixdavel.Acad.PoleLayout.Reference;
            // Unlike the installation table, poles that carry lamp data are counted here too.
            // Groups are sorted by marking with NaturalComparer, and groups sharing a marking keep
            // their first-appearance order.
            foreach (IGrouping<(string, double), EnPoleRecord> poleGroup in poles
                .Where(pole => pole.SeriesInfo != null)
                .GroupBy(pole => (pole.SeriesInfo.Marking, pole.SizeInfo.HeightM))
                .OrderBy(group => group.Key.Marking, NaturalComparer.Instance))
            {
                EnPoleRecord first = poleGroup.First();
                Ixdavel.Core.En.PoleSeries series = first.SeriesInfo;
                rows.Add(new string[]
                {
                    $"Опора {first.Mark}{(series.Flange ? " фланц." : "")}",
                    "шт.",
                    FormatDefault(poleGroup.Count()),
                    series.Tu,
                    FormatPositiveOrEmpty(first.SizeInfo.MassKg)
                });
            }
            // Brackets are grouped by the bracket's own Key here, while the installation table
            // groups them by pole Mark, so the two tables can have different row counts.
            foreach (IGrouping<string, EnPoleRecord> poleGroup in poles
                .Where(pole => pole.BracketInfo != null)
                .GroupBy(pole => pole.BracketInfo.Key)
                .OrderBy(group => group.Key, NaturalComparer.Instance))
            {
                rows.Add(new string[]
                {
                    $"Кронштейн {poleGroup.Key}{StringTable.aSm()}",
                    "шт.",
                    FormatDefault(poleGroup.Count()),
                    "",
                    FormatPositiveOrEmpty(poleGroup.First().BracketInfo?.MassKg)
                });
            }
            // Reuses the installation rows of rank 15. A null Qty is written as 0.
            foreach (Ixdavel.Core.Reference.InstallationRow row in BuildInstallationRows(poles).Where(installationRow => installationRow.Rank == SpecBuilder.RankEnPanel))
            {
                // The whole installation table is built again only to take its panel rows. There,
                // Designation holds the pole Mark, and the fifth column receives the page note
                // rather than a mass.
                rows.Add(new string[]
                {
                    "Вводная панель " + ((row.Designation.Length > 0) ? (StringTable.GetString53() + row.Designation) : "") + " с авт. выключателями",
                    "шт.",
                    FormatDefault(row.Qty ?? 0.0),
                    "",
                    row.Note
                });
            }
            foreach (IGrouping<string, EnPoleRecord> poleGroup in poles
                .Where(pole => pole.FoundationInfo != null)
                .GroupBy(pole => pole.FoundationInfo.Type)
                .OrderBy(group => group.Key, NaturalComparer.Instance))
            {
                // As in the installation table, the reference entry is found through the first
                // record of each type group, and a missing entry falls through to the last naming
                // branch.
                Ixdavel.Core.En.FoundationItem foundation = enRef.Foundations.FirstOrDefault(entry => entry.Id == poleGroup.First().FoundationInfo.Id);
                string kind = foundation?.Kind;
                string name;
                if (kind == "buronabivnoy")
                {
                    name = StringTable.aSO() + poleGroup.Key + StringTable.aSo();
                }
                else if (kind == "zhbzavorn")
                {
                    name = StringTable.aSP() + poleGroup.Key + StringTable.aSp();
                }
                else if (kind == "zhbroliki")
                {
                    name = StringTable.aSQ() + poleGroup.Key;
                }
                else
                {
                    name = StringTable.aSq() + poleGroup.Key;
                }
                // The mass note needs a positive mass and non-empty text, and it is appended
                // directly after the formatted mass in the same column.
                string massNote = (foundation is { MassKg: > 0.0 } && !string.IsNullOrEmpty(foundation.MassNote))
                    ? StringTable.Text710() + foundation.MassNote + "."
                    : "";
                rows.Add(new string[]
                {
                    name,
                    "шт.",
                    FormatDefault(poleGroup.Count()),
                    "",
                    FormatPositiveOrEmpty(foundation?.MassKg) + massNote
                });
            }
            // These panel rows are keyed by the panel mark stored on the pole record. Their
            // designation and fifth column are blank.
            foreach (IGrouping<string, EnPoleRecord> poleGroup in poles
                .Where(pole => pole.PanelInfo != null)
                .GroupBy(pole => pole.PanelInfo.Mark)
                .OrderBy(group => group.Key, NaturalComparer.Instance))
            {
                rows.Add(new string[]
                {
                    StringTable.aSR() + poleGroup.Key + StringTable.aSr(),
                    "шт.",
                    FormatDefault(poleGroup.Count()),
                    "",
                    ""
                });
            }
            // The designation column gets the wire mark alone, without the standard the
            // installation row appends.
            double wireM = SumPoleWireM(poles);
            if (wireM > 0.0)
            {
                rows.Add(new string[]
                {
                    "Электрический (бронзовый) провод (считан по опорам)",
                    "м",
                    App.Num(Math.Round(wireM, 1), StringTable.eX()),
                    enRef.PoleWireMark,
                    ReserveNote()
                });
            }
            // riseM goes into the quantity. localEarthingM collects starts of lines that have neither a
            // From pole nor a FromPole mark, and it appears only in the note.
            double riseM = 0.0;
            double localEarthingM = 0.0;
            foreach (KlLineRecord line in Ixdavel.Acad.PoleLayout.AllLines(db, tr))
            {
                EnLineData lineData = Ixdavel.Acad.PoleLayout.Data(line);
                foreach (Ixdavel.Acad.PoleLayout.Segment segment in Ixdavel.Acad.PoleLayout.Segments(tr, line, poles, settings))
                {
                    // Trace: a line with no FromPole mark and RiseStartM 4 has two segments. The
                    // first has no From pole and a To rise of 1; the second has From rise 2 and To
                    // rise 3. That gives riseM = 1+2+3 = 6 and localEarthingM = 4. RiseStartM is
                    // added once for every segment that lacks a From pole.
                    if (segment.From != null)
                    {
                        riseM += segment.From.RiseM;
                    }
                    else if (lineData.FromPole.Length > 0)
                    {
                        riseM += lineData.RiseStartM;
                    }
                    else
                    {
                        localEarthingM += lineData.RiseStartM;
                    }
                    // A segment without a To pole adds nothing for its far end.
                    riseM += segment.To?.RiseM ?? 0.0;
                }
            }
            // The row needs a positive riseM, so local earthing alone never produces a row. With
            // no local earthing, the note keeps only its base text and trailing space.
            if (riseM > 0.0)
            {
                rows.Add(new string[]
                {
                    "Временный заземляющий проводник (приближник по эстакадам/зданиям)",
                    "м",
                    App.Num(riseM, StringTable.eX()),
                    "",
                    "нормативный запас по эстакадам и входам в оборудование " + ((localEarthingM > 0.0) ? ("; пролёт от местного заземлителя КТП " + App.Num(localEarthingM, StringTable.eX()) + " м (в подвале/эстакадах)") : "")
                });
            }
            return rows;
        }
        /// <summary>
        /// Appends joint rows (rank 26) and end-termination rows (rank 25) for one cable line to
        /// info.Rows.
        /// </summary>
        internal static void AddCableRows(Ixdavel.Core.Reference.InstallationInfo info, Transaction tr, KlLineRecord line, List<EnPoleRecord> poles, ProjectSettings settings)
        {
            // The code allows cable to be null. In that case no joint rows are added, but
            // termination rows are still requested with a null cable.
            Ixdavel.Core.Kl.KlReference klRef = Ixdavel.Acad.CableLayout.Reference;
            Ixdavel.Core.Kl.CableMark cable = klRef.Cable(line.Mark);
            List<Ixdavel.Acad.PoleLayout.Segment> segments = Ixdavel.Acad.PoleLayout.Segments(tr, line, poles, settings);
            // A line without segments adds nothing at all.
            if (segments.Count == 0)
            {
                return;
            }
            double slackPercent = Ixdavel.Core.Kl.CableLinePlanner.SlackPercent(klRef.Norms, line.SlackPercent);
            int joints = 0;
            double? constructionM = null;
            foreach (Ixdavel.Acad.PoleLayout.Segment segment in segments)
            {
                // A null cable or an unmatched section gives a null size, so no construction
                // length is passed to the planner.
                Ixdavel.Core.Kl.CableSize size = cable?.Size(segment.Section, line.Cores);
                // ??= keeps the first non-null construction length, so a later segment with
                // another section does not change the length quoted in the joint note.
                constructionM ??= size?.ConstructionLengthM;
                // Joint counts are summed over all segments, and the planner's text output is
                // discarded.
                joints += Ixdavel.Core.Kl.CableLinePlanner.Joints(segment.PlanM, slackPercent, size?.ConstructionLengthM, out string _).Count;
            }
            // Captured before either call, so the loops below re-rank only rows appended here,
            // never rows already in info.
            int rowIndex = info.Rows.Count;
            // Joint rows need at least one joint, a known cable and a construction length found on
            // some segment.
            if (joints > 0 && cable != null && constructionM.HasValue)
            {
                Ixdavel.Acad.CableLayout.AddCableRows(info, klRef, line, cable, "Кабель.2", "", joints, $"с.д. {App.Num(constructionM.Value, StringTable.GetString342())} м  те{cable.ConstructionLengthSource}.", settings.JointMaker, "");
                // Every row added by the joint call is given the joint rank.
                for (; rowIndex < info.Rows.Count; info.Rows[rowIndex].Rank = SpecBuilder.RankEnJoint, rowIndex++)
                {
                }
            }
            // Two terminations per segment, so 3 segments give a quantity of 6. This call runs
            // even when the joint rows were skipped.
            Ixdavel.Acad.CableLayout.AddCableRows(info, klRef, line, cable, "Болты и зажимы", Ixdavel.Acad.PoleLayout.Reference.EndJointPlace, 2 * segments.Count, "", settings.JointMaker, Ixdavel.Acad.PoleLayout.Reference.EndJointNote);
            // rowIndex continues from the end of the joint rows, so only the termination rows get the
            // end-joint rank.
            while (rowIndex < info.Rows.Count)
            {
                info.Rows[rowIndex].Rank = SpecBuilder.RankEnEndJoint;
                rowIndex++;
            }
        }
    }
}
