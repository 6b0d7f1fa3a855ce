namespace Ixdavel.Acad;

/// <summary>Laying kinds by the names the cable-line diagnostics give them; each is one of <see cref="Ixdavel.Core.Kl.LayingKinds"/>.</summary>
public static class LayingKind
{
    /// <summary>Free laying: plain laying in earth, the default kind that an unknown or empty kind resolves to.</summary>
    public const string Free = Ixdavel.Core.Kl.LayingKinds.Ground;
}

/// <summary>Laying kinds a line's laying pieces are checked against.</summary>
public static class Laying
{
    /// <summary>
    /// Laying in plain earth along the route, the default kind: joints are placed only there, since
    /// a piece of any other kind keeps joints a metre away.
    /// </summary>
    public const string Parallel = Ixdavel.Core.Kl.LayingKinds.Ground;
}
