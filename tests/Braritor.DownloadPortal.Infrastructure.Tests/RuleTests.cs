/*
 * Checks the rules the services keep: create refuses rows marked deleted, duplicates, unknown or
 * deleted parents and empty links; delete refuses parents that still have children; purge removes
 * only rows that expired before a cutoff.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Tests;

public class RuleTests
{
   /// <summary>
   /// Awaits a service call's (Succeeded, Errors) tuple and asserts it failed. Assert.Single fails
   /// the test if there were zero or several errors, so each refused call must break exactly one
   /// rule, and that error must contain the given text.
   /// </summary>
   private static async Task Refused(Task<(bool Succeeded, string[] Errors)> call, string error)
   {
      var (succeeded, errors) = await call;
      Assert.False(succeeded);
      Assert.Contains(error, Assert.Single(errors));
   }

   [Fact]
   public async Task CreateRefusesDeletedRowsDuplicatesInvalidOrDeletedParentsAndEmptyLinks()
   {
      using var portal = new Portal();
      var customer = await portal.AddCustomerAsync("A-1");
      var product = await portal.AddProductAsync("P1");
      var build = await portal.AddBuildAsync(product, "1.0", null);
      var subscription = await portal.AddSubscriptionAsync(customer, product);
      var deletedCustomer = await portal.AddCustomerAsync("D-1");
      var deletedProduct = await portal.AddProductAsync("D1");
      var deletedBuild = await portal.AddBuildAsync(product, "0.1", null);
      var deletedSubscription = await portal.AddSubscriptionAsync(deletedCustomer, product);
      var noLinkBuild = await portal.AddBuildAsync(product, "0.2", null);
      // Rows are marked deleted through update with IsDeleted true, so they still exist with the
      // flag set; these update results are not checked.
      await portal.Customers.UpdateCustomerAsync(deletedCustomer, new Customer { Name = deletedCustomer.Name, AccountNumber = "D-1", IsDeleted = true });
      await portal.Products.UpdateProductAsync(deletedProduct, new Product { Code = "D1", Name = deletedProduct.Name, IsDeleted = true });
      await portal.Builds.UpdateProductBuildAsync(deletedBuild, new ProductBuild { Version = "0.1", DownloadLink = deletedBuild.DownloadLink, IsDeleted = true });
      // The update accepts an empty link, which gives the empty-link rule on history creation a
      // build to refuse.
      await portal.Builds.UpdateProductBuildAsync(noLinkBuild, new ProductBuild { Version = "0.2", DownloadLink = "" });
      await portal.Subscriptions.UpdateSubscriptionAsync(deletedSubscription, new Subscription { IsDeleted = true });

      await Refused(portal.Customers.CreateCustomerAsync(new Customer { AccountNumber = "N-1", IsDeleted = true }), "IsDeleted");
      // "A-1" already exists, so account numbers must be unique; product code "P1" below is
      // refused the same way.
      await Refused(portal.Customers.CreateCustomerAsync(new Customer { AccountNumber = "A-1" }), "Duplicate");
      await Refused(portal.Products.CreateProductAsync(new Product { Code = "N1", IsDeleted = true }), "IsDeleted");
      await Refused(portal.Products.CreateProductAsync(new Product { Code = "P1" }), "Duplicate");

      ProductBuild Build(int productId, string link = "https://cloud.test/s/new/download", bool isDeleted = false) =>
         new ProductBuild { ProductId = productId, Version = "9.9", DownloadLink = link, IsDeleted = isDeleted };
      await Refused(portal.Builds.CreateProductBuildAsync(Build(product.Id, isDeleted: true)), "IsDeleted");
      // A link of a single space counts as empty.
      await Refused(portal.Builds.CreateProductBuildAsync(Build(product.Id, link: " ")), "empty download link");
      // 999 names no row in a fresh database, which gives each invalid-id case.
      await Refused(portal.Builds.CreateProductBuildAsync(Build(999)), "invalid ProductId");
      await Refused(portal.Builds.CreateProductBuildAsync(Build(deletedProduct.Id)), "deleted product");
      // Same product and same link as build makes a duplicate.
      await Refused(portal.Builds.CreateProductBuildAsync(Build(product.Id, link: build.DownloadLink)), "Duplicate");

      Subscription Subscription(int customerId, int productId, bool isDeleted = false) =>
         new Subscription { CustomerId = customerId, ProductId = productId, IsDeleted = isDeleted };
      // A product the customer has no subscription to, so the calls below are not refused for a
      // second subscription.
      var newProduct = await portal.AddProductAsync("P2");
      await Refused(portal.Subscriptions.CreateSubscriptionAsync(Subscription(customer.Id, newProduct.Id, isDeleted: true)), "IsDeleted");
      await Refused(portal.Subscriptions.CreateSubscriptionAsync(Subscription(999, newProduct.Id)), "invalid CustomerId");
      await Refused(portal.Subscriptions.CreateSubscriptionAsync(Subscription(deletedCustomer.Id, newProduct.Id)), "deleted customer");
      await Refused(portal.Subscriptions.CreateSubscriptionAsync(Subscription(customer.Id, 999)), "invalid ProductId");
      await Refused(portal.Subscriptions.CreateSubscriptionAsync(Subscription(customer.Id, deletedProduct.Id)), "deleted product");
      // customer already subscribes to product, so another subscription to it is refused.
      await Refused(portal.Subscriptions.CreateSubscriptionAsync(Subscription(customer.Id, product.Id)), "multiple subscriptions");

      DownloadHistory History(int customerId, int subscriptionId, int productId, int buildId) =>
         new DownloadHistory { CustomerId = customerId, SubscriptionId = subscriptionId, ProductId = productId, ProductBuildId = buildId };
      // Each call changes one argument from a valid record (customer, subscription, product,
      // build), so the single error names that argument.
      await Refused(portal.History.CreateDownloadHistoryAsync(History(999, subscription.Id, product.Id, build.Id)), "invalid CustomerId");
      await Refused(portal.History.CreateDownloadHistoryAsync(History(deletedCustomer.Id, subscription.Id, product.Id, build.Id)), "deleted customer");
      await Refused(portal.History.CreateDownloadHistoryAsync(History(customer.Id, 999, product.Id, build.Id)), "invalid customer subscription");
      await Refused(portal.History.CreateDownloadHistoryAsync(History(customer.Id, deletedSubscription.Id, product.Id, build.Id)), "deleted subscription");
      await Refused(portal.History.CreateDownloadHistoryAsync(History(customer.Id, subscription.Id, 999, build.Id)), "invalid ProductId");
      await Refused(portal.History.CreateDownloadHistoryAsync(History(customer.Id, subscription.Id, deletedProduct.Id, build.Id)), "deleted product");
      await Refused(portal.History.CreateDownloadHistoryAsync(History(customer.Id, subscription.Id, product.Id, 999)), "invalid ProductBuildId");
      await Refused(portal.History.CreateDownloadHistoryAsync(History(customer.Id, subscription.Id, product.Id, deletedBuild.Id)), "deleted product build");
      // noLinkBuild exists and is not deleted, but its link was emptied by the update above.
      await Refused(portal.History.CreateDownloadHistoryAsync(History(customer.Id, subscription.Id, product.Id, noLinkBuild.Id)), "empty download link");
   }

   [Fact]
   public async Task DeleteIsRefusedWhileSubscriptionsOrBuildsRemain()
   {
      using var portal = new Portal();
      var customer = await portal.AddCustomerAsync("A-1");
      var builtProduct = await portal.AddProductAsync("P1");
      var subscribedProduct = await portal.AddProductAsync("P2");
      await portal.AddBuildAsync(builtProduct, "1.0", null);
      await portal.AddSubscriptionAsync(customer, subscribedProduct);

      // customer has a subscription, builtProduct a build and subscribedProduct a subscription, so
      // each delete is refused.
      await Refused(portal.Customers.DeleteCustomerAsync(customer), "subscriptions first");
      await Refused(portal.Products.DeleteProductAsync(builtProduct), "builds first");
      await Refused(portal.Products.DeleteProductAsync(subscribedProduct), "subscriptions first");
      portal.Context.ChangeTracker.Clear();
      // One customer and two products remain: none of the three refused deletes removed a row.
      Assert.Equal(3, portal.Context.Customers.Count() + portal.Context.Products.Count());
   }

   [Fact]
   public async Task PurgeRemovesOnlyWhatExpiredBeforeTheGivenDateOrBeforeToday()
   {
      using var portal = new Portal();
      var customer = await portal.AddCustomerAsync("A-1");
      var product = await portal.AddProductAsync("P1");
      var subscription = await portal.AddSubscriptionAsync(customer, product);
      var today = DateTime.UtcNow.Date;
      // Four builds expire yesterday, today, in 10 days and never, and each is recorded once.
      foreach (var expirationDate in new DateTime?[] { today.AddDays(-1), today, today.AddDays(10), null })
         await portal.RecordAsync(subscription, await portal.AddBuildAsync(product, $"{expirationDate:yyyyMMdd}", expirationDate));

      // With null the cutoff is today: only yesterday's record goes and today's stays, so expiry
      // must fall strictly before the cutoff.
      Assert.Equal(1, (await portal.History.PurgeDownloadHistoryAsync(null)).Count);
      // With today + 10 days only today's record goes; the one expiring exactly at the cutoff
      // stays.
      Assert.Equal(1, (await portal.History.PurgeDownloadHistoryAsync(today.AddDays(10))).Count);
      var history = await portal.History.GetDownloadHistoryAsync(customer.Id, -1, -1);
      // Left are the record without expiration and the one at +10 days, listed with the null
      // first.
      Assert.Equal(new DateTime?[] { null, today.AddDays(10) }, history.Select(h => h.ProductBuildExpirationDate));

      // Builds purge the same way, one per call, leaving the same two expiration dates.
      Assert.Equal(1, (await portal.Builds.PurgeProductBuildAsync(null)).Count);
      Assert.Equal(1, (await portal.Builds.PurgeProductBuildAsync(today.AddDays(10))).Count);
      Assert.Equal(new DateTime?[] { null, today.AddDays(10) }, (await portal.Builds.GetAllProductBuildsAsync(-1, -1)).Select(b => b.ExpirationDate));
   }
}
