/*
 * Groups the five repositories over one ApplicationDbContext. The constructor builds each
 * repository on the same context that it keeps. Both save methods call that context's SaveChanges,
 * which writes every change the context tracks in one call. Under scoped registration, one unit,
 * one context and one set of repositories serve each scope.
 */
using Braritor.DownloadPortal.Infrastructure.Persistence;
using Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure
{
    public class UnitOfWork : IUnitOfWork
    {
        private readonly ApplicationDbContext _context;

        public UnitOfWork(ApplicationDbContext context)
        {
            _context = context;
            Customers = new CustomerRepository(context);
            Subscriptions = new SubscriptionRepository(context);
            Products = new ProductRepository(context);
            ProductBuilds = new ProductBuildRepository(context);
            DownloadHistory = new DownloadHistoryRepository(context);
        }

        public ICustomerRepository Customers { get; }
        public ISubscriptionRepository Subscriptions { get; }
        public IProductRepository Products { get; }
        public IProductBuildRepository ProductBuilds { get; }
        public IDownloadHistoryRepository DownloadHistory { get; }

        public int SaveChanges()
        {
            return _context.SaveChanges();
        }

        public Task<int> SaveChangesAsync()
        {
            return _context.SaveChangesAsync();
        }
    }
}
