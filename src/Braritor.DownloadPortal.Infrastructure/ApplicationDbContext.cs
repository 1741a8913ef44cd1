/*
 * EF Core context with one set for each domain entity; the constructor hands the host-configured
 * options, such as SQLite in the example, to the base class. It also carries the current request
 * user's id and name, and these stay per scope under scoped registration.
 */
using Microsoft.EntityFrameworkCore;
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure
{
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) { }

        public DbSet<Customer> Customers { get; set; }
        public DbSet<Subscription> Subscriptions { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductBuild> ProductBuilds { get; set; }
        public DbSet<DownloadHistory> DownloadHistory { get; set; }

        // The signed-in user of the request, set by the services from its claims.
        public string? CurrentUserId { get; set; }
        public string? CurrentUserName { get; set; }
    }
}
