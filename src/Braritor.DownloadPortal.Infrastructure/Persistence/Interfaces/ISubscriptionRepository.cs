/*
 * Subscription data operations: create, read all for one customer-product pair, and paged reads
 * per customer or per product. There are reads by id with or without parents, existence checks for
 * a customer or a product, update and delete. DeleteCustomerSubscriptions is synchronous and
 * returns subscriptionsDeleted, while the service's matching method is async.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces
{
    public interface ISubscriptionRepository : IRepository<Subscription>
    {
        Task<(bool success, string[] errors)> CreateSubscriptionAsync(Subscription subscription);
        Task<List<Subscription>> GetSubscriptionsAsync(int customerId, int productId);
        Task<List<Subscription>> GetCustomerSubscriptionsAsync(int customerId, int page, int pageSize);
        Task<List<Subscription>> GetProductSubscriptionsAsync(int productId, int page, int pageSize);
        Task<bool> CustomerHasSubscriptionAsync(int customerId);
        Task<bool> IsProductSubscribedAsync(int productId);
        Task<Subscription> GetSubscriptionByIdAsync(int id);
        Task<Subscription> GetSubscriptionIncludeParentsByIdAsync(int id);
        (bool success, string[] errors) UpdateSubscription(Subscription subscriptionInDb, Subscription subscriptionFromUser);
        (bool success, string[] errors) DeleteSubscription(Subscription subscription);
        (bool success, int subscriptionsDeleted, string[] errors) DeleteCustomerSubscriptions(int customerId);
    }
}
