/*
 * Exposes the customer, subscription, product, product build and download history repositories
 * behind one object, so changes staged through any of them can be written with a single
 * SaveChanges or SaveChangesAsync call.
 */
using Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure
{
    public interface IUnitOfWork
    {
        ICustomerRepository Customers { get; }
        ISubscriptionRepository Subscriptions { get; }
        IProductRepository Products { get; }
        IProductBuildRepository ProductBuilds { get; }
        IDownloadHistoryRepository DownloadHistory { get; }

        int SaveChanges();
        Task<int> SaveChangesAsync();
    }
}
