/*
 * Subscription operations for the host: create, read for a customer-product pair, paged reads per
 * customer or product, and reads by id with or without parents. It also offers update, delete, and
 * removal of all of a customer's subscriptions with a Count. The example expects exactly one
 * subscription back for its pair.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Services.Interfaces;
public interface ISubscriptionService
{
   Task<(bool Succeeded, string[] Errors)> CreateSubscriptionAsync(Subscription subscription);
   Task<List<Subscription>> GetSubscriptionsAsync(int customerId, int productId);
   Task<List<Subscription>> GetCustomerSubscriptionsAsync(int customerId, int pageNumber, int pageSize);
   Task<List<Subscription>> GetProductSubscriptionsAsync(int productId, int pageNumber, int pageSize);
   Task<Subscription> GetSubscriptionByIdAsync(int id);
   Task<Subscription> GetSubscriptionIncludeParentsByIdAsync(int id);
   Task<(bool Succeeded, string[] Errors)> UpdateSubscriptionAsync(Subscription subscriptionInDb, Subscription subscriptionFromUser);
   Task<(bool Succeeded, string[] Errors)> DeleteSubscriptionAsync(Subscription subscription);
   Task<(bool Succeeded, int Count, string[] Errors)> DeleteCustomerSubscriptionsAsync(int customerId);
}
