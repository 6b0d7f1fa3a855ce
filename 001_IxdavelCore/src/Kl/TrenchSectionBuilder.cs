/*
 * Builds the data for a trench cross-section from a segment, its norms and section rules, without
 * drawing anything. Build fills one TrenchSection in a fixed order. It sets the title, places
 * numbered cables and legend lines in the order CableOrder.Arrange returns, sets depths for the
 * main cables, and puts reserve pipes under them. It then centres everything across the width with
 * a fixed clearance, adds tape or strip protection, and finally adds dimensions, warnings and
 * notes. Depths grow downward from the ground at y = 0 to the trench bottom at DepthMm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Kl
{
    /// <summary>Строит схему траншеи по нормам — только данные.</summary>
    public static class TrenchSectionBuilder
    {

        /// <summary>
        /// Culture used for every number written into the section text.
        /// </summary>
        static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(CoreStringTable.f());


        /// <summary>
        /// Formats with at most one decimal by default, so 812.46 becomes 812.5, using the
        /// culture's decimal separator.
        /// </summary>
        static string Num(double b, string c = "0.#") => b.ToString(c, Ru);

        /// <summary>
        /// pipeOf, reservePipes and pair are optional; without pipeOf no cable gets pipe geometry.
        /// pair is only handed to CableOrder.Arrange, and that order decides both the numbering and
        /// the left-to-right placement.
        /// </summary>
        public static TrenchSection Build(TrenchSegment seg, KlNorms norms, SectionRules rules,
            Func<CableOccupancy, (double OuterMm, double InnerMm, string Text)?> pipeOf = null,
            IReadOnlyList<(double OuterMm, double InnerMm, string Text)> reservePipes = null,
            Func<CableOccupancy, (PairPlace Place, string Rule)> pair = null)
        {
            // Title suffix priority: exact type, then base type, then the overfull note, then
            // custom, otherwise nothing.
            var s = new TrenchSection
            {
                WidthMm = seg.WidthMm,
                DepthMm = seg.TrenchDepthMm,
                Title = CoreStringTable.uM() + seg.Title
                    + (seg.Type != null ? CoreStringTable.uN() + seg.Type.Name
                    : seg.BaseType != null ? CoreStringTable.uN() + seg.BaseType.Name + CoreStringTable.un()
                    : seg.Overfull ? CoreStringTable.L() + seg.OverfullNote
                    : seg.Custom ? CoreStringTable.um()
                    : CoreStringTable.C())
            };
            // A non-positive width or depth returns a section holding only the warning, with no
            // cables, dimensions or notes.
            if (seg.WidthMm <= 0 || seg.TrenchDepthMm <= 0)
            {
                s.Warnings.Add(CoreStringTable.uO());
                return s;
            }
            // Capitalises the first letter of TypeSource with the section culture before quoting
            // it.
            if (seg.Overfull && seg.TypeSource.Length > 0)
                s.Notes.Add(char.ToUpper(seg.TypeSource[0], Ru) + seg.TypeSource.Substring(1) + CoreStringTable.n());

            s.SlopeM = seg.SlopeM;
            s.SlopeSource = seg.SlopeSource;
            // Slope given as a ratio is converted to degrees; a ratio of 1 gives 45°.
            s.SlopeDeg = seg.SlopeM > 0 ? Math.Atan(seg.SlopeM) * 180.0 / Math.PI : 0.0;

            // Sand top is clamped at the ground when the sand layer is thicker than the trench.
            s.SandTopMm = Math.Max(0.0, s.DepthMm - rules.SandLayerMm);
            var n = 0;
            foreach (var c in CableOrder.Arrange(seg.Cables, pair))
            {
                // A Count of 0 still draws one cable. Each copy beyond one gets a parallel letter
                // by index, and the running n numbers every cable across lines.
                for (var i = 0; i < Math.Max(1, c.Count); i++)
                {
                    var sc = new SectionCable
                    {
                        Number = ++n,
                        LineName = c.LineName + (c.Count > 1 ? CableLinePlanner.ParallelLetter(i) : CoreStringTable.C()),
                        Text = c.CableText,
                        DiameterMm = c.DiameterMm ?? rules.FallbackDiameterMm,
                        DiameterAssumed = !c.DiameterMm.HasValue
                    };
                    // Pipe geometry is set only when the cable is marked InPipe and pipeOf returns
                    // a value. An InPipe cable without one gets a different legend suffix.
                    if (c.InPipe && pipeOf != null && pipeOf(c) is var pp && pp.HasValue)
                    {
                        sc.PipeOuterMm = pp.Value.OuterMm;
                        sc.PipeInnerMm = pp.Value.InnerMm;
                        sc.PipeText = pp.Value.Text;
                    }
                    s.Cables.Add(sc);
                    s.Legend.Add(string.Format(CoreStringTable.uo(), sc.Number, sc.LineName, c.CableText)
                        + (sc.PipeText.Length > 0 ? CoreStringTable.up() + sc.PipeText : c.InPipe ? CoreStringTable.uP() : CoreStringTable.C())
                        + (sc.DiameterAssumed ? CoreStringTable.uQ() : CoreStringTable.C()));
                }
            }

            // Reference depth for main cables: the segment depth in mm when given. Otherwise it is
            // the sand top plus up to 100 mm, so depth 800 with sand 200 gives 700.
            var topY = seg.DepthM > 0 ? seg.DepthM * 1000 : Math.Max(0.0, s.DepthMm - rules.SandLayerMm + Math.Min(rules.SandLayerMm, 100));
            foreach (var sc in s.Cables.Where(h => !h.Reserve))
            {
                var d = sc.DiameterMm;
                // YMm is the cable centre; Top puts the cable's top at the reference depth, Bottom
                // puts its bottom there, and any other rule puts the axis there.
                var y = rules.DepthTo == DepthReference.Top ? topY + d / 2
                      : rules.DepthTo == DepthReference.Bottom ? topY - d / 2
                      : topY;
                if (sc.PipeOuterMm is double outer)
                {
                    var innerD = sc.PipeInnerMm ?? outer;
                    // Sets the pipe centre so the cable bottom rests on the pipe's inner bottom.
                    // Without an inner diameter the outer one is used.
                    sc.PipeYMm = y + d / 2 - innerD / 2;
                    // When the pipe's outer bottom would pass the trench bottom, pipe and cable
                    // are raised together by the excess, and a warning names the reference depth.
                    if (sc.PipeYMm + outer / 2 > s.DepthMm)
                    {
                        var lift = sc.PipeYMm + outer / 2 - s.DepthMm;
                        sc.PipeYMm -= lift;
                        y -= lift;
                        s.Warnings.Add(CoreStringTable.uq() + sc.PipeText
                            + CoreStringTable.uR() + Num(topY) + CoreStringTable.ur());
                    }
                }
                else
                    y = Math.Min(y, s.DepthMm - d / 2);
                // For cables without a pipe, the else branch above clamps the centre so the bottom
                // stays at or above the trench bottom.
                sc.YMm = y;
            }

            if (reservePipes != null && reservePipes.Count > 0)
            {
                var primary = s.Cables.Where(h => h.PipeOuterMm.HasValue).ToList();
                // Reserve pipes sit under the deepest piped cable bottom. If there is none, they
                // use the deepest cable; with no cables they use the trench bottom.
                var baseY = primary.Count > 0 ? primary.Max(h => h.BottomMm) : s.Cables.Count > 0 ? s.Cables.Max(h => h.BottomMm) : s.DepthMm;
                foreach (var (rOuter, rInner, rText) in reservePipes)
                {
                    var rc = new SectionCable
                    {
                        Number = ++n,
                        LineName = CoreStringTable.uS(),
                        Reserve = true,
                        PipeOuterMm = rOuter,
                        PipeInnerMm = rInner,
                        PipeText = rText,
                    };
                    // Every reserve pipe gets the same depth, with its bottom at that base but
                    // never below the trench bottom. Only the width placement below separates
                    // them.
                    rc.PipeYMm = Math.Min(baseY, s.DepthMm) - rOuter / 2;
                    rc.YMm = rc.PipeYMm;
                    s.Cables.Add(rc);
                    s.Legend.Add(string.Format(CoreStringTable.us(), rc.Number, rText));
                }
            }

            // Total width is the sum of outer sizes plus one clearance between neighbours, reserve
            // pipes included.
            var cableSum = s.Cables.Sum(h => h.OuterMm) + Math.Max(0, s.Cables.Count - 1) * rules.ClearMm;
            // The row is centred in the trench. With width 600, two 50 mm cables and 100
            // clearance, x0 is 200 and the centres are 225 and 375; overflow makes x0 negative.
            var x0 = (s.WidthMm - cableSum) / 2;
            foreach (var c in s.Cables)
            {
                // Положение по ширине (xMm) считается для всех кабелей и труб, с зазором между ними.
                {
                    c.XMm = x0 + c.OuterMm / 2;
                    x0 += c.OuterMm + rules.ClearMm;
                }
            }
            // A half-millimetre tolerance avoids a warning from rounding.
            if (cableSum > s.WidthMm + 0.5)
                s.Warnings.Add(CoreStringTable.uT() + Num(rules.ClearMm) + CoreStringTable.ut() + Num(cableSum) + CoreStringTable.uU() + Num(s.WidthMm) + CoreStringTable.uu());

            s.Protection = seg.Protection;
            // The protection value "none" skips any protection element.
            if (s.Cables.Count > 0 && seg.Protection != "none")
            {
                var cableTop = s.Cables.Min(h => h.TopMm);
                var left = s.Cables.Min(h => h.XMm - h.OuterMm / 2);
                var right = s.Cables.Max(h => h.XMm + h.OuterMm / 2);
                // Tape lies TapeAboveMm above the highest cable top, clamped at the ground, and
                // reaches TapeOverhangMm past the outermost cable edges, clamped to the trench
                // walls.
                if (seg.Protection == CoreStringTable.tP())
                {
                    // Лента: НАД верхом кабеля → выступ к бокам.
                    s.ProtectionYMm = Math.Max(0.0, cableTop - rules.TapeAboveMm);
                    s.ProtectionX1Mm = Math.Max(0.0, left - rules.TapeOverhangMm);
                    s.ProtectionX2Mm = Math.Min(s.WidthMm, right + rules.TapeOverhangMm);
                    s.ProtectionText = norms.TapeName + (seg.TapeText.Length > 0 ? CoreStringTable.L() + seg.TapeText : CoreStringTable.C());
                    s.Dims.Add(new SectionDim
                    {
                        X1 = s.ProtectionX1Mm, Y1 = s.ProtectionYMm, X2 = s.ProtectionX1Mm, Y2 = cableTop,
                        Vertical = true, LineAtMm = -1, Text = Num(cableTop - s.ProtectionYMm)
                    });
                    s.Notes.Add(norms.TapeName
                        + CoreStringTable.uV() + Num(rules.TapeAboveMm) + CoreStringTable.uv() + Num(rules.TapeOverhangMm)
                        + CoreStringTable.Qe() + rules.TapeSource + CoreStringTable.Ic());
                }
                else
                {
                    // Плита/кирпич: по кровле песка, по ширине плиты, по центру траншеи. Таблица норм —
                    // список строк [типы…, ширина]: каждый типоразмер со своей шириной.
                    var strips = seg.Protection == CoreStringTable.sA() ? norms.SlabStripMm : norms.BrickStripMm;
                    // The strip width is looked up by the exact type, falling back to the base
                    // type. A missing type or an unmatched row gives 0.
                    var stripType = seg.Type ?? seg.BaseType;
                    double stripWidthOf(string name)
                    {
                        if (stripType == null) return 0;
                        var w = strips.Where(x => x.Types.Contains(stripType.Name)).Select(x => (double)x.WidthMm).FirstOrDefault();
                        return w > 0 ? w : 0;
                    }
                    var stripW = stripWidthOf(null);
                    // Zero or a width larger than the trench falls back to the full trench width,
                    // and the strip is centred on the sand top.
                    if (stripW <= 0 || stripW > s.WidthMm) stripW = s.WidthMm;
                    s.ProtectionYMm = s.SandTopMm;
                    s.ProtectionX1Mm = (s.WidthMm - stripW) / 2;
                    s.ProtectionX2Mm = (s.WidthMm + stripW) / 2;
                    // A note citing the strip source appears only when the strip is narrower than
                    // the trench.
                    if (stripW < s.WidthMm - 0.5 && norms.SectionStripSource.Length > 0)
                        s.Notes.Add(CoreStringTable.uW() + Num(stripW) + CoreStringTable.uH() + norms.SectionStripSource + CoreStringTable.uw());
                    s.ProtectionText = seg.Protection == CoreStringTable.sA()
                        ? CoreStringTable.ux() + (seg.SlabSize.Length > 0 ? " " + seg.SlabSize : CoreStringTable.C())
                        : CoreStringTable.uX();
                    if (seg.ProtectionSource.Length > 0)
                        s.Notes.Add(CoreStringTable.uY() + seg.ProtectionSource + CoreStringTable.n());
                }
            }

            // Ширина траншеи — снизу.
            s.Dims.Add(new SectionDim { X1 = 0, Y1 = s.DepthMm, X2 = s.WidthMm, Y2 = s.DepthMm, Vertical = false, LineAtMm = 1, Text = Num(s.WidthMm) });

            // Глубина траншеи, затем от дневной поверхности до ОСНОВНОГО кабеля (верх, низ или ось —
            // по правилам); резервная труба эту цепь не ведёт.
            s.Dims.Add(new SectionDim { X1 = s.WidthMm, Y1 = 0, X2 = s.WidthMm, Y2 = s.DepthMm, Vertical = true, LineAtMm = 2, Text = Num(s.DepthMm) });
            if (s.Cables.Any(h => !h.Reserve) && seg.DepthM > 0)
            {
                // The depth chain measures to the last main cable. It converts the stored centre
                // back to the top, bottom or axis that the rules name, and only runs when a
                // segment depth was given.
                var leg = s.Cables.Last(h => !h.Reserve);
                var cableY = rules.DepthTo == DepthReference.Top ? leg.YMm - leg.DiameterMm / 2
                    : rules.DepthTo == DepthReference.Bottom ? leg.YMm + leg.DiameterMm / 2 : leg.YMm;
                s.Dims.Add(new SectionDim { X1 = s.WidthMm, Y1 = 0, X2 = leg.XMm, Y2 = cableY, Vertical = true, LineAtMm = 1, Text = Num(cableY) });
            }

            // Толщина песка — слева, до кровли песка.
            if (rules.SandLayerMm > 0)
                s.Dims.Add(new SectionDim { X1 = 0, Y1 = s.SandTopMm, X2 = 0, Y2 = s.DepthMm, Vertical = true, LineAtMm = -2, Text = Num(s.DepthMm - s.SandTopMm) });

            // Между первым и вторым кабелями — зазор, снизу.
            if (s.Cables.Count > 1)
            {
                var c1 = s.Cables[0];
                var c2 = s.Cables[1];
                // The gap dimension sits at the lower of the first two bottoms. With a single main
                // cable, the second item may be a reserve pipe.
                var bottom = Math.Max(c1.BottomMm, c2.BottomMm);
                s.Dims.Add(new SectionDim { X1 = c1.XMm + c1.OuterMm / 2, Y1 = bottom, X2 = c2.XMm - c2.OuterMm / 2, Y2 = bottom, Vertical = false, LineAtMm = 0, Text = Num(rules.ClearMm) });
            }

            // Верх основного кабеля выше кровли песка — предупреждение.
            if (s.Cables.Any(h => !h.Reserve) && s.Cables.Where(h => !h.Reserve).Min(h => h.YMm - h.DiameterMm / 2) < s.SandTopMm - 0.5)
                s.Warnings.Add(CoreStringTable.uy() + Num(s.SandTopMm - s.Cables.Where(h => !h.Reserve).Min(h => h.YMm - h.DiameterMm / 2))
                    + CoreStringTable.uZ() + Num(rules.SandLayerMm) + CoreStringTable.uz() + Num(topY) + CoreStringTable.VA());

            if (rules.SandSource.Length > 0)
                s.Notes.Add(CoreStringTable.Va() + Num(rules.SandLayerMm) + CoreStringTable.VB() + rules.SandSource + CoreStringTable.n());
            // The depth note cites DeepWhy for segments with a base type, and otherwise the
            // general depth source.
            if (seg.DepthM > 0 && seg.BaseType != null && seg.DeepWhy.Length > 0)
                s.Notes.Add(CoreStringTable.Vb() + Num(seg.DepthM * 1000) + CoreStringTable.uH() + seg.DeepWhy + CoreStringTable.n());
            else if (seg.DepthM > 0 && rules.DepthSource.Length > 0)
                s.Notes.Add(CoreStringTable.Vb() + Num(seg.DepthM * 1000) + CoreStringTable.uH() + rules.DepthSource + CoreStringTable.n());
            if (reservePipes != null && reservePipes.Count > 0 && norms.ReserveRule.Length > 0)
                s.Notes.Add(CoreStringTable.VC() + norms.ReserveRule + CoreStringTable.n());
            if (rules.ClearSource.Length > 0 && s.Cables.Count > 1)
                s.Notes.Add(CoreStringTable.Vc() + Num(rules.ClearMm) + CoreStringTable.uH() + rules.ClearSource + CoreStringTable.n());
            if (seg.TypeSource.Length > 0)
                s.Notes.Add(CoreStringTable.VD() + seg.TypeSource + CoreStringTable.n());
            // Notes keep the order they were added, ending with the type source.
            return s;
        }
    }
}
