/*
 * Tests SubscriptionService through a Portal: lookup by customer and product, listing per customer
 * and per product, loading with customer and product, updating dates and active flag, deleting one
 * subscription and then all of a customer's.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Tests;

public class SubscriptionTests
{
   [Fact]
   public async Task SubscriptionsAreCreatedFoundListedUpdatedAndDeleted()
   {
      using var portal = new Portal();
      var customer = await portal.AddCustomerAsync("A-1");
      var otherCustomer = await portal.AddCustomerAsync("B-2");
      var product = await portal.AddProductAsync("P1");
      var otherProduct = await portal.AddProductAsync("P2");
      var first = await portal.AddSubscriptionAsync(customer, product);
      var second = await portal.AddSubscriptionAsync(customer, otherProduct);
      var third = await portal.AddSubscriptionAsync(otherCustomer, product);

      Assert.Equal(new[] { first.Id }, (await portal.Subscriptions.GetSubscriptionsAsync(customer.Id, product.Id)).Select(s => s.Id));
      // Order() sorts the ids, so the check does not depend on the order the service returns them
      // in.
      Assert.Equal(new[] { first.Id, second.Id }, (await portal.Subscriptions.GetCustomerSubscriptionsAsync(customer.Id, -1, -1)).Select(s => s.Id).Order());
      Assert.Equal(new[] { first.Id, third.Id }, (await portal.Subscriptions.GetProductSubscriptionsAsync(product.Id, -1, -1)).Select(s => s.Id).Order());
      // Clearing makes the include load Customer and Product itself, instead of the tracked
      // entities filling them in.
      portal.Context.ChangeTracker.Clear();
      var withParents = await portal.Subscriptions.GetSubscriptionIncludeParentsByIdAsync(third.Id);
      Assert.Equal(("B-2", "P1"), (withParents.Customer.AccountNumber, withParents.Product.Code));

      // No CustomerId or ProductId is set; the assertions check only the active flag and the two
      // dates.
      var change = new Subscription { IsActive = false, EffectiveDate = new DateTime(2026, 1, 1), ExpirationDate = new DateTime(2027, 1, 1) };
      Assert.True((await portal.Subscriptions.UpdateSubscriptionAsync(await portal.Subscriptions.GetSubscriptionByIdAsync(first.Id), change)).Succeeded);
      portal.Context.ChangeTracker.Clear();
      var updated = await portal.Subscriptions.GetSubscriptionByIdAsync(first.Id);
      Assert.Equal((false, change.EffectiveDate, change.ExpirationDate), (updated.IsActive, updated.EffectiveDate, updated.ExpirationDate));

      // withParents is third, deleted while it still carries its loaded Customer and Product.
      Assert.True((await portal.Subscriptions.DeleteSubscriptionAsync(withParents)).Succeeded);
      Assert.Null(await portal.Subscriptions.GetSubscriptionByIdAsync(third.Id));
      var (deleted, count, _) = await portal.Subscriptions.DeleteCustomerSubscriptionsAsync(customer.Id);
      // With third gone, customer still has first and second, so the bulk delete reports a count
      // of 2; the third tuple element is not used.
      Assert.Equal((true, 2), (deleted, count));
      Assert.Empty(await portal.Subscriptions.GetCustomerSubscriptionsAsync(customer.Id, -1, -1));
   }
}
