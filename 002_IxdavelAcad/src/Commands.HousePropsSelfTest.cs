/*
 * Runs a self-test command that edits house properties on the board record at the end of the first
 * cable line matching a header predicate, then checks the resulting names, rows, stored fields and
 * calculation notes. Each failed check adds one message to a list; if any were added, an exception
 * is thrown and caught so that its text lands in the report. The context is passed by ref to every
 * helper and carries the database and the record id they share. A finally block blanks the
 * record's inputs again, and the report is then written to a file and summarized in the editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_SELFTEST_P184")]
    public void SelfTestP184()
    {
        Document doc = Doc;
        HouseContext2 context = default;
        context.Database2 = doc.Database;
        StringBuilder report = new();
        // RecordId stays Null until a line is found, so the finally block skips cleanup if the
        // test fails before then.
        context.RecordId = ObjectId.Null;
        try
        {
            ProjectDataLoader loader = new();
            List<string> failures = new();
            loader.names = new[] { StringTable.GetString3556(), StringTable.GetString6284() };
            using (Transaction tr = context.Database2.TransactionManager.StartTransaction())
            {
                // First throws if no line matches; the catch records that, and cleanup is skipped
                // because RecordId is still Null.
                KlLineRecord line = CableLayout.AllLines(context.Database2, tr).First(DelegateCache.Instance.IsNamedHeader);
                context.RecordId = line.EndId;
                VruRecord v = DistributionBoard.Read(tr, context.RecordId);
                // The board's inputs are blanked and committed first, so every later check starts
                // from the same empty state.
                v.InputMode = StringTable.GetString30();
                v.WorkInput = 0;
                v.Em1Kw = v.Em2Kw = v.EmTotalKw = v.EmCos = v.EmKu = null;
                DistributionBoard.Write(context.Database2, tr, v, ProjectSettings.Load(context.Database2));
                // Commit here so the helpers below, which open their own transactions, see the
                // cleared record.
                tr.Commit();
            }

            loader.ExcludedNames = new[]
            {
                StringTable.GetString8018(), StringTable.GetString8019(), StringTable.GetString8020(),
                StringTable.GetString8021(), StringTable.GetString8022()
            };
            // True only when none of the described rows satisfy loader.BuildSummary, used here as
            // a predicate before any property is set.
            bool noStaleRows = !DescribeHouseProps(ref context).Any(loader.BuildSummary);
            InvokeHouseProperty(StringTable.GetString8023(), StringTable.GetString8024(), ref context);
            // Rows must be assigned before HasRowNamed runs on the next line, since that lookup
            // reads loader.Rows.
            loader.Rows = DescribeHouseProps(ref context);
            bool allKeysPresent = loader.ExcludedNames.All(loader.HasRowNamed);
            string firstName = GetFirstHouseName(ref context);
            report.AppendLine(StringTable.GetString8025() +
                (noStaleRows ? StringTable.GetString522() : StringTable.GetString8026()) +
                StringTable.GetString8027() +
                (allKeysPresent ? StringTable.GetString8029() : StringTable.GetString8028()) +
                StringTable.GetString8030() + firstName + StringTable.GetString644());
            // Any one of the three conditions adds the same single failure message.
            if (!noStaleRows || !allKeysPresent || !firstName.Contains(StringTable.GetString8031()))
                failures.Add(StringTable.GetString8032());

            // Warnings are cleared so the results below reflect only the following property calls.
            ClearReportedWarnings(context.Database2);
            // InvokeHouseProperty may return null; the fallback keeps the Contains calls below
            // from throwing.
            string steelResult = InvokeHouseProperty(StringTable.GetString8018(), 72d, ref context) ?? StringTable.GetString30();
            string pvcResult = InvokeHouseProperty(StringTable.GetString8019(), 72d, ref context) ?? StringTable.GetString30();
            InvokeHouseProperty(StringTable.GetString8020(), 144d, ref context);
            report.AppendLine(StringTable.GetString8033() + steelResult + StringTable.GetString644());
            report.AppendLine(StringTable.GetString8034() +
                (pvcResult.Contains(StringTable.GetString8035()) ? StringTable.GetString8037() : StringTable.GetString8036()));
            if (!steelResult.Contains(StringTable.GetString8038()) || !steelResult.Contains(StringTable.GetString8039()))
                failures.Add(StringTable.GetString8040());
            if (pvcResult.Contains(StringTable.GetString8035()))
                failures.Add(StringTable.GetString8041());

            string afterSetName = GetFirstHouseName(ref context);
            // SaveQuestion may return null, which the check below treats as a failure.
            string question = Props.SaveQuestion(new[] { context.RecordId });
            string checkNote;
            string idleNote;
            using (Transaction tr = context.Database2.TransactionManager.StartTransaction())
            {
                ProjectSettings ps = ProjectSettings.Load(context.Database2);
                checkNote = CableLayout.Checks(context.Database2, tr, ps).Rows
                                .Select(DelegateCache.Instance.GetThirdTag)
                                .FirstOrDefault(DelegateCache.Instance.ContainsMarkerB)
                            ?? StringTable.GetString30();
                // CalculateAll must run before Substations is read, or the idle note would come
                // from stale results.
                NetCalc.CalculateAll(context.Database2, tr, ps);
                idleNote = NetCalc.Substations
                               .SelectMany(DelegateCache.Instance.GetLines)
                               .FirstOrDefault(DelegateCache.Instance.IsNamedLineStart)?.IdleNote
                           ?? StringTable.GetString30();
                tr.Commit();
            }
            Dictionary<string, object> row = DescribeHouseProps(ref context).FirstOrDefault(DelegateCache.Instance.GetRouteName);
            // Counts as set only if the row exists, has the key, and its value is a boxed bool
            // equal to true.
            bool flagSet = row != null && row.TryGetValue(StringTable.GetString8042(), out object flag) && flag is bool b && b;
            report.AppendLine(StringTable.GetString8043() + afterSetName +
                StringTable.GetString8044() + flagSet +
                StringTable.GetString8045() + question +
                StringTable.GetString8046() + checkNote +
                StringTable.GetString8047() + idleNote + StringTable.GetString644());
            if (!afterSetName.Contains(StringTable.GetString8048()) ||
                !afterSetName.Contains(StringTable.GetString8049()) ||
                !flagSet ||
                question == null ||
                !question.Contains(StringTable.GetString8050()) ||
                !checkNote.Contains(StringTable.GetString8050()) ||
                !idleNote.Contains(StringTable.GetString8051()))
                failures.Add(StringTable.GetString8052());

            // These five calls set a complete input; the test expects GetFirstHouseName to return
            // an empty string afterwards.
            InvokeHouseProperty(StringTable.GetString8018(), CoaxialDupM, ref context);
            InvokeHouseProperty(StringTable.GetString8019(), 15d, ref context);
            InvokeHouseProperty(StringTable.GetString8020(), 30d, ref context);
            InvokeHouseProperty(StringTable.GetString8021(), CoaxialDupShare, ref context);
            InvokeHouseProperty(StringTable.GetString8022(), 0.8, ref context);
            string rejected = GetFirstHouseName(ref context);
            // Snapshot taken with the full input in place, compared against a directly written
            // record further down.
            Dictionary<string, Dictionary<string, (double, double)>> sheetsBefore = loader.LoadSheets(ref context);
            // The test passes only if EmCos still equals CoaxialDupShare after this 1.5 attempt,
            // read back in its own transaction.
            InvokeHouseProperty(StringTable.GetString8021(), 1.5, ref context);
            double? storedCos;
            using (Transaction tr = context.Database2.TransactionManager.StartTransaction())
            {
                storedCos = DistributionBoard.Read(tr, context.RecordId).EmCos;
                tr.Commit();
            }
            // 40 is expected to give a name containing the marker string; 30 is set again right
            // after so the record matches the snapshot.
            InvokeHouseProperty(StringTable.GetString8020(), 40d, ref context);
            string overLimit = GetFirstHouseName(ref context);
            InvokeHouseProperty(StringTable.GetString8020(), 30d, ref context);
            report.AppendLine(StringTable.GetString8053() +
                (rejected.Length == 0
                    ? StringTable.GetString522()
                    : StringTable.GetString205() + rejected + StringTable.GetString644()) +
                StringTable.GetString8054() + storedCos +
                StringTable.GetString8055() + overLimit + StringTable.GetString644());
            if (rejected.Length != 0 || storedCos != CoaxialDupShare || !overLimit.Contains(StringTable.GetString8056()))
                failures.Add(StringTable.GetString8057());

            // Blanks the energy inputs before writing the same values directly; WorkInput is left
            // as it is.
            using (Transaction tr = context.Database2.TransactionManager.StartTransaction())
            {
                VruRecord v = DistributionBoard.Read(tr, context.RecordId);
                v.InputMode = StringTable.GetString30();
                v.Em1Kw = v.Em2Kw = v.EmTotalKw = v.EmCos = v.EmKu = null;
                DistributionBoard.Write(context.Database2, tr, v, ProjectSettings.Load(context.Database2));
                tr.Commit();
            }

            using (Transaction tr = context.Database2.TransactionManager.StartTransaction())
            {
                // Same values as the earlier property calls for four inputs (15, 30,
                // CoaxialDupShare, 0.8), plus 20 for Em1Kw, so the sheets should match the
                // snapshot.
                ConsumersWindow.VruData data = new()
                {
                    InputMode = StringTable.GetString300(),
                    Em1Kw = 20,
                    Em2Kw = 15,
                    EmTotalKw = 30,
                    EmCos = CoaxialDupShare,
                    EmKu = 0.8
                };
                VruRecord v = DistributionBoard.Read(tr, context.RecordId);
                v.InputMode = data.InputMode;
                v.Em1Kw = data.Em1Kw;
                v.Em2Kw = data.Em2Kw;
                v.EmTotalKw = data.EmTotalKw;
                v.EmCos = data.EmCos;
                v.EmKu = data.EmKu;
                DistributionBoard.Write(context.Database2, tr, v, ProjectSettings.Load(context.Database2));
                tr.Commit();
            }

            Dictionary<string, Dictionary<string, (double, double)>> sheetsAfter = loader.LoadSheets(ref context);
            string summaryBefore = loader.BuildSummary(sheetsBefore);
            string summaryAfter = loader.BuildSummary(sheetsAfter);
            report.AppendLine(StringTable.GetString8058() + summaryBefore);
            report.AppendLine(StringTable.GetString8059() + summaryAfter + StringTable.GetString525() +
                (summaryBefore == summaryAfter ? StringTable.GetString8061() : StringTable.GetString8060()));
            // An empty summary also fails, so two empty results cannot pass as equal.
            if (summaryBefore != summaryAfter || summaryBefore.Length == 0)
                failures.Add(StringTable.GetString8062());

            // Throwing here routes all collected failures through the catch, so the report shows
            // them once, joined into one text.
            if (failures.Count > 0)
                throw new InvalidOperationException(string.Join(StringTable.GetString1377(), failures));
            // The editor message at the end looks for this exact string to decide between its two
            // outcomes.
            report.AppendLine(StringTable.GetString2115());
        }
        catch (System.Exception ex)
        {
            // Exception.ToString adds the type and stack trace to the report.
            report.AppendLine(StringTable.GetString2116() + ex);
        }
        finally
        {
            // Runs after success or failure, blanking InputMode, WorkInput and the energy fields
            // so the test leaves no inputs behind.
            if (!context.RecordId.IsNull)
                using (Transaction tr = context.Database2.TransactionManager.StartTransaction())
                {
                    VruRecord v = DistributionBoard.Read(tr, context.RecordId);
                    // The record may no longer read back; the transaction is still committed with
                    // no change.
                    if (v != null)
                    {
                        v.InputMode = StringTable.GetString30();
                        v.WorkInput = 0;
                        v.Em1Kw = v.Em2Kw = v.EmTotalKw = v.EmCos = v.EmKu = null;
                        DistributionBoard.Write(context.Database2, tr, v, ProjectSettings.Load(context.Database2));
                    }
                    tr.Commit();
                }
        }
        // Written after the finally block whatever the outcome; it falls back to the temp folder
        // when the variable is unset, and UTF8Encoding(true) writes a byte-order mark.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.GetString2088()) ?? Path.GetTempPath(), StringTable.GetString8063()),
            report.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.GetString8064() +
            (report.ToString().Contains(StringTable.GetString2115()) ? StringTable.GetString337() : StringTable.GetString3787()) +
            StringTable.GetString63());
    }
}
