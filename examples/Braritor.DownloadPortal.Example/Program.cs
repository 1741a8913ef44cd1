// The portal's web host's part, in short: register the library's classes as the host does,
// sign a user in as a request would, and call the services. Settings come from environment
// variables or arguments: Database (the SQLite file), NextCloud:DataUrl, NextCloud:UserName,
// NextCloud:Password, NextCloud:Enabled, NextCloud:Folders:0.., and Links:0, Links:1, the
// download links of the two builds it creates.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure;
using Braritor.DownloadPortal.Infrastructure.Services;
using Braritor.DownloadPortal.Infrastructure.Services.Interfaces;

// Sources added later win, so a command-line argument overrides an environment variable with the
// same key. Keys use ':', for example Links:0; environment variables may use '__' instead.
var settings = new ConfigurationBuilder().AddEnvironmentVariables().AddCommandLine(args).Build();
// Binds Links:0, Links:1 and so on into an array. With no Links keys, Get returns null, the
// fallback gives an empty array, and the build loop creates nothing.
var links = settings.GetSection("Links").Get<string[]>() ?? Array.Empty<string>();

var services = new ServiceCollection();
// The Warning level keeps Information messages, such as EF Core's SQL command logs, off the
// console.
services.AddLogging(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Warning));
services.AddHttpContextAccessor();
// Without a Database setting, the SQLite file is portal.db, relative to the working directory.
services.AddDbContext<ApplicationDbContext>(options => options.UseSqlite($"Data Source={settings["Database"] ?? "portal.db"}"));
// Under scoped lifetime, every resolve within one scope returns the same instance, so the scoped
// services share one ApplicationDbContext.
services.AddScoped<IUnitOfWork, UnitOfWork>();
services.AddScoped<ICustomerService, CustomerService>();
services.AddScoped<IProductService, ProductService>();
services.AddScoped<IProductBuildService, ProductBuildService>();
services.AddScoped<ISubscriptionService, SubscriptionService>();
services.AddScoped<IDownloadHistoryService, DownloadHistoryService>();
// A missing NextCloud section binds to null, so a default configuration is registered, with
// Enabled false.
services.AddSingleton(settings.GetSection("NextCloud").Get<NextCloudConfiguration>() ?? new NextCloudConfiguration());
services.AddSingleton<INextCloudFileApiService, NextCloudFileApiService>();
// Disposing the provider at the end disposes the disposable services it created.
using var provider = services.BuildServiceProvider();

// A signed-in request's user.
provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
{
   User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", "user-42"), new Claim("name", "Ada Lovelace") }, "example"))
};
// The accessor keeps the context in an AsyncLocal, so code on the same async flow below sees the
// signed-in user.
using var scope = provider.CreateScope();
// EnsureCreated builds the schema only when the database is absent. It leaves an existing file
// unchanged, so rows from earlier runs remain.
scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
var customers = scope.ServiceProvider.GetRequiredService<ICustomerService>();
var products = scope.ServiceProvider.GetRequiredService<IProductService>();
var builds = scope.ServiceProvider.GetRequiredService<IProductBuildService>();
var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionService>();
var history = scope.ServiceProvider.GetRequiredService<IDownloadHistoryService>();
var nextCloud = scope.ServiceProvider.GetRequiredService<INextCloudFileApiService>();

void Print(string what, (bool Succeeded, string[] Errors) result) =>
   Console.WriteLine($"{what}: Succeeded = {result.Succeeded} {string.Join(" ", result.Errors)}");

Print("Create customer", await customers.CreateCustomerAsync(new Customer { Name = "Contoso", AccountNumber = "C-1001", IsActive = true }));
// Single throws unless exactly one undeleted customer has this account number.
var customer = customers.Search(c => c.AccountNumber == "C-1001" && !c.IsDeleted).Single();
Console.WriteLine($"  customer {customer.Id}: {customer.AccountNumber} {customer.Name}");

Print("Create product", await products.CreateProductAsync(new Product { Code = "DP", Name = "Download Portal", IsActive = true }));
var product = products.Search(p => p.Code == "DP" && !p.IsDeleted).Single();
Console.WriteLine($"  product {product.Id}: {product.Code} {product.Name}");

// Build i gets version 1.i and expires 30 × (i + 1) days after today's UTC date, so links[0]
// expires after 30 days and links[1] after 60.
for (int i = 0; i < links.Length; i++)
{
   Print($"Create build {links[i]}", await builds.CreateProductBuildAsync(new ProductBuild
   {
      ProductId = product.Id, Version = $"1.{i}", IsActive = true, BeginDate = DateTime.UtcNow.Date,
      ExpirationDate = DateTime.UtcNow.Date.AddDays(30 * (i + 1)), DownloadLink = links[i],
      FileName = $"portal-1.{i}.zip", FileSize = 1024, FileContentType = "application/zip"
   }));
   // Reads the stored build back by product and link so its Id can be printed.
   var build = await builds.GetProductBuildAsync(product.Id, links[i]);
   Console.WriteLine($"  build {build.Id}: {build.Version} expires {build.ExpirationDate:yyyy-MM-dd}");
}

Print("Create subscription", await subscriptions.CreateSubscriptionAsync(new Subscription
{
   CustomerId = customer.Id, ProductId = product.Id, IsActive = true, EffectiveDate = DateTime.UtcNow.Date, ExpirationDate = DateTime.UtcNow.Date.AddYears(1)
}));
// Single throws unless exactly one subscription exists for this customer and product.
var subscription = (await subscriptions.GetSubscriptionsAsync(customer.Id, product.Id)).Single();
Console.WriteLine($"  subscription {subscription.Id}: customer {subscription.CustomerId}, product {subscription.ProductId}");

var downloads = await customers.GetDownloadsAsync(customer.Id, -1, -1);
Console.WriteLine("Downloads:");
foreach (var d in downloads)
   Console.WriteLine($"  {d.Code} {d.Version} {d.FileName} expires {d.ExpirationDate:yyyy-MM-dd} {d.DownloadLink}");

var validLinks = nextCloud.GetValidLinks(downloads.Select(d => d.DownloadLink).ToList());
Console.WriteLine("Valid links:");
foreach (var link in validLinks)
   Console.WriteLine($"  {link}");

// Records only the first download whose link the cloud service returned. With no links, or none
// returned, nothing is recorded, and only the four ids are passed in.
var download = downloads.FirstOrDefault(d => validLinks.Contains(d.DownloadLink));
if (download != null)
   Print($"Record download of {download.DownloadLink}", await history.CreateDownloadHistoryAsync(new DownloadHistory
   {
      CustomerId = download.CustomerId, SubscriptionId = download.SubscriptionId, ProductId = download.ProductId, ProductBuildId = download.ProductBuildId
   }));

Console.WriteLine("Download history:");
// Lists the customer's history, including any record just added, with each row's user id and name.
foreach (var h in await history.GetDownloadHistoryAsync(customer.Id, -1, -1))
   Console.WriteLine($"  {h.Id}: {h.DownloadDate:u} {h.AccountNumber} {h.Code} {h.ProductBuildVersion} {h.FileName} by {h.UserId} ({h.UserName})");
