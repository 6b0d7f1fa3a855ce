/*
 * Helper objects that build note text and check routes for the note command. PhraseText keeps
 * catalog phrases that pass PhraseFilter; PhraseFilter uses a StateFlagMatcher for each phrase.
 * ReferenceText gathers the references of every phrase whose condition holds for the same facts.
 * The caller must set the public fields before calling any method, because nothing here checks
 * them for null.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Obvovio.Acad.Sheets;
using Obvovio.Core.Sheets;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class FirstPoleHolder
    {
        /// <summary>
        /// Only the pole's Id is compared with FirstPole; the line record and object id in the
        /// tuple are ignored.
        /// </summary>
        internal bool MatchesPole((KlLineRecord, PoleRecord, ObjectId) c)
        {
            return c.Item2.Id == this.FirstPole.Id;
        }
    }

    private sealed class NoteContext
    {
        public NoteCatalog NoteCatalog;
        public string[] stateFlags;
        public Database Database;
        public ProjectSettings Settings;
        public ProjectSettings OutputSettings;

        internal string PhraseText(Database db)
        {
            var filter = new PhraseFilter { Owner = this, facts = NotesHost.Facts(StringTable.GetString106(), db) };
            var lines = NoteCatalog.Phrases.Where(filter.IsApplicable)
                .Select(DelegateCache.Instance.GetPhraseText).ToList();
            // An empty phrase list gives EmptyNotesText instead of an empty string.
            return lines.Count == 0 ? StringTable.EmptyNotesText() : string.Join("\n", lines);
        }

        internal string ReferenceText(Database db)
        {
            NoteFacts facts = NotesHost.Facts(StringTable.GetString106(), db);
            var sel = new NoteSelection();
            foreach (var p in NoteCatalog.Phrases)
                if (Notes.Holds(p.When, facts)) sel.Chosen[p.Id] = null;
            // Duplicate keys are dropped, and the ordinal sort keeps the output the same under
            // every culture.
            return string.Join(" · ", Notes.References(NoteCatalog, sel).Select(DelegateCache.Instance.GetPairKey).Where(DelegateCache.Instance.StartsWithAnyPrefix).Distinct().OrderBy(DelegateCache.Instance.PassThroughText4, StringComparer.Ordinal));
        }

        internal ObjectId DrawRouteLine(double y, ref RouteContext context, ref BlockSpaceHolder space)
        {
            var p = new Polyline();
            // The line runs from x = 0 to x = ToUnits(100) at the same height y, so it is always
            // horizontal.
            p.AddVertexAt(0, new Point2d(0, y), 0, 0, 0);
            p.AddVertexAt(1, new Point2d(OutputSettings.ToUnits(100.0), y), 0, 0, 0);
            var id = space.ms.AppendEntity(p);
            // The polyline is registered with the caller's transaction before MarkRoute uses it,
            // and nothing is committed here.
            context.tr.AddNewlyCreatedDBObject(p, true);
            Drawing.MarkRoute(context.tr, p, 50, false, default, 4);
            return id;
        }
    }

    private sealed class PhraseFilter
    {
        public NoteFacts facts;
        public NoteContext Owner;

        internal bool IsApplicable(NotePhrase phrase)
        {
            var matcher = new StateFlagMatcher { Phrase = phrase };
            // A phrase applies only when its When text contains at least one owner state flag and
            // its condition holds. An empty stateFlags array rejects every phrase, and Any
            // short-circuits, so Holds runs only after a flag has matched.
            return Owner.stateFlags.Any(matcher.ContainsFlag) && Notes.Holds(matcher.Phrase.When, facts);
        }
    }

    private sealed class StateFlagMatcher
    {
        public NotePhrase Phrase;

        internal bool ContainsFlag(string flag)
        {
            // This is a substring test, so a flag matches anywhere inside the When text.
            return Phrase.When.Contains(flag);
        }
    }

    private sealed class RouteLookup
    {
        public Transaction Transaction;
        public NoteContext Context;

        internal bool HasSharedPoles(ObjectId id)
        {
            // A route with zero or one own pole gives false, and the cast throws if the id is not
            // a Polyline.
            return Drawing.OwnPolesOnRoute(Context.Database, Transaction, (Polyline)Transaction.GetObject(id, OpenMode.ForRead), Context.Settings).Count > 1;
        }
    }
}
