/*
 * Holds per-check state and small predicates for distribution-board and cable-line checks.
 * LinePairState keeps a board id, a list of names and a two-level catalog keyed first by an outer
 * key and then by name. UpdateRecord and LoadCatalog each open, use and commit their own
 * transaction on the holder's database. HasName and DescribeName query the Catalog field through
 * helper objects. The Apply methods copy stored reserve ids and category flags onto a line record.
 * The remaining classes are single-purpose predicates and summers over plan lines, substation
 * results and string rows.
 */
using Autodesk.AutoCAD.DatabaseServices;

using Ixdavel.Core.Calc;

using App.Text;

using System;
using System.Linq;
using System.Collections.Generic;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed class LinePairState
    {
        public ObjectId VruId;
        public string[] names;
        public Dictionary<string, Dictionary<string, (double, double)>> Catalog;
        public ObjectId SecondReserveId;
        public ObjectId FirstReserveId;
        public ObjectId FirstReserve;
        public bool FirstCategory;
        public ObjectId SecondReserve;
        public bool SecondCategory;

        /// <summary>
        /// Reads the board record, lets the caller mutate it and writes it back with settings
        /// loaded fresh from the database. If the change or the write throws, the transaction is
        /// disposed without Commit, so nothing is saved.
        /// </summary>
        internal void UpdateRecord(Action<VruRecord> change, ref DatabaseHolderKm holder)
        {
            using (Transaction tr = holder.db.TransactionManager.StartTransaction())
            {
                VruRecord vru = DistributionBoard.Read(tr, VruId);
                change(vru);
                DistributionBoard.Write(holder.db, tr, vru, ProjectSettings.Load(holder.db));
                tr.Commit();
            }
        }

        /// <summary>
        /// Returns the catalog but does not assign it to the Catalog field. HasName and
        /// DescribeName read only that field, so the caller must set it.
        /// </summary>
        internal Dictionary<string, Dictionary<string, (double, double)>> LoadCatalog(ref DatabaseHolderKm holder)
        {
            using (Transaction tr = holder.db.TransactionManager.StartTransaction())
            {
                Dictionary<string, Dictionary<string, (double, double)>> catalog =
                    Commands.CollectPeakLoads(holder.db, tr, ProjectSettings.Load(holder.db), names);
                tr.Commit();
                return catalog;
            }
        }

        /// <summary>
        /// An empty key returns false before Catalog is touched. A non-empty key must exist in
        /// Catalog, or the Dictionary indexer throws KeyNotFoundException. The result is true when
        /// any entry of names is present under that key.
        /// </summary>
        internal bool HasName(string key)
        {
            NameContainsFilter filter = new NameContainsFilter { Owner = this, Key2 = key };
            return filter.Key2.Length > 0 && names.Any(filter.ContainsName);
        }

        /// <summary>
        /// Builds a heading from the key, then one name-and-value entry for each name present under
        /// the key, kept in the order of names and joined with a separator. Values come from
        /// Commands.GetTableValue, formatted with a format string from StringTable.
        /// </summary>
        internal string DescribeName(string key)
        {
            ValueFormatter formatter = new ValueFormatter { Owner = this, Key3 = key };
            return StringTable.BYe() + formatter.Key3 + StringTable.mV()
                + string.Join(StringTable.GetString223(), names.Where(formatter.ContainsName).Select(formatter.FormatValue));
        }

        internal void ApplySecondReserve(KlLineRecord line)
        {
            line.ReserveId = SecondReserveId;
        }

        internal void ApplyFirstReserve(KlLineRecord line)
        {
            line.ReserveId = FirstReserveId;
        }

        /// <summary>
        /// Sets both the reserve id and the category flag, unlike the two reserve-only methods
        /// above.
        /// </summary>
        internal void ApplyFirstCategory(KlLineRecord line)
        {
            line.ReserveId = FirstReserve;
            line.CategoryI = FirstCategory;
        }

        internal void ApplySecondCategory(KlLineRecord line)
        {
            line.ReserveId = SecondReserve;
            line.CategoryI = SecondCategory;
        }
    }

    private sealed class LineFilter
    {
        public ObjectId TargetId;

        internal bool MatchesId(KlLineRecord line)
        {
            return line.Id == TargetId;
        }
    }

    private sealed class NameContainsFilter
    {
        public string Key2;
        public LinePairState Owner;

        internal bool ContainsName(string name)
        {
            return Owner.Catalog[Key2].ContainsKey(name);
        }
    }

    private sealed class ValueFormatter
    {
        public string Key3;
        public LinePairState Owner;

        internal bool ContainsName(string name)
        {
            return Owner.Catalog[Key3].ContainsKey(name);
        }

        internal string FormatValue(string name)
        {
            return $"{name}{StringTable.GetString53()}{Commands.GetTableValue(Owner.Catalog, Key3, name).ToString(StringTable.qB())}";
        }
    }

    private sealed class BusFilter
    {
        public int bus;

        internal bool MatchesBus(SubstationResult result)
        {
            return result.BusSection == bus;
        }
    }

    private sealed class PartMatcher
    {
        public string part;

        internal bool ContainsPart(string[] row)
        {
            // Reads the fourth column, so a row with fewer than four cells throws
            // IndexOutOfRangeException.
            return row[3].Contains(part);
        }
    }

    private sealed class LayoutRangeSummer
    {
        public KlPlan plan;
        public int first;
        public int last;
        public Func<KlLineRecord, bool> Filter;

        internal bool IsInLayout(KlLineRecord line)
        {
            return plan.Layout.ContainsKey(line.Id);
        }

        /// <summary>
        /// Sums the parsed cells from first to last inclusive. For example, first 2 and last 4 adds
        /// cells 2, 3 and 4. When last equals first minus one, the sum is 0. A smaller last makes
        /// Enumerable.Range throw.
        /// </summary>
        internal double SumRange(string[] row)
        {
            ValueParser parser = new ValueParser { Values = row };
            return Enumerable.Range(first, last - first + 1).Sum(parser.ParseValue);
        }
    }

    private sealed class ValueParser
    {
        public string[] Values;

        internal double ParseValue(int index)
        {
            return Commands.ParseDecimal(Values[index]);
        }
    }
}
