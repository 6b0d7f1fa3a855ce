/*
 * Holds the drawing boxes keyed by symbol name and a table of level arrays, along with fixed
 * symbol-name constants and static helpers. The helpers turn model strings (conductor system,
 * apparatus type, rated value, meter composition) into symbol names or labels. Callers fill Boxes
 * and Levels themselves. Has should be checked before Box, because Box uses the dictionary
 * indexer, which throws KeyNotFoundException for an absent key. Some helpers pick symbols from the
 * Shn and Ground arrays by position, so reordering those arrays changes their results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Scheme
{
    /// <summary>
    /// Таблица графических примитивов КТП.
    /// </summary>
    public sealed class KtpGraphics
    {
        /// <summary>
        /// The ordinal comparer makes lookups exact and case-sensitive, so a symbol differing only
        /// in letter case is a different key.
        /// </summary>
        public Dictionary<string, KtpBox> Boxes { get; } =
            new Dictionary<string, KtpBox>(StringComparer.Ordinal);

        public const string Qf = "K_QF";
        public const string Qfw = "K_QFW";

        public const string Fu = "K_FU";

        public const string LineMeter = "K_LM_U";

        public const string InQf = "K_VQF";
        public const string InQfw = "K_VQFW";
        public const string InQs = "K_VQS";
        public const string InFu = "K_VFU";
        public const string Md = "K_MD";
        public const string Mdw = "K_MDW";
        public const string Node = "K_NODE";
        public const string Poles3 = "K_POLES3";
        public const string Poles1 = "K_POLES1";
        public const string End = "K_END";

        public const string Kv = "K_KV";
        public const string Nr = "K_NR";

        public const string Unz = "K_UNZ";

        public const string MeterA = "K_VM_A";
        public const string MeterAv = "K_VM_AV";
        public const string MeterU = "K_VM_U";
        public const string MeterUa = "K_VM_UA";
        public const string MeterUav = "K_VM_UAV";
        public const string MeterC = "K_VM_C";
        public const string MeterUc = "K_VM_UC";

        /// <summary>Символ заземления и выводимые проводники по системе проводников.</summary>
        public static (string symbol, string[] pulled)? Conductors(string conductors)
        {
            // Every occurrence of Semantics.Cyrillic.S is replaced with Semantics.Core.E before
            // the exact comparisons below. Replace is called directly on conductors, so a null
            // argument throws NullReferenceException.
            var core = conductors.Replace(Semantics.Cyrillic.S, Semantics.Core.E);
            // Three recognised values each select one Ground entry by index together with a fixed
            // list of pulled conductors. Any other value yields null, so callers must handle a
            // missing result.
            if (core == Semantics.Cyrillic.s) return (Ground[2], new[] { Semantics.Cyrillic.s3, Semantics.Cyrillic.n3, Semantics.Cyrillic.S2 });
            if (core == Semantics.Cyrillic.f) return (Ground[1], new[] { Semantics.Cyrillic.S2, Semantics.Cyrillic.n3 });
            if (core == Semantics.Cyrillic.s3) return (Ground[0], new[] { Semantics.Cyrillic.s3 });
            return null;
        }

        /// <summary>Плавкая вставка - по типу аппарата.</summary>
        public static bool FuseSwitch(string type)
        {
            // A null type is treated as Semantics.Core.E and then trimmed, so null never reaches
            // the checks below.
            var t = (type ?? Semantics.Core.E).Trim();
            // The result is true when "fuse" or Semantics.Core.Fuse occurs anywhere, ignoring
            // case, or when the type starts with one of five prefixes that is not immediately
            // followed by a letter. For example, a prefix followed by a space or a digit matches,
            // while the same prefix followed by a letter does not.
            return t.IndexOf("fuse", StringComparison.OrdinalIgnoreCase) >= 0 ||
                t.IndexOf(Semantics.Core.Fuse, StringComparison.OrdinalIgnoreCase) >= 0 ||
                new[] { Semantics.Cyrillic.vpn, Semantics.Cyrillic.vpn2, Semantics.Cyrillic.Vpn2, Semantics.Cyrillic.VPN, Semantics.Cyrillic.VPN2 }.Any(a =>
                    t.StartsWith(a, StringComparison.OrdinalIgnoreCase) &&
                    (t.Length == a.Length || !char.IsLetter(t[a.Length])));
        }

        public bool Has(string symbol) { return Boxes.ContainsKey(symbol); }
        /// <summary>
        /// Throws for an unknown symbol; use Has first when presence is uncertain.
        /// </summary>
        public KtpBox Box(string symbol) { return Boxes[symbol]; }

        /// <summary>Подпись метки КИП по ее обозначению.</summary>
        public static string MeterTitle(string symbol)
        {
            // Seven known symbols each map to a title. Any other value, including null, is
            // returned unchanged, so the method never returns a different unknown string.
            if (symbol == Semantics.Cyrillic.SymAmmeter) return Semantics.Cyrillic.TitleAmmeter;
            if (symbol == Semantics.Cyrillic.SymAmmeterVoltmeter) return Semantics.Cyrillic.TitleAmmeterVoltmeter;
            if (symbol == Semantics.Cyrillic.SymCt) return Semantics.Cyrillic.TitleCt;
            if (symbol == Semantics.Cyrillic.SymCtAmmeter) return Semantics.Cyrillic.TitleCtAmmeter;
            if (symbol == Semantics.Cyrillic.SymCtAmmeterVoltmeter) return Semantics.Cyrillic.TitleCtAmmeterVoltmeter;
            if (symbol == Semantics.Cyrillic.SymDigital) return Semantics.Cyrillic.TitleDigital;
            if (symbol == Semantics.Cyrillic.SymCtDigital) return Semantics.Cyrillic.TitleCtDigital;
            return symbol;
        }

        /// <summary>Символ выключателя нагрузки по номиналу.</summary>
        public static string ShnSymbol(string shn)
        {
            // Three specific rated values select Shn[1], Shn[2] or Shn[3]. Every other input,
            // including null and empty, falls back to Shn[0].
            return shn == Semantics.Cyrillic.x630
                ? Shn[1]
                : shn == Semantics.Cyrillic.x1000
                    ? Shn[2]
                    : shn == Semantics.Cyrillic.x1600
                        ? Shn[3]
                        : Shn[0];
        }

        /// <summary>
        /// The readonly modifier fixes the array references, not their elements. ShnSymbol and
        /// Conductors depend on the order of entries in these arrays.
        /// </summary>
        public static readonly string[] Shn = { "K_ISR", "K_ISR630", "K_ISR1000", "K_ISR1600" };
        public static readonly string[] Ground =
        {
            "K_GND_I", "K_UNDER_INDICATION_GROUND", "K_UNDER_IOSH2_INDICATION_GROUND",
        };

        /// <summary>Обозначение метки КИП по составу измерений;
        /// exact - однозначно ли оно передает состав.</summary>
        public static string MeterSymbol(RuInputMeter mt, out bool exact)
        {
            // any is true when at least one of the three string fields is non-empty. These fields
            // must be non-null, since Length is read directly.
            var any = mt.MeterType.Length > 0 || mt.CtRatio.Length > 0 || mt.CtClass.Length > 0;
            var a = mt.Ammeter;
            var v = mt.Voltmeter;
            var d = mt.Digital;
            // exact starts true and is cleared only in the branches whose symbol does not match
            // the requested composition.
            exact = true;
            // With CT fields present, digital wins. exact stays true only if neither ammeter nor
            // voltmeter is also requested. Example: CtRatio set with Ammeter true and Digital
            // false skips this branch and returns SymCtAmmeter at the next test but one, with
            // exact true.
            if (any && d) { exact = !a && !v; return Semantics.Cyrillic.SymCtDigital; }
            if (any && a && v) return Semantics.Cyrillic.SymCtAmmeterVoltmeter;
            if (any && a) return Semantics.Cyrillic.SymCtAmmeter;
            // A voltmeter on its own has no symbol of its own, so the ammeter-voltmeter symbol is
            // reused and marked inexact.
            if (any && v) { exact = false; return Semantics.Cyrillic.SymCtAmmeterVoltmeter; }
            if (any) return Semantics.Cyrillic.SymCt;
            // Repeats the same precedence (digital, both, ammeter, voltmeter) for meters without
            // any CT fields.
            if (d) { exact = !a && !v; return Semantics.Cyrillic.SymDigital; }
            if (a && v) return Semantics.Cyrillic.SymAmmeterVoltmeter;
            if (a) return Semantics.Cyrillic.SymAmmeter;
            if (v) { exact = false; return Semantics.Cyrillic.SymAmmeterVoltmeter; }
            // Nothing requested gives null while exact stays true.
            return null;
        }

        /// <summary>
        /// Keys are ordinal like Boxes; the arrays are stored as given and not interpreted here.
        /// </summary>
        public Dictionary<string, double[]> Levels { get; } =
            new Dictionary<string, double[]>(StringComparer.Ordinal);
    }
}
