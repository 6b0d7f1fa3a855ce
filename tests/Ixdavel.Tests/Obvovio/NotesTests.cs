/*
 * Tests the note catalog. Notes.Holds evaluates a when expression made of | alternatives of &
 * conjunctions over flag names, with ! for negation. A catalog phrase applies only when its
 * condition holds and each {name} in its text has a substitution.
 */
using System.Linq;
using Obvovio.Core.Sheets;
using Xunit;

namespace Ixdavel.Tests;

public class NotesTests
{
    static NoteFacts Facts(params string[] flags)
    {
        var f = new NoteFacts();
        f.Flags.UnionWith(flags);
        return f;
    }

    [Theory]
    [InlineData("", new string[0], true)]
    [InlineData("kl", new[] { "kl" }, true)]
    [InlineData("kl & !vl", new[] { "kl" }, true)]
    [InlineData("kl & !vl", new[] { "kl", "vl" }, false)]
    [InlineData("vl | lamp", new[] { "lamp" }, true)]
    [InlineData("vl | lamp", new[] { "kl" }, false)]
    public void Holds_AlternativesOfConjunctions(string when, string[] flags, bool holds) =>
        Assert.Equal(holds, Notes.Holds(when, Facts(flags)));

    [Fact]
    public void Phrase_AppliesOnlyWithItsSubstitutionsAndGivesTheChosenReferences()
    {
        var cat = NoteCatalog.Parse("t", "[{\"id\":\"p1\",\"text\":\"{n} опор\",\"when\":\"vl\",\"refs\":[\"ГОСТ 1\"]}," +
                                          "{\"id\":\"p2\",\"text\":\"всегда\",\"when\":\"\",\"refs\":[\"СП 2\"]}]");
        var facts = Facts("vl");
        // The vl flag is set but {n} has no value yet, so the phrase does not apply.
        Assert.False(cat.Phrases[0].Applies(facts));
        facts.Subs["n"] = "12";
        Assert.True(cat.Phrases[0].Applies(facts));
        Assert.Equal(new[] { "n" }, cat.Phrases[0].Subs);
        var sel = new NoteSelection();
        // Only p2 is chosen, with a null value, so only its reference is listed.
        sel.Chosen["p2"] = null;
        Assert.Equal(new[] { "СП 2" }, Notes.References(cat, sel).Select(kv => kv.Key));
    }
}
