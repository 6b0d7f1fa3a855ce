/*
 * Builds the text card drawn for a node of the scheme. BuildRows turns the node's own consumers,
 * then each of its service branches, into CardRow records, taking power, voltage drop and
 * short-circuit current from the calculation results. BuildTable lays those rows out as a label
 * column plus one column per row, estimates sizes from character counts, and flags cells whose
 * voltage drop is over the reference limit. BuildTotalLine writes a one-line summary and advances
 * the shared markNo counter, so the order of calls sets the mark numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public static partial class Scheme
{
    private sealed partial class DrawContext
    {
        /// <summary>
        /// Строки карточки узла: сначала потребители самого узла, затем его ответвления.
        /// </summary>
        internal List<CardRow> BuildRows(LayoutNode node, CalcInput input, CalcResult result, Dictionary<string, ServiceResult> services)
        {
            NodeContext context = new NodeContext();
            context.Node2 = node;
            List<CardRow> rows = new List<CardRow>();

            // Each consumer gives at most one row, and these rows come before the rows for service
            // branches.
            foreach (Consumer consumer in context.Node2.Node.Consumers)
            {
                ConsumerContext consumerContext = new ConsumerContext();
                consumerContext.Holder = context;
                // In compact mode lighting consumers are skipped and get no row at all.
                if (compact && consumer.Kind == ConsumerKind.Lighting)
                {
                    continue;
                }

                // An empty consumer name falls back to the kind name. That name, joined to the
                // node Id with a separator, is the key used to look up the service result.
                string name = consumer.Name.Length > 0 ? consumer.Name : ConsumerText.KindName(consumer.Kind);
                services.TryGetValue(context.Node2.Node.Id + StringTable.GetString150() + name, out ServiceResult? service);
                // The load is computed for this consumer alone, using the input's method and
                // growth percent.
                LoadResult load = calc.Load(new[] { consumer.Clone() }, input.Method, input.GrowthPercent);
                // This must be set before the fallback search, because MatchesService reads it.
                consumerContext.Consumer = name;
                // The WithoutService results are searched only when no service result matched.
                ServiceResult? fallback = service == null
                    ? result.WithoutService.FirstOrDefault(consumerContext.MatchesService)
                    : null;

                // Power comes from the service result if there is one. Otherwise it is null when
                // the load reported problems, or else the load's kW. Drop and Ik come from the
                // service result, then the fallback, and otherwise stay null.
                CardRow row = new CardRow
                {
                    PowerKw = service != null ? service.Kw : load.Problems.Count != 0 ? null : load.Kw,
                    Kinds = KwByKind(load),
                    VoltageDrop = service != null ? service.DeltaUFromSourcePercent : fallback?.DeltaUFromSourcePercent,
                    ShortCircuitCurrent = service?.Ik1A ?? fallback?.Ik1A,
                };
                row.House = consumer.Kind == ConsumerKind.House;
                // A house row counts at least one house, so a Count of 0 still gives 1. Rows that
                // are not houses count 0.
                row.Houses = row.House ? Math.Max(1, consumer.Count) : 0;

                (string street, string number) = SplitStreetAddress(NormalizeText(consumer.Name.Trim()));
                // The count appears in the tail only above 1: a Count of 3 gives the prefix
                // followed by 3.
                string tail = consumer.Count <= 1 ? StringTable.GetString30() : $"{StringTable.YV()}{consumer.Count}";
                // The street and number split is used only when the name has a second address
                // part. Any other consumer is described by DescribeConsumer.
                if (row.House && DistributionBoard.SplitAddress(consumer.Name).Item2.Length > 0)
                {
                    row.Street = street;
                    row.Num = number;
                    row.Tail = tail;
                    row.Head = number + StringTable.DWJ() + tail;
                }
                else
                {
                    row.Head = DescribeConsumer(consumer);
                }

                if (consumer.SeparateProject)
                {
                    row.Head += StringTable.yA();
                    row.Tail += StringTable.yA();
                }

                // A separate-project consumer gets a fixed wire text and is not grouped. The meter
                // check below also skips it.
                if (consumer.SeparateProject)
                {
                    row.Wire = StringTable.DWj();
                    row.IsGrouped = false;
                }
                else if (consumer.ServiceSection.HasValue)
                {
                    // Three phases give 4 conductors and anything else gives 2, followed by the
                    // section. For example, 3 phases with section 16 gives "4", a separator, then
                    // "16".
                    row.Wire = $"{(consumer.Phases == 3 ? 4 : 2)}{StringTable.Pk()}{consumer.ServiceSection}";
                    // A length is shown only when a service result with a positive length exists.
                    if (service != null && service.LengthM > 0d)
                    {
                        row.Len = App.Num(service.LengthM, StringTable.GetString342());
                    }
                }
                else
                {
                    row.Wire = StringTable.bSC();
                }

                if (consumer.Meter != StringTable.pp() && !consumer.SeparateProject)
                {
                    // The meter count is at least 1 even if the consumer Count is 0.
                    row.Meters.Add((PhaseLabel(consumer.Meter, consumer.Phases), Math.Max(1, consumer.Count)));
                }

                // When a consumer that is not a house has a stated power but no cos phi, and the
                // reference default cos phi is not positive, the computed power is replaced. It
                // becomes the stated power times the count (5 kW × 2 = 10), and a note is made
                // from the head.
                if (consumer.Kind != ConsumerKind.House
                    && consumer.PowerKw.HasValue
                    && !consumer.CosPhi.HasValue
                    && NetCalc.Reference.DefaultCosPhi <= 0d)
                {
                    row.PowerKw = consumer.PowerKw.Value * Math.Max(1, consumer.Count);
                    row.Note = row.Head + StringTable.DWK();
                }

                rows.Add(row);
            }

            // Each service branch of the node adds one row.
            foreach (CalcNode serviceNode in context.Node2.Services)
            {
                NodeMatcher matcher = new NodeMatcher();
                matcher.Node3 = serviceNode;
                // The segment and the board may both be missing, and every later use checks for
                // null.
                SegmentResult? segment = result.Segments.FirstOrDefault(matcher.MatchesSegment);
                VruById.TryGetValue(matcher.Node3.Id, out VruRecord? board);
                Consumer? first = matcher.Node3.Consumers.FirstOrDefault();

                // With no consumers, the text is the board's term if there is a board, or else
                // fixed text. A house gets fixed text. Other consumers get their normalized name,
                // or the kind name when the name is blank.
                string kind = first == null
                    ? board != null ? DistributionBoard.Term(board) : StringTable.wu()
                    : first.Kind == ConsumerKind.House
                        ? StringTable.LookupString16417()
                        : first.Name.Trim().Length > 0 ? NormalizeText(first.Name.Trim()) : ConsumerText.KindName(first.Kind);
                string address = board != null && board.Name.Trim().Length > 0
                    ? NormalizeText(board.Name.Trim())
                    : StringTable.GetString30();
                // The suffix marks a branch that feeds more than one consumer.
                string more = matcher.Node3.Consumers.Count > 1 ? StringTable.CVk() : StringTable.GetString30();

                CardRow row = new CardRow
                {
                    House = first != null && first.Kind == ConsumerKind.House,
                    Houses = matcher.Node3.Consumers
                        .Where(DelegateCache.Instance.IsHouseholdConsumer)
                        .Sum(DelegateCache.Instance.MaxOneCount),
                };

                if (address.Length > 0)
                {
                    (string street, string number) = SplitStreetAddress(address);
                    row.Street = street;
                    // The number from the board address leads the head. Num and Tail are set only
                    // for a house whose address has a number part.
                    row.Head = number + StringTable.GetString53() + kind + more;
                    if (row.House && DistributionBoard.SplitAddress(address).Item2.Length > 0)
                    {
                        row.Num = number;
                        row.Tail = more;
                    }
                }
                else
                {
                    row.Head = first != null ? DescribeConsumer(first) + more : NormalizeText(matcher.Node3.Name);
                }

                // The node's own wire text wins. Otherwise the segment's is used, and otherwise
                // fixed text. ParseHeadBlock gives both the wire label and the grouped flag.
                string wireText = matcher.Node3.WireText.Length <= 0
                    ? segment?.WireText ?? StringTable.GetString30()
                    : matcher.Node3.WireText;
                (string wire, bool grouped) = ParseHeadBlock(wireText);
                row.Wire = wire;
                row.IsGrouped = grouped;

                if (segment != null && segment.LengthM > 0d)
                {
                    row.Len = App.Num(segment.LengthM, StringTable.GetString342());
                }

                // Segment values replace the empty defaults of the new row.
                if (segment != null)
                {
                    row.PowerKw = segment.Load.Kw;
                    row.Kinds = KwByKind(segment.Load);
                    row.VoltageDrop = segment.DeltaUFromSourcePercent;
                    row.ShortCircuitCurrent = segment.Ik1A;
                }

                // Linked service results override the segment values. Their wire labels are
                // joined, distinct lengths are listed, and the worst drop (the maximum) is kept.
                // Ik is the minimum only when every result has one: 150 A and 90 A give 90 A, but
                // a missing value gives null.
                List<ServiceResult> linked = result.Services.Where(matcher.MatchesServiceNode).ToList();
                if (linked.Count > 0)
                {
                    row.Wire = string.Join(StringTable.Text1012(), linked.Select(DelegateCache.Instance.PhaseSectionLabel));
                    row.IsGrouped = true;
                    row.Len = string.Join(StringTable.Text775(), linked.Select(DelegateCache.Instance.ServiceLengthText).Distinct());
                    row.VoltageDrop = linked.Max(DelegateCache.Instance.VoltageDropPercent);
                    row.ShortCircuitCurrent = linked.All(DelegateCache.Instance.HasShortCircuit)
                        ? linked.Min(DelegateCache.Instance.ShortCircuitCurrent)
                        : null;
                }

                if (board != null && board.Meter != StringTable.pp())
                {
                    // Each meter node of the board adds one meter. The phase label is taken from
                    // the node's first item.
                    foreach (var meterNode in DistributionBoard.MeterNodes(board))
                    {
                        row.Meters.Add((PhaseLabel(board.Meter, meterNode.Item1), 1));
                    }
                }

                // The power times count of these consumers is added to the row power, with null
                // counted as 0. For example, 12 kW plus 3 kW gives 15, and the note shows the
                // added 3.
                List<Consumer> powered = matcher.Node3.Consumers.Where(DelegateCache.Instance.NeedsCosPhiDefault).ToList();
                if (powered.Count > 0)
                {
                    double extraKw = powered.Sum(DelegateCache.Instance.PowerTimesCount);
                    row.PowerKw = row.PowerKw.GetValueOrDefault() + extraKw;
                    row.Note = row.Head + StringTable.DWk() + FormatLength(extraKw) + StringTable.DWL();
                }

                rows.Add(row);
            }

            return rows;
        }

        internal double MeasureWidth(string text, bool bold = false)
        {
            // Width is estimated as the character count times CharWidth, times 1.1 for bold. So 10
            // bold characters measure 11 CharWidth.
            return text.Length * (bold ? 1.1 : 1d) * CharWidth;
        }

        /// <summary>
        /// Таблица карточки: подписи строк слева, по столбцу на каждую строку расчёта.
        /// </summary>
        internal TableLayout BuildTable(List<CardRow> rows)
        {
            // The context gives FormatLabel and HasKind access to the rows and to this engine.
            RowBuildContext context = new RowBuildContext();
            context.Engine = this;
            context.Labels2 = rows;
            double dropLimit = NetCalc.Reference.VoltageLossLimitPercent;
            TableLayout table = new TableLayout();

            List<string> streets = context.Labels2
                .Select(DelegateCache.Instance.StreetOf)
                .Where(DelegateCache.Instance.IsNotEmpty)
                .Distinct()
                .ToList();
            // When all rows share one non-empty street, that street becomes the first label and is
            // used when formatting each row's label.
            context.oneStreet = streets.Count == 1;

            string[] optionalKinds = { StringTable.cfZ(), StringTable.cfz(), StringTable.cGA(), StringTable.cGa() };
            List<string> kinds = new List<string> { StringTable.cfy(), StringTable.CKa() };
            // The first two kinds are always listed. The optional ones are added only when some
            // row has that kind.
            kinds.AddRange(optionalKinds.Where(context.HasKind));

            table.Labels.Add(context.oneStreet ? streets[0] : StringTable.GetString30());
            table.Labels.Add(context.Labels2.All(DelegateCache.Instance.HasSipOrWire)
                ? StringTable.LookupString16422()
                : StringTable.Yw());
            table.Labels.Add(StringTable.YX());
            table.Labels.Add(StringTable.BqT());
            foreach (string kind in kinds)
            {
                table.Labels.Add(kind + StringTable.DWl());
            }
            table.Labels.Add(StringTable.XA());
            table.Labels.Add(StringTable.BtM());
            table.Labels.Add(StringTable.Yl());
            // The labels end with three rows, so Count − 2 is the voltage-drop row. This matches
            // the order in which each column is filled below.
            int dropRow = table.Labels.Count - 2;

            for (int i = 0; i < context.Labels2.Count; i++)
            {
                CardRow row = context.Labels2[i];
                // Meters are grouped by their formatted label, sorted by ordinal key, and each
                // group is shown with its total.
                List<string> meters = row.Meters
                    .GroupBy(DelegateCache.Instance.FormatMeterLabel)
                    .OrderBy(DelegateCache.Instance.MeterGroupKeyOf, StringComparer.Ordinal)
                    .Select(DelegateCache.Instance.FormatGroupWithTotal)
                    .ToList();

                // Column entries must line up one to one with the labels, so every missing value
                // still adds a placeholder cell.
                List<string> column = new List<string>
                {
                    context.FormatLabel(row),
                    row.Wire.Length > 0 ? row.Wire : StringTable.XD(),
                    row.Len,
                    meters.Count > 0 ? string.Join(StringTable.GetString63(), meters) : StringTable.XD(),
                };
                foreach (string kind in kinds)
                {
                    // A kind with 1e-9 kW or less shows the placeholder.
                    column.Add(row.Kinds.TryGetValue(kind, out double kw) && kw > 1e-09 ? FormatLength(kw) : StringTable.XD());
                }
                column.Add(row.PowerKw.HasValue ? FormatLength(row.PowerKw.Value) : StringTable.XD());
                column.Add(row.VoltageDrop.HasValue ? App.Num(row.VoltageDrop.Value, StringTable.tl()) : StringTable.XD());
                column.Add(row.ShortCircuitCurrent.HasValue ? App.Num(row.ShortCircuitCurrent.Value, StringTable.GetString342()) : StringTable.XD());

                // The 1e-9 tolerance means a drop exactly at the limit is not marked red. The pair
                // records the label row and the column.
                if (row.VoltageDrop.HasValue && row.VoltageDrop.Value > dropLimit + 1e-09)
                {
                    table.Red.Add((dropRow, i));
                }

                // The label cell wraps to the longest line among the other cells, with a minimum
                // of 10. If that line is 14 characters, the label wraps at 14 and so does not
                // widen the column.
                int wrap = Math.Max(10, column.Skip(1)
                    .SelectMany(DelegateCache.Instance.SplitLines)
                    .Max(DelegateCache.Instance.GetTextLength));
                column[0] = string.Join(StringTable.GetString63(), WrapToWidth(column[0], wrap));
                table.Cols.Add(column);
                // The column width is its widest measured line plus padding. Select passes each
                // cell's position as the index.
                table.ColW.Add(column.Select(MeasureLineWidth).Max() + CellPadding);
            }

            table.LabelW = table.Labels.Max(MeasureText) + CellPadding;

            LineCounter counter = new LineCounter();
            // Each label row is as tall as the tallest cell in that row across all columns, with
            // at least 1 line. counter.Index tells CountLines which row to read.
            for (counter.Index = 0; counter.Index < table.Labels.Count; counter.Index++)
            {
                table.Lines.Add(Math.Max(1, table.Cols.Max(counter.CountLines)));
            }
            table.Width2 = table.LabelW + table.ColW.Sum();

            List<string> totals = new List<string>();
            // A count line appears only for more than one row. A meter summary is attached only if
            // some row has meters.
            if (context.Labels2.Count > 1)
            {
                totals.Add($"{StringTable.DWM()}{context.Labels2.Count}"
                    + (context.Labels2.Any(DelegateCache.Instance.HasMeters)
                        ? StringTable.Fc() + SummarizeMeters(context.Labels2.SelectMany(DelegateCache.Instance.GetMeters))
                        : StringTable.GetString30()));
            }
            totals.AddRange(context.Labels2
                .Where(DelegateCache.Instance.HasNote)
                .Select(DelegateCache.Instance.GetNote));
            if (totals.Count > 0)
            {
                // The total is wrapped to the table width counted in bold characters, with a
                // minimum of 10. For example, (Width2 − padding) of 55 CharWidth gives floor(55 /
                // 1.1) = 50 characters.
                table.Total = WrapToWidth(
                    string.Join(StringTable.Fc(), totals),
                    Math.Max(10, (int)Math.Floor((table.Width2 - CellPadding) / (1.1 * CharWidth))));
            }

            // Height covers every table line plus the wrapped total lines, each one rowHt high.
            table.Height2 = (table.Lines.Sum() + table.Total.Count) * rowHt;
            return table;
        }

        internal double MeasureLineWidth(string text, int index)
        {
            LineMeasure measure = new LineMeasure();
            measure.Measurer = this;
            measure.Index = index;
            // Multi-line text is measured by its widest line, and the index is passed on to the
            // measurer.
            return text.Split('\n').Max(measure.Measure);
        }

        internal double MeasureText(string text)
        {
            return MeasureWidth(text, false);
        }

        /// <summary>
        /// Итоговая строка под карточкой: номер отметки, дома и прочие потребители, суммарная мощность.
        /// </summary>
        internal TableLayout BuildTotalLine(List<CardRow> rows, double? totalKw)
        {
            int houses = rows.Sum(DelegateCache.Instance.GetHouses);
            List<string> parts = new List<string>();
            if (houses > 0)
            {
                parts.Add($"{houses}{StringTable.DWJ()}");
            }
            // Rows with no houses are listed by their head after the house count.
            parts.AddRange(rows
                .Where(DelegateCache.Instance.HasNoHouses)
                .Select(DelegateCache.Instance.GetHead));

            // markNo is shared across cards, so every call uses the next number.
            markNo++;
            string text = $"{StringTable.DWm()}{markNo}{StringTable.mV()}{string.Join(StringTable.GetString223(), parts)}"
                + (totalKw.HasValue
                    ? StringTable.GetString223() + FormatLength(totalKw.Value) + StringTable.Xj()
                    : StringTable.GetString30());

            // The summary is a single plain line, one row high.
            return new TableLayout { Plain = text, Width2 = MeasureWidth(text, false) + CellPadding, Height2 = rowHt };
        }
    }
}
