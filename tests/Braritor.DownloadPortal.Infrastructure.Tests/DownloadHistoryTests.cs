/*
 * Tests DownloadHistoryService on records made through Portal.RecordAsync, which passes only ids:
 * reading, filtering by product, per-user listing, updating and deleting. It also checks that a
 * recorded row gets the copied customer, product and build fields and the signed-in user's claims.
 */
namespace Braritor.DownloadPortal.Infrastructure.Tests;

public class DownloadHistoryTests
{
   [Fact]
   public async Task DownloadsAreRecordedFoundListedUpdatedAndDeleted()
   {
      using var portal = new Portal();
      var customer = await portal.AddCustomerAsync("A-1");
      var otherCustomer = await portal.AddCustomerAsync("B-2");
      var product = await portal.AddProductAsync("P1");
      var otherProduct = await portal.AddProductAsync("P2");
      var build = await portal.AddBuildAsync(product, "1.0", null);
      var otherBuild = await portal.AddBuildAsync(otherProduct, "1.0", null);
      var subscription = await portal.AddSubscriptionAsync(customer, product);
      var first = await portal.RecordAsync(subscription, build);
      var second = await portal.RecordAsync(await portal.AddSubscriptionAsync(customer, otherProduct), otherBuild);
      // This third record belongs to another customer, so it must stay out of customer's lists; it
      // is what DeleteCustomerDownloadHistoryAsync removes further down.
      await portal.RecordAsync(await portal.AddSubscriptionAsync(otherCustomer, product), build);

      Assert.Equal(first.Id, (await portal.History.GetDownloadHistoryByIdAsync(first.Id)).Id);
      Assert.Equal(new[] { first.Id, second.Id }, (await portal.History.GetDownloadHistoryAsync(customer.Id, -1, -1)).Select(h => h.Id));
      // The filter "p2" is lower case yet matches the product coded P2, so only second comes back.
      Assert.Equal(new[] { second.Id }, (await portal.History.GetDownloadHistoryAsync(customer.Id, "p2", -1, -1)).Select(h => h.Id));
      // The per-user list is expected in the reverse order of GetDownloadHistoryAsync: second
      // before first.
      Assert.Equal(new[] { second.Id, first.Id }, (await portal.History.GetDownloadHistoryForCustomerUserAsync(customer.Id, -1, -1)).Select(h => h.Id));

      first.FileName = "renamed.zip";
      first.UserName = "someone else";
      Assert.True((await portal.History.UpdateDownloadHistoryAsync(first)).Succeeded);
      portal.Context.ChangeTracker.Clear();
      var updated = await portal.History.GetDownloadHistoryByIdAsync(first.Id);
      // UserName was set to "someone else" before the update, yet "Ada", the request's name claim,
      // is read back, while the FileName change is kept.
      Assert.Equal(("renamed.zip", "Ada"), (updated.FileName, updated.UserName));

      Assert.True((await portal.History.DeleteDownloadHistoryAsync(updated)).Succeeded);
      Assert.Null(await portal.History.GetDownloadHistoryByIdAsync(first.Id));
      // One record goes in each call: second for otherProduct, then the third record for
      // otherCustomer. With first deleted above, no history is left for either customer.
      Assert.Equal(1, (await portal.History.DeleteProductDownloadHistoryAsync(otherProduct.Id)).Count);
      Assert.Equal(1, (await portal.History.DeleteCustomerDownloadHistoryAsync(otherCustomer.Id)).Count);
      Assert.Empty(await portal.History.GetDownloadHistoryAsync(customer.Id, -1, -1));
      Assert.Empty(await portal.History.GetDownloadHistoryAsync(otherCustomer.Id, -1, -1));
   }

   [Fact]
   public async Task RecordedDownloadCarriesTheCopiedFieldsAndTheClaimsAndTheUsersListLeavesOutExpiredBuilds()
   {
      using var portal = new Portal();
      var customer = await portal.AddCustomerAsync("A-1");
      var product = await portal.AddProductAsync("P1");
      // This build expires today and the next one expired yesterday; both are recorded below.
      var build = await portal.AddBuildAsync(product, "1.0", DateTime.UtcNow.Date);
      var expired = await portal.AddBuildAsync(product, "0.9", DateTime.UtcNow.Date.AddDays(-1));
      var subscription = await portal.AddSubscriptionAsync(customer, product);
      var recorded = await portal.RecordAsync(subscription, build);
      await portal.RecordAsync(subscription, expired);
      portal.Context.ChangeTracker.Clear();

      var h = await portal.History.GetDownloadHistoryByIdAsync(recorded.Id);
      Assert.Equal(("A-1", "Customer A-1", "P1", "Product P1", "1.0", build.ExpirationDate), (h.AccountNumber, h.CompanyName, h.Code, h.ProductName, h.ProductBuildVersion, h.ProductBuildExpirationDate));
      Assert.Equal((build.DownloadLink, build.FileName, build.FileSize, build.FileContentType), (h.DownloadLink, h.FileName, h.FileSize, h.FileContentType));
      // Portal's "sub" claim is " user-7 " with spaces; the stored UserId is expected with them
      // trimmed.
      Assert.Equal(("user-7", "Ada"), (h.UserId, h.UserName));
      Assert.InRange(h.DownloadDate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

      // Only the build expiring today is listed; the one that expired yesterday is left out though
      // it was recorded too, so a build still counts on its expiration day.
      Assert.Equal(new[] { recorded.Id }, (await portal.History.GetDownloadHistoryForCustomerUserAsync(customer.Id, -1, -1)).Select(x => x.Id));
   }
}
