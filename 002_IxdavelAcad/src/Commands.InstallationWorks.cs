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
        internal static List<Ixdavel.Core.Reference.InstallationRow> BuildInstallationRows(IReadOnlyList<EnPoleRecord> my)
        {
            Ixdavel.Core.En.EnReference mz = Ixdavel.Acad.PoleLayout.Reference;
            List<Ixdavel.Core.Reference.InstallationRow> na = new List<Ixdavel.Core.Reference.InstallationRow>();
            // Only poles without LampInfo are counted here. Groups are keyed by Mark and ordered
            // by ascending total Count.
            foreach (IGrouping<string, EnPoleRecord> nb in my.Where(pd => pd.LampInfo == null).GroupBy(pd => pd.Mark).OrderBy(pd => pd.Sum(pe => pe.LampInfo == null ? pe.Count : 0)))
            {
                int nc = nb.Sum(pd => pd.LampInfo == null ? pd.Count : 0);
                // A group whose Count values sum to zero adds no row.
                if (nc != 0)
                {
                    Ixdavel.Core.Lighting.LampMark nd = nb.First().LampInfo;
                    na.Add(nd == null
                        ? CreateInstallationRow(13, StringTable.arX(), "", "", nc, null, "Опора для оттяжки/службы")
                        : CreateInstallationRow(13, StringTable.arX() + (nd.PowerW > 0.0 ? " " + App.Num(nd.PowerW, StringTable.eX()) + StringTable.arY() : ""), nd.Mark, nd.Maker, nc, null, ""));
                }
            }
            // One row per lamp-less pole with a series, for each pair of series marking and
            // height. The first record of the group supplies the series and size for the whole
            // row.
            foreach (IGrouping<(string, double), EnPoleRecord> nf in from pd in my
                where pd.LampInfo == null && pd.SeriesInfo != null
                group pd by (pd.SeriesInfo.Marking, pd.SizeInfo.HeightM))
            {
                EnPoleRecord ng = nf.First();
                Ixdavel.Core.En.PoleSeries nh = ng.SeriesInfo;
                Ixdavel.Core.En.PoleSize ni = ng.SizeInfo;
                string nj = nh.Builtin ? "со встроенным кронштейном" : nh.Kind == "vorsha" ? "с приварной вилкой" : "";
                na.Add(CreateInstallationRow(
                    11,
                    $"Опора {nh.Shape} {(nh.Flange ? "фланцевая" : "свариваемая")}{nj}{StringTable.aSa()}{App.Num(ni.HeightM, StringTable.eX())} м",
                    nh.MarkOf(ni) + ((nh.Tu.Length > 0) ? StringTable.GetString63() + nh.Tu : ""),
                    nh.Manufacturer,
                    nf.Count(),
                    ni.MassKg,
                    $"шт.  СТО {nh.Page}"));
            }
            foreach (IGrouping<string, EnPoleRecord> ng in my.Where(pd => pd.BracketInfo != null).GroupBy(pd => pd.Mark))
            {
                EnPoleRecord nh = ng.First();
                Ixdavel.Core.En.Bracket ni = nh.BracketInfo;
                string name = (ni == null) ? "Строительство без кронштейна" : $"Кронштейн {((ni.Arms == 1) ? "одинарный" : ni.Arms + "-х рожковый")} для консоли {App.Num(ni.ReachM, StringTable.eW())} м";
                string note = (ni == null || ni.Page <= 0) ? "" : $"шт.  СТО {ni.Page}";
                na.Add(CreateInstallationRow(12, name, ng.Key, nh.SeriesInfo?.Manufacturer ?? "", ng.Count(), ni?.MassKg, note));
            }
            // Groups are keyed by foundation Type, but the reference entry comes from the Id of
            // the group's first record. Any kind other than the three listed, or a missing entry,
            // falls to the last text.
            foreach (IGrouping<string, EnPoleRecord> ng in from pd in my
                where pd.FoundationInfo != null
                group pd by pd.FoundationInfo.Type)
            {
                EnPoleRecord nh = ng.First();
                Ixdavel.Core.En.FoundationItem ni = mz.Foundations.FirstOrDefault(pi => pi.Id == nh.FoundationInfo.Id);
                string nk = ni?.Kind;
                string item;
                if (nk == "buronabivnoy")
                {
                    item = "фундамент буронабивной (грунты II-III кат.)";
                }
                else if (nk == "zhbzavorn")
                {
                    item = StringTable.aSf();
                }
                else if (nk == "zhbroliki")
                {
                    item = StringTable.aSG();
                }
                else
                {
                    item = StringTable.aSg();
                }
                string item2 = ((ni != null) && (ni.Page > 0)) ? $"шт.  СТО {ni.Page}" : "";
                // The mass note is appended only when the mass is positive and the note is
                // non-empty. It is joined to the page note with ". ".
                if (ni is { MassKg: > 0.0 } && !string.IsNullOrEmpty(ni.MassNote))
                {
                    item2 = ((item2.Length > 0) ? (item2 + ". " + ni.MassNote) : ni.MassNote);
                }
                na.Add(CreateInstallationRow(14, item, ng.Key, nh.SeriesInfo?.Manufacturer ?? "", ng.Count(), ni?.MassKg, item2));
            }
            foreach (IGrouping<string, EnPoleRecord> ng in my.Where(pd => pd.PanelInfo != null).GroupBy(pd => pd.Mark))
            {
                EnPoleRecord nh = ng.First();
                // The panel is looked up in the reference by Mark. If it is missing, the name is
                // just the prefix and the mass is null.
                Ixdavel.Core.En.InletPanel ni = mz.Panels.FirstOrDefault(pi => pi.Mark == nh.PanelInfo.Mark);
                string nj;
                if (ni != null)
                {
                    string nk = ((ni.Protection == "kalitka") ? "калитка" : "окно");
                    double? ra = ni.RatedA;
                    string nw = ra.HasValue
                        ? StringTable.GetString53() + App.Num(ra.GetValueOrDefault(), StringTable.eX()) + " А"
                        : "";
                    // The device count is shown only when there is more than one device.
                    string ny = (ni.Devices > 1) ? $"{StringTable.arp()}{ni.Devices}" : "";
                    nj = nk + nw + ny;
                }
                else
                {
                    nj = "";
                }
                string item3 = nj;
                na.Add(CreateInstallationRow(15, "Вводная панель " + item3, ng.Key, nh.SeriesInfo?.Manufacturer ?? "", ng.Count(), ni?.MassKg, ((ni != null) && (ni.Page > 0)) ? $"шт.  СТО {ni.Page}" : ""));
            }
            // The total is zero when the reference has no pole wire mark, so no wire row is added.
            // The quantity is rounded to one decimal.
            double num = SumPoleWireM(my);
            if (num > 0.0)
            {
                na.Add(new Ixdavel.Core.Reference.InstallationRow
                {
                    Rank = 16,
                    Name = mz.PoleWireName,
                    Designation = mz.PoleWireMark + ((mz.PoleWireStandard.Length > 0) ? (StringTable.GetString63() + mz.PoleWireStandard) : ""),
                    Unit = "м",
                    Qty = Math.Round(num, 1),
                    Note = ReserveNote()
                });
            }
            return na;
        }
        internal static double SumPoleWireM(IReadOnlyList<EnPoleRecord> my)
        {
            // Sum of wire per record times Count. For example, 2.5 m times 4 poles plus 1.2 m
            // times 1 pole gives 11.2 m.
            return (Ixdavel.Acad.PoleLayout.Reference.PoleWireMark.Length != 0) ? my.Sum((EnPoleRecord pd) => pd.PoleWireM * (double)pd.Count) : 0.0;
        }
        private static string ReserveNote()
        {
            return "нормат. запас " + App.Num(Ixdavel.Acad.PoleLayout.Reference.PoleWireReserveM, StringTable.aSK()) + " м вчтч";
        }
        /// <summary>
        /// Each row has five columns: name, unit, quantity, designation or standard, and mass or
        /// note.
        /// </summary>
        internal static List<string[]> BuildBillOfMaterials(Database my, Transaction mz, ProjectSettings na)
        {
            List<string[]> nb = new List<string[]>();
            List<EnPoleRecord> nc = Ixdavel.Acad.PoleLayout.AllPoles(my, mz);
            // With no poles, the list stays empty, and the earthing rows from cable lines are
            // skipped as well.
            if (nc.Count == 0)
            {
                return nb;
            }
            Ixdavel.Core.En.EnReference nd = Ixdavel.Acad.PoleLayout.Reference;
            // Groups are ordered naturally by marking. Heights under the same marking keep their
            // grouping order because OrderBy is stable.
            foreach (IGrouping<(string, double), EnPoleRecord> ni in nc
                .Where(pd => pd.SeriesInfo != null)
                .GroupBy(pd => (pd.SeriesInfo.Marking, pd.SizeInfo.HeightM))
                .OrderBy(pd => pd.Key.Marking, NaturalComparer.Instance))
            {
                EnPoleRecord nj = ni.First();
                Ixdavel.Core.En.PoleSeries nk = nj.SeriesInfo;
                nb.Add(new string[]
                {
                    $"Опора {nj.Mark}{(nk.Flange ? " фланц." : "")}",
                    "шт.",
                    FormatDefault(ni.Count()),
                    nk.Tu,
                    FormatPositiveOrEmpty(nj.SizeInfo.MassKg)
                });
            }
            foreach (IGrouping<string, EnPoleRecord> ng in nc
                .Where(pd => pd.BracketInfo != null)
                .GroupBy(pd => pd.BracketInfo.Key)
                .OrderBy(pd => pd.Key, NaturalComparer.Instance))
            {
                nb.Add(new string[]
                {
                    $"Кронштейн {ng.Key}{StringTable.aSm()}",
                    "шт.",
                    FormatDefault(ng.Count()),
                    "",
                    FormatPositiveOrEmpty(ng.First().BracketInfo?.MassKg)
                });
            }
            // Reuses the installation rows of rank 15. A null Qty is written as 0.
            foreach (Ixdavel.Core.Reference.InstallationRow ng in BuildInstallationRows(nc).Where(pd => pd.Rank == 15))
            {
                nb.Add(new string[]
                {
                    "Вводная панель " + ((ng.Designation.Length > 0) ? (StringTable.GetString53() + ng.Designation) : "") + " с авт. выключателями",
                    "шт.",
                    FormatDefault(ng.Qty ?? 0.0),
                    "",
                    ng.Note
                });
            }
            foreach (IGrouping<string, EnPoleRecord> ng in nc
                .Where(pd => pd.FoundationInfo != null)
                .GroupBy(pd => pd.FoundationInfo.Type)
                .OrderBy(pd => pd.Key, NaturalComparer.Instance))
            {
                // As in the installation list, the reference entry is found by the Id of the
                // group's first record.
                Ixdavel.Core.En.FoundationItem nh = nd.Foundations.FirstOrDefault(pi => pi.Id == ng.First().FoundationInfo.Id);
                string nj = nh?.Kind;
                string item;
                if (nj == "buronabivnoy")
                {
                    item = StringTable.aSO() + ng.Key + StringTable.aSo();
                }
                else if (nj == "zhbzavorn")
                {
                    item = StringTable.aSP() + ng.Key + StringTable.aSp();
                }
                else if (nj == "zhbroliki")
                {
                    item = StringTable.aSQ() + ng.Key;
                }
                else
                {
                    item = StringTable.aSq() + ng.Key;
                }
                string massNote = (nh is { MassKg: > 0.0 } && !string.IsNullOrEmpty(nh.MassNote))
                    ? StringTable.Text710() + nh.MassNote + "."
                    : "";
                nb.Add(new string[]
                {
                    item,
                    "шт.",
                    FormatDefault(ng.Count()),
                    "",
                    FormatPositiveOrEmpty(nh?.MassKg) + massNote
                });
            }
            foreach (IGrouping<string, EnPoleRecord> ng in nc
                .Where(pd => pd.PanelInfo != null)
                .GroupBy(pd => pd.PanelInfo.Mark)
                .OrderBy(pd => pd.Key, NaturalComparer.Instance))
            {
                nb.Add(new string[]
                {
                    StringTable.aSR() + ng.Key + StringTable.aSr(),
                    "шт.",
                    FormatDefault(ng.Count()),
                    "",
                    ""
                });
            }
            double num = SumPoleWireM(nc);
            if (num > 0.0)
            {
                nb.Add(new string[]
                {
                    "Электрический (бронзовый) провод (считан по опорам)",
                    "м",
                    App.Num(Math.Round(num, 1), StringTable.eX()),
                    nd.PoleWireMark,
                    ReserveNote()
                });
            }
            // num2 goes into the quantity. num3 collects starts of lines that have neither a From
            // pole nor a FromPole mark, and it appears only in the note.
            double num2 = 0.0;
            double num3 = 0.0;
            foreach (KlLineRecord nh in Ixdavel.Acad.PoleLayout.AllLines(my, mz))
            {
                EnLineData pd = Ixdavel.Acad.PoleLayout.Data(nh);
                foreach (Ixdavel.Acad.PoleLayout.Segment na2 in Ixdavel.Acad.PoleLayout.Segments(mz, nh, nc, na))
                {
                    // Each segment start adds one rise: the From pole's own, else the line's start
                    // rise when a start pole is named, else it is counted as a local-earthing
                    // span.
                    if (na2.From != null)
                    {
                        num2 += na2.From.RiseM;
                    }
                    else if (pd.FromPole.Length > 0)
                    {
                        num2 += pd.RiseStartM;
                    }
                    else
                    {
                        num3 += pd.RiseStartM;
                    }
                    // The end rise is added for every segment, and 0 is used when there is no To
                    // pole. For example, From 1.5 m and To 2.0 m add 3.5 m.
                    num2 += na2.To?.RiseM ?? 0.0;
                }
            }
            if (num2 > 0.0)
            {
                nb.Add(new string[]
                {
                    "Временный заземляющий проводник (приближник по эстакадам/зданиям)",
                    "м",
                    App.Num(num2, StringTable.eX()),
                    "",
                    "нормативный запас по эстакадам и входам в оборудование " + ((num3 > 0.0) ? ("; пролёт от местного заземлителя КТП " + App.Num(num3, StringTable.eX()) + " м (в подвале/эстакадах)") : "")
                });
            }
            return nb;
        }
        /// <summary>
        /// Appends joint rows (rank 26) and end-termination rows (rank 25) for one cable line to
        /// my.Rows.
        /// </summary>
        internal static void AddCableRows(Ixdavel.Core.Reference.InstallationInfo my, Transaction mz, KlLineRecord na, List<EnPoleRecord> nb, ProjectSettings nc)
        {
            Ixdavel.Core.Kl.KlReference nd = Ixdavel.Acad.CableLayout.Reference;
            Ixdavel.Core.Kl.CableMark ne = nd.Cable(na.Mark);
            List<Ixdavel.Acad.PoleLayout.Segment> nf = Ixdavel.Acad.PoleLayout.Segments(mz, na, nb, nc);
            // A line with no segments adds no rows at all, not even end terminations.
            if (nf.Count == 0)
            {
                return;
            }
            // Slack percent is resolved from the norms and the line's own setting, then used for
            // every segment.
            double ng = Ixdavel.Core.Kl.CableLinePlanner.SlackPercent(nd.Norms, na.SlackPercent);
            int nh = 0;
            double? ni = null;
            foreach (Ixdavel.Acad.PoleLayout.Segment item in nf)
            {
                Ixdavel.Core.Kl.CableSize ne2 = ne?.Size(item.Section, na.Cores);
                // The construction length shown in the note comes from the first segment whose
                // size is found. Later segments do not replace it.
                ni ??= ne2?.ConstructionLengthM;
                nh += Ixdavel.Core.Kl.CableLinePlanner.Joints(item.PlanM, ng, ne2?.ConstructionLengthM, out string _).Count;
            }
            // The row count before appending marks where the new rows start, so only they get
            // re-ranked.
            int nj = my.Rows.Count;
            // Joint rows need a positive count, a known cable mark and a construction length.
            if (nh > 0 && ne != null && ni.HasValue)
            {
                Ixdavel.Acad.CableLayout.AddCableRows(my, nd, na, ne, "Кабель.2", "", nh, $"с.д. {App.Num(ni.Value, StringTable.GetString342())} м  те{ne.ConstructionLengthSource}.", nc.JointMaker, "");
                // Every row added by the joint call is given rank 26.
                for (; nj < my.Rows.Count; my.Rows[nj].Rank = 26, nj++)
                {
                }
            }
            // Two end terminations per segment, so 3 segments give 6. These rows are added even
            // when the cable mark is unknown.
            Ixdavel.Acad.CableLayout.AddCableRows(my, nd, na, ne, "Болты и зажимы", Ixdavel.Acad.PoleLayout.Reference.EndJointPlace, 2 * nf.Count, "", nc.JointMaker, Ixdavel.Acad.PoleLayout.Reference.EndJointNote);
            // nj continues from the end of the joint rows, so only the termination rows get rank
            // 25.
            while (nj < my.Rows.Count)
            {
                my.Rows[nj].Rank = 25;
                nj++;
            }
        }
    }
}
