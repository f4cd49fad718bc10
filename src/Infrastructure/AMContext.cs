/*
 * Entity Framework context for the admin store, with one set per entity. It declares the relations
 * that convention cannot infer from bare id properties: each API belongs to an application, and
 * each join table links a subscriber to an application or an API. There are no navigation
 * properties, so each relation is written as HasOne<T>().WithMany() with an explicit foreign key.
 */
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;

public class AMContext : DbContext
{
    public AMContext(DbContextOptions<AMContext> options) : base(options)
    {
    }

    public DbSet<AmApplication> AmApplications { get; set; }
    public DbSet<AmApi> AmApis { get; set; }
    public DbSet<AmCategory> AmCategories { get; set; }
    public DbSet<AmPolicy> AmPolicies { get; set; }
    public DbSet<AmSubscriber> AmSubscribers { get; set; }
    public DbSet<AmToken> AmTokens { get; set; }
    public DbSet<AmSubscriberApplication> AmSubscriberApplications { get; set; }
    public DbSet<AmSubscriberApi> AmSubscriberApis { get; set; }
    public DbSet<AmGlobalConfig> AmGlobalConfigs { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // ApplicationId is a non-nullable Guid, so the relation is required, and EF Core's default
        // for a required relation is cascade delete.
        modelBuilder.Entity<AmApi>().HasOne<AmApplication>().WithMany().HasForeignKey(x => x.ApplicationId);
        modelBuilder.Entity<AmSubscriberApplication>(e =>
        {
            // FindAsync calls in SubscriberHandler pass their values in this key order. The
            // composite key also keeps the same pair from being stored twice.
            e.HasKey(x => new { x.SubscriberId, x.ApplicationId });
            e.HasOne<AmSubscriber>().WithMany().HasForeignKey(x => x.SubscriberId);
            e.HasOne<AmApplication>().WithMany().HasForeignKey(x => x.ApplicationId);
        });
        modelBuilder.Entity<AmSubscriberApi>(e =>
        {
            e.HasKey(x => new { x.SubscriberId, x.ApiId });
            e.HasOne<AmSubscriber>().WithMany().HasForeignKey(x => x.SubscriberId);
            e.HasOne<AmApi>().WithMany().HasForeignKey(x => x.ApiId);
        });
    }
}
