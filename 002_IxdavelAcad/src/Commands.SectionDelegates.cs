/*
 * Supplies the partial Commands class with small predicates, selectors and formatters for LINQ
 * queries, along with several command bodies. A few static delegate fields cache those methods on
 * first use. ApplyUpdates checks the drawing after an update run and records any problems in the
 * shared UpdProblems list before the report is written. ShowExtraWorks loads, edits and saves the
 * extra-works rows. RemoveDuplicateRoutes finds duplicate routes, narrows them to the preselection
 * if it holds any, asks for confirmation, erases them and resynchronises topology.
 * ClearStrutOverrides and FlipStrut rebuild pole line reports, either with no rotation override or
 * with the strut turned half a turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Cached delegate for KeyStartsWithPrefix. ApplyUpdates fills it through ??= on first
            /// use and reuses it on later calls, so no new delegate is allocated each time. Being
            /// static, it is shared by every DelegateCache instance.
            /// </summary>
            public static Func<string, bool>? HasPrefixFilter;

            /// <summary>
            /// Cached delegate for IsDefaultKey, filled on first use inside ShowExtraWorks.
            /// </summary>
            public static Func<string, bool>? IsDefaultKeyFilter;

            /// <summary>
            /// Cached delegate for GetPoleNumber, filled on first use when ClearStrutOverrides
            /// joins pole numbers.
            /// </summary>
            public static Func<PoleRecord, string>? PoleNumberSelector;

            /// <summary>
            /// Cached delegate for GetLineName2, filled on first use by GetCableLineNames.
            /// </summary>
            public static Func<Ixdavel.Core.Kl.CableOccupancy, string>? LineNameSelector4;

            /// <summary>
            /// Cached delegate for IsErrorLine, filled on first use by CountErrors.
            /// </summary>
            public static Func<CheckLine, bool>? IsErrorCheck;

            /// <summary>
            /// Cached delegate for IsWarningLine, filled on first use by CountWarnings.
            /// </summary>
            public static Func<CheckLine, bool>? IsWarningCheck2;

            /// <summary>
            /// Problems are added to Commands.UpdProblems instead of being thrown. An exception
            /// from any step is caught and recorded too. The report and the final message run in
            /// every case, and the message picks one of two texts depending on whether UpdProblems
            /// is empty.
            /// </summary>
            internal void ApplyUpdates()
            {
                Database database = Commands.Doc.Database;
                try
                {
                    using Transaction transaction = database.TransactionManager.StartTransaction();
                    var table = Commands.GroupModelSpaceByKey(database, transaction);
                    // Uses the signature stored under the StringTable.kv() key. If that key is
                    // absent, the StringTable.FB() text takes its place, and that text is what
                    // gets compared with _updSpecSig below.
                    string specSig = table.TryGetValue(StringTable.kv(), out var entry) ? entry.Signature : StringTable.FB();
                    // noPrefixedKeys is true only when no model-space key starts with the prefix. An
                    // empty table also gives true.
                    bool noPrefixedKeys = !table.Keys.Any(HasPrefixFilter ??= Instance.KeyStartsWithPrefix);
                    // The second item of the placed entry under _updLongKey is passed to
                    // CollectGroup together with that same key.
                    var placed = Commands.ScanPlacedTables(database, transaction);
                    var group = Commands.CollectGroup(transaction, placed[Commands._updLongKey].Item2, Commands._updLongKey);
                    // Only the number of extra-works rows is used here. Any count other than zero
                    // is treated as a problem.
                    int count = Commands.LoadExtraWorks(database, transaction).Count;
                    // The log line records all four checked values: whether the signatures differ,
                    // noPrefixedKeys, the number of tables the group reads, and the extra-works
                    // count. ReadTables is called here and again in the condition below, so it
                    // runs twice.
                    Commands.UpdLog.AppendLine($"{StringTable.CachedString17793()}{((specSig != Commands._updSpecSig) ? StringTable.CachedString17794() : StringTable.CachedString17795())}{StringTable.CachedString17796()}{noPrefixedKeys}{StringTable.CachedString17797()}{group.ReadTables(transaction).Count}{StringTable.CachedString17798()}{count}");
                    // Failing any one of the four checks adds a single problem entry. For example,
                    // a matching signature, no prefixed keys, 3 tables and 0 extra works adds
                    // nothing, while the same state with only 1 table adds the entry.
                    if (specSig != Commands._updSpecSig || !noPrefixedKeys || group.ReadTables(transaction).Count < 2 || count != 0)
                    {
                        Commands.UpdProblems.Add(StringTable.CachedString17799());
                    }
                    // Commit is reached only when no step above has thrown. If one has, disposing
                    // the transaction ends it without a commit.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Concatenation calls the exception's ToString, so the recorded text includes
                    // the type, the message and the stack trace.
                    Commands.UpdProblems.Add(StringTable.LoadString16929() + ex);
                }
                finally
                {
                    // Runs on success and on failure alike. It clears DrawingMath.Override and
                    // sets the current entity colour back to ByLayer (colour index 256), so later
                    // commands do not inherit either setting.
                    DrawingMath.Override = null;
                    database.Cecolor = Color.FromColorIndex(ColorMethod.ByLayer, 256);
                }
                // Called after the finally block, so a report is written even when an exception
                // was recorded.
                Commands.WriteUpdateReport(true);
                Commands.Doc.Editor.WriteMessage(StringTable.DPI() + ((Commands.UpdProblems.Count == 0) ? StringTable.GetString337() : StringTable.aKv()) + StringTable.GetString63());
            }

            /// <summary>
            /// Uses an ordinal comparison, which is case-sensitive and does not depend on the
            /// current culture.
            /// </summary>
            internal bool KeyStartsWithPrefix(string key)
            {
                return key.StartsWith(StringTable.CachedString17767(), StringComparison.Ordinal);
            }

            /// <summary>
            /// True only for rows at level 1.
            /// </summary>
            internal bool IsTopLevel2(BomRow row)
            {
                return row.Level == 1;
            }

            /// <summary>
            /// NumberStyles.None accepts digits only, with no sign, whitespace or group separators.
            /// "12" returns 12, while " 12", "-3", "1,000", "12a", a value too large for int, or a
            /// null Number all return 0.
            /// </summary>
            internal int ParseBomNumber(BomRow row)
            {
                if (!int.TryParse(row.Number, NumberStyles.None, CultureInfo.InvariantCulture, out var result))
                {
                    return 0;
                }
                return result;
            }

            /// <summary>
            /// The first transaction only reads the rows. In console mode the method reports the
            /// row count and stops. Otherwise it shows a modal editor, and nothing is saved unless
            /// the dialog returns true.
            /// </summary>
            internal void ShowExtraWorks()
            {
                Database database = Commands.Doc.Database;
                List<string[]> extraWorks;
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    extraWorks = Commands.LoadExtraWorks(database, transaction);
                    transaction.Commit();
                }
                if (App.IsConsole)
                {
                    string message = StringTable.CachedString17801() + extraWorks.Count + StringTable.GetString203();
                    App.Message(message);
                    return;
                }
                Ixdavel.Acad.Ui.ExtraWorksWindow window = new Ixdavel.Acad.Ui.ExtraWorksWindow(extraWorks, StringTable.CachedString17802());
                // GetValueOrDefault turns a null dialog result into false, so that case is handled
                // like a cancel.
                if (!Modal.Show(window).GetValueOrDefault())
                {
                    return;
                }
                bool hasDefaultKey;
                // Saving and the default-key check share one transaction, so the check sees the
                // model space as it stands after the save. The result chooses between two closing
                // texts in the report.
                using (Transaction transaction2 = database.TransactionManager.StartTransaction())
                {
                    Commands.SaveExtraWorks(database, transaction2, window.Rows);
                    hasDefaultKey = Commands.GroupModelSpaceByKey(database, transaction2).Keys.Any(IsDefaultKeyFilter ??= Instance.IsDefaultKey);
                    transaction2.Commit();
                }
                Commands.Report(StringTable.CachedString17801() + window.Rows.Count + StringTable.CachedString17803() + StringTable.bXB() + StringTable.CachedString17804() + (hasDefaultKey ? StringTable.CachedString17805() : StringTable.GetString30()));
            }

            /// <summary>
            /// Removes the hash suffix with StripHashSuffix before comparing the key with the
            /// default key StringTable.kv().
            /// </summary>
            internal bool IsDefaultKey(string key)
            {
                return Commands.StripHashSuffix(key) == StringTable.kv();
            }

            /// <summary>
            /// A row that passes this test has an index 1 cell, which is the cell
            /// NormalizeLineValue reads.
            /// </summary>
            internal bool HasMultipleColumns(string[] row)
            {
                return row.Length > 1;
            }

            /// <summary>
            /// Reads the second cell, strips format codes, replaces every StringTable.GetString63()
            /// occurrence with StringTable.GetString53(), then applies NormalizeText2. A row with
            /// fewer than two cells throws IndexOutOfRangeException.
            /// </summary>
            internal string NormalizeLineValue(string[] row)
            {
                return Commands.NormalizeText2(EntityTextHashing.StripFormatCodes(row[1]).Replace(StringTable.GetString63(), StringTable.GetString53()));
            }

            /// <summary>
            /// Reads cells 0, 3 and 4, so the row needs at least five cells. When cell 4 is empty,
            /// the StringTable.GetString30() text is used instead. Otherwise cell 4, a separator
            /// and cell 3 are appended, and TrimEnd removes trailing whitespace, such as the
            /// separator left behind when cell 3 is empty.
            /// </summary>
            internal Ixdavel.Acad.Ui.UpdateLine ToUpdateLine(string[] row)
            {
                return new Ixdavel.Acad.Ui.UpdateLine
                {
                    Text = StringTable.CachedString17806() + row[0] + ((row[4].Length > 0) ? (StringTable.mW() + row[4] + StringTable.GetString53() + row[3]).TrimEnd() : StringTable.GetString30())
                };
            }

            /// <summary>
            /// Reads the implied selection before any prompt, and the formatted list is built while
            /// the first transaction is still open. Erasing happens in a second transaction, after
            /// the user has agreed. Topology is resynchronised only when something was actually
            /// erased.
            /// </summary>
            internal void RemoveDuplicateRoutes()
            {
                Commands.LineLabelFormatter context = new Commands.LineLabelFormatter();
                Document doc = Commands.Doc;
                context.Database = doc.Database;
                Editor editor = doc.Editor;
                context.Settings = ProjectSettings.Load(context.Database);
                if (!Commands.EnsureSettingsReady(context.Database, context.Settings))
                {
                    return;
                }
                // Once read, the implied selection is cleared so it does not stay active for later
                // commands.
                PromptSelectionResult implied = editor.SelectImplied();
                ObjectId[] selected = (implied != null && implied.Status == PromptStatus.OK) ? implied.Value.GetObjectIds() : Array.Empty<ObjectId>();
                editor.SetImpliedSelection(Array.Empty<ObjectId>());
                // The transaction is stored on the context so that it lives on the same object as
                // the dups table that context.Format is passed with.
                context.Transaction = context.Database.TransactionManager.StartTransaction();
                List<ObjectId> dupIds;
                string dupList;
                try
                {
                    context.dups = Drawing.DuplicateRoutes(context.Database, context.Transaction, context.Settings);
                    // Keeps only the preselected ids that are duplicates. If none of them are,
                    // every duplicate found is used instead.
                    dupIds = selected.Where(context.dups.ContainsKey).ToList();
                    if (dupIds.Count == 0)
                    {
                        dupIds = context.dups.Keys.ToList();
                    }
                    // context.Format runs here, inside the transaction, because the joined text is
                    // needed later, after the transaction has been disposed.
                    dupList = string.Join(StringTable.GetString63(), dupIds.Select(context.Format));
                    context.Transaction.Commit();
                }
                finally
                {
                    ((IDisposable)context.Transaction)?.Dispose();
                }
                // This branch is reached only when the drawing has no duplicates at all, because
                // an empty preselection match already fell back to the full set.
                if (dupIds.Count == 0)
                {
                    Commands.Report(StringTable.CachedString17807());
                    return;
                }
                // Confirmation is asked only when no preselected object is a duplicate. A
                // preselection of duplicates is taken as the user's consent.
                if (!selected.Any(context.dups.ContainsKey) && !Commands.Confirm(StringTable.CachedString17808() + dupList))
                {
                    return;
                }
                // Each id is opened ForWrite and erased in one transaction, so either all the
                // erasures commit together or none do.
                using (Transaction transaction2 = context.Database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in dupIds)
                    {
                        transaction2.GetObject(id, OpenMode.ForWrite).Erase();
                    }
                    transaction2.Commit();
                }
                // Topology.SyncAll receives the same confirm, report and message callbacks the
                // command uses, so any prompts it raises appear the same way.
                Topology.SyncAll(context.Database, context.Settings, Commands.Confirm, Commands.Report, App.Message);
                Commands.Report(StringTable.CachedString17809() + dupIds.Count + StringTable.dl() + dupList + StringTable.RO());
            }

            /// <summary>
            /// Tuple selectors that return the pole's position and number and ignore Dist.
            /// </summary>
            internal Point3d GetPoleTuplePosition((PoleRecord Pole, double Dist) x)
            {
                return x.Pole.Position;
            }

            internal string GetPoleTupleNumber((PoleRecord Pole, double Dist) x)
            {
                return x.Pole.Number;
            }

            /// <summary>
            /// Appends one of three suffixes to the status title: one when status equals
            /// StringTable.ajD(), another when it equals StringTable.aDr(), and a third otherwise.
            /// The count is passed through unchanged.
            /// </summary>
            internal (string Kind, int Count) MakeStatusPair(string status, int count)
            {
                return (LineStatus.Title(status) + ((status == StringTable.ajD()) ? StringTable.GetString30() : ((status == StringTable.aDr()) ? StringTable.CachedString17811() : StringTable.CachedString17810())), count);
            }

            /// <summary>
            /// Works on the poles CollectPoles returns, or on a single picked pole if that list is
            /// empty. Each pole's line report is rebuilt with a null rotation. If the pick is
            /// cancelled, the list stays empty and nothing is reported.
            /// </summary>
            internal void ClearStrutOverrides()
            {
                Document doc = Commands.Doc;
                Database database = doc.Database;
                ProjectSettings projectSettings = ProjectSettings.Load(database);
                if (!Commands.EnsureSettingsReady(database, projectSettings))
                {
                    return;
                }
                List<PoleRecord> poles = Commands.CollectPoles(doc, true);
                if (poles.Count == 0)
                {
                    PoleRecord poleRecord = Commands.PickPole(doc, StringTable.aAy());
                    if (poleRecord != null)
                    {
                        poles.Add(poleRecord);
                    }
                }
                foreach (PoleRecord pole in poles)
                {
                    Commands.BuildLineReport(database, projectSettings, pole.Id, null);
                }
                if (poles.Count > 0)
                {
                    Commands.Report(StringTable.CachedString17812() + string.Join(StringTable.GetString223(), poles.Select(PoleNumberSelector ??= Instance.GetPoleNumber)) + StringTable.GetString203());
                }
            }

            internal string GetPoleNumber(PoleRecord pole)
            {
                return pole.Number;
            }

            /// <summary>
            /// Refuses when no pole is picked, when its Mark is not in Reference.Supports, or when
            /// the support's StrutPlacement equals StringTable.pp(). A message is shown only when a
            /// pole was actually picked. For example, a rotation of 0.5 rad becomes 0.5 + π ≈
            /// 3.6416 before StrutRules.Normalize is applied.
            /// </summary>
            internal void FlipStrut()
            {
                Document doc = Commands.Doc;
                Database database = doc.Database;
                ProjectSettings projectSettings = ProjectSettings.Load(database);
                if (!Commands.EnsureSettingsReady(database, projectSettings))
                {
                    return;
                }
                PoleRecord poleRecord = Commands.PickPole(doc, StringTable.aAy());
                if (poleRecord == null || !Ixdavel.Acad.App.Reference.Supports.TryGetValue(poleRecord.Mark, out var support) || support.StrutPlacement == StringTable.pp())
                {
                    if (poleRecord != null)
                    {
                        Commands.Report(StringTable.qr() + poleRecord.Number + StringTable.CachedString17813());
                    }
                    return;
                }
                double rotation = Commands.ReadBlockRotation(database, projectSettings, poleRecord.Id);
                double flipped = StrutRules.Normalize(rotation + Math.PI);
                Commands.BuildLineReport(database, projectSettings, poleRecord.Id, flipped);
                // When StrutRules.Check returns null, the fallback text with the pole number is
                // reported instead.
                Commands.Report(StrutRules.Check(flipped, rotation, support, poleRecord.Number) ?? (StringTable.qr() + poleRecord.Number + StringTable.CachedString17814()));
            }

            /// <summary>
            /// Predicate that accepts every input, text or null.
            /// </summary>
            internal bool AcceptAll(string text)
            {
                return true;
            }

            /// <summary>
            /// Callback that discards its argument.
            /// </summary>
            internal void IgnoreKey(string text)
            {
            }

            /// <summary>
            /// Callback that discards its argument.
            /// </summary>
            internal void IgnoreMessage(string text)
            {
            }

            internal int GetSectionNumber2(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            /// <summary>
            /// Returns the list's Count, not a sequence.
            /// </summary>
            internal int AsEnumerable(List<Ixdavel.Core.Kl.TkSection> sections)
            {
                return sections.Count;
            }

            internal string GetSectionName2(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name;
            }

            internal string GetSectionLabel(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name;
            }

            /// <summary>
            /// Puts the StringTable.Bvn() prefix in front of the index.
            /// </summary>
            internal string FormatSectionIndex(int index)
            {
                return StringTable.Bvn() + index;
            }

            internal IEnumerable<Ixdavel.Core.Kl.TkSection> AsSections(List<Ixdavel.Core.Kl.TkSection> sections)
            {
                return sections;
            }

            internal double GetSectionEndMeters(Ixdavel.Core.Kl.TkSection section)
            {
                return section.ToM;
            }

            internal double GetSectionStartMeters(Ixdavel.Core.Kl.TkSection section)
            {
                return section.FromM;
            }

            internal IEnumerable<string> GetCableLineNames(Ixdavel.Core.Kl.TrenchSegment segment)
            {
                // The result is lazy, so LineName is read only when the sequence is enumerated.
                return segment.Cables.Select(LineNameSelector4 ??= Instance.GetLineName2);
            }

            internal string GetLineName2(Ixdavel.Core.Kl.CableOccupancy cable)
            {
                return cable.LineName;
            }

            /// <summary>
            /// Rounds FromM to one decimal so that nearby starts group together: 12.34 and 12.26
            /// both give 12.3. Math.Round uses banker's rounding by default, so 12.25 gives 12.2.
            /// </summary>
            internal (string Trench, double At) GetTrenchGroupKey(Ixdavel.Core.Kl.TkSection section)
            {
                return (section.TrenchId, Math.Round(section.FromM, 1));
            }

            /// <summary>
            /// Reads the trench part of the key produced by GetTrenchGroupKey.
            /// </summary>
            internal string GetGroupKey(IGrouping<(string Trench, double At), Ixdavel.Core.Kl.TkSection> group)
            {
                return group.Key.Trench;
            }

            /// <summary>
            /// Returns the rounded start position from the group key, not a count.
            /// </summary>
            internal double CountOfGroup(IGrouping<(string Trench, double At), Ixdavel.Core.Kl.TkSection> group)
            {
                return group.Key.At;
            }

            internal IEnumerable<Ixdavel.Core.Kl.TkSection> AsSectionEnumerable(List<Ixdavel.Core.Kl.TkSection> sections)
            {
                return sections;
            }

            internal double GetSectionEndMetersValue(Ixdavel.Core.Kl.TkSection section)
            {
                return section.ToM;
            }

            internal int GetSlot(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Slot;
            }

            internal bool IsEmptySections(List<Ixdavel.Core.Kl.TkSection> sections)
            {
                return sections.Count == 0;
            }

            internal IEnumerable<Ixdavel.Core.Kl.TkSection> AsSectionSequence(List<Ixdavel.Core.Kl.TkSection> sections)
            {
                return sections;
            }

            internal string GetSectionTitle2(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name;
            }

            internal int GetSectionIndex(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            internal int Identity2(int value)
            {
                return value;
            }

            internal int GetSectionOrdinal(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            internal bool IsPinnedState(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Pinned;
            }

            internal int GetSectionNo(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            internal bool IsPinnedMark(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Pinned;
            }

            internal string GetSectionCaption(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name;
            }

            internal int GetSectionSerial(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            internal string GetSectionHeading(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name;
            }

            /// <summary>
            /// Builds a line from the number, trench id, slot, and X and Y, with X and Y formatted
            /// by the StringTable.eY() format string.
            /// </summary>
            internal string DescribeTrenchSlot(Ixdavel.Acad.CableLayout.ExistingTkMark mark)
            {
                return StringTable.Bvn() + mark.Number + StringTable.GetString53() + mark.TrenchId + StringTable.Text775() + mark.Slot + StringTable.GetString53() + mark.X.ToString(StringTable.eY()) + StringTable.GetString149() + mark.Y.ToString(StringTable.eY());
            }

            /// <summary>
            /// Compares cell 1 only, so the row needs at least two cells.
            /// </summary>
            internal bool IsSectionRow(string[] row)
            {
                return row[1] == StringTable.Cts();
            }

            internal string GetRowDescription(string[] row)
            {
                return row[3];
            }

            internal bool HasPinFlag(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Pinned;
            }

            internal bool IsPinnedRow(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Pinned;
            }

            internal string GetSectionDisplayName(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name;
            }

            internal int GetSectionDisplayNumber(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            /// <summary>
            /// Adds the StringTable.ya() marker only when the section is pinned.
            /// </summary>
            internal string GetSectionLabelWithPin(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name + (section.Pinned ? StringTable.ya() : StringTable.GetString30());
            }

            internal int GetSectionRank(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            internal bool IsPinnedTag(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Pinned;
            }

            internal int GetSectionPosition(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            /// <summary>
            /// True when the pair has an MText attached.
            /// </summary>
            internal bool HasSpans((Ixdavel.Core.Kl.TkSection Sec, MText Pin) entry)
            {
                return entry.Pin != null;
            }

            internal bool ContainsMarker3(string text)
            {
                return text.Contains(StringTable.CachedString17815());
            }

            /// <summary>
            /// Needs four cells. Because &amp;&amp; short-circuits, cell 3 is read only when cell 1
            /// matches.
            /// </summary>
            internal bool IsSectionMarkedRow(string[] row)
            {
                return row[1] == StringTable.Cts() && row[3].Contains(StringTable.CachedString17816());
            }

            /// <summary>
            /// True when Pin is not null. Same test as HasSpans.
            /// </summary>
            internal bool LabelText((Ixdavel.Core.Kl.TkSection Sec, MText Pin) entry)
            {
                return entry.Pin != null;
            }

            internal bool ContainsSecondaryMarker(string text)
            {
                return text.Contains(StringTable.CachedString17817());
            }

            internal bool IsPinnedValue(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Pinned;
            }

            internal double GetStartMeters(Ixdavel.Core.Kl.TkSection section)
            {
                return section.FromM;
            }

            internal bool IsPinnedAlt(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Pinned;
            }

            internal string FormatSectionRange3(Ixdavel.Core.Kl.TkSection section)
            {
                // Gives the name, the pin marker if pinned, then FromM and ToM, both formatted
                // with StringTable.qB() and separated by StringTable.td().
                return section.Name + (section.Pinned ? StringTable.ya() : StringTable.GetString30()) + StringTable.GetString53() + section.FromM.ToString(StringTable.qB()) + StringTable.td() + section.ToM.ToString(StringTable.qB());
            }

            internal string FormatSectionSummary(Ixdavel.Core.Kl.TkSection section)
            {
                // Produces exactly the same text as FormatSectionRange3.
                return section.Name + (section.Pinned ? StringTable.ya() : StringTable.GetString30()) + StringTable.GetString53() + section.FromM.ToString(StringTable.qB()) + StringTable.td() + section.ToM.ToString(StringTable.qB());
            }

            internal bool IsPinnedSection(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Pinned;
            }

            internal int GetSectionKey(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Number;
            }

            internal bool IsSectionTypeRow(string[] row)
            {
                return row[1] == StringTable.Cts();
            }

            internal int GetTrenchSlotNumber(Ixdavel.Acad.CableLayout.ExistingTkMark mark)
            {
                return mark.Number;
            }

            internal int IdentityInt2(int value)
            {
                return value;
            }

            internal bool HasElectricalMark(Ixdavel.Core.Kl.CableMark mark)
            {
                return mark.HasElectrical;
            }

            internal string GetCableMark(Ixdavel.Core.Kl.CableMark mark)
            {
                return mark.Mark;
            }

            internal int GetSectionMm2(Ixdavel.Core.Kl.CableSize size)
            {
                return size.SectionMm2;
            }

            internal int IdentityValue(int value)
            {
                return value;
            }

            internal bool IsUnlockedOriginallyLocked(Ixdavel.Acad.CableLayout.TpLineRow row)
            {
                // True for rows that were locked originally and are now unlocked.
                return !row.Locked && row.OrigLocked;
            }

            internal ObjectId GetLineId(Ixdavel.Acad.CableLayout.TpLineRow row)
            {
                return row.LineId;
            }

            internal string GetRootName(Ixdavel.Acad.CableLayout.TpLineRow row)
            {
                return row.Root;
            }

            internal bool AcceptAnyName(string text)
            {
                return true;
            }

            internal string PrefixName(string text)
            {
                // Puts the StringTable.vc() prefix in front of the text. PrefixLabel does the
                // same.
                return StringTable.vc() + text;
            }

            internal string PrefixLabel(string text)
            {
                return StringTable.vc() + text;
            }

            internal string GetPoleHandle2(PoleRecord pole)
            {
                // Converts the pole's ObjectId into its handle text through CableLayout.HandleOf.
                return Ixdavel.Acad.CableLayout.HandleOf(pole.Id);
            }

            internal bool IsNotErased6(ObjectId id)
            {
                return !id.IsErased;
            }

            internal Point3d? GetEntityPosition(DBObject entity)
            {
                // Table is matched before BlockReference, and since Table derives from
                // BlockReference in the AutoCAD API, the first matching arm wins. Any other entity
                // type gives null.
                return entity switch
                {
                    Autodesk.AutoCAD.DatabaseServices.Table table => table.Position,
                    MText mText => mText.Location,
                    BlockReference blockReference => blockReference.Position,
                    _ => null,
                };
            }

            internal bool FormatValue(Point3d? point)
            {
                // Meant to be paired with the next method: filter on HasValue first, then unwrap.
                return point.HasValue;
            }

            internal Point3d FormatOptionalNumber(Point3d? point)
            {
                // Reading Value on an empty Point3d? throws InvalidOperationException, so only
                // call this after the HasValue filter above.
                return point.Value;
            }

            internal bool IsKeyPrefixed(Commands.ReportItem item)
            {
                // Ordinal, case-sensitive prefix test on the key.
                return item.Key.StartsWith(StringTable.bXC(), StringComparison.Ordinal);
            }

            internal bool IsFreshKey(Commands.ReportItem item)
            {
                // Both conditions must hold. Substring(5) drops the first five characters and
                // strips the hash suffix from the rest before comparing with the default key. A
                // key shorter than five characters makes Substring throw
                // ArgumentOutOfRangeException.
                if (item.State == Commands.UpdateState.Fresh && item.Key.StartsWith(StringTable.GetString10698(), StringComparison.Ordinal))
                {
                    return Commands.StripHashSuffix(item.Key.Substring(5)) == StringTable.kv();
                }
                return false;
            }

            internal bool IsActionableState(Commands.ReportItem item)
            {
                // True only when the item is actionable and its state is Fresh or Hand.
                return item.Actionable && item.State switch
                {
                    Commands.UpdateState.Fresh => true,
                    Commands.UpdateState.Hand => true,
                    _ => false,
                };
            }

            internal int CountErrors(CalcResult result)
            {
                // Uses the cached IsErrorCheck delegate.
                return result.Checks.Count(IsErrorCheck ??= Instance.IsErrorLine);
            }

            internal bool IsErrorLine(CheckLine check)
            {
                return check.Status == CheckStatus.Error;
            }

            internal int CountWarnings(CalcResult result)
            {
                // Uses the cached IsWarningCheck2 delegate.
                return result.Checks.Count(IsWarningCheck2 ??= Instance.IsWarningLine);
            }

            internal bool IsWarningLine(CheckLine check)
            {
                return check.Status == CheckStatus.Warning;
            }

            internal bool IsNonEmpty2(string text)
            {
                return text.Length > 0;
            }

            internal bool IsErrorOrWarning(CheckLine check)
            {
                // Matches both statuses that CountErrors and CountWarnings count separately.
                return check.Status == CheckStatus.Error || check.Status == CheckStatus.Warning;
            }

            internal ObjectId GetObjectId((ObjectId Id, string Name) entry)
            {
                return entry.Id;
            }

            internal ObjectId FirstOfPair((ObjectId Id, string Name) entry)
            {
                return entry.Id;
            }

            /// <summary>
            /// Returns the Name part of the pair.
            /// </summary>
            internal string CountNonServiceChildren((ObjectId Id, string Name) entry)
            {
                return entry.Name;
            }

            internal ObjectId CountConsumerNodes((ObjectId Id, string Name) entry)
            {
                return entry.Id;
            }

            internal ObjectId GetHandleId((ObjectId Id, string Name) entry)
            {
                return entry.Id;
            }

            internal bool StartsWithRoutePrefix(string text)
            {
                return text.StartsWith(StringTable.CachedString17818(), StringComparison.Ordinal);
            }

            internal bool DescribeCountedItem(((string Root, string Aka, DocTable?) Row, string ILabel, string DLabel) x)
            {
                // True when DLabel is not null.
                return x.DLabel != null;
            }

            internal string FirstItemIsBql(((string Root, string Aka, DocTable?) Row, string ILabel, string DLabel) x)
            {
                // Returns Root from the nested Row tuple.
                return x.Row.Root;
            }

            internal string WrapName(string text)
            {
                // Places the text between StringTable.GetString205() and StringTable.GK().
                // WrapLabel is identical.
                return StringTable.GetString205() + text + StringTable.GK();
            }

            internal string WrapLabel(string text)
            {
                return StringTable.GetString205() + text + StringTable.GK();
            }

            internal bool HasUpdatePrefix(Ixdavel.Acad.Ui.UpdateLine line)
            {
                return line.Text.StartsWith(StringTable.CKM(), StringComparison.Ordinal);
            }

            /// <summary>
            /// Strips as many characters as the StringTable.CKM() prefix has, without checking for
            /// it. Filter with HasUpdatePrefix first, because text shorter than the prefix makes
            /// Substring throw.
            /// </summary>
            internal string StripUpdatePrefix(Ixdavel.Acad.Ui.UpdateLine line)
            {
                return line.Text.Substring(StringTable.CKM().Length);
            }

            internal string GetSigKey(Commands.DocGroup group)
            {
                return group.Key;
            }

            internal bool IsLiveObject2(ObjectId id)
            {
                return !id.IsErased;
            }

            internal string GetFirstColumn(string[] row)
            {
                return row[0];
            }

            internal bool BuildSummaryRow(KeyValuePair<string, (string Lead, Func<Database, Transaction, ProjectSettings, Dictionary<string, string>, DocTable> Apply)> entry)
            {
                // Excludes the entry stored under the default key.
                return entry.Key != StringTable.kv();
            }

            internal double GetPoint2X(Point2d point)
            {
                return point.X;
            }

            internal bool FormatValue((ObjectId Id, string Name)? x)
            {
                return x.HasValue;
            }

            internal ObjectId FormatOptionalNumber((ObjectId Id, string Name)? x)
            {
                return x.Value.Id;
            }

            internal bool IsLiveOfKind(ObjectId id)
            {
                // The erased check comes first, so the ObjectClass of an erased id is never read.
                if (!id.IsErased)
                {
                    return id.ObjectClass.DxfName == StringTable.awb();
                }
                return false;
            }

            internal ObjectId GetTextObjectId(MText text)
            {
                return text.ObjectId;
            }

            internal Point3d GetTablePosition(Autodesk.AutoCAD.DatabaseServices.Table table)
            {
                return table.Position;
            }

            internal ObjectId GetTableObjectId(Autodesk.AutoCAD.DatabaseServices.Table table)
            {
                return table.ObjectId;
            }

            internal ObjectId GetTableId(Autodesk.AutoCAD.DatabaseServices.Table table)
            {
                return table.ObjectId;
            }

            internal string GetPairKey3(KeyValuePair<string, string> pair)
            {
                return pair.Key;
            }

            internal string GetPairValue(KeyValuePair<string, string> pair)
            {
                return pair.Value;
            }

            internal string GetDisplayTitle(KlSection.PlacedSection section)
            {
                // Uses Now when it is not empty and falls back to Title otherwise.
                if (section.Now.Length <= 0)
                {
                    return section.Title;
                }
                return section.Now;
            }

            internal bool IsNonBlank(string text)
            {
                return text.Length > 0;
            }

            internal bool IsCheckedActionable(Commands.ReportItem item)
            {
                // True only when the item is both checked and actionable.
                if (item.Checked)
                {
                    return item.Actionable;
                }
                return false;
            }

            internal bool IsActionable2(Commands.ReportItem item)
            {
                return item.Actionable;
            }
        }
    }
}
