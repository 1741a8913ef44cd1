/*
 * Wires every service over one ApplicationDbContext and one UnitOfWork on an in-memory SQLite
 * connection. Its helpers create a row through the matching service, assert success and return the
 * entity so tests can use its Id. Since all services share one context, a ChangeTracker.Clear in a
 * test affects reads through every service. Dispose closes the context and then the connection,
 * which drops the database.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;

using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Services;

namespace Braritor.DownloadPortal.Infrastructure.Tests;

// The services joined as the example joins them, over an in-memory SQLite database,
// for a request signed in as "user-7" named "Ada".
public sealed class Portal : IDisposable
{
   /// <summary>
   /// An in-memory SQLite database lives only while a connection to it is open, so this one
   /// connection is opened first and kept for the Portal's life; the context is given it rather
   /// than opening its own.
   /// </summary>
   private readonly SqliteConnection _connection = new SqliteConnection("DataSource=:memory:");

   public Portal()
   {
      _connection.Open();
      Context = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(_connection).Options);
      // Builds the tables from the model on the empty database.
      Context.Database.EnsureCreated();
      var unitOfWork = new UnitOfWork(Context);
      var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
      // The "sub" value carries spaces that the tests expect trimmed to "user-7" in recorded
      // history. Giving the identity an authentication type ("test") makes it count as
      // authenticated.
      accessor.HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", " user-7 "), new Claim("name", "Ada") }, "test"));
      Customers = new CustomerService(unitOfWork, NullLogger<CustomerService>.Instance, Context, accessor);
      Products = new ProductService(unitOfWork, NullLogger<ProductService>.Instance, Context, accessor);
      Builds = new ProductBuildService(unitOfWork, NullLogger<ProductBuildService>.Instance, Context, accessor);
      Subscriptions = new SubscriptionService(unitOfWork, NullLogger<SubscriptionService>.Instance, Context, accessor);
      History = new DownloadHistoryService(unitOfWork, NullLogger<DownloadHistoryService>.Instance, Context, accessor);
   }

   public ApplicationDbContext Context { get; }
   public CustomerService Customers { get; }
   public ProductService Products { get; }
   public ProductBuildService Builds { get; }
   public SubscriptionService Subscriptions { get; }
   public DownloadHistoryService History { get; }

   public async Task<Customer> AddCustomerAsync(string accountNumber, bool isActive = true)
   {
      var customer = new Customer { Name = "Customer " + accountNumber, AccountNumber = accountNumber, IsActive = isActive };
      Assert.True((await Customers.CreateCustomerAsync(customer)).Succeeded);
      return customer;
   }

   public async Task<Product> AddProductAsync(string code, bool isActive = true)
   {
      var product = new Product { Code = code, Name = "Product " + code, IsActive = isActive };
      Assert.True((await Products.CreateProductAsync(product)).Succeeded);
      return product;
   }

   public async Task<ProductBuild> AddBuildAsync(Product product, string version, DateTime? expirationDate, bool isActive = true)
   {
      var build = new ProductBuild
      {
         ProductId = product.Id, Version = version, IsActive = isActive, ExpirationDate = expirationDate,
         DownloadLink = $"https://cloud.test/s/{product.Code}-{version}/download", FileName = $"{product.Code}-{version}.zip", FileSize = 1024, FileContentType = "application/zip"
      };
      Assert.True((await Builds.CreateProductBuildAsync(build)).Succeeded);
      return build;
   }

   public async Task<Subscription> AddSubscriptionAsync(Customer customer, Product product, bool isActive = true)
   {
      // Effective from today and expiring a year from today, so the subscription is current
      // whenever a test runs.
      var subscription = new Subscription { CustomerId = customer.Id, ProductId = product.Id, IsActive = isActive, EffectiveDate = DateTime.UtcNow.Date, ExpirationDate = DateTime.UtcNow.Date.AddYears(1) };
      Assert.True((await Subscriptions.CreateSubscriptionAsync(subscription)).Succeeded);
      return subscription;
   }

   public async Task<DownloadHistory> RecordAsync(Subscription subscription, ProductBuild build)
   {
      // Only the four ids are set; the copied names, link, file data, date and user are left for
      // CreateDownloadHistoryAsync to fill, which DownloadHistoryTests checks.
      var history = new DownloadHistory { CustomerId = subscription.CustomerId, SubscriptionId = subscription.Id, ProductId = build.ProductId, ProductBuildId = build.Id };
      Assert.True((await History.CreateDownloadHistoryAsync(history)).Succeeded);
      return history;
   }

   public void Dispose()
   {
      // The context goes before the connection it was given.
      Context.Dispose();
      _connection.Dispose();
   }
}
