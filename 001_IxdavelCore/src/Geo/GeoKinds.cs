using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ixdavel.Core.Geo
{
    /// <summary>
    /// Вид сети в чертеже: ключ, название, слова, по которым её узнают в имени слоя или блока,
    /// и чем её рисовать (линия, опоры, провод, подпись).
    /// </summary>
    public sealed class GeoKind
    {
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        /// <summary>Слова, по которым в имени слоя или блока узнают эту сеть.</summary>
        public List<string> Words { get; } = new List<string>();
        public bool Axis { get; set; }
        public bool Point { get; set; }
        public bool IsNone => Key == "none";
        public string Kl { get; set; } = "";
        public string Pole { get; set; } = "";
        public string PoleTube { get; set; } = "";
        public string Wire { get; set; } = "";
        public string WireNear { get; set; } = "";
        public string Note { get; set; } = "";
    }

    public sealed class GeoKinds
    {
        public List<GeoKind> Kinds { get; } = new List<GeoKind>();
        public List<string> NotNetwork { get; } = new List<string>();

        public GeoKind Find(string key) => Kinds.FirstOrDefault(k => k.Key == key);

        /// <summary>
        /// A missing key or a non-string value reads as an empty string.
        /// </summary>
        internal static string ReadString(JsonElement e, string n) => e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
        /// <summary>
        /// Only a literal true counts; a missing key or any other value reads as false.
        /// </summary>
        internal static bool ReadBool(JsonElement e, string n) => e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.True;

        public static GeoKinds Load(string path)
        {
            var k = new GeoKinds();
            using (var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true }))
            {
                var root = doc.RootElement;
                // A missing "kinds" array throws. The optional "words" and "notNetwork" arrays may
                // be absent, and a null entry becomes an empty string.
                foreach (var e in root.GetProperty("kinds").EnumerateArray())
                {
                    var g = new GeoKind
                    {
                        Key = ReadString(e, "key"), Title = ReadString(e, "title"), Axis = ReadBool(e, "axis"), Point = ReadBool(e, "point"), Kl = ReadString(e, "kl"), Pole = ReadString(e, "pole"), PoleTube = ReadString(e, "poleTube"), Wire = ReadString(e, "wire"), WireNear = ReadString(e, "wireNear"), Note = ReadString(e, "note"),
                    };
                    if (e.TryGetProperty("words", out var ws)) foreach (var w in ws.EnumerateArray()) g.Words.Add(w.GetString() ?? "");
                    k.Kinds.Add(g);
                }
                if (root.TryGetProperty("notNetwork", out var notNetwork)) foreach (var w in notNetwork.EnumerateArray()) k.NotNetwork.Add(w.GetString() ?? "");
                return k;
            }
        }

        /// <summary>
        /// По имени слоя или блока — какая это сеть. Имя сравнивается по словам, без регистра;
        /// «_» и «-» считаются пробелами. Сначала проверяются слова-исключения (<see cref="NotNetwork"/>):
        /// совпало — это не сеть.<para/>
        /// <c>assigned</c> — сеть, выбранная для слоя: выбор перебивает угадывание по словам.
        /// </summary>
        public GeoKind Classify(string layer, string block, IReadOnlyDictionary<string, string> assigned = null)
        {
            // An assigned key that matches no kind gives null rather than falling back to the word
            // match.
            if (assigned != null && assigned.TryGetValue(layer, out var chosen))
                return Find(chosen);
            // Padding with spaces lets a word written with surrounding spaces match at the start
            // or end of the name. The match is a substring test, so a word without spaces also
            // matches inside longer words.
            var n = (" " + layer + " " + block + " ").ToLowerInvariant().Replace('_', ' ').Replace('-', ' ');
            // Exclusions override every kind. If there is no kind keyed "none", the result is
            // null.
            if (NotNetwork.Any(w => n.Contains(w.ToLowerInvariant()))) return Find("none");
            // Kinds are tried in file order and the first match wins, so order decides overlapping
            // words. Empty words are skipped so they cannot match everything.
            foreach (var k in Kinds)
                if (k.Words.Any(w => w.Length > 0 && n.Contains(w.ToLowerInvariant()))) return k;
            return null;
        }
    }
}
