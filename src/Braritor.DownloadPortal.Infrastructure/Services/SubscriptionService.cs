/*
 * Applies business checks to subscription changes and delegates the work to repositories reached
 * through the unit of work. Each write asks a repository to stage the change. SaveChangesAsync
 * runs only when the repository reports success, so a failed check leaves nothing saved. Read
 * methods pass straight through to the repository. The constructor puts the current user's claims
 * on the database context before any call runs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Persistence;
using Braritor.DownloadPortal.Infrastructure.Services.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure.Services
{
    public class SubscriptionService : BaseService, ISubscriptionService
    {
        public SubscriptionService(IUnitOfWork unitOfWork, ILogger<SubscriptionService> logger, ApplicationDbContext context, IHttpContextAccessor httpAccessor)
        {
            _unitOfWork = unitOfWork;
            _logger = logger;
            _context = context;
            _httpAccessor = httpAccessor;
            // The request user's sub and name claims are trimmed and set on the context; each
            // becomes null when there is no HTTP context or the claim is missing.
            _context.CurrentUserId = httpAccessor.HttpContext?.User.FindFirst("sub")?.Value?.Trim();
            _context.CurrentUserName = httpAccessor.HttpContext?.User.FindFirst("name")?.Value?.Trim();
        }

        public async Task<(bool Succeeded, string[] Errors)> CreateSubscriptionAsync(Subscription subscription)
        {
            if (subscription == null)
                throw new ArgumentNullException(nameof(subscription));
            // Checks run in this order, and the first failure comes back as a single error without
            // saving: deleted flag, then customer exists and is not deleted, then product exists
            // and is not deleted, then no existing subscription for the same pair.
            if (subscription.IsDeleted)
                return (false, new[] { $"Create subscription with IsDeleted = true is not allowed." });
            var customer = await _unitOfWork.Customers.GetCustomerByIdAsync(subscription.CustomerId);
            if (customer == null)
                return (false, new[] { $"Create subscription with invalid CustomerId = {subscription.CustomerId}."});
            if (customer.IsDeleted)
                return (false, new[] { $"Create subscription with deleted customer is not allowed." });
            var product = await _unitOfWork.Products.GetProductByIdAsync(subscription.ProductId);
            if (product == null)
                return (false, new[] { $"Create subscription with invalid ProductId = {subscription.ProductId}." });
            if (product.IsDeleted)
                return (false, new[] { $"Create subscription with deleted product is not allowed." });
            var dbSubs = await _unitOfWork.Subscriptions.GetSubscriptionsAsync(subscription.CustomerId, subscription.ProductId);
            // Any subscription already returned for this customer and product pair blocks the
            // create.
            if (dbSubs.Count > 0)
                return (false, new[] { $"Create subscription with multiple subscriptions with same customer({subscription.CustomerId}) and same product({subscription.ProductId}) is not allowed."});

            var (Succeeded, Errors) = await _unitOfWork.Subscriptions.CreateSubscriptionAsync(subscription);
            // The new subscription is persisted only when the repository accepts it.
            if (Succeeded)
                await _unitOfWork.SaveChangesAsync();
            return (Succeeded, Errors);
        }

        public async Task<List<Subscription>> GetSubscriptionsAsync(int customerId, int productId)
        {
            return await _unitOfWork.Subscriptions.GetSubscriptionsAsync(customerId, productId);
        }

        public async Task<List<Subscription>> GetCustomerSubscriptionsAsync(int customerId, int pageNumber, int pageSize)
        {
            return await _unitOfWork.Subscriptions.GetCustomerSubscriptionsAsync(customerId, pageNumber, pageSize);
        }

        public async Task<List<Subscription>> GetProductSubscriptionsAsync(int productId, int pageNumber, int pageSize)
        {
            return await _unitOfWork.Subscriptions.GetProductSubscriptionsAsync(productId, pageNumber, pageSize);
        }

        public async Task<Subscription> GetSubscriptionByIdAsync(int id)
        {
            return await _unitOfWork.Subscriptions.GetSubscriptionByIdAsync(id);
        }

        public async Task<Subscription> GetSubscriptionIncludeParentsByIdAsync(int id)
        {
            return await _unitOfWork.Subscriptions.GetSubscriptionIncludeParentsByIdAsync(id);
        }

        public async Task<(bool Succeeded, string[] Errors)> UpdateSubscriptionAsync(Subscription subscriptionInDb, Subscription subscriptionFromUser)
        {
            if (subscriptionInDb == null)
                throw new ArgumentNullException(nameof(subscriptionInDb));
            if (subscriptionFromUser == null)
                throw new ArgumentNullException(nameof(subscriptionFromUser));

            // The repository applies the user's values to subscriptionInDb. On success the save
            // persists them and an empty error list is returned.
            var (Succeeded, Erros) = _unitOfWork.Subscriptions.UpdateSubscription(subscriptionInDb, subscriptionFromUser);
            if (Succeeded)
            {
                await _unitOfWork.SaveChangesAsync();
                return (true, Array.Empty<string>());
            }
            return (Succeeded, Erros);
        }

        public async Task<(bool Succeeded, string[] Errors)> DeleteSubscriptionAsync(Subscription subscription)
        {
            if (subscription == null)
                throw new ArgumentNullException(nameof(subscription));

            // The removal is staged by the repository and saved only when it reports success.
            var (Succeeded, Erros) = _unitOfWork.Subscriptions.DeleteSubscription(subscription);
            if (Succeeded)
            {
                await _unitOfWork.SaveChangesAsync();
                return (true, Array.Empty<string>());
            }
            return (Succeeded, Erros);
        }

        public async Task<(bool Succeeded, int Count, string[] Errors)> DeleteCustomerSubscriptionsAsync(int customerId)
        {
            var (Succeeded, Count, Erros) = _unitOfWork.Subscriptions.DeleteCustomerSubscriptions(customerId);
            // The save is skipped when nothing was staged for removal. A customer with no
            // subscriptions gets the repository's own result back, with Count 0 and no database
            // write.
            if (Succeeded && Count > 0)
            {
                await _unitOfWork.SaveChangesAsync();
                return (true, Count, Array.Empty<string>());
            }
            return (Succeeded, Count, Erros);
        }
    }
}
