using System.Collections.Generic;
using System.Linq;

namespace Obvovio.Core.Sheets
{
    /// <summary>Примечание как смысловая фраза: Id, тема, текст, ссылки
    /// и отметка состояния (When).</summary>
    public sealed class NotePhrase
    {
        public string Id { get; set; } = "";
        public string Topic { get; set; } = "";
        public string Text { get; set; } = "";
        public List<string> Refs { get; set; } = new();
        /// <summary>
        /// Defaults to "generated" for a new note.
        /// </summary>
        public string When { get; set; } = "generated";
        /// <summary>The flags the condition names.</summary>
        public List<string> Flags => Notes.FlagsOf(When).ToList();
        /// <summary>The substitutions the text names.</summary>
        public List<string> Subs => Notes.SubsOf(Text).ToList();
        /// <summary>Whether the phrase goes in: its condition holds and every substitution has a value.</summary>
        public bool Applies(NoteFacts facts) => Notes.Holds(When, facts) && Subs.All(k => facts != null && facts.Subs.ContainsKey(k));
    }
}
