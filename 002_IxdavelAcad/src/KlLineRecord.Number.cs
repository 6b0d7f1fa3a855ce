namespace Ixdavel.Acad;

public sealed partial class KlLineRecord
{
    /// <summary>The line's number: the digits that end its name ("КЛ-1" is 1); 0 when the name ends in none.</summary>
    public int Number
    {
        get
        {
            int end = Name.Length, start = end;
            while (start > 0 && char.IsDigit(Name[start - 1])) start--;
            return start < end && int.TryParse(Name.Substring(start, end - start), out int n) ? n : 0;
        }
    }

    /// <summary>The line is fed through a circuit breaker (КА), not a fuse.</summary>
    public bool IsKa => !Feeder.IsFuse;
}
