/*
 * Data holders for route editing. PoleState keeps a pole's old and current position, its branch
 * and section data, and its lock and fitting flags. RouteLinks describes how the route joins its
 * start, its source and the neighbouring section. EditPlan gathers the resulting vertices,
 * PoleChange records, type changes, warnings and an optional rejection text. Apart from defaults,
 * the only logic is two derived properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Placement
{
    /// <summary>Состояние опоры при редактировании трассы.</summary>
    public sealed class PoleState
    {
        public string Id { get; set; } = "";
        public string Number { get; set; }="";
        public string Mark { get; set; }="";
        public Pt Old { get; set; }
        public Pt Cur { get; set; }
        public Pt? BranchTo { get; set; }
        public int? SectionAfter { get; set; }
        public bool MarkLocked { get; set; }
        public bool PlaceLocked { get; set; }
        public double? StrutManualRad { get; set; }
        public bool SlackAfter { get; set; }
        public bool Muff { get; set; }
    }

    /// <summary>Связи трассы с началом и соседними участками.</summary>
    public sealed class RouteLinks
    {
        public Pt? Start { get; set; }
        public bool StartIsSource { get; set; }
        public double? MaxSourceDistanceM { get; set; }
        public string StartNumber { get; set; } = "";
        public string SourceRule { get; set; } = "";
        public bool StartSlack { get; set; }
        public double? MaxSlackM { get; set; }
        /// <summary>
        /// Computed on every read, so setting either StartIsSource or StartSlack changes it at
        /// once.
        /// </summary>
        public bool FirstEndAtVertex1 => StartIsSource || StartSlack;
        public Pt? BeyondOld { get; set; }
        public Pt? BeyondCur { get; set; }
        public int? SectionFrom { get; set; }
        public int? SectionTo { get; set; }
        public int? Section { get; set; }
        /// <summary>
        /// No default is given, so this delegate is null until a caller assigns it.
        /// </summary>
        public Func<int, double?> MaxSpanForSection { get; set; }
        public int Circuits { get; set; }
    }

    /// <summary>Изменение опоры в плане редактирования.</summary>
    public sealed class PoleChange
    {
        public string Id { get; set; } = "";
        public string Number { get; set; }="";
        public string Mark { get; set; }="";
        public Pt Point { get; set; }
        public double TurnAngleDeg { get; set; }
        public double? StrutDirectionRad { get; set; }
        public double Station { get; set; }
        public bool Moved { get; set; }
        public bool MarkChanged { get; set; }
        /// <summary>
        /// The default of -1 rather than 0 keeps an unset value apart from the first vertex index.
        /// </summary>
        public int Vertex { get; set; } = -1;
    }

    public sealed class EditPlan
    {
        public bool VerticesChanged { get; set; }
        public List<Pt> Vertices { get; } = new List<Pt>();
        public List<PoleChange> Poles { get; } = new List<PoleChange>();
        public List<string> TypeChanges { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
        public string Rejection { get; set; }
        /// <summary>
        /// True when the vertices changed or any pole was moved or had its mark changed. With an
        /// empty Poles list it equals VerticesChanged. Warnings, TypeChanges and Rejection never
        /// count as a change.
        /// </summary>
        public bool AnyChange => VerticesChanged || Poles.Any(a => a.Moved || a.MarkChanged);
    }
}
