/*
 * Keeps distribution-board symbols (block references with stored key/value data) in the model
 * space in step with their poles, service lines, phase choices and captions. Read turns a block
 * reference's stored dictionary into a VruRecord, and Write stores it back, re-picks the block,
 * rescales it and refreshes the caption attribute, so any edit to a record must end with Write.
 * SyncLines redraws each board's service polyline, plus a separate heating line when there are two
 * branches, from its linked pole and updates the route and pole data those lines imply. The phase,
 * branch and metering helpers feed the labels, warnings and the CalcNode that ToNode builds for
 * the network calculation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcadTools;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using App.Text;

namespace Ixdavel.Acad;

public static class DistributionBoard
{
    public const string BlockName = "NZ_VRU";
    /// <summary>
    /// The three end kinds a board can have; Read accepts only the first and third as stored values
    /// and falls back to the second, which is also the record kind that Read requires.
    /// </summary>
    public static readonly string[] Ends = { StringTable.GetString2315(), StringTable.GetString3599(), StringTable.GetString10422() };
    public const string LayerVru = "NZ_ВРУ";
    public const string LayerService = "NZ_ВВОДЫ";
    public const string AttName = "NZ_VRU_NAME";
    public const string BlockEntry = "NZ_VVOD_ST";

    public const string EndWall = "wall";
    public const string EndVru = "vru";
    public const string EndShue = "shue";

    public const string GroundNatural = "natural";
    public const string EmNotApplied = "щит считается по своим потребителям на 1-й секции";
    public const string LabelNumber = "num";
    public const string LabelD = "d";
    public const string LabelZhd = "zhd";
    public const string LabelFull = "full";
    public const string LongServiceHow = "Как поставить опору на вводе: «Поставить опору» — щелчок на линии ввода (ввод станет линейным ответвлением и пойдёт от новой опоры); или «Дополнительные опоры ввода» — правая кнопка на вводе (знак у здания) или на линии ввода, карточка ввода в палитре (опоры через равные пролёты не длиннее L1 табл. 14).";

    /// <summary>
    /// Maps an end kind to its display title; any value other than the first and third end kinds
    /// gets the third title, so unknown kinds never fail.
    /// </summary>
    public static string EndTitle(string end)
    {
        if (end == StringTable.GetString2315())
        {
            return StringTable.GetString14574();
        }
        if (end == StringTable.GetString10422())
        {
            return StringTable.GetString14573();
        }
        return StringTable.GetString14572();
    }

    /// <summary>
    /// True only when the stored entry ground value is a key the reference data recognises; a
    /// custom or unset value gives false.
    /// </summary>
    public static bool HasEntryGround(VruRecord v) => App.Reference.EntryGroundKey(v.EntryGround) != null;

    // Выбор признака почвы ввода: пункты справочника и свой пункт; withUnset добавляет ещё пункт снятия выбора
    public static List<(string, string)> EntryGroundChoices(bool withUnset)
    {
        // Reference entries supply the value and title (first and third tuple items); the custom
        // item is always appended after them, and the unset item comes last when requested.
        List<(string, string)> list = App.Reference.EntryGrounds.Select(x => (x.Item1, x.Item3)).ToList();
        list.Add((StringTable.GetString6699(), StringTable.GetString14575()));
        if (withUnset)
        {
            list.Add((StringTable.GetString30(), StringTable.GetString6329()));
        }
        return list;
    }

    /// <summary>
    /// Looks the value up among all choices, including the unset one. When nothing matches,
    /// FirstOrDefault yields a default tuple whose Item2 is null, so the raw value itself is
    /// returned as the title.
    /// </summary>
    public static string EntryGroundTitle(string value)
    {
        (string, string) found = EntryGroundChoices(true).FirstOrDefault(x => x.Item1 == value);
        return found.Item2 ?? value;
    }

    /// <summary>
    /// Sums heating plus hot-water kW over house consumers only, counting each row at least once.
    /// Example: a row with Count 0, heating 6 and hot water 2 adds 8; with Count 3 it adds 24.
    /// </summary>
    public static double HeatKw(VruRecord v)
    {
        return v.Consumers
            .Where(x => x.Kind == ConsumerKind.House)
            .Sum(x => (x.HeatingKw.GetValueOrDefault() + x.HotWaterKw.GetValueOrDefault()) * Math.Max(1, x.Count));
    }

    /// <summary>
    /// Split metering needs both the separate-heat flag and a non-zero heat load; the 1e-9
    /// threshold treats rounding noise as no heat.
    /// </summary>
    public static bool SplitMetering(VruRecord v) => v.SeparateHeat && HeatKw(v) > 1e-9;

    /// <summary>
    /// A meter counts as on the pole when it is that one specific meter kind, or when MeterKinds
    /// places its kind at the pole place.
    /// </summary>
    public static bool MeterOnPole(string meter)
    {
        return meter == StringTable.GetString3107() || MeterKinds.Place(meter) == StringTable.GetString3630();
    }

    /// <summary>
    /// Returns the feeder branches a board is drawn and calculated with. Two branches (main and
    /// heating, each with its own phases and section) appear only for split metering on an overhead
    /// service with the meter on the pole. Every other case gives one branch; under split metering
    /// that branch takes the larger phase count, so a 1-phase main with a 3-phase heat becomes one
    /// 3-phase branch.
    /// </summary>
    public static List<Branch> Branches(VruRecord v)
    {
        bool split = SplitMetering(v);
        // Cable services and meters off the pole keep one physical line even with split metering,
        // because the split then happens after the single service.
        if (split && !v.Cable && MeterOnPole(v.Meter))
        {
            return new List<Branch>
            {
                new Branch { Part = StringTable.GetString14576(), Phases = v.Phases, Section = v.Section, Title = StringTable.GetString14180() },
                new Branch { Part = StringTable.GetString14577(), Phases = v.HeatPhases, Section = v.HeatSection, Title = StringTable.GetString14578() }
            };
        }
        return new List<Branch>
        {
            new Branch { Part = StringTable.GetString5200(), Phases = split ? Math.Max(v.Phases, v.HeatPhases) : v.Phases, Section = v.Section }
        };
    }

    /// <summary>
    /// Lists one (phases, title) pair per meter. Without split metering there is one meter using
    /// the single branch's phases; with it there are always two meters, even when Branches returns
    /// one combined line.
    /// </summary>
    public static List<(int, string)> MeterNodes(VruRecord v)
    {
        if (!SplitMetering(v))
        {
            return new List<(int, string)> { (Branches(v)[0].Phases, StringTable.GetString30()) };
        }
        return new List<(int, string)>
        {
            (v.Phases, StringTable.GetString14180()),
            (v.HeatPhases, StringTable.GetString14578())
        };
    }

    /// <summary>
    /// Groups overhead boards by the route of the pole they hang on. Cable boards, boards without a
    /// pole, missing poles and poles without a route are skipped; SyncLines uses the groups to size
    /// a shared service-branch route.
    /// </summary>
    private static Dictionary<ObjectId, List<VruRecord>> VrusByRoute(Database db, Transaction tr)
    {
        var map = new Dictionary<ObjectId, List<VruRecord>>();
        foreach (VruRecord v in All(db, tr))
        {
            if (v.Cable || v.PoleId.IsNull)
            {
                continue;
            }
            PoleRecord pole = Drawing.ReadPole(tr, v.PoleId);
            if (pole == null || pole.RouteId.IsNull)
            {
                continue;
            }
            if (!map.TryGetValue(pole.RouteId, out List<VruRecord> list))
            {
                map[pole.RouteId] = list = new List<VruRecord>();
            }
            list.Add(v);
        }
        return map;
    }

    /// <summary>
    /// Walks from a pole up through service-branch routes to the pole the chain starts from. Each
    /// step moves to the route's start pole; it stops at a pole whose route is missing, erased or
    /// not a service branch, or whose start pole is null or itself. The 20-step cap stops a loop of
    /// routes from running forever.
    /// </summary>
    public static ObjectId MainPoleOf(Transaction tr, ObjectId poleId, ProjectSettings s)
    {
        for (int i = 0; i < 20 && !poleId.IsNull; i++)
        {
            PoleRecord pole = Drawing.ReadPole(tr, poleId);
            if (pole == null || pole.RouteId.IsNull || pole.RouteId.IsErased)
            {
                break;
            }
            RouteInfo route = Drawing.ReadRoute(tr, pole.RouteId, s);
            if (route == null || !route.ServiceBranch)
            {
                break;
            }
            if (route.StartPoleId.IsNull || route.StartPoleId == poleId)
            {
                break;
            }
            poleId = route.StartPoleId;
        }
        return poleId;
    }

    /// <summary>
    /// Prefers the meter pole stored on the record while it is valid and still reads as a pole;
    /// otherwise falls back to the main pole of the attached pole, and to Null when the board has
    /// no pole.
    /// </summary>
    public static ObjectId MeterPole(Transaction tr, VruRecord v, ProjectSettings s)
    {
        if (!v.MeterPoleId.IsNull && !v.MeterPoleId.IsErased && v.MeterPoleId.IsValid && Drawing.ReadPole(tr, v.MeterPoleId) != null)
        {
            return v.MeterPoleId;
        }
        if (!v.PoleId.IsNull)
        {
            return MainPoleOf(tr, v.PoleId, s);
        }
        return ObjectId.Null;
    }

    /// <summary>
    /// Finds the pole closest to the house, measured flat in metres, among poles whose
    /// service-branch chain leads back to the given pole. The limit is the table span for a 2-core,
    /// section-16 service at the project ice setting, with 5 mm tolerance; with no tabled span it
    /// returns null before scanning.
    /// </summary>
    public static PoleRecord NearestServicePole(Database db, Transaction tr, ObjectId poleId, Point3d house, ProjectSettings s)
    {
        double? maxSpan = App.Tables.ServiceMaxSpanM(2, 16, s.Ice);
        if (!maxSpan.HasValue)
        {
            return null;
        }
        double metersPerUnit = s.MetersPerUnit.GetValueOrDefault(1.0);
        PoleRecord best = null;
        double bestDistance = double.MaxValue;
        foreach (PoleRecord pole in Drawing.ReadPoles(db, tr, null))
        {
            if (pole.Id == poleId)
            {
                continue;
            }
            // Poles without a route cannot belong to a service branch, and poles whose chain ends
            // at another main pole belong to a different feed.
            if (pole.RouteId.IsNull || MainPoleOf(tr, pole.Id, s) != poleId)
            {
                continue;
            }
            // Positions are compared in XY only, so pole and house elevations do not affect the
            // span.
            double distance = new Point2d(pole.Position.X, pole.Position.Y).GetDistanceTo(new Point2d(house.X, house.Y)) * metersPerUnit;
            if (distance <= maxSpan.Value + 0.005 && distance < bestDistance)
            {
                best = pole;
                bestDistance = distance;
            }
        }
        return best;
    }

    /// <summary>
    /// Only boards attached to a pole get a phase rule; detached boards return null, which
    /// AutoPhases, PhaseBasis and PhaseWarning treat as "no automatic phases".
    /// </summary>
    public static InputPhaseRule PhaseRule(VruRecord v, ProjectSettings s)
    {
        if (!v.PoleId.IsNull)
        {
            return new NetworkCalculator(NetCalc.Reference).HouseInputPhases(v.Consumers, s.LoadMethod, s.GrowthPercent, v.TuKw, v.Estate, s.HeatingThreePhase);
        }
        return null;
    }

    /// <summary>
    /// Returns (main phases, heat phases) suggested by the load rule, with the rule through the out
    /// parameter. Without split metering the heat phase count is passed through unchanged. With
    /// split metering, heat takes the whole-house rule and the main side is recalculated on copies
    /// of the consumers without heating and hot-water loads.
    /// </summary>
    public static (int, int)? AutoPhases(VruRecord v, ProjectSettings s, out InputPhaseRule rule)
    {
        rule = PhaseRule(v, s);
        if (rule is null)
        {
            return null;
        }
        if (!SplitMetering(v))
        {
            return (rule.Phases, v.HeatPhases);
        }
        int phases = rule.Phases;
        // When a TU power is given, the main side keeps the whole-house rule; the heat-free
        // recalculation runs only without it.
        if (!(v.TuKw > 0.0))
        {
            List<Consumer> withoutHeat = v.Consumers.Select(x =>
            {
                Consumer copy = x.Clone();
                copy.HeatingKw = null;
                copy.HotWaterKw = null;
                return copy;
            }).ToList();
            // The recalculation passes no TU power, no estate flag and no three-phase heating, so
            // only the heat-free household load decides; a null rule falls back to one phase.
            phases = new NetworkCalculator(NetCalc.Reference).HouseInputPhases(withoutHeat, s.LoadMethod, s.GrowthPercent, null, false, false)?.Phases ?? 1;
        }
        return (phases, rule.Phases);
    }

    /// <summary>
    /// Writes the automatic phases into the record and every consumer unless the phases were set by
    /// hand. Returns true only when something changed, which SyncPhases uses to decide whether to
    /// write the block.
    /// </summary>
    public static bool ApplyAutoPhases(VruRecord v, ProjectSettings s)
    {
        if (v.PhasesManual)
        {
            return false;
        }
        (int, int)? auto = AutoPhases(v, s, out _);
        if (!auto.HasValue)
        {
            return false;
        }
        (int main, int heat) = auto.Value;
        // Change is detected before assignment, including any consumer whose phases differ from
        // the new main value.
        bool changed = v.Phases != main || v.HeatPhases != heat || v.Consumers.Any(x => x.Phases != main);
        v.Phases = main;
        v.HeatPhases = heat;
        foreach (Consumer consumer in v.Consumers)
        {
            consumer.Phases = main;
        }
        return changed;
    }

    /// <summary>
    /// The split form shows both main and heat phase counts between fixed text pieces; otherwise
    /// just the single count with its suffix.
    /// </summary>
    public static string PhasesText(VruRecord v)
    {
        if (!SplitMetering(v))
        {
            return $"{v.Phases}{StringTable.GetString14579()}";
        }
        return $"{StringTable.GetString14580()}{v.Phases}{StringTable.GetString14581()}{v.HeatPhases}{StringTable.GetString14579()}";
    }

    /// <summary>
    /// Explains why the automatic phases were chosen: the rule basis, extended with the
    /// recalculated main count under split metering, marked when the user overrides it, and
    /// followed by the rule note when there is one.
    /// </summary>
    public static string PhaseBasis(VruRecord v, ProjectSettings s)
    {
        (int, int)? auto = AutoPhases(v, s, out InputPhaseRule rule);
        if (!auto.HasValue || rule is null)
        {
            return StringTable.GetString30();
        }
        (int, int) phases = auto.Value;
        string basis = !SplitMetering(v)
            ? rule.Basis
            : $"{rule.Basis}{StringTable.GetString14582()}{phases.Item1}{StringTable.GetString14583()}";
        string text = v.PhasesManual ? StringTable.GetString14584() + basis : basis;
        if (rule.Note.Length <= 0)
        {
            return text;
        }
        return text + StringTable.GetString525() + rule.Note;
    }

    /// <summary>
    /// Collects two kinds of problem: a manual choice that differs from the automatic one, and a
    /// rule note that applies when the phase-deciding side is single-phase. Returns null when there
    /// is nothing to report, otherwise one sentence prefixed by the board title.
    /// </summary>
    public static string PhaseWarning(VruRecord v, ProjectSettings s)
    {
        (int, int)? auto = AutoPhases(v, s, out InputPhaseRule rule);
        if (!auto.HasValue || rule is null)
        {
            return null;
        }
        (int, int) phases = auto.Value;
        var problems = new List<string>();
        // The heat side is compared only under split metering, because otherwise HeatPhases plays
        // no part in the drawing or calculation.
        bool differs = v.Phases != phases.Item1 || SplitMetering(v) && v.HeatPhases != phases.Item2;
        if (v.PhasesManual && differs)
        {
            string expected = !SplitMetering(v)
                ? $"{phases.Item1}{StringTable.GetString14579()}"
                : $"{StringTable.GetString14580()}{phases.Item1}{StringTable.GetString14581()}{phases.Item2}{StringTable.GetString14579()}";
            problems.Add($"{StringTable.GetString14585()}{PhasesText(v)}{StringTable.GetString14586()}{expected}{StringTable.Text710()}{rule.Basis}{StringTable.GetString371()}");
        }
        // Under split metering the heat side carries the whole-house load, so its phase count is
        // the one the note is checked against.
        if (rule.Note.Length > 0 && (SplitMetering(v) ? v.HeatPhases : v.Phases) == 1)
        {
            problems.Add(rule.Note);
        }
        if (problems.Count != 0)
        {
            return Title(v) + StringTable.GetString1342() + string.Join(StringTable.GetString525(), problems) + StringTable.GetString203();
        }
        return null;
    }

    /// <summary>
    /// Applies automatic phases to every board and writes the changed ones. A change message is
    /// added only when the visible phase text differs, so consumer-only changes are written but not
    /// reported.
    /// </summary>
    public static List<string> SyncPhases(Database db, Transaction tr, ProjectSettings s)
    {
        var changes = new List<string>();
        foreach (VruRecord v in All(db, tr))
        {
            string before = PhasesText(v);
            if (!ApplyAutoPhases(v, s))
            {
                continue;
            }
            Write(db, tr, v, s);
            string after = PhasesText(v);
            if (after != before)
            {
                changes.Add($"{Title(v)}{StringTable.GetString1342()}{before}{StringTable.GetString1935()}{after}{StringTable.Text710()}{PhaseRule(v, s)?.Basis}{StringTable.GetString371()}");
            }
        }
        return changes;
    }

    /// <summary>
    /// Overhead wires are described from the branch's own core count and section; cable services
    /// use the record's free-text wire description.
    /// </summary>
    public static string BranchWire(VruRecord v, Branch b)
    {
        if (!v.Cable)
        {
            return $"{StringTable.GetString11470()}{b.Cores}{StringTable.GetString1581()}{b.Section}";
        }
        return v.WireText;
    }

    /// <summary>
    /// Builds the text label for one branch. A name-less board uses a fallback name, and the
    /// heating branch gets an extra mark. For one particular meter value the label is only name,
    /// part mark and kind; otherwise it names the meter kind with the phase count, the phase
    /// wording (three-phase or not) and where the meter sits.
    /// </summary>
    public static string BranchLabel(VruRecord v, Branch b, int phases)
    {
        string name = v.Name.Trim().Length > 0 ? v.Name.Trim() : StringTable.GetString1329();
        string part = b.Part == StringTable.GetString14577() ? StringTable.GetString14587() : StringTable.GetString30();
        string kind = v.Cable ? StringTable.GetString14589() : StringTable.GetString14588();
        if (v.Meter == StringTable.GetString1643())
        {
            return name + part + StringTable.GetString14590() + kind;
        }
        string meter = (v.Meter == StringTable.GetString3107() ? StringTable.GetString14591() : StringTable.GetString2377())
            + StringTable.GetString163() + phases.ToString(CultureInfo.InvariantCulture);
        // The place is checked in order: on the pole first, then the two named MeterKinds places,
        // then a default wording for any other place.
        string place = MeterOnPole(v.Meter)
            ? StringTable.GetString9988()
            : MeterKinds.Place(v.Meter) == StringTable.GetString12319()
                ? StringTable.GetString14594()
                : MeterKinds.Place(v.Meter) == StringTable.GetString12320()
                    ? StringTable.GetString14593()
                    : StringTable.GetString14592();
        return $"{meter}{StringTable.GetString2726()}{name}{part}{StringTable.GetString14595()}{(phases == 3 ? StringTable.GetString14597() : StringTable.GetString14596())}{StringTable.GetString14598()}{place}{StringTable.GetString544()}{kind}";
    }

    /// <summary>
    /// With two physical branches each gets its own label. Otherwise the labels follow the meter
    /// nodes, so a split-metered board on one line still gets two labels, the heat one marked by
    /// giving it the heating part.
    /// </summary>
    public static List<string> BranchLabels(VruRecord v)
    {
        List<Branch> branches = Branches(v);
        if (branches.Count == 2)
        {
            return branches.Select(x => BranchLabel(v, x, x.Phases)).ToList();
        }
        return MeterNodes(v)
            .Select(x => BranchLabel(v, new Branch
            {
                Part = x.Item2 == StringTable.GetString14578() ? StringTable.GetString14577() : StringTable.GetString5200(),
                Phases = x.Item1
            }, x.Item1))
            .ToList();
    }

    /// <summary>
    /// Returns the entry-end symbol block, creating it on first use. The block holds a closed
    /// polyline of two vertices with bulge 1, that is two half arcs of a circle of diameter 0.5
    /// drawn with width 0.5, which shows as a filled round dot, plus one caption attribute centred
    /// below the origin.
    /// </summary>
    public static ObjectId EnsureEntryBlock(Database db, Transaction tr)
    {
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        if (bt.Has(StringTable.GetString3703()))
        {
            return bt[StringTable.GetString3703()];
        }
        // The block table is opened for read above and upgraded only when a new record has to be
        // added.
        bt.UpgradeOpen();
        var btr = new BlockTableRecord
        {
            Name = StringTable.GetString3703(),
            Origin = Point3d.Origin
        };
        ObjectId id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);
        var pipe = new Polyline { Closed = true };
        pipe.AddVertexAt(0, new Point2d(-0.25, 0.0), 1.0, 0.5, 0.5);
        pipe.AddVertexAt(1, new Point2d(0.25, 0.0), 1.0, 0.5, 0.5);
        AddToBlock(pipe);
        AddToBlock(new AttributeDefinition
        {
            Tag = StringTable.GetString14599(),
            Prompt = StringTable.GetString14599(),
            Position = new Point3d(0.0, -2.6, 0.0),
            Height = 2.0,
            Justify = AttachmentPoint.MiddleCenter,
            AlignmentPoint = new Point3d(0.0, -2.6, 0.0)
        });
        // Returning before the local function is declared is valid C#; AddToBlock only runs from
        // the calls above.
        return id;

        // Block contents go on a fixed layer with colour index 0 (ByBlock), so the colour comes
        // from each inserted reference.
        void AddToBlock(Entity entity)
        {
            entity.Layer = StringTable.GetString342();
            entity.ColorIndex = 0;
            btr.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
        }
    }

    /// <summary>
    /// Returns the regular board block, creating it on first use from the new-form frame, the half
    /// fill and the same caption attribute as the entry block. UpgradeBlock converts blocks built
    /// from the older frame and fill.
    /// </summary>
    public static ObjectId EnsureBlock(Database db, Transaction tr)
    {
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        if (bt.Has(StringTable.GetString5843()))
        {
            return bt[StringTable.GetString5843()];
        }
        bt.UpgradeOpen();
        var btr = new BlockTableRecord
        {
            Name = StringTable.GetString5843(),
            Origin = Point3d.Origin
        };
        ObjectId id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);
        var box = new Polyline { Closed = true };
        for (int i = 0; i < BoxNew.Length; i++)
        {
            box.AddVertexAt(i, BoxNew[i], 0.0, 0.0, 0.0);
        }
        AddToBlock(box);
        AddToBlock(NewFill());
        AddToBlock(new AttributeDefinition
        {
            Tag = StringTable.GetString14599(),
            Prompt = StringTable.GetString14599(),
            Position = new Point3d(0.0, -2.6, 0.0),
            Height = 2.0,
            Justify = AttachmentPoint.MiddleCenter,
            AlignmentPoint = new Point3d(0.0, -2.6, 0.0)
        });
        return id;

        void AddToBlock(Entity entity)
        {
            entity.Layer = StringTable.GetString342();
            entity.ColorIndex = 0;
            btr.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
        }
    }

    /// <summary>
    /// Builds a fresh Solid from the new-form corners; a Solid keeps its own points, so the shared
    /// array is not tied to the entity.
    /// </summary>
    private static Solid NewFill()
    {
        return new Solid(FillNew[0], FillNew[1], FillNew[2], FillNew[3]);
    }

    /// <summary>
    /// Compares the four solid corners in stored order within 1e-6; the same corners in a different
    /// order count as a different fill.
    /// </summary>
    private static bool SameFill(Solid solid, Point3d[] corners)
    {
        for (short i = 0; i < 4; i++)
        {
            if (solid.GetPointAt(i).DistanceTo(corners[i]) > 1e-6)
            {
                return false;
            }
        }
        return true;
    }

    // Перерисовка блока старой формы под новую рамку и заливку
    public static bool UpgradeBlock(Database db, Transaction tr, out bool changed)
    {
        changed = false;
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        if (!bt.Has(StringTable.GetString5843()))
        {
            return true;
        }
        var btr = (BlockTableRecord)tr.GetObject(bt[StringTable.GetString5843()], OpenMode.ForRead);
        var fills = new List<Solid>();
        foreach (ObjectId id in btr)
        {
            if (tr.GetObject(id, OpenMode.ForRead) is Solid solid)
            {
                fills.Add(solid);
            }
        }
        if (fills.Count != 1)
        {
            return false;
        }
        // A block already carrying the new fill is left untouched, so the method can run on every
        // open.
        if (SameFill(fills[0], FillNew))
        {
            return true;
        }
        if (!SameFill(fills[0], FillOld))
        {
            return false;
        }
        // Past this point the old fill is confirmed: it is erased, frames matching the old corners
        // get the new corners, and a new fill is added.
        btr.UpgradeOpen();
        fills[0].UpgradeOpen();
        fills[0].Erase();
        foreach (ObjectId id in btr)
        {
            // Only polylines whose vertex count and every corner match the old frame are moved;
            // any other polyline in the block stays as it is.
            if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline box) || box.NumberOfVertices != BoxOld.Length)
            {
                continue;
            }
            bool same = true;
            for (int i = 0; same && i < BoxOld.Length; i++)
            {
                same = box.GetPoint2dAt(i).GetDistanceTo(BoxOld[i]) < 1e-6;
            }
            if (!same)
            {
                continue;
            }
            box.UpgradeOpen();
            for (int i = 0; i < BoxNew.Length; i++)
            {
                box.SetPointAt(i, BoxNew[i]);
            }
        }
        // The replacement fill gets the same layer and ByBlock colour that EnsureBlock's local
        // helper gives new content.
        Solid fill = NewFill();
        fill.Layer = StringTable.GetString342();
        fill.ColorIndex = 0;
        btr.AppendEntity(fill);
        tr.AddNewlyCreatedDBObject(fill, true);
        changed = true;
        return true;
    }

    /// <summary>
    /// Turns automatically rotated boards by half a turn when their symbol faces away from their
    /// line, and returns how many turned. The line direction is taken from the service line's last
    /// segment, else an incoming cable's last segment, else an outgoing cable's first segment.
    /// </summary>
    public static int Orient(Database db, Transaction tr, List<VruRecord> vrus)
    {
        if (vrus.Count == 0)
        {
            return 0;
        }
        int turned = 0;
        // Service lines are read once for all boards; the orphan list is not needed here.
        Dictionary<ObjectId, ObjectId> lines = ReadServiceLines(db, tr, out _);
        List<KlLineRecord> klLines = CableLayout.AllLines(db, tr);
        foreach (VruRecord v in vrus)
        {
            if (v.ManualRotation)
            {
                continue;
            }
            Vector2d? direction = null;
            if (lines.TryGetValue(v.Id, out ObjectId lineId)
                && tr.GetObject(lineId, OpenMode.ForRead) is Polyline line && line.NumberOfVertices >= 2)
            {
                // A service line ends at the board, so last-but-one minus last vertex points from
                // the board back toward the pole.
                direction = line.GetPoint2dAt(line.NumberOfVertices - 2) - line.GetPoint2dAt(line.NumberOfVertices - 1);
            }
            if (direction == null)
            {
                KlLineRecord incoming = klLines.FirstOrDefault(x => x.EndId == v.Id);
                if (incoming != null && tr.GetObject(incoming.Id, OpenMode.ForRead) is Polyline inLine && inLine.NumberOfVertices >= 2)
                {
                    direction = inLine.GetPoint2dAt(inLine.NumberOfVertices - 2) - inLine.GetPoint2dAt(inLine.NumberOfVertices - 1);
                }
            }
            if (direction == null)
            {
                KlLineRecord outgoing = klLines.FirstOrDefault(x => x.StartId == v.Id);
                if (outgoing != null && tr.GetObject(outgoing.Id, OpenMode.ForRead) is Polyline outLine && outLine.NumberOfVertices >= 2)
                {
                    // An outgoing cable starts at the board, so the first segment is taken
                    // forward, again pointing away from the board along the line.
                    direction = outLine.GetPoint2dAt(1) - outLine.GetPoint2dAt(0);
                }
            }
            if (!direction.HasValue)
            {
                continue;
            }
            Vector2d dir = direction.Value;
            // A zero-length segment has no direction to compare with, so the board keeps its
            // rotation.
            if (dir.Length < 1e-9)
            {
                continue;
            }
            var br = (BlockReference)tr.GetObject(v.Id, OpenMode.ForRead);
            double rotation = br.Rotation;
            // The facing vector is the block's local down axis (0, -1) rotated by the block
            // rotation, reversed when the Y scale is mirrored. Example: rotation 0 and a line
            // coming from above, dir (0, 1), give a dot of -1, so the board turns to π and faces
            // (0, 1).
            double sign = br.ScaleFactors.Y < 0.0 ? -1 : 1;
            var facing = new Vector2d(Math.Sin(rotation) * sign, -Math.Cos(rotation) * sign);
            // The -0.02 margin leaves boards that sit almost square to the line alone instead of
            // flipping them back and forth.
            if (facing.DotProduct(dir.GetNormal()) >= -0.02)
            {
                continue;
            }
            br.UpgradeOpen();
            double flipped = rotation + Math.PI;
            // The angle is kept in [0, 2π): a rotation of 4.0 becomes 4.0 + π - 2π, about 0.858.
            br.Rotation = flipped >= 2 * Math.PI ? flipped - 2 * Math.PI : flipped;
            turned++;
        }
        return turned;
    }

    /// <summary>
    /// Detects boards the user rotated by hand since the last stored rotation and marks them
    /// manual, so Orient leaves them alone afterwards. Boards without a stored rotation only get
    /// one recorded and are not counted.
    /// </summary>
    public static int MarkTurned(Database db, Transaction tr, List<VruRecord> vrus, ProjectSettings s)
    {
        int marked = 0;
        foreach (VruRecord v in vrus)
        {
            if (v.ManualRotation)
            {
                continue;
            }
            if (!(tr.GetObject(v.Id, OpenMode.ForRead) is BlockReference br))
            {
                continue;
            }
            if (!v.SymbolRotation.HasValue)
            {
                v.SymbolRotation = br.Rotation;
                Write(db, tr, v, s);
                continue;
            }
            // The sine of the difference is near zero both for no change and for exactly half a
            // turn, so Orient's own flips are not taken for manual rotation.
            if (Math.Abs(Math.Sin(br.Rotation - v.SymbolRotation.Value)) < 1e-6)
            {
                continue;
            }
            v.SymbolRotation = br.Rotation;
            v.ManualRotation = true;
            Write(db, tr, v, s);
            marked++;
        }
        return marked;
    }

    /// <summary>
    /// Places a new board reference at the record's position, then stores the record on it. The
    /// entry end uses the entry block and all others the regular block; scale follows the pole
    /// block scale and the layer is created when missing.
    /// </summary>
    public static ObjectId Insert(Database db, Transaction tr, BlockTableRecord space, VruRecord vru, ProjectSettings s)
    {
        ObjectId blockId = vru.End == StringTable.GetString2315() ? EnsureEntryBlock(db, tr) : EnsureBlock(db, tr);
        var br = new BlockReference(vru.Position, blockId)
        {
            ScaleFactors = new Scale3d(Drawing.PoleBlockScale(s)),
            LayerId = Drawing.EnsureLayer(db, tr, StringTable.GetString13467(), 1)
        };
        ObjectId id = space.AppendEntity(br);
        tr.AddNewlyCreatedDBObject(br, true);
        foreach (ObjectId entityId in (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead))
        {
            // Each non-constant attribute definition gets its own attribute reference placed
            // through the block transform; constant ones stay in the block and need none.
            if (tr.GetObject(entityId, OpenMode.ForRead) is AttributeDefinition definition && !definition.Constant)
            {
                var attribute = new AttributeReference();
                attribute.SetAttributeFromBlock(definition, br.BlockTransform);
                br.AttributeCollection.AppendAttribute(attribute);
                tr.AddNewlyCreatedDBObject(attribute, true);
            }
        }
        // The id must be on the record before Write, which opens the block reference through it.
        vru.Id = id;
        // A view angle of 0 counts as unset and is replaced by the drawing's current view angle,
        // the same rule Write uses when it stores the angle.
        if (vru.ViewAngle == 0.0)
        {
            vru.ViewAngle = DrawingMath.GetViewAngle(db);
        }
        // The symbol is rotated by the snapping helper from its position and view angle, and that
        // angle is kept as SymbolRotation so MarkTurned can later tell manual turns apart.
        br.Rotation = AngleMath.SnapAngleNearPole(db, tr, vru.Position, s, vru.ViewAngle);
        vru.SymbolRotation = br.Rotation;
        Write(db, tr, vru, s);
        return id;
    }

    /// <summary>
    /// Rebuilds a board record from the block's stored dictionary and link. It returns null for
    /// null or erased ids, non-block objects and data of another kind. Each field has a default for
    /// a missing or unparsable value, and those defaults must match the values Write leaves out.
    /// </summary>
    public static VruRecord Read(Transaction tr, ObjectId id)
    {
        if (id.IsNull || id.IsErased)
        {
            return null;
        }
        if (!(tr.GetObject(id, OpenMode.ForRead) is BlockReference br))
        {
            return null;
        }
        Dictionary<string, string> d = NzStore.Read(tr, br);
        if (d == null || d.GetValueOrDefault(StringTable.GetString1397()) != StringTable.GetString3599())
        {
            return null;
        }
        ObjectId link = NzStore.ReadLink(tr, br);
        var v = new VruRecord();
        v.Id = id;
        v.Position = br.Position;
        v.Name = d.GetValueOrDefault(StringTable.GetString1221()) ?? StringTable.GetString30();
        // The stored link becomes the pole only while it is valid, not erased and in the same
        // database; otherwise the board counts as detached.
        v.PoleId = link.IsNull || link.IsErased || !link.IsValid || link.Database != br.Database ? ObjectId.Null : link;
        v.Cable = d.GetValueOrDefault(StringTable.GetString14353()) == StringTable.GetString1105();
        // Only the one stored value gives three phases; anything else, including a missing key,
        // gives one phase.
        v.Phases = d.GetValueOrDefault(StringTable.GetString12059()) == StringTable.GetString1980() ? 3 : 1;
        // NumberStyles.None accepts plain digits only, so a sign, spaces or decimals fall back to
        // section 16.
        v.Section = int.TryParse(d.GetValueOrDefault(StringTable.GetString11906()), NumberStyles.None, CultureInfo.InvariantCulture, out int section) ? section : 16;
        v.Material = d.GetValueOrDefault(StringTable.GetString14600()) == StringTable.GetString12097() ? StringTable.GetString12097() : StringTable.GetString3203();
        v.CableMark = d.GetValueOrDefault(StringTable.GetString2213()) ?? StringTable.GetString30();
        v.InGround = d.GetValueOrDefault(StringTable.GetString10786()) != StringTable.GetString3423();
        v.CableCores = int.TryParse(d.GetValueOrDefault(StringTable.GetString14601()), NumberStyles.None, CultureInfo.InvariantCulture, out int cores) && cores > 0 ? cores : 0;
        v.Circuit = int.TryParse(d.GetValueOrDefault(StringTable.GetString14602()), NumberStyles.None, CultureInfo.InvariantCulture, out int circuit) && circuit > 0 ? circuit : 1;
        // Without a stored meter kind the default is the same kind MeterOnPole tests for; a stored
        // one is normalised first.
        v.Meter = d.TryGetValue(StringTable.GetString14352(), out string meter) ? MeterKinds.Normalize(meter) : StringTable.GetString3107();
        v.CableEntry = d.GetValueOrDefault(StringTable.GetString14603()) ?? StringTable.GetString30();
        v.EntryGround = d.GetValueOrDefault(StringTable.GetString4263()) ?? StringTable.GetString30();
        string end = d.GetValueOrDefault(StringTable.GetString5486());
        // Only the first and third end kinds are kept; any other or missing value reads as the
        // second kind.
        v.End = end == StringTable.GetString2315() || end == StringTable.GetString10422() ? d[StringTable.GetString5486()] : StringTable.GetString3599();
        // Separate heat defaults to on; Write stores the key only when it is off.
        v.SeparateHeat = d.GetValueOrDefault(StringTable.GetString14604()) != StringTable.GetString342();
        // Heat phases are three unless the stored flag marks one, matching Write storing the key
        // only for values other than 3.
        v.HeatPhases = d.GetValueOrDefault(StringTable.GetString14605()) == StringTable.GetString13() ? 1 : 3;
        v.HeatSection = int.TryParse(d.GetValueOrDefault(StringTable.GetString14606()), NumberStyles.None, CultureInfo.InvariantCulture, out int heatSection) && heatSection > 0 ? heatSection : 16;
        v.PhasesManual = d.GetValueOrDefault(StringTable.GetString14607()) == StringTable.GetString13();
        v.Estate = d.GetValueOrDefault(StringTable.GetString14608()) == StringTable.GetString13();
        // TU power, group factor and the power values are kept only when positive (group factor
        // also at most 1); otherwise null, meaning not given.
        v.TuKw = double.TryParse(d.GetValueOrDefault(StringTable.GetString14609()), NumberStyles.Float, CultureInfo.InvariantCulture, out double tuKw) && tuKw > 0.0 ? tuKw : null;
        v.ViewAngle = double.TryParse(d.GetValueOrDefault(StringTable.GetString14610()), NumberStyles.Float, CultureInfo.InvariantCulture, out double viewAngle) ? viewAngle : 0.0;
        v.SymbolRotation = double.TryParse(d.GetValueOrDefault(StringTable.GetString14611()), NumberStyles.Float, CultureInfo.InvariantCulture, out double symbolRotation) ? symbolRotation : null;
        v.ManualRotation = d.GetValueOrDefault(StringTable.GetString14462()) == StringTable.GetString13();
        v.Building = d.GetValueOrDefault(StringTable.GetString14612()) ?? StringTable.GetString30();
        v.GpNumber = d.GetValueOrDefault(StringTable.GetString14613()) ?? StringTable.GetString30();
        v.Board = d.GetValueOrDefault(StringTable.GetString14614()) ?? StringTable.GetString30();
        v.GroupKo = double.TryParse(d.GetValueOrDefault(StringTable.GetString14615()), NumberStyles.Float, CultureInfo.InvariantCulture, out double groupKo) && groupKo > 0.0 && groupKo <= 1.0 ? groupKo : null;
        v.GroupKoSource = d.GetValueOrDefault(StringTable.GetString14616()) ?? StringTable.GetString30();
        string scope = d.GetValueOrDefault(StringTable.GetString14617());
        v.LoadScope = scope == StringTable.GetString5200() || scope == StringTable.GetString5231() ? d[StringTable.GetString14617()] : StringTable.GetString30();
        string mode = d.GetValueOrDefault(StringTable.GetString14618());
        v.InputMode = mode == StringTable.GetString1579() || mode == StringTable.GetString65() || mode == StringTable.GetString300() || mode == StringTable.GetString3107()
            ? d[StringTable.GetString14618()]
            : StringTable.GetString30();
        // Work input is stored as a small code: one stored value means 2, another means 1, and
        // anything else 0, so unknown text never yields a third mode.
        v.WorkInput = d.GetValueOrDefault(StringTable.GetString14619()) == StringTable.GetString672()
            ? 2
            : d.GetValueOrDefault(StringTable.GetString14619()) == StringTable.GetString13() ? 1 : 0;
        v.Em1Kw = ReadNumber(StringTable.GetString14620());
        v.Em2Kw = ReadNumber(StringTable.GetString14621());
        v.EmTotalKw = ReadNumber(StringTable.GetString14622());
        v.EmCos = ReadNumber(StringTable.GetString14623());
        v.EmKu = ReadNumber(StringTable.GetString14624());
        // Consumer rows are stored under the row key with indexes 0, 1, 2 and so on; reading stops
        // at the first missing index, so a gap hides every later row.
        for (int i = 0; d.TryGetValue(StringTable.GetString11917() + i.ToString(CultureInfo.InvariantCulture), out string row); i++)
        {
            v.Consumers.Add(Consumer.Parse(row));
        }
        string meterPole = d.GetValueOrDefault(StringTable.GetString14625());
        // The meter pole is stored as a hexadecimal handle, as Handle.ToString writes it, and is
        // used only when the handle still resolves to a live object.
        if (meterPole != null && meterPole.Length > 0
            && long.TryParse(meterPole, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle)
            && br.Database.TryGetObjectId(new Handle(handle), out ObjectId meterPoleId)
            && !meterPoleId.IsErased)
        {
            v.MeterPoleId = meterPoleId;
        }
        return v;

        // Unparsable, negative or NaN values become null; the !(value >= 0) form rejects NaN,
        // which a plain < 0 check would let through.
        double? ReadNumber(string key)
        {
            if (!double.TryParse(d.GetValueOrDefault(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || !(value >= 0.0))
            {
                return null;
            }
            return value;
        }
    }

    /// <summary>
    /// Checks the two power values against the total. With needTotal off and no total, both values
    /// or neither are required. Otherwise all three or none are required, and the total must lie
    /// between the larger value and the sum, within 1e-6. Example: 10 and 6 allow totals from 10 to
    /// 16; 8 or 17 produce a message.
    /// </summary>
    public static string EmProblem(double? p1, double? p2, double? total, bool needTotal = true)
    {
        if (!needTotal && !total.HasValue)
        {
            if (p1.HasValue == p2.HasValue)
            {
                return null;
            }
            return StringTable.GetString14626();
        }
        if (!p1.HasValue || !p2.HasValue || !total.HasValue)
        {
            if (!p1.HasValue && !p2.HasValue && !total.HasValue)
            {
                return null;
            }
            return StringTable.GetString14627();
        }
        double first = p1.Value;
        double second = p2.Value;
        double sum = total.Value;
        if (sum + 1e-6 < Math.Max(first, second))
        {
            return $"{StringTable.GetString14628()}{App.Num(sum, StringTable.GetString514())}{StringTable.GetString14629()}{App.Num(Math.Max(first, second), StringTable.GetString514())}{StringTable.GetString14630()}";
        }
        if (sum > first + second + 1e-6)
        {
            return $"{StringTable.GetString14628()}{App.Num(sum, StringTable.GetString514())}{StringTable.GetString14631()}{App.Num(first + second, StringTable.GetString514())}{StringTable.GetString14630()}";
        }
        return null;
    }

    /// <summary>
    /// The connective depends on whether the gap is the "nothing given" sentence that EmGap
    /// returns, so both sentence forms read correctly.
    /// </summary>
    public static string EmSentence(string gap)
    {
        return gap + (gap.StartsWith(StringTable.GetString14632(), StringComparison.Ordinal) ? StringTable.GetString1344() : StringTable.GetString14633()) + StringTable.GetString14634();
    }

    /// <summary>
    /// Lists what is missing or out of range among the power values and the power factor; null when
    /// all is valid. The first value must be above 0, the second at least 0, the total above 0 only
    /// when needed, and cos in (0, 1]. When nothing at all is given, a single fixed sentence is
    /// returned that EmSentence recognises by its start.
    /// </summary>
    public static string EmGap(double? p1, double? p2, double? total, double? cos, bool needTotal = true)
    {
        var missing = new List<string>();
        if (!(p1 > 0.0))
        {
            missing.Add(StringTable.GetString8018());
        }
        if (!(p2 >= 0.0))
        {
            missing.Add(StringTable.GetString8019());
        }
        if (needTotal && !(total > 0.0))
        {
            missing.Add(StringTable.GetString8020());
        }
        bool cosValid = cos > 0.0 && cos <= 1.0;
        if (!cosValid)
        {
            missing.Add(StringTable.GetString2393());
        }
        if (missing.Count == 0)
        {
            return null;
        }
        // This branch runs only when some check failed and no input was given at all, which gives
        // the fixed "nothing given" sentence.
        if (!p1.HasValue && !p2.HasValue && (!total.HasValue || !needTotal) && !cos.HasValue)
        {
            return StringTable.GetString14632();
        }
        string values = !needTotal
            ? FormatOptional(p1) + StringTable.GetString2726() + FormatOptional(p2)
            : $"{FormatOptional(p1)}{StringTable.GetString2726()}{FormatOptional(p2)}{StringTable.GetString2726()}{FormatOptional(total)}";
        string head;
        // When only cos was entered, the head shows just the cos value; otherwise it shows the
        // entered powers, and cos only when it is valid.
        if (!p1.HasValue && !p2.HasValue && (!needTotal || !total.HasValue))
        {
            head = StringTable.GetString14635() + FormatOptional(cos);
        }
        else
        {
            head = StringTable.GetString14636() + values + StringTable.GetString2411()
                + (cosValid ? StringTable.GetString14637() + App.Num(cos.Value, StringTable.GetString2051()) : StringTable.GetString30());
        }
        return head + StringTable.GetString14638() + string.Join(StringTable.GetString223(), missing);
    }

    /// <summary>
    /// Boards with Split set skip the total check, since needTotal is passed as !v.Split.
    /// </summary>
    public static string EmGap(VruRecord v)
    {
        return EmGap(v.Em1Kw, v.Em2Kw, v.EmTotalKw, v.EmCos, !v.Split);
    }

    /// <summary>
    /// Scans model space only, uses the DXF class name as a cheap filter before reading data, and
    /// keeps the references that Read accepts.
    /// </summary>
    public static List<VruRecord> All(Database db, Transaction tr)
    {
        var list = new List<VruRecord>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != StringTable.GetString599())
            {
                continue;
            }
            VruRecord v = Read(tr, id);
            if (v != null)
            {
                list.Add(v);
            }
        }
        return list;
    }

    /// <summary>
    /// Sets the project's default load-table rows on every house row still marked as using
    /// defaults, on boards, poles and existing compositions at both supply checks. Each changed
    /// object is written once and counted once. A missing or empty table set changes nothing.
    /// </summary>
    public static int ApplyDefaultHouseRows(Database db, Transaction tr, ProjectSettings s)
    {
        if (App.Tables is null || App.Tables.StpRows.Count == 0)
        {
            return 0;
        }
        // A default row no longer in the tables falls back to the first table row; the second
        // table falls back to its first row, and with no rows at all the second kind of row is
        // left unchanged.
        string stp = App.Tables.StpRows.Any(x => x.Key == s.DefaultHouseStp) ? s.DefaultHouseStp : App.Tables.StpRows[0].Key;
        IReadOnlyList<TableRow> spRows = App.Tables.SpRows(StringTable.GetString2366());
        string sp = spRows.Any(x => x.Key == s.DefaultHouseSp)
            ? s.DefaultHouseSp
            : spRows.FirstOrDefault()?.Key ?? StringTable.GetString30();
        int count = 0;
        foreach (VruRecord v in All(db, tr))
        {
            if (ApplyDefaults(v.Consumers))
            {
                Write(db, tr, v, s);
                count++;
            }
        }
        foreach (PoleRecord pole in Drawing.ReadPoles(db, tr, null))
        {
            if (ApplyDefaults(pole.Consumers))
            {
                Drawing.UpdatePole(db, tr, pole, s);
                count++;
            }
        }
        foreach (TpRecord tp in FeedChecks.All(db, tr))
        {
            // The non-short-circuit | makes sure both compositions get defaults even when the
            // first one already changed.
            if (ApplyDefaults(tp.Existing1.Composition) | ApplyDefaults(tp.Existing2.Composition))
            {
                FeedChecks.Write(db, tr, tp, s);
                count++;
            }
        }
        return count;

        bool ApplyDefaults(List<Consumer> consumers)
        {
            bool changed = false;
            foreach (Consumer consumer in consumers.Where(x => x.Kind == ConsumerKind.House && x.RowDefault))
            {
                if (consumer.StpRow != stp)
                {
                    consumer.StpRow = stp;
                    changed = true;
                }
                // The second row is set only on house rows with no degree or the degree used for
                // the lookup, so rows chosen for another degree are not overwritten.
                bool setSp = sp.Length > 0 && (consumer.SpDegree == "" || consumer.SpDegree == StringTable.GetString2366());
                if (setSp && consumer.SpRow != sp)
                {
                    consumer.SpDegree = StringTable.GetString2366();
                    consumer.SpRow = sp;
                    changed = true;
                }
            }
            return changed;
        }
    }

    /// <summary>
    /// Stores the record on the block and refreshes its look. Many keys are written only for
    /// non-default values, matching Read's defaults, so the data stays short. The block is then
    /// switched to the block for the end kind, rescaled when the scale differs, and every attribute
    /// gets the caption, height, style and placement.
    /// </summary>
    public static void Write(Database db, Transaction tr, VruRecord v, ProjectSettings s)
    {
        var br = (BlockReference)tr.GetObject(v.Id, OpenMode.ForWrite);
        var d = new Dictionary<string, string> { [StringTable.GetString1221()] = v.Name };
        d[StringTable.GetString14353()] = v.Cable ? StringTable.GetString1105() : StringTable.GetString3423();
        d[StringTable.GetString12059()] = v.Phases == 3 ? StringTable.GetString1980() : StringTable.GetString13();
        d[StringTable.GetString11906()] = v.Section.ToString(CultureInfo.InvariantCulture);
        d[StringTable.GetString14600()] = v.Material;
        d[StringTable.GetString2213()] = v.CableMark;
        d[StringTable.GetString10786()] = v.InGround ? StringTable.GetString4877() : StringTable.GetString3423();
        // Circuit 1, heat phases 3, heat section 16 and an empty text are the defaults Read
        // restores when a key is missing, so they are left out.
        if (v.Circuit != 1)
        {
            d[StringTable.GetString14602()] = v.Circuit.ToString(CultureInfo.InvariantCulture);
        }
        // Cores are stored only for cable services; Read gives 0 for overhead ones.
        if (v.Cable && v.CableCores > 0)
        {
            d[StringTable.GetString14601()] = v.CableCores.ToString(CultureInfo.InvariantCulture);
        }
        d[StringTable.GetString14352()] = MeterKinds.Normalize(v.Meter);
        if (v.CableEntry.Length > 0)
        {
            d[StringTable.GetString14603()] = v.CableEntry;
        }
        if (v.EntryGround.Length > 0)
        {
            d[StringTable.GetString4263()] = v.EntryGround;
        }
        d[StringTable.GetString5486()] = v.End;
        if (!v.SeparateHeat)
        {
            d[StringTable.GetString14604()] = StringTable.GetString342();
        }
        if (v.HeatPhases != 3)
        {
            d[StringTable.GetString14605()] = StringTable.GetString13();
        }
        if (v.HeatSection != 16)
        {
            d[StringTable.GetString14606()] = v.HeatSection.ToString(CultureInfo.InvariantCulture);
        }
        if (v.PhasesManual)
        {
            d[StringTable.GetString14607()] = StringTable.GetString13();
        }
        if (v.Estate)
        {
            d[StringTable.GetString14608()] = StringTable.GetString13();
        }
        if (v.TuKw > 0.0)
        {
            d[StringTable.GetString14609()] = v.TuKw.Value.ToString(StringTable.GetString1689(), CultureInfo.InvariantCulture);
        }
        if (v.ViewAngle != 0.0)
        {
            d[StringTable.GetString14610()] = v.ViewAngle.ToString(StringTable.GetString1689(), CultureInfo.InvariantCulture);
        }
        if (v.SymbolRotation.HasValue)
        {
            d[StringTable.GetString14611()] = v.SymbolRotation.Value.ToString(StringTable.GetString1689(), CultureInfo.InvariantCulture);
        }
        if (v.ManualRotation)
        {
            d[StringTable.GetString14462()] = StringTable.GetString13();
        }
        if (v.Building.Length > 0)
        {
            d[StringTable.GetString14612()] = v.Building;
        }
        if (v.GpNumber.Length > 0)
        {
            d[StringTable.GetString14613()] = v.GpNumber;
        }
        if (v.Board.Length > 0)
        {
            d[StringTable.GetString14614()] = v.Board;
        }
        if (v.GroupKo.HasValue)
        {
            d[StringTable.GetString14615()] = v.GroupKo.Value.ToString(StringTable.GetString1689(), CultureInfo.InvariantCulture);
        }
        if (v.LoadScope.Length > 0)
        {
            d[StringTable.GetString14617()] = v.LoadScope;
        }
        if (v.InputMode.Length > 0)
        {
            d[StringTable.GetString14618()] = v.InputMode;
        }
        if (v.WorkInput == 1 || v.WorkInput == 2)
        {
            d[StringTable.GetString14619()] = v.WorkInput.ToString(CultureInfo.InvariantCulture);
        }
        WriteNumber(StringTable.GetString14620(), v.Em1Kw);
        WriteNumber(StringTable.GetString14621(), v.Em2Kw);
        WriteNumber(StringTable.GetString14622(), v.EmTotalKw);
        WriteNumber(StringTable.GetString14623(), v.EmCos);
        WriteNumber(StringTable.GetString14624(), v.EmKu);
        // The source text is kept only together with a group factor; a source without a factor is
        // dropped.
        if (v.GroupKo.HasValue && v.GroupKoSource.Trim().Length > 0)
        {
            d[StringTable.GetString14616()] = v.GroupKoSource.Trim();
        }
        if (!v.MeterPoleId.IsNull && !v.MeterPoleId.IsErased)
        {
            // Stored as a hexadecimal handle, which Read parses with NumberStyles.HexNumber.
            d[StringTable.GetString14625()] = v.MeterPoleId.Handle.ToString();
        }
        // Consumers go under indexed keys from 0 without gaps, which is what Read's loop needs.
        for (int i = 0; i < v.Consumers.Count; i++)
        {
            d[StringTable.GetString11917() + i.ToString(CultureInfo.InvariantCulture)] = v.Consumers[i].Serialize();
        }
        // The sign label's marker is passed on through the new dictionary before storing, so
        // rewriting the data keeps the label link.
        SignLabels.KeepMark(tr, br, d);
        NzStore.Write(tr, br, StringTable.GetString3599(), d, v.PoleId);
        // The end kind can change between writes, so the block definition is picked again each
        // time; the same rule decides it in Insert.
        ObjectId blockId = v.End == StringTable.GetString2315() ? EnsureEntryBlock(db, tr) : EnsureBlock(db, tr);
        if (br.BlockTableRecord != blockId)
        {
            br.BlockTableRecord = blockId;
        }
        double scale = Drawing.PoleBlockScale(s);
        // Only the size of the X scale is compared, with a relative tolerance, so mirrored or
        // nearly equal scales are not rewritten for nothing.
        if (Math.Abs(Math.Abs(br.ScaleFactors.X) - scale) > 1e-9 * Math.Max(1.0, scale))
        {
            br.ScaleFactors = new Scale3d(scale);
        }
        ObjectId styleId = Labels.EnsureTextStyle(tr, db);
        double height = s.ToUnits(s.TextHeightM);
        bool hasLabel = SignLabels.HasLabel(db, tr, br.ObjectId);
        foreach (ObjectId attributeId in br.AttributeCollection)
        {
            if (!(tr.GetObject(attributeId, OpenMode.ForWrite) is AttributeReference attribute))
            {
                continue;
            }
            // When a separate sign label exists, the attribute is blanked so the caption is not
            // shown twice.
            attribute.TextString = FontSafe.Clean(hasLabel ? StringTable.GetString30() : Caption(v));
            attribute.Height = height;
            attribute.TextStyleId = styleId;
            attribute.Rotation = v.ViewAngle;
            attribute.Justify = AttachmentPoint.MiddleCenter;
            // The caption sits below the insertion point by 1.2 block units times the scale plus
            // one text height, turned by the view angle. Example: scale 1 and height 2.5 put it
            // 3.7 units below.
            attribute.AlignmentPoint = br.Position + DrawingMath.RotateOffset(0.0, -(1.2 * scale + height), v.ViewAngle);
            try
            {
                // Any exception from realigning is swallowed, so one attribute cannot stop the
                // write.
                attribute.AdjustAlignment(db);
            }
            catch
            {
            }
        }

        void WriteNumber(string key, double? value)
        {
            if (value.HasValue)
            {
                d[key] = value.Value.ToString(StringTable.GetString1689(), CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Picks the board's term from the end kind: the third kind gets one term, an overhead first
    /// kind gets another, and all other boards the general term.
    /// </summary>
    public static string Term(VruRecord v)
    {
        if (v.End == StringTable.GetString10422())
        {
            return StringTable.GetString2377();
        }
        if (v.End == StringTable.GetString2315() && !v.Cable)
        {
            return StringTable.GetString2376();
        }
        return StringTable.GetString2292();
    }

    /// <summary>
    /// Only the overhead entry term has a separate lower-case form; other terms are returned as
    /// they are.
    /// </summary>
    public static string TermLower(VruRecord v)
    {
        if (Term(v) == StringTable.GetString2376())
        {
            return StringTable.GetString2381();
        }
        return Term(v);
    }

    /// <summary>
    /// Builds the full title from the caption. An empty caption gives the term with a fixed suffix;
    /// a caption already starting with the term is used as it is; the general term gets a different
    /// prefix than the others.
    /// </summary>
    public static string Title(VruRecord v)
    {
        string caption = Caption(v);
        if (caption.Length == 0)
        {
            return Term(v) + StringTable.GetString14639();
        }
        if (caption.StartsWith(Term(v), StringComparison.Ordinal))
        {
            return caption;
        }
        if (Term(v) == StringTable.GetString2292())
        {
            return StringTable.GetString11506() + caption;
        }
        return Term(v) + StringTable.GetString1344() + caption;
    }

    /// <summary>
    /// A building's caption comes from its building fields; otherwise a non-blank name is cleaned
    /// as an address; otherwise the term plus a short consumer summary; otherwise the default
    /// string.
    /// </summary>
    public static string Caption(VruRecord v)
    {
        if (v.IsBuilding)
        {
            return BuildingTitle(v);
        }
        if (v.Name.Trim().Length > 0)
        {
            return CleanAddress(v.Name);
        }
        if (v.Consumers.Count > 0)
        {
            return Term(v) + StringTable.GetString1344() + ConsumerText.Short(v.Consumers);
        }
        return StringTable.GetString30();
    }

    /// <summary>
    /// Joins the building name, with the GP number in brackets, and the board text, skipping empty
    /// parts. Leading '№' and spaces are trimmed from the GP number before its own prefix is added,
    /// so the sign is not repeated.
    /// </summary>
    public static string BuildingTitle(VruRecord v)
    {
        string gp = v.GpNumber.Trim().Length > 0
            ? StringTable.GetString2216() + v.GpNumber.Trim().TrimStart('№', ' ') + StringTable.GetString14640()
            : StringTable.GetString30();
        string building = v.Building.Trim().Length > 0
            ? v.Building.Trim() + (gp.Length > 0 ? StringTable.Text710() + gp + StringTable.GetString371() : StringTable.GetString30())
            : gp;
        return string.Join(StringTable.GetString223(), new[] { building, v.Board.Trim() }.Where(x => x.Length > 0));
    }

    /// <summary>
    /// Fills building fields from the name for boards not yet marked as buildings: a name matching
    /// the board pattern sets Board from the pattern's two groups, upper-casing the first; any
    /// other name becomes Building.
    /// </summary>
    public static void BuildingFromName(VruRecord v)
    {
        if (v.IsBuilding || v.Name.Trim().Length == 0)
        {
            return;
        }
        System.Text.RegularExpressions.Match match = BoardName.Match(v.Name.Trim());
        if (match.Success)
        {
            v.Board = match.Groups[StringTable.GetString8109()].Value.ToUpperInvariant() + StringTable.GetString163() + match.Groups[StringTable.GetString1291()].Value;
            return;
        }
        v.Building = v.Name.Trim();
    }

    /// <summary>
    /// The plan shows the shortest identifying text: the board, then the GP number, then the
    /// building name.
    /// </summary>
    public static string BuildingPlanCaption(VruRecord v)
    {
        if (v.Board.Trim().Length > 0)
        {
            return v.Board.Trim();
        }
        if (v.GpNumber.Trim().Length > 0)
        {
            return StringTable.GetString2216() + v.GpNumber.Trim().TrimStart('№', ' ');
        }
        return v.Building.Trim();
    }

    /// <summary>
    /// Splits a name into street and number. A name that is only a number gives an empty street; a
    /// name without a recognised tail is all street; otherwise the two pattern groups are used,
    /// with trailing separators trimmed off the street.
    /// </summary>
    public static (string, string) SplitAddress(string name)
    {
        if (OnlyNumber.IsMatch(name.Trim()))
        {
            return (StringTable.GetString30(), name.Trim());
        }
        System.Text.RegularExpressions.Match match = AddressTail.Match(name.Trim());
        if (!match.Success)
        {
            return (name.Trim(), StringTable.GetString30());
        }
        return (match.Groups[StringTable.GetString4131()].Value.Trim().TrimEnd(AddressTrim), match.Groups[StringTable.GetString11671()].Value);
    }

    /// <summary>
    /// A name without a house number is trimmed of trailing separators; one with a number is
    /// rebuilt through JoinAddress so spacing is uniform.
    /// </summary>
    public static string CleanAddress(string name)
    {
        (string street, string number) = SplitAddress(name);
        if (number.Length <= 0)
        {
            return name.Trim().TrimEnd(AddressTrim);
        }
        return JoinAddress(street, number);
    }

    /// <summary>
    /// Trailing commas, dashes and spaces are trimmed off the street before joining; either part
    /// alone is returned without the separator.
    /// </summary>
    public static string JoinAddress(string street, string number)
    {
        street = street.Trim().TrimEnd(AddressTrim);
        number = number.Trim();
        if (street.Length == 0)
        {
            return number;
        }
        if (number.Length == 0)
        {
            return street;
        }
        return street + StringTable.GetString223() + number;
    }

    /// <summary>
    /// The house caption style applies only when the name has a house number and every consumer is
    /// a house; mixed or empty consumer lists keep the plain caption.
    /// </summary>
    public static string PlanCaption(VruRecord v, ProjectSettings s)
    {
        if (v.IsBuilding)
        {
            return BuildingPlanCaption(v);
        }
        string caption = Caption(v);
        (string street, string number) = SplitAddress(v.Name);
        bool housesOnly = v.Consumers.Count > 0 && v.Consumers.All(x => x.Kind == ConsumerKind.House);
        if (number.Length == 0 || !housesOnly)
        {
            return caption;
        }
        return HouseCaption(street, number, s.HouseLabelStyle);
    }

    /// <summary>
    /// Uses the house style when the name has a number, otherwise returns the cleaned name.
    /// </summary>
    public static string HouseCaption(string name, string style)
    {
        (string street, string number) = SplitAddress(name);
        if (number.Length != 0)
        {
            return HouseCaption(street, number, style);
        }
        return CleanAddress(name);
    }

    /// <summary>
    /// The style picks the form: the bare number, the number with one of two prefixes, or the full
    /// street and number. An unknown style gets the last prefix form, and a missing number gives
    /// the cleaned street.
    /// </summary>
    public static string HouseCaption(string street, string number, string style)
    {
        if (number.Length == 0)
        {
            return street.Trim().TrimEnd(AddressTrim);
        }
        if (style == StringTable.GetString11671())
        {
            return number;
        }
        if (style == StringTable.GetString10014())
        {
            return StringTable.GetString14641() + number;
        }
        if (style == StringTable.GetString9667())
        {
            return JoinAddress(street, number);
        }
        return StringTable.GetString14642() + number;
    }

    /// <summary>
    /// Summarises a pole's consumers. Unnamed ordinary houses are added into one count, lamps into
    /// another, and other rows are grouped by their text with counts added up. Houses come first,
    /// then the groups with a count suffix when above 1, then lamps. Example: unnamed houses with
    /// counts 1 and 2 and a 0-count lamp row give a house count of 3 and 1 lamp.
    /// </summary>
    public static string PoleConsumersCaption(IReadOnlyList<Consumer> list, string style)
    {
        var parts = new List<(string, int)>();
        int houses = 0;
        int lamps = 0;
        foreach (Consumer consumer in list)
        {
            // Counts below 1 are treated as one item.
            int count = Math.Max(1, consumer.Count);
            string suffix = consumer.SeparateProject ? StringTable.GetString2548() : StringTable.GetString30();
            if (consumer.Kind == ConsumerKind.Lamp)
            {
                lamps += count;
            }
            else if (consumer.Name.Trim().Length > 0)
            {
                AddPart((consumer.Kind == ConsumerKind.House ? HouseCaption(consumer.Name, style) : consumer.Name.Trim()) + suffix, count);
            }
            else if (consumer.Kind == ConsumerKind.House && suffix.Length == 0)
            {
                houses += count;
            }
            else
            {
                AddPart(ConsumerText.KindName(consumer.Kind) + suffix, count);
            }
        }
        var result = new List<string>();
        if (houses > 0)
        {
            result.Add(houses != 1 ? $"{StringTable.GetString14643()}{houses}" : StringTable.GetString9300());
        }
        result.AddRange(parts.Select(x => x.Item2 <= 1 ? x.Item1 : $"{x.Item1}{StringTable.GetString2538()}{x.Item2}"));
        if (lamps > 0)
        {
            result.Add($"{lamps}{StringTable.GetString14167()}");
        }
        return string.Join(StringTable.GetString223(), result);

        // Rows with the same text add up their counts and keep the position of their first
        // appearance.
        void AddPart(string text, int count)
        {
            int index = parts.FindIndex(x => x.Item1 == text);
            if (index >= 0)
            {
                parts[index] = (text, parts[index].Item2 + count);
                return;
            }
            parts.Add((text, count));
        }
    }

    /// <summary>
    /// Returns the fixed prefix with the smallest positive number not already used as a board name.
    /// Example: names with numbers 1 and 3 give 2.
    /// </summary>
    public static string NextName(Database db, Transaction tr)
    {
        var names = new HashSet<string>(All(db, tr).Select(x => x.Name));
        for (int i = 1; ; i++)
        {
            if (!names.Contains(StringTable.GetString14644() + i.ToString()))
            {
                return StringTable.GetString14644() + i.ToString();
            }
        }
    }

    /// <summary>
    /// Convenience overload for callers that do not need the heating lines.
    /// </summary>
    private static Dictionary<ObjectId, ObjectId> ReadServiceLines(Database db, Transaction tr, out List<ObjectId> orphans)
    {
        return ReadServiceLines(db, tr, out orphans, out _);
    }

    // Линии вводов по ВРУ: основные и отдельные линии отопления; линии без ВРУ или повторные — в orphans
    private static Dictionary<ObjectId, ObjectId> ReadServiceLines(Database db, Transaction tr, out List<ObjectId> orphans, out Dictionary<ObjectId, ObjectId> heatLines)
    {
        // Each board gets at most one main and one heating line. A line whose link is null,
        // erased, invalid or in another database, or whose board already has a line of the same
        // kind, goes to the orphan list; which duplicate is kept depends on model-space order.
        var lines = new Dictionary<ObjectId, ObjectId>();
        heatLines = new Dictionary<ObjectId, ObjectId>();
        orphans = new List<ObjectId>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != StringTable.GetString2775())
            {
                continue;
            }
            DBObject obj = tr.GetObject(id, OpenMode.ForRead);
            Dictionary<string, string> data = NzStore.Read(tr, obj);
            if (data?.GetValueOrDefault(StringTable.GetString1397()) != StringTable.Text860())
            {
                continue;
            }
            ObjectId vruId = NzStore.ReadLink(tr, obj);
            // A line is a heating line when its data carries the heating part mark; all other
            // lines of this kind are main lines.
            Dictionary<ObjectId, ObjectId> target = data.GetValueOrDefault(StringTable.GetString7331()) == StringTable.GetString14577() ? heatLines : lines;
            if (vruId.IsNull || vruId.IsErased || !vruId.IsValid || vruId.Database != db || target.ContainsKey(vruId))
            {
                orphans.Add(id);
            }
            else
            {
                target[vruId] = id;
            }
        }
        return lines;
    }

    /// <summary>
    /// Pairs each branch with its drawn line: the heating branch with the heating line, the main
    /// branch with the main line. Branches without a line are left out.
    /// </summary>
    public static List<(Branch, ObjectId)> BranchLines(Database db, Transaction tr, VruRecord v)
    {
        Dictionary<ObjectId, ObjectId> lines = ReadServiceLines(db, tr, out _, out Dictionary<ObjectId, ObjectId> heatLines);
        var result = new List<(Branch, ObjectId)>();
        foreach (Branch branch in Branches(v))
        {
            if ((branch.Part == StringTable.GetString14577() ? heatLines : lines).TryGetValue(v.Id, out ObjectId lineId))
            {
                result.Add((branch, lineId));
            }
        }
        return result;
    }

    /// <summary>
    /// Only a heating branch with its own drawn line is measured from that line; every other case
    /// uses the main service length.
    /// </summary>
    public static double? BranchLengthM(Database db, Transaction tr, VruRecord v, Branch b, ProjectSettings s)
    {
        if (b.Part != StringTable.GetString14577())
        {
            return LengthM(db, tr, v, s);
        }
        ReadServiceLines(db, tr, out _, out Dictionary<ObjectId, ObjectId> heatLines);
        if (!heatLines.TryGetValue(v.Id, out ObjectId lineId))
        {
            return LengthM(db, tr, v, s);
        }
        return ((Polyline)tr.GetObject(lineId, OpenMode.ForRead)).Length * s.MetersPerUnit.GetValueOrDefault(1.0);
    }

    /// <summary>
    /// Lists main service lines only for boards that still have a pole; lines of detached boards
    /// are left out.
    /// </summary>
    public static List<(ObjectId, VruRecord)> ServiceLines(Database db, Transaction tr)
    {
        Dictionary<ObjectId, ObjectId> lines = ReadServiceLines(db, tr, out _);
        var result = new List<(ObjectId, VruRecord)>();
        foreach (VruRecord v in All(db, tr))
        {
            if (!v.PoleId.IsNull && lines.TryGetValue(v.Id, out ObjectId lineId))
            {
                result.Add((lineId, v));
            }
        }
        return result;
    }

    /// <summary>
    /// Overhead services look up the span limit by cores (4 for three-phase, else 2), section and
    /// ice; cable services have no span limit and give null.
    /// </summary>
    public static double? MaxServiceSpanM(VruRecord v, ProjectSettings s)
    {
        if (v.Cable)
        {
            return null;
        }
        return App.Tables.ServiceMaxSpanM(v.Phases == 3 ? 4 : 2, v.Section, s.Ice);
    }

    /// <summary>
    /// Same lookup as MaxServiceSpanM but in the branch span table.
    /// </summary>
    public static double? MaxBranchSpanM(VruRecord v, ProjectSettings s)
    {
        if (v.Cable)
        {
            return null;
        }
        return App.Tables.BranchMaxSpanM(v.Phases == 3 ? 4 : 2, v.Section, s.Ice);
    }

    /// <summary>
    /// Returns null for detached boards. Otherwise it uses the drawn service line's length or,
    /// without a line, the straight 3D distance from pole to board; drawing units are turned into
    /// metres with a default factor of 1.
    /// </summary>
    public static double? LengthM(Database db, Transaction tr, VruRecord v, ProjectSettings s)
    {
        if (v.PoleId.IsNull)
        {
            return null;
        }
        if (ReadServiceLines(db, tr, out _).TryGetValue(v.Id, out ObjectId lineId))
        {
            return ((Polyline)tr.GetObject(lineId, OpenMode.ForRead)).Length * s.MetersPerUnit.GetValueOrDefault(1.0);
        }
        PoleRecord pole = Drawing.ReadPole(tr, v.PoleId);
        if (pole == null)
        {
            return null;
        }
        return pole.Position.DistanceTo(v.Position) * s.MetersPerUnit.GetValueOrDefault(1.0);
    }

    /// <summary>
    /// Brings all service lines in line with the boards. Orphan lines are erased first; then each
    /// board gets its own guarded transaction so a failure or locked layer on one board does not
    /// stop the rest; house and install labels are synced last. Returns the number of boards whose
    /// pole was found.
    /// </summary>
    public static int SyncLines(Database db, Transaction tr, ProjectSettings s)
    {
        Dictionary<ObjectId, ObjectId> lines;
        Dictionary<ObjectId, ObjectId> heatLines;
        List<ObjectId> orphans;
        using (TraceLog.MeasureScope(StringTable.GetString14645()))
        {
            lines = ReadServiceLines(db, tr, out orphans, out heatLines);
        }
        bool locked = LayerGuard.HasLockedLayers(db);
        foreach (ObjectId orphan in orphans)
        {
            LayerGuard.TryRunTransaction(tr, locked, StringTable.GetString14646(), t => t.GetObject(orphan, OpenMode.ForWrite).Erase());
        }
        int count = 0;
        // Built only when the first service-branch route is met and then reused for all later
        // boards.
        Dictionary<ObjectId, List<VruRecord>> branchVrus = null;
        List<VruRecord> vrus;
        using (TraceLog.MeasureScope(StringTable.GetString14647()))
        {
            vrus = All(db, tr);
        }
        // Disposed by hand after the loop instead of with a using block; it times the per-board
        // pass only.
        IDisposable scope = TraceLog.MeasureScope(StringTable.GetString14648());
        foreach (VruRecord vru in vrus)
        {
            LayerGuard.TryRunTransaction(tr, locked, () =>
            {
                string name = vru.Name;
                return StringTable.GetString11968() + (name != null && name.Length > 0 ? StringTable.GetString53() + name : StringTable.GetString30());
            }, t => SyncLine(t, vru));
        }
        scope.Dispose();
        using (TraceLog.MeasureScope(StringTable.GetString14649()))
        {
            LayerGuard.TryRunTransaction(tr, locked, StringTable.GetString14650(), t => HouseLabels.Sync(db, t, s));
        }
        using (TraceLog.MeasureScope(StringTable.GetString14651()))
        {
            LayerGuard.TryRunTransaction(tr, locked, StringTable.GetString14652(), t => InstallLabels.Sync(db, t, s));
        }
        return count;

        // Syncs one board. A missing pole erases the lines and clears the link. A heating line
        // exists only for two-branch boards. A service-branch route gets its section and core
        // count from all boards on it. The main line is then created or moved so it runs from the
        // pole to the board, with layer and linetype set.
        void SyncLine(Transaction t, VruRecord v)
        {
            PoleRecord pole = v.PoleId.IsNull ? null : Drawing.ReadPole(t, v.PoleId);
            lines.TryGetValue(v.Id, out ObjectId lineId);
            heatLines.TryGetValue(v.Id, out ObjectId heatLineId);
            bool twoBranches = pole != null && Branches(v).Count == 2;
            // A leftover heating line is erased as soon as the board stops having two branches,
            // including when the pole is gone.
            if (!heatLineId.IsNull && !twoBranches)
            {
                t.GetObject(heatLineId, OpenMode.ForWrite).Erase();
                heatLineId = ObjectId.Null;
            }
            if (pole == null)
            {
                if (!lineId.IsNull)
                {
                    t.GetObject(lineId, OpenMode.ForWrite).Erase();
                }
                // Clearing the link is written back so the board is stored as detached.
                if (!v.PoleId.IsNull)
                {
                    v.PoleId = ObjectId.Null;
                    Write(db, t, v, s);
                }
                return;
            }
            if (twoBranches)
            {
                var polePoint = new Point2d(pole.Position.X, pole.Position.Y);
                var housePoint = new Point2d(v.Position.X, v.Position.Y);
                Vector2d along = housePoint - polePoint;
                // The heating line ends one pole diameter to the side of the board, perpendicular
                // to the pole-to-board direction, so the two lines do not overlap. When pole and
                // board coincide, the offset points along +Y.
                Vector2d offset = along.Length > 1e-9
                    ? new Vector2d(-along.Y, along.X).GetNormal() * s.ToUnits(s.PoleDiameterM)
                    : new Vector2d(0.0, s.ToUnits(s.PoleDiameterM));
                Point2d heatEnd = housePoint + offset;
                Polyline heatLine;
                if (heatLineId.IsNull)
                {
                    heatLine = new Polyline { Elevation = pole.Position.Z };
                    heatLine.AddVertexAt(0, polePoint, 0.0, 0.0, 0.0);
                    heatLine.AddVertexAt(1, heatEnd, 0.0, 0.0, 0.0);
                    var owner = (BlockReference)t.GetObject(v.Id, OpenMode.ForRead);
                    ((BlockTableRecord)t.GetObject(owner.OwnerId, OpenMode.ForWrite)).AppendEntity(heatLine);
                    t.AddNewlyCreatedDBObject(heatLine, true);
                    // The new heating line is tagged with the heating part and linked to the
                    // board, which is how ReadServiceLines files it under heating lines.
                    NzStore.Write(t, heatLine, StringTable.Text860(), new Dictionary<string, string> { [StringTable.GetString7331()] = StringTable.GetString14577() }, v.Id);
                }
                else
                {
                    heatLine = (Polyline)t.GetObject(heatLineId, OpenMode.ForRead);
                    // The line is rewritten only when it has extra vertices or an end has moved,
                    // so unchanged lines are not opened for write.
                    if (heatLine.NumberOfVertices > 2
                        || heatLine.GetPoint2dAt(0).GetDistanceTo(polePoint) > 1e-9
                        || heatLine.GetPoint2dAt(heatLine.NumberOfVertices - 1).GetDistanceTo(heatEnd) > 1e-9)
                    {
                        heatLine.UpgradeOpen();
                        while (heatLine.NumberOfVertices > 2)
                        {
                            // Removing vertex 1 repeatedly leaves only the first and last vertex.
                            heatLine.RemoveVertexAt(1);
                        }
                        if (heatLine.GetPoint2dAt(0).GetDistanceTo(polePoint) > 1e-9)
                        {
                            heatLine.SetPointAt(0, polePoint);
                        }
                        if (heatLine.GetPoint2dAt(1).GetDistanceTo(heatEnd) > 1e-9)
                        {
                            heatLine.SetPointAt(1, heatEnd);
                        }
                    }
                }
                ObjectId heatLayer = Drawing.EnsureLayer(db, t, StringTable.GetString13427(), 3);
                if (heatLine.LayerId != heatLayer)
                {
                    if (!heatLine.IsWriteEnabled)
                    {
                        heatLine.UpgradeOpen();
                    }
                    heatLine.LayerId = heatLayer;
                }
            }
            count++;
            if (!v.Cable && !pole.RouteId.IsNull)
            {
                RouteInfo route = Drawing.ReadRoute(t, pole.RouteId, s);
                if (route != null && route.ServiceBranch)
                {
                    branchVrus ??= VrusByRoute(db, t);
                    List<VruRecord> onRoute = branchVrus.TryGetValue(pole.RouteId, out List<VruRecord> found)
                        ? found
                        : new List<VruRecord> { v };
                    // The route takes the largest branch section of all boards on it, and 2 cores
                    // only when it serves one board with no three-phase branch; otherwise 4. A
                    // route not in the group (no entry) is sized from this board alone.
                    int section = onRoute.Max(x => Branches(x).Max(b => b.Section));
                    int cores = onRoute.Count <= 1 && !onRoute.Any(x => Branches(x).Any(b => b.Phases == 3)) ? 2 : 4;
                    if (route.Section != section || route.Cores != cores)
                    {
                        // In the route data, four cores are marked by removing the two-core key;
                        // two cores are marked by storing it.
                        Drawing.UpdateRouteData(t, (Polyline)t.GetObject(pole.RouteId, OpenMode.ForWrite), data =>
                        {
                            data[StringTable.Text849()] = section.ToString(CultureInfo.InvariantCulture);
                            if (cores == 4)
                            {
                                data.Remove(StringTable.GetString3595());
                                return;
                            }
                            data[StringTable.GetString3595()] = StringTable.GetString672();
                        });
                        Drawing.ApplyWidths(db, t, pole.RouteId, s);
                    }
                    // Poles of the one mark prefix on the route are switched to variant 1 for four
                    // cores and variant 0 for two, and rewritten only when that changes.
                    int variant = cores == 4 ? 1 : 0;
                    foreach ((PoleRecord, double) entry in Drawing.OwnPolesOnRoute(db, t, (Polyline)t.GetObject(pole.RouteId, OpenMode.ForRead), s))
                    {
                        PoleRecord routePole = entry.Item1;
                        if (routePole.Mark.StartsWith(StringTable.GetString3234(), StringComparison.Ordinal) && routePole.Variant != variant)
                        {
                            routePole.Variant = variant;
                            Drawing.UpdatePole(db, t, routePole, s);
                        }
                    }
                }
            }
            var start = new Point2d(pole.Position.X, pole.Position.Y);
            var end = new Point2d(v.Position.X, v.Position.Y);
            Polyline line;
            if (lineId.IsNull)
            {
                line = new Polyline { Elevation = pole.Position.Z };
                line.AddVertexAt(0, start, 0.0, 0.0, 0.0);
                line.AddVertexAt(1, end, 0.0, 0.0, 0.0);
                var owner = (BlockReference)t.GetObject(v.Id, OpenMode.ForRead);
                ((BlockTableRecord)t.GetObject(owner.OwnerId, OpenMode.ForWrite)).AppendEntity(line);
                t.AddNewlyCreatedDBObject(line, true);
                NzStore.Write(t, line, StringTable.Text860(), new Dictionary<string, string>(), v.Id);
            }
            else
            {
                line = (Polyline)t.GetObject(lineId, OpenMode.ForRead);
                // && binds tighter than ||, so extra vertices are trimmed only on overhead lines,
                // while moved ends are fixed for both kinds; cable lines keep their middle
                // vertices as routing.
                if (!v.Cable && line.NumberOfVertices > 2
                    || line.GetPoint2dAt(0).GetDistanceTo(start) > 1e-9
                    || line.GetPoint2dAt(line.NumberOfVertices - 1).GetDistanceTo(end) > 1e-9)
                {
                    line.UpgradeOpen();
                    if (!v.Cable)
                    {
                        while (line.NumberOfVertices > 2)
                        {
                            line.RemoveVertexAt(1);
                        }
                    }
                    if (line.GetPoint2dAt(0).GetDistanceTo(start) > 1e-9)
                    {
                        line.SetPointAt(0, start);
                    }
                    // After trimming, last is 1 for overhead lines; for cables it is the last of
                    // the kept vertices.
                    int last = line.NumberOfVertices - 1;
                    if (line.GetPoint2dAt(last).GetDistanceTo(end) > 1e-9)
                    {
                        line.SetPointAt(last, end);
                    }
                }
            }
            ObjectId layer = Drawing.EnsureLayer(db, t, StringTable.GetString13427(), 3);
            if (line.LayerId != layer)
            {
                if (!line.IsWriteEnabled)
                {
                    line.UpgradeOpen();
                }
                line.LayerId = layer;
            }
            // Overhead lines use the ByLayer linetype; cable lines take the first linetype whose
            // upper-case name is one of three names, falling back to ByLayer when none is loaded.
            ObjectId linetype = db.ByLayerLinetype;
            if (v.Cable)
            {
                var linetypes = (LinetypeTable)t.GetObject(db.LinetypeTableId, OpenMode.ForRead);
                linetype = linetypes.Cast<ObjectId>()
                    .Select(x => (LinetypeTableRecord)t.GetObject(x, OpenMode.ForRead))
                    .FirstOrDefault(x =>
                    {
                        string upper = x.Name.ToUpperInvariant();
                        return upper == StringTable.GetString12041() || upper == StringTable.GetString12042() || upper == StringTable.GetString13736();
                    })?.ObjectId ?? db.ByLayerLinetype;
            }
            if (line.LinetypeId != linetype)
            {
                if (!line.IsWriteEnabled)
                {
                    line.UpgradeOpen();
                }
                line.LinetypeId = linetype;
            }
        }
    }

    /// <summary>
    /// Finds the board that a service polyline belongs to through its stored link; null for invalid
    /// ids, other objects, other data kinds or broken links.
    /// </summary>
    public static VruRecord OfService(Transaction tr, ObjectId id)
    {
        if (id.IsNull || id.IsErased || !id.IsValid)
        {
            return null;
        }
        if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline line) || NzStore.Kind(tr, line) != StringTable.Text860())
        {
            return null;
        }
        ObjectId vruId = NzStore.ReadLink(tr, line);
        if (!vruId.IsNull && !vruId.IsErased && vruId.IsValid && vruId.Database == id.Database)
        {
            return Read(tr, vruId);
        }
        return null;
    }

    /// <summary>
    /// Boards closer than one and a half pole diameters count as the same place. Example: a 0.3 m
    /// pole in metre units gives 0.45.
    /// </summary>
    public static double SamePlaceUnits(ProjectSettings s) => s.ToUnits(s.PoleDiameterM) * 1.5;

    /// <summary>
    /// Returns the board closest to the point within the same-place distance, ignoring elevation,
    /// or null.
    /// </summary>
    public static VruRecord HouseAt(Database db, Transaction tr, Point3d at, ProjectSettings s)
    {
        return All(db, tr)
            .Where(x => Flat(x.Position).DistanceTo(Flat(at)) <= SamePlaceUnits(s))
            .OrderBy(x => Flat(x.Position).DistanceTo(Flat(at)))
            .FirstOrDefault();
    }

    /// <summary>
    /// Elevation is dropped so distances are measured in the plan view only.
    /// </summary>
    private static Point3d Flat(Point3d point) => new Point3d(point.X, point.Y, 0.0);

    /// <summary>
    /// Finds an older board at the same place, older meaning a lower handle; the oldest one is
    /// returned, or null when this board is the oldest.
    /// </summary>
    public static VruRecord EarlierTwin(Database db, Transaction tr, VruRecord v, ProjectSettings s)
    {
        return All(db, tr)
            .Where(x => x.Id != v.Id
                && x.Id.Handle.Value < v.Id.Handle.Value
                && Flat(x.Position).DistanceTo(Flat(v.Position)) <= SamePlaceUnits(s))
            .OrderBy(x => x.Id.Handle.Value)
            .FirstOrDefault();
    }

    /// <summary>
    /// Keeps one board per place: boards are taken in handle order and skipped when within the
    /// same-place distance of one already kept, so the oldest survives.
    /// </summary>
    public static List<VruRecord> Distinct(IEnumerable<VruRecord> vrus, ProjectSettings s)
    {
        var result = new List<VruRecord>();
        foreach (VruRecord v in vrus.OrderBy(x => x.Id.Handle.Value))
        {
            if (!result.Any(x => Flat(x.Position).DistanceTo(Flat(v.Position)) <= SamePlaceUnits(s)))
            {
                result.Add(v);
            }
        }
        return result;
    }

    /// <summary>
    /// Checks only overhead services with a known length. A temporary consumer carrying the phases,
    /// section and length is passed to the tables' check, and its message is wrapped with the board
    /// title.
    /// </summary>
    public static string Warning(Database db, Transaction tr, VruRecord v, ProjectSettings s)
    {
        if (v.Cable)
        {
            return null;
        }
        double? length = LengthM(db, tr, v, s);
        if (!length.HasValue)
        {
            return null;
        }
        var consumer = new Consumer
        {
            Phases = v.Phases,
            ServiceSection = v.Section,
            ServiceLengthM = length.Value
        };
        string warning = App.Tables.ServiceWarning(consumer, s.Ice);
        if (warning != null)
        {
            return Norms385.L($"{Title(v)}{StringTable.GetString1342()}{warning}{StringTable.GetString14653()}{StringTable.GetString10399()}");
        }
        return null;
    }

    /// <summary>
    /// Builds the calculation node for a board, keyed by the handle text. A two-branch board gets
    /// length 0, three phases and one part per branch: the main part carries the consumers without
    /// heating and hot water, and the heating part carries all consumers minus those, which leaves
    /// just the heat load.
    /// </summary>
    public static CalcNode ToNode(Database db, Transaction tr, VruRecord v, string parentNode, ProjectSettings s)
    {
        List<Branch> branches = Branches(v);
        var node = new CalcNode
        {
            Id = v.Id.Handle.ToString(),
            Name = Title(v),
            ParentId = parentNode,
            LengthM = LengthM(db, tr, v, s).GetValueOrDefault(),
            Section = v.Section,
            Phases = branches[0].Phases == 3 ? 3 : 1,
            WireText = v.Cable ? v.WireText : BranchWire(v, branches[0])
        };
        if (branches.Count == 2)
        {
            node.LengthM = 0.0;
            node.Phases = 3;
            node.WireText = StringTable.GetString14654() + string.Join(StringTable.GetString223(), branches.Select(x => BranchWire(v, x)));
            // Heating and hot water are cleared only on house copies; other consumer kinds keep
            // their full load on the main part.
            List<Consumer> withoutHeat = v.Consumers.Select(x =>
            {
                Consumer copy = x.Clone();
                if (copy.Kind == ConsumerKind.House)
                {
                    copy.HeatingKw = null;
                    copy.HotWaterKw = null;
                }
                return copy;
            }).ToList();
            foreach (Branch branch in branches)
            {
                var part = new ServicePart
                {
                    Name = node.Name + StringTable.GetString223() + branch.Title,
                    LengthM = BranchLengthM(db, tr, v, branch, s).GetValueOrDefault(),
                    Section = branch.Section,
                    Phases = branch.Phases
                };
                if (branch.Part == StringTable.GetString14576())
                {
                    part.Consumers.AddRange(withoutHeat);
                }
                else
                {
                    part.Consumers.AddRange(v.Consumers);
                    part.Minus.AddRange(withoutHeat);
                }
                node.Parts.Add(part);
            }
            // The node keeps the full consumer list while its parts split the load between the
            // branches.
            node.Consumers.AddRange(v.Consumers);
            return node;
        }
        if (v.Cable)
        {
            // For cable services the wire is looked up by material, section, laying, phases and
            // ampacity document; a failed lookup sets the section to 0.
            node.Wire = NetCalc.Reference.CableWire(v.Material, v.Section, v.InGround, v.Phases == 3 ? 3 : 1, s.AmpacityDoc);
            if (node.Wire is null)
            {
                node.Section = 0;
            }
        }
        node.Consumers.AddRange(v.Consumers);
        return node;
    }

    /// <summary>
    /// Old frame, 4 by 2.4 units, centred on the origin; UpgradeBlock compares existing frames with
    /// these corners.
    /// </summary>
    private static readonly Point2d[] BoxOld =
    {
        new Point2d(-2.0, -1.2), new Point2d(2.0, -1.2), new Point2d(2.0, 1.2), new Point2d(-2.0, 1.2)
    };

    /// <summary>
    /// New frame, 4 by 2 units; new blocks use these corners, and UpgradeBlock moves old frames to
    /// them.
    /// </summary>
    private static readonly Point2d[] BoxNew =
    {
        new Point2d(-2.0, -1.0), new Point2d(2.0, -1.0), new Point2d(2.0, 1.0), new Point2d(-2.0, 1.0)
    };

    /// <summary>
    /// Old fill over the left half of the old frame (x from -2 to 0). The corners follow the Solid
    /// order, where the third and fourth points form the far edge.
    /// </summary>
    private static readonly Point3d[] FillOld =
    {
        new Point3d(-2.0, -1.2, 0), new Point3d(0.0, -1.2, 0), new Point3d(-2.0, 1.2, 0), new Point3d(0.0, 1.2, 0)
    };

    /// <summary>
    /// New fill over the lower half of the new frame (y from -1 to 0), in the same Solid corner
    /// order.
    /// </summary>
    private static readonly Point3d[] FillNew =
    {
        new Point3d(-2.0, -1.0, 0), new Point3d(2.0, -1.0, 0), new Point3d(-2.0, 0, 0), new Point3d(2.0, 0, 0)
    };

    private static readonly System.Text.RegularExpressions.Regex BoardName = new System.Text.RegularExpressions.Regex(
        StringTable.GetString14655(), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

    // Адрес разбивается на улицу и номер дома
    private static readonly System.Text.RegularExpressions.Regex AddressTail = new System.Text.RegularExpressions.Regex(
        StringTable.GetString14656(), System.Text.RegularExpressions.RegexOptions.Compiled);
    /// <summary>
    /// Characters trimmed from the end of a street: comma, the three dash forms and space.
    /// </summary>
    private static readonly char[] AddressTrim = { ',', '-', '–', '—', ' ' };

    // Только номер дома без улицы
    public static readonly System.Text.RegularExpressions.Regex OnlyNumber = new System.Text.RegularExpressions.Regex(StringTable.GetString14657(), System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// A missing value gets a fixed placeholder; others are formatted with the shared number
    /// format.
    /// </summary>
    internal static string FormatOptional(double? value)
    {
        if (!value.HasValue)
        {
            return StringTable.GetString2398();
        }
        return App.Num(value.Value, StringTable.GetString514());
    }

    /// <summary>
    /// One physical feeder of a board. Part tells the main branch from the heating branch; the
    /// defaults are one phase and section 16.
    /// </summary>
    public sealed class Branch
    {
        /// <summary>
        /// Two cores for any phase count other than three, four for three phases.
        /// </summary>
        public int Cores => Phases != 3 ? 2 : 4;

        public string Part = StringTable.GetString5200();
        public int Phases = 1;
        public int Section = 16;
        public string Title = StringTable.GetString30();
    }

    /// <summary>Кабельная линия питает опору: один из её концов — на этой опоре.</summary>
    public static bool FeedsPole(KlLineRecord line, PoleRecord pole, ProjectSettings s) =>
        line != null && pole != null && (line.StartId == pole.Id || line.EndId == pole.Id);
}
