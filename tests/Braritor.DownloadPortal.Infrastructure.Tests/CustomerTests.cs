/*
 * Exercises CustomerService through a Portal: creating, finding, paging, searching, updating and
 * deleting customers, then which builds GetDownloadsAsync offers a customer. Each test builds its
 * own Portal, so its in-memory database starts empty.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Tests;

public class CustomerTests
{
   [Fact]
   public async Task CustomersAreCreatedFoundListedSearchedUpdatedAndDeleted()
   {
      using var portal = new Portal();
      var b = await portal.AddCustomerAsync("B-2");
      var a = await portal.AddCustomerAsync("A-1");
      await portal.AddCustomerAsync("C-3");

      Assert.Equal("A-1", (await portal.Customers.GetCustomerByIdAsync(a.Id)).AccountNumber);
      // Customers are added as B-2, A-1, C-3, and page 2 of size 1 is expected to be B-2. So the
      // list is sorted (A-1, B-2, C-3), not kept in insertion order, where the second row would be
      // A-1.
      Assert.Equal(new[] { "B-2" }, (await portal.Customers.GetCustomersAsync(2, 1)).Select(c => c.AccountNumber));
      Assert.Equal(new[] { b.Id }, portal.Customers.Search(c => c.AccountNumber == "B-2").Select(c => c.Id));

      Assert.True((await portal.Customers.UpdateCustomerAsync(a, new Customer { Name = "Renamed", AccountNumber = "A-9", IsActive = false })).Succeeded);
      // Clears the tracked entities so that the next read comes from the database, not from the
      // instance the update changed in memory.
      portal.Context.ChangeTracker.Clear();
      var updated = await portal.Customers.GetCustomerByIdAsync(a.Id);
      Assert.Equal(("Renamed", "A-9", false), (updated.Name, updated.AccountNumber, updated.IsActive));

      Assert.True((await portal.Customers.DeleteCustomerAsync(updated)).Succeeded);
      Assert.Null(await portal.Customers.GetCustomerByIdAsync(a.Id));
   }

   [Fact]
   public async Task GetDownloadsListsTheActiveBuildsOfActiveSubscriptionsInExpirationOrderAndPaged()
   {
      using var portal = new Portal();
      var customer = await portal.AddCustomerAsync("A-1");
      var product = await portal.AddProductAsync("P1");
      var later = await portal.AddBuildAsync(product, "2.0", DateTime.UtcNow.Date.AddDays(60));
      var earlier = await portal.AddBuildAsync(product, "1.0", DateTime.UtcNow.Date.AddDays(30));
      // This inactive build, though it expires first, is set up to be left out of the result, like
      // the inactive subscription to P2 below.
      await portal.AddBuildAsync(product, "0.9", DateTime.UtcNow.Date.AddDays(10), isActive: false);
      var subscription = await portal.AddSubscriptionAsync(customer, product);
      var other = await portal.AddProductAsync("P2");
      await portal.AddBuildAsync(other, "1.0", null);
      await portal.AddSubscriptionAsync(customer, other, isActive: false);

      var downloads = await portal.Customers.GetDownloadsAsync(customer.Id, -1, -1);

      // Only earlier (+30 days) and later (+60 days) come back, earlier first, even though later
      // was added first.
      Assert.Equal(new[] { earlier.Id, later.Id }, downloads.Select(d => d.ProductBuildId));
      Assert.All(downloads, d => Assert.Equal((customer.Id, subscription.Id, product.Id, "P1"), (d.CustomerId, d.SubscriptionId, d.ProductId, d.Code)));
      Assert.Equal(later.DownloadLink, downloads[1].DownloadLink);
      // Page 2 of size 1 over [earlier, later] is later.
      Assert.Equal(new[] { later.Id }, (await portal.Customers.GetDownloadsAsync(customer.Id, 2, 1)).Select(d => d.ProductBuildId));

      var inactive = await portal.AddCustomerAsync("A-2", isActive: false);
      await portal.AddSubscriptionAsync(inactive, product);
      // An inactive customer gets nothing, even with an active subscription to a product with
      // active builds.
      Assert.Empty(await portal.Customers.GetDownloadsAsync(inactive.Id, -1, -1));
   }
}
