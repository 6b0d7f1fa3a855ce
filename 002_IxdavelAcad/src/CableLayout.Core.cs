using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad
{
    public static partial class CableLayout
    {
        private static void AddLineNode(Transaction d, KlPlan f, ProjectSettings h, CalcInput cj, KlLineRecord ck, string cl, bool cm, bool cn, HashSet<ObjectId> co, List<Consumer> extra = null, HashSet<ObjectId> off = null)
        {
            // The co set makes each line enter the tree once, which stops recursion through loops
            // or shared boards.
            if (!co.Add(ck.Id)) { return; }
            VruRecord vru = DistributionBoard.Read(d, ck.EndId);
            if (vru == null) { return; }
            if (ck.HighVoltage(Reference)) { return; }
            KlReference reference = Reference;
            string id = HandleOf(vru.Id);
            // A second line to the same board gets the id "board~line" so node ids stay unique.
            if (cj.Nodes.Any(f2 => f2.Id == id)) { id += "~" + HandleOf(ck.Id); }
            double routeM = RouteLengthM(f, ck.Id);
            double cableM = CableLengthM(f, ck, h);
            cj.Notes.Add(string.Format("{0}: {1} м (по трассе {2} м); резерв {3} %.",
                ck.Name, App.Num(cableM, "0"), App.Num(routeM, "0"),
                App.Num(ReservePercent(h, reference.Norms, ck), "0.0"))
                + (ck.EndsExtraM > 0 ? " Концы: +" + App.Num(ck.EndsExtraM, "0") + " м" : " Концы не заданы") + ".");
            CalcNode n = new CalcNode
            {
                Id = id, Name = VruTitle(vru), ParentId = cl, LengthM = cableM,
                Section = ck.Section, Phases = Ampacity1kV.ThreePhase(ck.Cores) ? 3 : 1,
                WireText = ck.CableText(reference), Locked = true, IsService = cm,
                Joint = JointKind.Welded, Tag = "КЛ:" + HandleOf(ck.Id),
            };
            string reason;
            n.Wire = WireFor(f, ck, h, out reason);
            // With no cable data the section is reset to 0, and the reason is stored as a key for
            // this line.
            if (n.Wire == null) { n.Section = 0; n.NoWireWhy = NormalizeKey(reason, ck.Name); }
            if (reason.Length > 0) { cj.Notes.Add(reason); }
            // Own protection is set only below a board, not under the substation or a line node,
            // and only when the feeder has a trip or nominal current.
            n.OwnProtection = cl != "ТП" && !cl.StartsWith("КЛ:", StringComparison.Ordinal)
                && (ck.Feeder.TripA ?? ck.Feeder.NominalA).HasValue;
            // Without an off set, the board's load and children go only to the first line by name
            // at the board, unless cn forces it. This keeps the same board from being counted
            // twice.
            bool variants = cn || FirstLineAtVru(f, vru.Id)?.Id == ck.Id;
            List<KlLineRecord> winningChildren = null;
            if (off != null)
            {
                (List<Consumer> wLoads, List<KlLineRecord> wChildren) = ResolveConsumers(d, f, h, vru, ck, off);
                // With an off set, the live input choice decides: only the winning line gets loads
                // and children.
                variants = wLoads != null;
                winningChildren = wChildren;
                if (wLoads != null) { n.Consumers.AddRange(wLoads); }
            }
            else if (variants) { n.Consumers.AddRange(vru.Consumers); }
            // If the board's load does not already cover what it feeds, the supply loads are
            // added. The note is added only once.
            if (variants && !vru.LoadCoversFed)
            {
                List<Consumer> supply = EnCalc.SupplyLoads(d, f, h, vru.Id, out string supplyNote);
                if (supply != null && supply.Count > 0)
                {
                    n.Consumers.AddRange(supply);
                    if (!cj.Notes.Contains(supplyNote)) { cj.Notes.Add(supplyNote); }
                }
            }
            if (variants && vru.GroupKo.HasValue)
            {
                n.GroupKo = vru.GroupKo.Value;
                // A blank source falls back to "ИТП".
                n.GroupKoSource = vru.GroupKoSource.Trim().Length > 0 ? vru.GroupKoSource.Trim() : "ИТП";
            }
            else if (!variants && off == null)
            {
                cj.Notes.Add(ck.Name + ": от питающего шкафа " + VruTitle(vru) + " защищается "
                    + FirstLineAtVru(f, vru.Id)?.Name + " — поэтому его оборудование в расчёт не включено.");
            }
            else if (!variants && off != null)
            {
                cj.Notes.Add(ck.Name + ": " + (off.Count == 0 ? "резерв" : "резервы") + " на следующий шкаф «" + VruTitle(vru)
                    + "» идут от шины «" + DescribeFedLines(f, vru) + "» — эта шина без резерва. Переключение на резерв"
                    + " шиной, что осталась без питания, не описано, поэтому их оборудование в расчёт не включено.");
            }
            // Extra consumers are cloned so the nodes do not share instances with the caller's
            // list.
            if (extra != null) { n.Consumers.AddRange(extra.Select(x => x.Clone())); }
            // When the board's load covers what it feeds, child branches are computed without its
            // equipment. The note is written once per board.
            if (variants && vru.LoadCoversFed && f.Lines.Any(l2 => l2.StartId == vru.Id && l2.Id != ck.Id))
            {
                n.LoadCoversChildren = true;
                string names = string.Join(", ", f.Lines.Where(l2 => l2.StartId == vru.Id && l2.Id != ck.Id)
                    .Select(l2 => DistributionBoard.Read(d, l2.EndId) is VruRecord ev ? VruTitle(ev) : l2.Name).Distinct());
                string note = "Шкаф " + VruTitle(vru) + ": резерв — через" + " автомат ввода, поэтому ветви " + names + " считают без его оборудования.";
                if (!cj.Notes.Contains(note)) { cj.Notes.Add(note); }
            }
            // The node is added before its children so that parents come first in Nodes.
            cj.Nodes.Add(n);
            if (winningChildren != null)
            {
                foreach (KlLineRecord child in winningChildren)
                {
                    // Winning children keep the off set so the input choice repeats at each board
                    // below.
                    AddLineNode(d, f, h, cj, child, n.Id, cm, false, co, null, off);
                }
            }
            else if (variants)
            {
                foreach (KlLineRecord child in f.Lines.Where(l2 => l2.StartId == ck.EndId))
                {
                    // Children get cn = false, so lower boards add load only through their first
                    // line.
                    AddLineNode(d, f, h, cj, child, n.Id, cm, false, co, null, null);
                }
            }
        }

        // ---------------- Номер ввода и раздел шкафа на линии ----------------
        internal static List<KlLineRecord> GetLinesAtVru(KlPlan d, ObjectId f) => d.Lines.Where(f2 => f2.EndId == f).OrderBy(f2 => f2.Name, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();

        /// <summary>Питающие шкафа, перечислением — в заметке.</summary>
        internal static string ResolveFeederName(Transaction d, KlPlan f, KlLineRecord h)
        {
            if (!h.ReserveId.IsNull)
            {
                var rLine = f.Line(h.ReserveId);
                if (rLine != null) { return rLine.Name; }
            }
            VruRecord vru = DistributionBoard.Read(d, h.EndId);
            if (vru == null) { return "—"; }
            List<KlLineRecord> v = GetLinesAtVru(f, vru.Id);
            // With fewer than two lines at the board there is no other feeder, and "—" is
            // returned.
            return v.Count < 2 ? "—" : string.Join(", ", v.Where(f2 => f2.Id != h.Id).Select(f2 => f2.Name));
        }

        /// <summary>Ввод: через номер резерва резервной линии, дальше — по алфавиту.</summary>
        internal static int GetLineSlot(KlPlan d, KlLineRecord f)
        {
            // An explicit input number 1 or 2 wins. Otherwise a reserve line ranks against its
            // main line by natural name order, and other lines use their 1-based position at the
            // board.
            if (f.VruInput == 1 || f.VruInput == 2) { return f.VruInput; }
            List<KlLineRecord> v = GetLinesAtVru(d, f.EndId);
            if (!f.ReserveId.IsNull)
            {
                KlLineRecord main = v.FirstOrDefault(f2 => f2.Id == f.ReserveId);
                if (main != null) { return Ixdavel.Core.Spec.NaturalComparer.Instance.Compare(f.Name, main.Name) > 0 ? 2 : 1; }
            }
            int index = v.FindIndex(f2 => f2.Id == f.Id);
            // A line not found at its own board gets slot 1.
            return index < 0 ? 1 : index + 1;
        }

        /// <summary>
        /// "—" means one feeding line; otherwise the board is split by sections or by inputs.
        /// </summary>
        internal static string DescribePhasing(KlPlan d, VruRecord f) => GetLinesAtVru(d, f.Id).Count < 2 ? "—" : f.BySections ? "раздел" : "ввод";

        /// <summary>Разделы ШР делят независимо, без резерва, — чужой ввод их не пометит.</summary>
        internal static bool HasInputLines(KlPlan d, VruRecord f) =>
            f.InputMode.Length > 0 || d.Lines.Any(l => l.StartId == f.Id && l.VruFrom.Length > 0);
        internal static string ResolveVruFrom(KlPlan d, VruRecord f, KlLineRecord h) => h.VruFrom.Length > 0 ? h.VruFrom : DescribePhasing(d, f) == "раздел" ? "раздел" : "—";
        /// <summary>
        /// Each line is shown by the name of its reserve line when there is one.
        /// </summary>
        private static string DescribeFedLines(KlPlan d, VruRecord f) => string.Join(", ", GetLinesAtVru(d, f.Id).Select(f2 => d.Line(f2.ReserveId)?.Name ?? f2.Name));

        /// <summary>С этого шкафа питается линия, которой он не защищает, — тогда здесь живёт её оборудование.</summary>
        private static bool HasActiveSupply(Transaction d, KlPlan f, KlLineRecord h, HashSet<ObjectId> off, HashSet<ObjectId> seen)
        {
            // Lines in the off set are dead. The seen set breaks cycles and is cleared in finally,
            // so a line can be reached again by another path.
            if (off.Contains(h.Id) || !seen.Add(h.Id)) { return false; }
            try
            {
                // A line that starts at a feed check, or at anything that is not a board, counts
                // as supplied.
                if (FeedChecks.Read(d, h.StartId) != null) { return true; }
                VruRecord reserve = DistributionBoard.Read(d, h.StartId);
                if (reserve == null) { return true; }
                string input = ResolveVruFrom(f, reserve, h);
                List<KlLineRecord> carriers = GetLinesAtVru(f, reserve.Id);
                bool sections = input == "раздел" || input == "россыпь";
                if (sections)
                {
                    // Section feed follows only the lines in slot 1; "россыпь" follows only slot
                    // 2.
                    int level = input == "раздел" ? 1 : 2;
                    return carriers.Any(l => GetLineSlot(f, l) == level && HasActiveSupply(d, f, l, off, seen));
                }
                return carriers.Any(l => HasActiveSupply(d, f, l, off, seen));
            }
            finally { seen.Remove(h.Id); }
        }

        /// <summary>
        /// Независимые варианты для шкафа с вводами или сборными шинами: тех же путей столько,
        /// сколько есть вводов/разделов, и в каждом — своё оборудование.
        /// </summary>
        private static (List<Consumer> Loads, List<KlLineRecord> Children) ResolveConsumers(
            Transaction d, KlPlan f, ProjectSettings h, VruRecord v, KlLineRecord line, HashSet<ObjectId> off)
        {
            List<KlLineRecord> atVru = GetLinesAtVru(f, v.Id);
            List<KlLineRecord> outgoing = f.Lines
                .Where(l => l.StartId == v.Id && l.Id != line.Id)
                .OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance)
                .ToList();
            string inputMode = DescribePhasing(f, v);
            List<KlLineRecord> alive = atVru.Where(l => HasActiveSupply(d, f, l, off, new HashSet<ObjectId>())).ToList();
            // Only outgoing lines tagged with the same input or section as this line start as
            // children; untagged ones are added below only if this line wins.
            List<KlLineRecord> children = outgoing.Where(l => l.VruFrom.Length > 0 && l.VruFrom == line.VruFrom).ToList();
            // Split by sections: each of sections 1 and 2 is carried by the live line in its slot.
            // If none is live there and the board is not split, the live line with the lowest slot
            // takes that section too.
            if (inputMode == "раздел")
            {
                List<int> mine = new List<int>();
                foreach (int s in new[] { 1, 2 })
                {
                    KlLineRecord secLine = alive.FirstOrDefault(l => GetLineSlot(f, l) == s);
                    if (secLine == null)
                    {
                        secLine = !v.Split ? alive.OrderBy(l => GetLineSlot(f, l)).FirstOrDefault() : null;
                    }
                    if (secLine?.Id == line.Id) { mine.Add(s); }
                }
                // Returns null loads when this line carries no section, so the caller marks the
                // node as having no variants and explains why in the notes.
                if (mine.Count == 0) { return (null, children); }
                // Untagged outgoing lines follow section 1 only, so a line that carries just
                // section 2 does not take them.
                children.AddRange(outgoing.Where(l => mine.Contains(1) && !children.Contains(l)));
                if (v.HasEm)
                {
                    // Both sections take the total; one section takes its own share. The values
                    // are read without a null check, so with HasEm they must be set for the
                    // sections in use.
                    double kw = mine.Count == 2 ? v.EmTotalKw!.Value : mine[0] == 1 ? v.Em1Kw!.Value : v.Em2Kw!.Value;
                    return (new List<Consumer> { CreateEmConsumer(v, kw, mine.Count == 2 ? 0 : mine[0]) }, children);
                }
                // The board's own equipment goes with section 1. A line that carries only section
                // 2 gets an empty load list, not null, so it still counts as a variant.
                return (mine.Contains(1) ? v.Consumers.ToList() : new List<Consumer>(), children);
            }
            // Any WorkInput other than 1 or 2 is treated as input 1.
            int input = v.WorkInput is 1 or 2 ? v.WorkInput : 1;
            // With two or more inputs, the working input's live line carries the load, else the
            // live line with the lowest slot. With a single input, the first live line does.
            KlLineRecord carrier = inputMode != "—"
                ? alive.FirstOrDefault(l => GetLineSlot(f, l) == input) ?? alive.OrderBy(l => GetLineSlot(f, l)).FirstOrDefault()
                : alive.FirstOrDefault();
            if (carrier?.Id != line.Id) { return (null, children); }
            children.AddRange(outgoing.Where(l => !children.Contains(l)));
            if (!v.HasEm || inputMode == "—")
            {
                return (v.Consumers.ToList(), children);
            }
            return (new List<Consumer> { CreateEmConsumer(v, v.EmTotalKw!.Value, 0) }, children);
        }

        /// <summary>Ответственная нагрузка шкафа одним потребителем; его тип — по оборудованию шкафа.</summary>
        private static Consumer CreateEmConsumer(VruRecord d, double f, int h)
        {
            (ConsumerKind kind, string category, string kindNote) = ClassifyConsumers(d);
            return new Consumer
            {
                Kind = kind, Category = category,
                Name = VruTitle(d) + " — ответственная нагрузка (" + (h != 0 ? h + ". раздел" : "итоговая") + "), доэкскаваторные потребители",
                PowerKw = f, CosPhi = d.EmCos, ParticipationK = d.EmKu, Count = 1, NoGrowth = true,
                Source = "Мощность из М15 ТЭР: I категория и до СИ — Ku = 1; ОЧ с двумя приводами учитываем одним, по большему.",
                EmBoard = new EmBoardShare { Id = d.Id.Handle.ToString(), Name = VruTitle(d), Section = h, TotalKw = d.EmTotalKw, KindNote = kindNote },
            };
        }

        /// <summary>
        /// Состав оборудования ШР по его собственному оборудованию, которое включается
        /// в расчёт линии ввода/раздела.
        /// </summary>
        private static (ConsumerKind Kind, string Category, string KindNote) ClassifyConsumers(VruRecord d)
        {
            // Megger items are ignored when choosing the type of the combined load.
            List<Consumer> own = d.Consumers.Where(c => c.Kind != ConsumerKind.Megger).ToList();
            if (own.Count > 0 && own.All(c => c.Kind == ConsumerKind.Machine))
            {
                return (ConsumerKind.Machine, "—", "—");
            }
            // A grouped type is used only if every item is grouped with the same non-empty
            // category; anything else becomes a machine with a note.
            if (own.Count > 0 && own.All(c => c.Kind == ConsumerKind.Grouped) && own[0].Category.Length > 0
                && own.All(c => c.Category == own[0].Category))
            {
                return (ConsumerKind.Grouped, own[0].Category, "—");
            }
            return (ConsumerKind.Machine, "—", own.Count == 0 ? "в шкафу всего оборудования нет" : "в шкафу разное оборудование");
        }

        /// <summary>Есть ли ниже по линии шкаф с вводами.</summary>
        private static bool HasVruDownstream(Transaction d, KlPlan f, KlLineRecord h)
        {
            HashSet<ObjectId> seen = new HashSet<ObjectId>();
            Stack<ObjectId> stack = new Stack<ObjectId>();
            if (!h.EndId.IsNull) { stack.Push(h.EndId); }
            while (stack.Count > 0)
            {
                ObjectId id = stack.Pop();
                // Boards already visited are skipped, so loops in the network end the search.
                if (!seen.Add(id)) { continue; }
                VruRecord v = DistributionBoard.Read(d, id);
                if (v == null) { continue; }
                if (HasInputLines(f, v)) { return true; }
                foreach (KlLineRecord c in f.Lines.Where(l => l.StartId == id)) { stack.Push(c.EndId); }
            }
            return false;
        }

        /// <summary>
        /// Names are joined with the BEL character, which does not appear in cable text, so the
        /// joined string can be split back safely.
        /// </summary>
        private static string JoinNodeNames(CalcInput d) => string.Join("\u0007", d.Nodes.Select(f => f.WireText));
    }
}
