// Callers name the cable-line class by its short name Kl (Kl.ReadLine, Kl.AllLines, Kl.Plan, ...);
// every member stands in CableLayout.
global using Kl = Ixdavel.Acad.CableLayout;
