/*
 * Runs self-tests and diagnostics inside AutoCAD and writes each result as a text report to the
 * temp folder. The P242 test takes two cable lines that end on the same distribution board. It
 * puts them on buses 1 and 2 with no reserve or category flag, then checks catalog values, bus
 * loads, check rows, a one-line scheme and emergency-gap helpers. It writes the lines' saved
 * reserve and category values back at the end, or in the catch block if it fails. The P265
 * commands hand their work to DiagP265Core through ErrorLog.Run. DiagPicked tests implied
 * selection, a hover hook and context-menu resolution on the first model-space entity that has a
 * pole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_SELFTEST_P242")]
    public void SelfTestP242()
    {
        // Only the db field is set, and this same local is passed by ref to every helper below, so
        // they all work on one shared holder.
        DatabaseHolderKm state;
        var doc = Doc!;
        state.db = doc.Database;
        var sb = new StringBuilder();
        var pair = new LinePairState();
        // Marks the span between the commit that overwrites both lines and the normal restore;
        // while it is true, the catch block restores the lines.
        bool saved = false;
        try
        {
            var failures = new List<string>();
            ProjectSettings.Load(state.db);
            pair.names = new[] { StringTable.CenterLeft(), StringTable.CenterRight() };
            string sorted;
            double busA, busB;
            string primary, secondary;
            using (var tr = state.db.TransactionManager.StartTransaction())
            {
                // First throws if no line matches its predicate; that exception reaches the catch
                // while saved is still false, so nothing is restored because nothing was written.
                // Each call enumerates all lines again.
                KlLineRecord first = CableLayout.AllLines(state.db, tr).First(DelegateCache.Instance.IsLineNamedE);
                KlLineRecord second = CableLayout.AllLines(state.db, tr).First(DelegateCache.Instance.IsLineNamedF);
                VruRecord vru;
                // The board is read only when both lines share an end object, because of
                // short-circuit evaluation; a null read also aborts the test.
                if (first.EndId != second.EndId || (vru = DistributionBoard.Read(tr, first.EndId)) == null)
                    throw new InvalidOperationException(StringTable.NoSharedVru());
                // The original reserve ids and category flags are kept in pair before being
                // overwritten, so both restore paths can write them back.
                pair.VruId = vru.Id;
                pair.FirstReserveId = first.Id;
                pair.SecondReserveId = second.Id;
                pair.FirstReserve = first.ReserveId;
                pair.SecondReserve = second.ReserveId;
                pair.FirstCategory = first.CategoryI;
                pair.SecondCategory = second.CategoryI;
                // Both lines are rewritten in one transaction and committed together, so either
                // both changes land or neither does.
                first.Bus = 1;
                first.ReserveId = ObjectId.Null;
                first.CategoryI = false;
                CableLayout.WriteLine(tr, first);
                second.Bus = 2;
                second.ReserveId = ObjectId.Null;
                second.CategoryI = false;
                CableLayout.WriteLine(tr, second);
                tr.Commit();
            }
            // Set only after the commit succeeds; if the commit throws, the drawing is unchanged
            // and no restore runs.
            saved = true;
            pair.UpdateRecord(DelegateCache.Instance.ApplyDefaults, ref state);
            pair.Catalog = pair.LoadCatalog(ref state);
            // Keys passing HasName are described and joined; an empty result is reported as None
            // rather than as a blank field.
            sorted = string.Join(StringTable.GetString223(), pair.Catalog.Keys.Where(pair.HasName).Select<string, string>(pair.DescribeName));
            sb.AppendLine($"{StringTable.Diag242Head()}{GetTableValue(pair.Catalog, StringTable.GetString30(), StringTable.CenterLeft()).ToString(StringTable.NumberFormat())}" +
                          $"{StringTable.Diag242RightLabel()}{GetTableValue(pair.Catalog, StringTable.GetString30(), StringTable.CenterRight()).ToString(StringTable.NumberFormat())}" +
                          $"{StringTable.Diag242OrderLabel()}{(sorted.Length == 0 ? StringTable.None() : sorted)}");
            // In the row keyed by GetString30, the left value must match CoaxialDupM and the right
            // value 15.0, within whatever tolerance AreClose applies.
            if (!AreClose(GetTableValue(pair.Catalog, StringTable.GetString30(), StringTable.CenterLeft()), CoaxialDupM)
                || !AreClose(GetTableValue(pair.Catalog, StringTable.GetString30(), StringTable.CenterRight()), 15.0))
                failures.Add(StringTable.Diag242ModuleConst());
            // The cross entries between left and right must both be negative; zero or any positive
            // value counts as a failure.
            if (GetTableValue(pair.Catalog, StringTable.CenterLeft(), StringTable.CenterRight()) >= 0
                || GetTableValue(pair.Catalog, StringTable.CenterRight(), StringTable.CenterLeft()) >= 0)
                failures.Add(StringTable.Diag242TwoVectors());
            using (var tr = state.db.TransactionManager.StartTransaction())
            {
                // Nets are recalculated before the bus sums are read in the same transaction, so
                // the sums reflect the bus split written above. They are expected to equal the
                // same pair of values as the catalog check.
                NetCalc.CalculateAll(state.db, tr, ProjectSettings.Load(state.db));
                busA = SumBusLoad(1);
                busB = SumBusLoad(2);
                tr.Commit();
            }
            sb.AppendLine($"{StringTable.Diag242BusHead()}{busA.ToString(StringTable.NumberFormat())}{StringTable.Diag242BusSecond()}{busB.ToString(StringTable.NumberFormat())}{StringTable.Diag242BusTail()}");
            if (!AreClose(busA, CoaxialDupM) || !AreClose(busB, 15.0))
                failures.Add(StringTable.Diag242Branches());

            // Check rows are string arrays; index 2 holds the status compared below, index 3 the
            // text searched for marks, and index 1 is only printed.
            List<string[]> checks = LoadChecks(ref state);
            string[] gapRow = FindRowByPart(checks, StringTable.CheckGapPart());
            bool special = checks.Any(DelegateCache.Instance.HasSpecialCode);
            sb.AppendLine($"{StringTable.Diag242GapHead()}{gapRow?[2]}{StringTable.Separator()}{gapRow?[3]}{StringTable.Diag242SpecialLabel()}{(special ? StringTable.Yes() : StringTable.None())}");
            // Passes only when the gap row exists, has OK status, and no check row at all carries
            // the special code.
            if (gapRow == null || gapRow[2] != StringTable.StatusOk() || special)
                failures.Add(StringTable.Diag242GapFailed());

            UpdateLine(pair.FirstReserveId, DelegateCache.Instance.SetCategoryI, ref state);
            string[] categoryRow = FindRowByPart(LoadChecks(ref state), StringTable.CheckGapPart());
            sb.AppendLine($"{StringTable.Diag242CategoryHead()}{categoryRow?[2]}{StringTable.Separator()}{categoryRow?[3]}{StringTable.LineTail()}");
            if (categoryRow == null || categoryRow[2] != StringTable.StatusWarning() || !categoryRow[3].Contains(StringTable.CategoryMark()))
                failures.Add(StringTable.Diag242CategoryFailed());
            UpdateLine(pair.FirstReserveId, DelegateCache.Instance.ClearCategoryI, ref state);

            // Both lines are updated through pair callbacks before the checks are reloaded; the
            // reserve row must be a warning whose text contains both reserve marks.
            UpdateLine(pair.FirstReserveId, pair.ApplySecondReserve, ref state);
            UpdateLine(pair.SecondReserveId, pair.ApplyFirstReserve, ref state);
            string[] reserveRow = FindRowByPart(LoadChecks(ref state), StringTable.CheckReservePart());
            sb.AppendLine($"{StringTable.Diag242ReserveHead()}{reserveRow?[1]}{StringTable.Separator2()}{reserveRow?[2]}{StringTable.Separator()}{reserveRow?[3]}{StringTable.LineTail()}");
            if (reserveRow == null || reserveRow[2] != StringTable.StatusWarning()
                || !reserveRow[3].Contains(StringTable.ReserveMarkFirst()) || !reserveRow[3].Contains(StringTable.ReserveMarkSecond()))
                failures.Add(StringTable.Diag242ReserveFailed());
            // Reserve ids are cleared or reset before the scheme is built, so the scheme reflects
            // the bus split only.
            UpdateLine(pair.FirstReserveId, DelegateCache.Instance.ClearReserveId, ref state);
            UpdateLine(pair.SecondReserveId, DelegateCache.Instance.ResetReserveId, ref state);

            using (var tr = state.db.TransactionManager.StartTransaction())
            {
                // The feed is read from the start object of the first line; rows from every table
                // are flattened, and the first row of each kind is joined into one string. A
                // missing kind yields an empty string, which then fails the secondary checks at
                // 121.
                KlPlan plan = CableLayout.Plan(state.db, tr, ProjectSettings.Load(state.db));
                TpRecord tp = FeedChecks.Read(tr, plan.Line(pair.FirstReserveId).StartId);
                var calc = EkScheme.Calc(state.db, tr, ProjectSettings.Load(state.db), tp, plan);
                List<string[]> rows = OneLineLayout.Build(EkScheme.Model(state.db, tr, ProjectSettings.Load(state.db), tp, plan, calc), EkScheme.Rules()).Tables
                    .SelectMany<OneLineTable, string[]>(DelegateCache.Instance.RowsOf)
                    .ToList();
                primary = string.Join(StringTable.FieldSeparator(), rows.FirstOrDefault(DelegateCache.Instance.IsPrimaryRowKind) ?? Array.Empty<string>());
                secondary = string.Join(StringTable.FieldSeparator(), rows.FirstOrDefault(DelegateCache.Instance.IsSecondaryRowKind) ?? Array.Empty<string>());
                tr.Commit();
            }
            sb.AppendLine($"{StringTable.Diag242SchemeHead()}{secondary}{StringTable.SchemeSeparator()}{primary}{StringTable.LineTail()}");
            if (!secondary.Contains(StringTable.GetString13()) || !secondary.Contains(StringTable.SchemeMarkSecond()) || primary.Contains(StringTable.SchemeMarkForbidden()))
                failures.Add(StringTable.Diag242SchemeFailed());

            // The helpers are called directly with fixed loads: 20 with 15 means both loads are
            // present, 20 with null means only one. A gap is expected only for the single case and
            // must contain the gap mark. A problem is likewise expected only for the single case.
            string? gapBoth = DistributionBoard.EmGap(20, 15, null, CoaxialDupShare, false);
            string? gapSingle = DistributionBoard.EmGap(20, null, null, CoaxialDupShare, false);
            string? problemSingle = DistributionBoard.EmProblem(20, null, null, false);
            string? problemBoth = DistributionBoard.EmProblem(20, 15, null, false);
            // After the record's emergency loads are cleared, the first check row matching
            // HasDkiAndBzl must exist, and its text must not contain the forbidden mark.
            pair.UpdateRecord(DelegateCache.Instance.ClearEmLoads, ref state);
            string[]? emRow = LoadChecks(ref state).FirstOrDefault(DelegateCache.Instance.HasDkiAndBzl);
            sb.AppendLine($"{StringTable.Diag242EmHead()}{gapBoth ?? StringTable.EmNoGap()}{StringTable.EmGapLabel()}{gapSingle}" +
                          $"{StringTable.EmProblemLabel()}{problemSingle}{StringTable.EmProblemSecondLabel()}{problemBoth ?? StringTable.EmNoProblem()}" +
                          $"{StringTable.EmCheckLabel()}{emRow?[3]}{StringTable.LineTail()}");
            if (gapBoth != null || gapSingle == null || !gapSingle.Contains(StringTable.EmGapMark()) || gapSingle.Contains(StringTable.EmGapForbidden())
                || problemSingle == null || problemBoth != null || emRow == null || emRow[3].Contains(StringTable.EmCheckForbidden()))
                failures.Add(StringTable.Diag242EmFailed());
            // Restores in the normal path, and resets saved to false, so the exception thrown for
            // failures below does not trigger a second restore.
            pair.UpdateRecord(DelegateCache.Instance.ResetInputAndEm, ref state);
            UpdateLine(pair.FirstReserveId, pair.ApplyFirstCategory, ref state);
            UpdateLine(pair.SecondReserveId, pair.ApplySecondCategory, ref state);
            saved = false;

            // Collected failures are raised as one exception so they reach the report through the
            // same catch path and prefix.
            if (failures.Count > 0)
                throw new InvalidOperationException(string.Join(StringTable.FieldSeparator(), failures));
            sb.AppendLine(StringTable.Ok());
        }
        catch (System.Exception ex)
        {
            // The full exception text, including its stack, goes into the report.
            sb.AppendLine(StringTable.FailPrefix() + ex);
            if (saved)
            {
                // A restore failure is appended to the report instead of escaping, so the report
                // file is still written.
                try
                {
                    pair.UpdateRecord(DelegateCache.Instance.ResetInputAndEm, ref state);
                    UpdateLine(pair.FirstReserveId, pair.ApplyFirstCategory, ref state);
                    UpdateLine(pair.SecondReserveId, pair.ApplySecondCategory, ref state);
                }
                catch (System.Exception restoreEx)
                {
                    sb.AppendLine(StringTable.FailPrefix() + restoreEx);
                }
            }
        }
        // Written outside the try on both paths; the folder comes from the TempVariable
        // environment variable, or the system temp path when it is unset. The file is UTF-8 with a
        // byte-order mark.
        System.IO.File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(StringTable.TempVariable()) ?? Path.GetTempPath(), StringTable.TxtP242()),
            sb.ToString(), new UTF8Encoding(true));
        // The editor status is chosen by searching the whole report for the OK string.
        doc.Editor.WriteMessage(StringTable.P242Report() + (sb.ToString().Contains(StringTable.Ok()) ? StringTable.GetString337() : StringTable.Failed()) + StringTable.GetString63());
    }
    
	/// <summary>
	/// Each P265 command passes its own name and a static lambda to ErrorLog.Run.
	/// </summary>
	[CommandMethod("NZ_DIAG_P265_PUT")]
    public void DiagP265Put() => ErrorLog.Run("NZ_DIAG_P265_PUT", static () => DiagP265Core.Put());

    [CommandMethod("NZ_SELFTEST_P265")]
    public void SelfTestP265() => ErrorLog.Run("NZ_SELFTEST_P265", static () => DiagP265Core.Verify());

    [CommandMethod("NZ_DIAG_P265_JOINT")]
    public void DiagP265Joint() => ErrorLog.Run("NZ_DIAG_P265_JOINT", static () => DiagP265Core.Joint());
    [CommandMethod("NZ_DIAG_P265")]
    public void DiagP265() => ErrorLog.Run("NZ_DIAG_P265", static () => DiagP265Core.Dump());

    /// <summary>
    /// Диагностика: опора под выбором, неявный выбор и состав контекстного меню; отчёт пишется во временную папку.
    /// </summary>
    [CommandMethod("NZ_DIAG_PICKED", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void DiagPicked()
    {
        var doc = Doc!;
        var db = doc.Database;
        var sb = new StringBuilder();
        var errors = new List<string>();
        try
        {
            ObjectId poleFilter = ObjectId.Null, picked = ObjectId.Null;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Walks model space and stops at the first entity for which Labels.PoleOf returns
                // a non-null pole. That entity becomes poleFilter and its pole becomes picked.
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    ObjectId pole = Labels.PoleOf(tr, id);
                    if (!pole.IsNull) { poleFilter = id; picked = pole; break; }
                }
                tr.Commit();
            }

            // Null ids are printed as placeholder strings instead of handles.
            sb.AppendLine($"floatPole={(poleFilter.IsNull ? StringTable.SpaceId() : poleFilter.Handle.ToString())} picked={(picked.IsNull ? StringTable.NoneRef() : picked.Handle.ToString())}");
            if (poleFilter.IsNull)
                errors.Add(StringTable.Diag265pNoPoleHover());
            else
            {
                // The found entity is made the implied selection, and the count is logged before
                // the hover hook runs.
                doc.Editor.SetImpliedSelection(new[] { poleFilter });
                sb.AppendLine($"after_set_implied={SelectionHelper.GetImpliedSelection(doc.Editor).Length}");
                // Invokes the non-public static HookHoverOnce on LiveSync by reflection; if the
                // method is not found, the resulting exception ends the diagnostic through the
                // catch block.
                typeof(LiveSync).GetMethod("HookHoverOnce", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!
                    .Invoke(null, new object[] { doc });
                ObjectId[] pick = SelectionHelper.GetImpliedSelection(doc.Editor);
                sb.AppendLine($"picked_in_select_of={pick.Length} handles={string.Join(StringTable.GetString223(), pick.Select(static i => i.Handle.ToString()))}");
                // After the hook, the implied selection must contain both the pole and the
                // original entity.
                if (!pick.Contains(picked) || !pick.Contains(poleFilter))
                    errors.Add(StringTable.Diag265pSelectOf());
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // Context-menu resolution must yield exactly one object, and it must be the
                    // pole.
                    ObjectId[] menu = Ui.ContextMenus.SelectedObjects(doc, tr);
                    sb.AppendLine($"menu_ents_after_filter={string.Join(StringTable.GetString223(), menu.Select(static i => i.Handle.ToString()))}");
                    if (menu.Length != 1 || menu[0] != picked)
                        errors.Add(StringTable.Diag265pMenuEntity());
                    tr.Commit();
                }

            }
            // Выделения в чертеже нет (как до прогрева) → и проба не оставляет её.
            doc.Editor.SetImpliedSelection(Array.Empty<ObjectId>());
            // The selection is read back to confirm the clear took effect; any leftover id is
            // reported as an error.
            ObjectId[] after = SelectionHelper.GetImpliedSelection(doc.Editor);
            sb.AppendLine($"WM_after_clear selection={after.Length}");
            if (after.Length != 0) errors.Add(StringTable.Diag265pSelLeft());

            // With no errors the report ends with OK; otherwise the errors are joined after the
            // failure prefix.
            sb.AppendLine(errors.Count == 0 ? StringTable.Ok() : StringTable.FailPrefix() + string.Join(StringTable.JointFailSep(), errors));
        }
        catch (System.Exception ex)
        {
            sb.AppendLine(StringTable.FailPrefix() + ex);
        }
        // The report is written whether or not an exception occurred; the editor message at 240
        // does not show the outcome.
        System.IO.File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(StringTable.TempVariable()) ?? Path.GetTempPath(), StringTable.TxtDiagPicked()),
            sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.Diag265pReport());
    }
}
