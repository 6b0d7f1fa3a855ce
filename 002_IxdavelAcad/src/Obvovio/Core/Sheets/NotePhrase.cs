using System.Collections.Generic;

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
    }
}
