/*
 * Reads and stages changes to subscriptions, the link between a customer and a product, through
 * the shared Entity Framework context. Create, update and delete only mark entities in the change
 * tracker and always report success, so the unit of work must save afterwards. Queries order by
 * expiration date, and the ones callers use to display parents load Product and Customer eagerly.
 * Only GetSubscriptionsAsync excludes soft-deleted rows; the existence checks and paged lists
 * include them.
 */
using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Braritor.DownloadPortal.Infrastructure.Persistence
{
    public class SubscriptionRepository : Repository<Subscription>, ISubscriptionRepository
    {
        public SubscriptionRepository(ApplicationDbContext context) : base(context)
        {
        }
        
        public async Task<(bool success, string[] errors)> CreateSubscriptionAsync(Subscription subscription)
        {
            await _appContext.Subscriptions.AddAsync(subscription);
            return (true, Array.Empty<string>());
        }

        public async Task<List<Subscription>> GetSubscriptionsAsync(int customerId, int productId)
        {
            // Returns the live subscriptions of one customer to one product, earliest expiration
            // first, with both parents loaded so callers can read names without extra queries.
            return await _appContext.Subscriptions.Where(s => s.CustomerId == customerId && s.ProductId == productId && s.IsDeleted == false)
                                                        .Include(s => s.Product)
                                                        .Include(s => s.Customer)
                                                        .OrderBy(s => s.ExpirationDate)    
                                                        .ToListAsync();
        }

        /// <summary>
        /// Product and Customer are not loaded here, so navigation properties on the results stay
        /// empty unless already tracked. Passing -1 for page and pageSize returns every
        /// subscription; page 4 with pageSize 5 skips 15 and takes 5.
        /// </summary>
        public async Task<List<Subscription>> GetCustomerSubscriptionsAsync(int customerId, int page, int pageSize)
        {
            IQueryable<Subscription> query = _appContext.Subscriptions.Where(s => s.CustomerId == customerId).OrderBy(s => s.ExpirationDate);

            if (page != -1)
                query = query.Skip((page - 1) * pageSize);

            if (pageSize != -1)
                query = query.Take(pageSize);

            return await query.ToListAsync();
        }

        public async Task<List<Subscription>> GetProductSubscriptionsAsync(int productId, int page, int pageSize)
        {
            // Includes are applied before ordering and paging, so each returned subscription
            // carries its product and customer.
            IQueryable<Subscription> query = _appContext.Subscriptions.Where(s => s.ProductId == productId)
                                                 .Include(s => s.Product)
                                                 .Include(s => s.Customer)
                                                 .OrderBy(s => s.ExpirationDate);

            if (page != -1)
                query = query.Skip((page - 1) * pageSize);

            if (pageSize != -1)
                query = query.Take(pageSize);

            return await query.ToListAsync();
        }

        public async Task<bool> CustomerHasSubscriptionAsync(int customerId)
        {
            // True even if the only subscription is soft-deleted or inactive.
            return await _appContext.Subscriptions.Where(s => s.CustomerId == customerId).AnyAsync();
        }

        public async Task<bool> IsProductSubscribedAsync(int productId)
        {
            // Like CustomerHasSubscriptionAsync, any subscription row counts, deleted or not.
            return await _appContext.Subscriptions.Where(s => s.ProductId == productId).AnyAsync();
        }

        public async Task<Subscription> GetSubscriptionByIdAsync(int id)
        {
            // Key lookup that checks tracked entities first; it returns soft-deleted subscriptions
            // too, and null for an unknown id.
            return await _appContext.Subscriptions.FindAsync(id);
        }

        public async Task<Subscription> GetSubscriptionIncludeParentsByIdAsync(int id)
        {
            return await _appContext.Subscriptions.Where(s => s.Id == id)
                                            .Include(s => s.Product)
                                            .Include(s => s.Customer)
                                            .SingleOrDefaultAsync();
        }

        /// <summary>
        /// Copies only status and dates onto the tracked entity; CustomerId and ProductId are kept,
        /// so a subscription cannot be moved to another customer or product here.
        /// </summary>
        public (bool success, string[] errors) UpdateSubscription(Subscription subscriptionInDb, Subscription subscriptionFromUser)
        {
            if (subscriptionFromUser == null)
                throw new ArgumentNullException(nameof(subscriptionFromUser));

            if (subscriptionInDb == null)
                throw new ArgumentNullException(nameof(subscriptionInDb));

            subscriptionInDb.IsActive = subscriptionFromUser.IsActive;
            subscriptionInDb.IsDeleted = subscriptionFromUser.IsDeleted;
            subscriptionInDb.EffectiveDate = subscriptionFromUser.EffectiveDate;
            subscriptionInDb.ExpirationDate = subscriptionFromUser.ExpirationDate;

            return (true, Array.Empty<string>());
        }

        public (bool success, string[] errors) DeleteSubscription(Subscription subscription)
        {
            _appContext.Subscriptions.Remove(subscription);
            return (true, Array.Empty<string>());
        }

        public (bool success, int subscriptionsDeleted, string[] errors) DeleteCustomerSubscriptions(int customerId)
        {
            // Runs synchronously and materializes the rows, because RemoveRange needs the entity
            // instances and the count is reported back.
            var subscriptions = _appContext.Subscriptions.Where(s => s.CustomerId == customerId).ToArray();

            if (subscriptions.Length > 0)
                _appContext.Subscriptions.RemoveRange(subscriptions);

            // The count is the number staged for deletion, or 0 when the customer has none; rows
            // are removed only when the unit of work saves.
            return (true, subscriptions.Length, Array.Empty<string>());
        }
        /// <summary>
        /// The constructor only accepts an ApplicationDbContext, so this cast of the base context
        /// yields that same instance.
        /// </summary>
        private ApplicationDbContext? _appContext
        {
            get { return _context as ApplicationDbContext; }
        }
    }
}
