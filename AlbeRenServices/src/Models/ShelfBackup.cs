using System;
using System.Collections.Generic;

namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// A complete snapshot of the user's shelf for export / import.
/// Designed to round-trip through JSON without loss of data — the importer
/// reads <see cref="SchemaVersion"/> first so the format can evolve cleanly.
/// </summary>
public class ShelfBackup
{
    /// <summary>
    /// Bumped whenever the schema changes in a way an older reader couldn't ignore
    /// safely. Currently 1.
    /// </summary>
    public int SchemaVersion { get; set; } = 1;

    /// <summary>
    /// Set at export time; the default value means it was never filled in.
    /// </summary>
    public DateTimeOffset ExportedAt { get; set; }

    /// <summary>
    /// Both lists start empty, so an import with no games or platforms still reads as an empty
    /// shelf and not null.
    /// </summary>
    public List<ShelfGame>     Games     { get; set; } = new();
    public List<OwnedPlatform> Platforms { get; set; } = new();
}
