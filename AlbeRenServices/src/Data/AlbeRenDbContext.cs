/*
 * Maps the shelf library's entities to SQLite through Entity Framework Core and sends async saves
 * that reach the acceptAllChangesOnSuccess overload through SqliteIoRecovery. The model
 * configuration sets keys, indexes, string-stored enums and cascade rules. Games own their trivia
 * and voice actor rows, while platforms and the two style tables stand alone. The base EF save is
 * wrapped in a delegate so the recovery helper runs it and, when it needs to, closes the
 * connection through the second delegate.
 */
using AlbeRen.AlbeRenServices.Models;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.AlbeRenServices.Data;

public class AlbeRenDbContext : DbContext
{
    public DbSet<ShelfGame> ShelfGames => Set<ShelfGame>();
    public DbSet<OwnedPlatform> OwnedPlatforms => Set<OwnedPlatform>();
    public DbSet<PlatformSpineStyle> PlatformSpineStyles => Set<PlatformSpineStyle>();
    public DbSet<EditionBadgeStyle> EditionBadgeStyles => Set<EditionBadgeStyle>();
    public DbSet<GameTrivia> GameTrivia => Set<GameTrivia>();
    public DbSet<GameVoiceActor> GameVoiceActors => Set<GameVoiceActor>();

    public AlbeRenDbContext(DbContextOptions<AlbeRenDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Save through the SQLite I/O recovery helper, which closes the
    /// connection when it needs to recover from a failed save.
    /// </summary>
    public override async Task<int> SaveChangesAsync(
        bool acceptAllChangesOnSuccess,
        CancellationToken cancellationToken = default)
    {
        // The helper is given delegates rather than a result, so the saved row count comes back
        // through this captured local.
        var saved = 0;
        await SqliteIoRecovery.ExecuteAsync(
            async () => saved = await SaveChangesCoreAsync(acceptAllChangesOnSuccess, cancellationToken),
            () => Database.CloseConnectionAsync());
        return saved;
    }

    /// <summary>
    /// Calls the base EF save directly, because calling this.SaveChangesAsync here would re-enter
    /// the override and wrap the helper again.
    /// </summary>
    private Task<int> SaveChangesCoreAsync(
        bool acceptAllChangesOnSuccess,
        CancellationToken cancellationToken)
        => base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<ShelfGame>(entity =>
        {
            entity.HasKey(g => g.Id);
            entity.Property(g => g.Id).ValueGeneratedOnAdd();

            // Plain index for lookups by IgdbId alone. Uniqueness comes from the composite index
            // below, whose filter exempts custom games. For example, two rows with the same
            // IgdbId, platform, MediaType and Edition conflict only when both have IsCustomGame =
            // 0.
            entity.HasIndex(g => g.IgdbId);
            // One library entry per (game + platform-entity + media type + edition).
            // Edition and MediaType are part of the key so different editions,
            // or the same edition owned in another media type, are separate
            // library entries.
            // Filtered so custom games are not constrained by this index.
            entity.HasIndex(g => new { g.IgdbId, g.OwnedPlatformId, g.MediaType, g.Edition })
                .IsUnique()
                .HasFilter("[IsCustomGame] = 0");

            entity.Property(g => g.DateAdded).IsRequired();
            // Enums are stored by member name rather than number, so reordering members keeps
            // stored values valid, but renaming a member leaves existing rows with names that no
            // longer match.
            entity.Property(g => g.OwnershipStatus).HasConversion<string>();
            entity.Property(g => g.LoanStatus).HasConversion<string>();
            entity.Property(g => g.PlayStatus).HasConversion<string>();
            entity.Property(g => g.MediaType).HasConversion<string>();
            entity.Property(g => g.MediaFormat).HasConversion<string>();
            entity.Property(g => g.Completeness).HasConversion<string>();
            entity.Property(g => g.Condition).HasConversion<string>();
            entity.Property(g => g.Category).HasConversion<string>();
            entity.Property(g => g.CategoryOverride).HasConversion<string>();
            entity.Property(g => g.ReleaseStatus).HasConversion<string>();
            entity.Property(g => g.ReleaseStatusOverride).HasConversion<string>();

            // Trivia and voice actors have no back-navigation, only the ShelfGameId key. Deleting
            // a game deletes its child rows with it.
            entity.HasMany(g => g.Trivia)
                .WithOne()
                .HasForeignKey(t => t.ShelfGameId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasMany(g => g.VoiceActors)
                .WithOne()
                .HasForeignKey(a => a.ShelfGameId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<GameTrivia>(entity =>
        {
            entity.HasKey(t => t.Id);
            entity.Property(t => t.Id).ValueGeneratedOnAdd();
            entity.Property(t => t.Text).IsRequired();
            // Indexes the foreign key so a game's trivia can be loaded without scanning the table.
            entity.HasIndex(t => t.ShelfGameId);
        });

        modelBuilder.Entity<GameVoiceActor>(entity =>
        {
            entity.HasKey(a => a.Id);
            entity.Property(a => a.Id).ValueGeneratedOnAdd();
            entity.Property(a => a.ActorName).IsRequired();
            entity.HasIndex(a => a.ShelfGameId);
        });

        modelBuilder.Entity<OwnedPlatform>(entity =>
        {
            entity.HasKey(p => p.Id);
            entity.Property(p => p.Id).ValueGeneratedOnAdd();

            entity.HasIndex(p => p.IgdbPlatformId);
            // Several platforms may leave IgdbVersionId null, but two entries with the same
            // non-null version id fail on save. IgdbPlatformId stays non-unique, so one IGDB
            // platform can back many entries.
            entity.HasIndex(p => p.IgdbVersionId)
                .IsUnique()
                .HasFilter("[IgdbVersionId] IS NOT NULL");

            entity.Property(p => p.DateAdded).IsRequired();
            entity.Property(p => p.Condition).HasConversion<string>();
            entity.Property(p => p.OwnershipStatus).HasConversion<string>();
            entity.Property(p => p.Category).HasConversion<string>();
            entity.Property(p => p.CategoryOverride).HasConversion<string>();
        });

        modelBuilder.Entity<PlatformSpineStyle>(entity =>
        {
            entity.HasKey(s => s.Id);
            entity.Property(s => s.Id).ValueGeneratedOnAdd();
            entity.Property(s => s.PlatformName).IsRequired();

            // Styles are keyed by platform name text, not linked to OwnedPlatform rows. A second
            // style with the same name fails on save.
            entity.HasIndex(s => s.PlatformName)
                .IsUnique();
        });

        modelBuilder.Entity<EditionBadgeStyle>(entity =>
        {
            entity.HasKey(s => s.Id);
            entity.Property(s => s.Id).ValueGeneratedOnAdd();
            entity.Property(s => s.EditionName).IsRequired();

            // Edition badges follow the same rule: one style per edition name, matched by text.
            entity.HasIndex(s => s.EditionName)
                .IsUnique();
        });
    }
}
