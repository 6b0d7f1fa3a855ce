/*
 * Builds the cable-line part of a load-calculation tree: each low-voltage cable line that ends at
 * a distribution board becomes one CalcNode, and AddLineNode recurses from board to board along
 * the plan's lines. The main question it answers is which incoming line carries a board's
 * equipment when several lines reach it. Without an off set, the first line by natural name order
 * wins. With an off set, ResolveConsumers decides by inputs or sections, and it uses
 * HasActiveSupply to find out which incoming lines still have power. GetLinesAtVru's sort order is
 * shared by all of these, so it sets both "first line" and the slot numbers.
 */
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
        /// <summary>
        /// Adds the node for the board at the line's end, then its child lines. The off set lists
        /// line ids treated as out of service, and it is passed down unchanged, so the whole
        /// subtree is built for the same outage.
        /// </summary>
        private static void AddLineNode(Transaction tr, KlPlan plan, ProjectSettings s, CalcInput calc, KlLineRecord line, string parentId, bool isService, bool forceLoads, HashSet<ObjectId> visited, List<Consumer> extra = null, HashSet<ObjectId> off = null)
        {
            // The visited set makes each line enter the tree once, which stops recursion through loops
            // or shared boards.
            if (!visited.Add(line.Id)) { return; }
            VruRecord vru = DistributionBoard.Read(tr, line.EndId);
            // The line is already marked visited at this point, so a line rejected here is not
            // tried again on this pass.
            if (vru == null) { return; }
            if (line.HighVoltage(Reference)) { return; }
            KlReference reference = Reference;
            string id = HandleOf(vru.Id);
            if (calc.Nodes.Any(existing => existing.Id == id)) { id += "~" + HandleOf(line.Id); }
            double routeM = RouteLengthM(plan, line.Id);
            double cableM = CableLengthM(plan, line, s);
            calc.Notes.Add(string.Format("{0}: {1} м (по трассе {2} м); резерв {3} %.",
                line.Name, App.Num(cableM, "0"), App.Num(routeM, "0"),
                App.Num(ReservePercent(s, reference.Norms, line), "0.0"))
                + (line.EndsExtraM > 0 ? " Концы: +" + App.Num(line.EndsExtraM, "0") + " м" : " Концы не заданы") + ".");
            CalcNode node = new CalcNode
            {
                Id = id, Name = VruTitle(vru), ParentId = parentId, LengthM = cableM,
                Section = line.Section, Phases = Ampacity1kV.ThreePhase(line.Cores) ? 3 : 1,
                WireText = line.CableText(reference), Locked = true, IsService = isService,
                Joint = JointKind.Welded, Tag = "КЛ:" + HandleOf(line.Id),
            };
            string reason;
            // WireFor always sets reason. A line with no usable wire keeps its node, but its
            // section is set to 0 and the cause is stored in NoWireWhy.
            node.Wire = WireFor(plan, line, s, out reason);
            if (node.Wire == null) { node.Section = 0; node.NoWireWhy = NormalizeKey(reason, line.Name); }
            if (reason.Length > 0) { calc.Notes.Add(reason); }
            // Only nodes below another board get their own protection: the root "ТП" and "КЛ:"
            // parents are excluded, and a trip or nominal current must be set.
            node.OwnProtection = parentId != "ТП" && !parentId.StartsWith("КЛ:", StringComparison.Ordinal)
                && (line.Feeder.TripA ?? line.Feeder.NominalA).HasValue;
            // Without an off set, the board's load and children go only to the first line by name
            // at the board, unless forceLoads is set. This keeps the same board from being counted
            // twice.
            bool variants = forceLoads || FirstLineAtVru(plan, vru.Id)?.Id == line.Id;
            List<KlLineRecord> winningChildren = null;
            if (off != null)
            {
                (List<Consumer> wLoads, List<KlLineRecord> wChildren) = ResolveConsumers(tr, plan, s, vru, line, off);
                // In off mode the winner is whoever ResolveConsumers gave loads to, and this
                // replaces the name-order rule above.
                variants = wLoads != null;
                winningChildren = wChildren;
                if (wLoads != null) { node.Consumers.AddRange(wLoads); }
            }
            else if (variants) { node.Consumers.AddRange(vru.Consumers); }
            // When the board's own load list does not already include what it feeds onward, the
            // supply loads are added. The same note text is added only once.
            if (variants && !vru.LoadCoversFed)
            {
                List<Consumer> supply = EnCalc.SupplyLoads(tr, plan, s, vru.Id, out string supplyNote);
                if (supply != null && supply.Count > 0)
                {
                    node.Consumers.AddRange(supply);
                    if (!calc.Notes.Contains(supplyNote)) { calc.Notes.Add(supplyNote); }
                }
            }
            if (variants && vru.GroupKo.HasValue)
            {
                node.GroupKo = vru.GroupKo.Value;
                // A blank or whitespace-only source falls back to "ИТП".
                node.GroupKoSource = vru.GroupKoSource.Trim().Length > 0 ? vru.GroupKoSource.Trim() : "ИТП";
            }
            else if (!variants && off == null)
            {
                calc.Notes.Add(line.Name + ": от питающего шкафа " + VruTitle(vru) + " защищается "
                    + FirstLineAtVru(plan, vru.Id)?.Name + " — поэтому его оборудование в расчёт не включено.");
            }
            else if (!variants && off != null)
            {
                calc.Notes.Add(line.Name + ": " + (off.Count == 0 ? "резерв" : "резервы") + " на следующий шкаф «" + VruTitle(vru)
                    + "» идут от шины «" + DescribeFedLines(plan, vru) + "» — эта шина без резерва. Переключение на резерв"
                    + " шиной, что осталась без питания, не описано, поэтому их оборудование в расчёт не включено.");
            }
            // Extra consumers are cloned so that each node owns its own copies.
            if (extra != null) { node.Consumers.AddRange(extra.Select(x => x.Clone())); }
            // The flag and note are only set when the board also starts other lines. Names are
            // board titles where the far end is a board, and line names otherwise, with duplicates
            // dropped.
            if (variants && vru.LoadCoversFed && plan.Lines.Any(other => other.StartId == vru.Id && other.Id != line.Id))
            {
                node.LoadCoversChildren = true;
                string names = string.Join(", ", plan.Lines.Where(other => other.StartId == vru.Id && other.Id != line.Id)
                    .Select(other => DistributionBoard.Read(tr, other.EndId) is VruRecord board ? VruTitle(board) : other.Name).Distinct());
                string note = "Шкаф " + VruTitle(vru) + ": резерв — через" + " автомат ввода, поэтому ветви " + names + " считают без его оборудования.";
                if (!calc.Notes.Contains(note)) { calc.Notes.Add(note); }
            }
            // The node is added before recursing, so a child's id check at the top already sees
            // this board's id.
            calc.Nodes.Add(node);
            // ResolveConsumers returns children even for a line that lost the board, so lines
            // sharing its VruFrom are still walked under it.
            if (winningChildren != null)
            {
                foreach (KlLineRecord child in winningChildren)
                {
                    AddLineNode(tr, plan, s, calc, child, node.Id, isService, false, visited, null, off);
                }
            }
            else if (variants)
            {
                foreach (KlLineRecord child in plan.Lines.Where(other => other.StartId == line.EndId))
                {
                    // Children get forceLoads = false, so lower boards add load only through their first
                    // line.
                    AddLineNode(tr, plan, s, calc, child, node.Id, isService, false, visited, null, null);
                }
            }
        }

        // ---------------- Номер ввода и раздел шкафа на линии ----------------
        internal static List<KlLineRecord> GetLinesAtVru(KlPlan plan, ObjectId vruId) => plan.Lines.Where(line => line.EndId == vruId).OrderBy(line => line.Name, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();

        /// <summary>Питающие шкафа, перечислением — в заметке.</summary>
        internal static string ResolveFeederName(Transaction tr, KlPlan plan, KlLineRecord line)
        {
            // A reserve link that resolves to a line in the plan takes priority. Otherwise the
            // result is the other lines into the same board, or "—" when there are fewer than two.
            if (!line.ReserveId.IsNull)
            {
                var rLine = plan.Line(line.ReserveId);
                if (rLine != null) { return rLine.Name; }
            }
            VruRecord vru = DistributionBoard.Read(tr, line.EndId);
            if (vru == null) { return "—"; }
            List<KlLineRecord> atVru = GetLinesAtVru(plan, vru.Id);
            return atVru.Count < 2 ? "—" : string.Join(", ", atVru.Where(other => other.Id != line.Id).Select(other => other.Name));
        }

        /// <summary>Ввод: через номер резерва резервной линии, дальше — по алфавиту.</summary>
        internal static int GetLineSlot(KlPlan plan, KlLineRecord line)
        {
            // An explicit input of 1 or 2 wins. Next, a line whose reserve points to another line
            // at the same board gets 2 if its name sorts after that line, and 1 otherwise. Last
            // comes its position plus one, so a third line gets 3, and an unlisted line gets 1.
            if (line.VruInput == 1 || line.VruInput == 2) { return line.VruInput; }
            List<KlLineRecord> atVru = GetLinesAtVru(plan, line.EndId);
            if (!line.ReserveId.IsNull)
            {
                KlLineRecord main = atVru.FirstOrDefault(other => other.Id == line.ReserveId);
                if (main != null) { return Ixdavel.Core.Spec.NaturalComparer.Instance.Compare(line.Name, main.Name) > 0 ? 2 : 1; }
            }
            int index = atVru.FindIndex(other => other.Id == line.Id);
            return index < 0 ? 1 : index + 1;
        }

        /// <summary>
        /// "—" when fewer than two lines reach the board, otherwise "раздел" for boards split by
        /// sections and "ввод" for boards split by inputs.
        /// </summary>
        internal static string DescribePhasing(KlPlan plan, VruRecord vru) => GetLinesAtVru(plan, vru.Id).Count < 2 ? "—" : vru.BySections ? "раздел" : "ввод";

        /// <summary>Разделы ШР делят независимо, без резерва, — чужой ввод их не пометит.</summary>
        internal static bool HasInputLines(KlPlan plan, VruRecord vru) =>
            vru.InputMode.Length > 0 || plan.Lines.Any(l => l.StartId == vru.Id && l.VruFrom.Length > 0);
        /// <summary>
        /// The line's own VruFrom is used when set. Otherwise it is "раздел" for section boards,
        /// and "—" for everything else.
        /// </summary>
        internal static string ResolveVruFrom(KlPlan plan, VruRecord vru, KlLineRecord line) => line.VruFrom.Length > 0 ? line.VruFrom : DescribePhasing(plan, vru) == "раздел" ? "раздел" : "—";
        /// <summary>
        /// Each line at the board is shown by the name of its reserve line when that resolves, and
        /// by its own name otherwise.
        /// </summary>
        private static string DescribeFedLines(KlPlan plan, VruRecord vru) => string.Join(", ", GetLinesAtVru(plan, vru.Id).Select(line => plan.Line(line.ReserveId)?.Name ?? line.Name));

        /// <summary>С этого шкафа питается линия, которой он не защищает, — тогда здесь живёт её оборудование.</summary>
        private static bool HasActiveSupply(Transaction tr, KlPlan plan, KlLineRecord line, HashSet<ObjectId> off, HashSet<ObjectId> seen)
        {
            // seen holds only the current path: it is cleared in finally. A line can be checked
            // again along another branch, but a cycle on one path returns false.
            if (off.Contains(line.Id) || !seen.Add(line.Id)) { return false; }
            try
            {
                // A start object that reads as a feed check, or one that is not a board at all,
                // counts as a live source.
                if (FeedChecks.Read(tr, line.StartId) != null) { return true; }
                VruRecord reserve = DistributionBoard.Read(tr, line.StartId);
                if (reserve == null) { return true; }
                string input = ResolveVruFrom(plan, reserve, line);
                List<KlLineRecord> carriers = GetLinesAtVru(plan, reserve.Id);
                // "раздел" allows only slot-1 lines of the upstream board and "россыпь" only
                // slot-2 lines. Any other value accepts any incoming line.
                bool sections = input == "раздел" || input == "россыпь";
                if (sections)
                {
                    int level = input == "раздел" ? 1 : 2;
                    return carriers.Any(l => GetLineSlot(plan, l) == level && HasActiveSupply(tr, plan, l, off, seen));
                }
                return carriers.Any(l => HasActiveSupply(tr, plan, l, off, seen));
            }
            finally { seen.Remove(line.Id); }
        }

        /// <summary>
        /// Независимые варианты для шкафа с вводами или сборными шинами: тех же путей столько,
        /// сколько есть вводов/разделов, и в каждом — своё оборудование.
        /// </summary>
        private static (List<Consumer> Loads, List<KlLineRecord> Children) ResolveConsumers(
            Transaction tr, KlPlan plan, ProjectSettings s, VruRecord vru, KlLineRecord line, HashSet<ObjectId> off)
        {
            // Returns null loads when this line does not carry the board. Children are then only
            // the outgoing lines whose non-empty VruFrom matches this line's.
            List<KlLineRecord> atVru = GetLinesAtVru(plan, vru.Id);
            List<KlLineRecord> outgoing = plan.Lines
                .Where(l => l.StartId == vru.Id && l.Id != line.Id)
                .OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance)
                .ToList();
            string inputMode = DescribePhasing(plan, vru);
            // Each candidate gets a fresh seen set, so one line's check cannot hide another.
            List<KlLineRecord> alive = atVru.Where(l => HasActiveSupply(tr, plan, l, off, new HashSet<ObjectId>())).ToList();
            List<KlLineRecord> children = outgoing.Where(l => l.VruFrom.Length > 0 && l.VruFrom == line.VruFrom).ToList();
            if (inputMode == "раздел")
            {
                List<int> mine = new List<int>();
                foreach (int section in new[] { 1, 2 })
                {
                    // Each section goes to the live line in that slot. If there is none and the
                    // board is not split, the live line with the lowest slot takes it. Example: A
                    // is slot 1 and B is slot 2, with B off. Section 2 falls to A, so mine becomes
                    // {1, 2}.
                    KlLineRecord secLine = alive.FirstOrDefault(l => GetLineSlot(plan, l) == section);
                    if (secLine == null)
                    {
                        secLine = !vru.Split ? alive.OrderBy(l => GetLineSlot(plan, l)).FirstOrDefault() : null;
                    }
                    if (secLine?.Id == line.Id) { mine.Add(section); }
                }
                if (mine.Count == 0) { return (null, children); }
                // The owner of section 1 also takes every remaining outgoing line.
                children.AddRange(outgoing.Where(l => mine.Contains(1) && !children.Contains(l)));
                if (vru.HasEm)
                {
                    // Both sections give the total emergency power; one section gives that
                    // section's own value. These values are read with null-forgiving operators
                    // whenever HasEm is set.
                    double kw = mine.Count == 2 ? vru.EmTotalKw!.Value : mine[0] == 1 ? vru.Em1Kw!.Value : vru.Em2Kw!.Value;
                    return (new List<Consumer> { CreateEmConsumer(vru, kw, mine.Count == 2 ? 0 : mine[0]) }, children);
                }
                // Without emergency data, only the owner of section 1 receives the board's
                // equipment.
                return (mine.Contains(1) ? vru.Consumers.ToList() : new List<Consumer>(), children);
            }
            // A work input other than 1 or 2 is treated as 1.
            int input = vru.WorkInput is 1 or 2 ? vru.WorkInput : 1;
            // The live line in the working slot is preferred, then the live line with the lowest
            // slot. Boards with one line just take the first live one.
            KlLineRecord carrier = inputMode != "—"
                ? alive.FirstOrDefault(l => GetLineSlot(plan, l) == input) ?? alive.OrderBy(l => GetLineSlot(plan, l)).FirstOrDefault()
                : alive.FirstOrDefault();
            if (carrier?.Id != line.Id) { return (null, children); }
            children.AddRange(outgoing.Where(l => !children.Contains(l)));
            // The emergency total replaces the equipment list only on boards that have inputs.
            if (!vru.HasEm || inputMode == "—")
            {
                return (vru.Consumers.ToList(), children);
            }
            return (new List<Consumer> { CreateEmConsumer(vru, vru.EmTotalKw!.Value, 0) }, children);
        }

        /// <summary>Ответственная нагрузка шкафа одним потребителем; его тип — по оборудованию шкафа.</summary>
        private static Consumer CreateEmConsumer(VruRecord vru, double kw, int section)
        {
            (ConsumerKind kind, string category, string kindNote) = ClassifyConsumers(vru);
            // Section 0 marks the total emergency load. The consumer is one unit with growth
            // turned off.
            return new Consumer
            {
                Kind = kind, Category = category,
                Name = VruTitle(vru) + " — ответственная нагрузка (" + (section != 0 ? section + ". раздел" : "итоговая") + "), доэкскаваторные потребители",
                PowerKw = kw, CosPhi = vru.EmCos, ParticipationK = vru.EmKu, Count = 1, NoGrowth = true,
                Source = "Мощность из М15 ТЭР: I категория и до СИ — Ku = 1; ОЧ с двумя приводами учитываем одним, по большему.",
                EmBoard = new EmBoardShare { Id = vru.Id.Handle.ToString(), Name = VruTitle(vru), Section = section, TotalKw = vru.EmTotalKw, KindNote = kindNote },
            };
        }

        /// <summary>
        /// Состав оборудования ШР по его собственному оборудованию, которое включается
        /// в расчёт линии ввода/раздела.
        /// </summary>
        private static (ConsumerKind Kind, string Category, string KindNote) ClassifyConsumers(VruRecord vru)
        {
            // Megger entries are ignored. Machine is returned when every remaining item is a
            // machine, and Grouped when every item is grouped and they share one non-empty
            // category. Anything else, including no equipment, falls back to Machine, with a note
            // that gives the reason.
            List<Consumer> own = vru.Consumers.Where(c => c.Kind != ConsumerKind.Megger).ToList();
            if (own.Count > 0 && own.All(c => c.Kind == ConsumerKind.Machine))
            {
                return (ConsumerKind.Machine, "—", "—");
            }
            if (own.Count > 0 && own.All(c => c.Kind == ConsumerKind.Grouped) && own[0].Category.Length > 0
                && own.All(c => c.Category == own[0].Category))
            {
                return (ConsumerKind.Grouped, own[0].Category, "—");
            }
            return (ConsumerKind.Machine, "—", own.Count == 0 ? "в шкафу всего оборудования нет" : "в шкафу разное оборудование");
        }

        /// <summary>Есть ли ниже по линии шкаф с вводами.</summary>
        private static bool HasVruDownstream(Transaction tr, KlPlan plan, KlLineRecord line)
        {
            // Depth-first walk over boards, starting at the line's end. A non-board end stops that
            // branch, and seen stops loops.
            HashSet<ObjectId> seen = new HashSet<ObjectId>();
            Stack<ObjectId> stack = new Stack<ObjectId>();
            if (!line.EndId.IsNull) { stack.Push(line.EndId); }
            while (stack.Count > 0)
            {
                ObjectId id = stack.Pop();
                if (!seen.Add(id)) { continue; }
                VruRecord vru = DistributionBoard.Read(tr, id);
                if (vru == null) { continue; }
                // Returns at the first board that has inputs.
                if (HasInputLines(plan, vru)) { return true; }
                foreach (KlLineRecord child in plan.Lines.Where(l => l.StartId == id)) { stack.Push(child.EndId); }
            }
            return false;
        }

        /// <summary>
        /// Wire texts are joined in node order, with the control character U+0007 as the separator.
        /// </summary>
        private static string JoinNodeNames(CalcInput calc) => string.Join("\u0007", calc.Nodes.Select(node => node.WireText));
    }
}
