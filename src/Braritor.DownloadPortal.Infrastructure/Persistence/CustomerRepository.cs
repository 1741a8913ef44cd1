/*
 * Reads customers through the application's EF Core context, stages changes to them, and flattens
 * a customer's live subscriptions and builds into Download rows. Write methods only add, change or
 * remove entities in the context and report success. Nothing here saves, so callers persist
 * through the unit of work's SaveChangesAsync. Paged reads treat -1 for page or pageSize as no
 * skip or no limit.
 */
using Microsoft.EntityFrameworkCore;
using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure.Persistence
{
    public class CustomerRepository : Repository<Customer>, ICustomerRepository
    {
        public CustomerRepository(ApplicationDbContext context) : base(context) { }

        /// <summary>
        /// Exposes the base repository's context as ApplicationDbContext so the typed Customers set
        /// can be used.
        /// </summary>
        private ApplicationDbContext _appContext { get { return (ApplicationDbContext?)this._context; } }

        public async Task<(bool Succeeded, string[] Errors)> CreateCustomerAsync(Customer customer)
        {
            await _appContext.Customers.AddAsync(customer);
            return (true, Array.Empty<string>());
        }

        public async Task<List<Customer>> GetCustomersAsync(int page, int pageSize)
        {
            IQueryable<Customer> query = _appContext.Customers.OrderBy(c => c.Name);
            // Pages are 1-based: page 3 with pageSize 10 skips 20 customers and takes 10, in Name
            // order.
            if (page != -1)
                query = query.Skip((page - 1) * pageSize);
            if (pageSize != -1)
                query = query.Take(pageSize);
            return await query.ToListAsync();
        }

        public async Task<Customer> GetCustomerByIdAsync(int id)
        {
            // FindAsync returns an entity the context already tracks without querying, otherwise
            // loads by key; a missing id gives null, and deleted customers are not filtered out.
            return await _appContext.Customers.FindAsync(id);
        }

        public List<Customer> Search(Func<Customer, bool> predicate)
        {
            // The predicate is a delegate rather than an expression, so this is the in-memory LINQ
            // Where: customers are read from the database and filtered on the client.
            return _appContext.Customers.Where(predicate).ToList();
        }

        public (bool Succeeded, string[] Errors) UpdateCustomer(Customer customerInDb, Customer customerFromUser)
        {
            if (customerFromUser == null)
                throw new ArgumentNullException(nameof(customerFromUser));
            if (customerInDb == null)
                throw new ArgumentNullException(nameof(customerInDb));

            // Only these four fields are copied; if customerInDb is tracked by the context, the
            // next save writes them.
            customerInDb.Name = customerFromUser.Name;
            customerInDb.AccountNumber = customerFromUser.AccountNumber;
            customerInDb.IsActive = customerFromUser.IsActive;
            customerInDb.IsDeleted = customerFromUser.IsDeleted;

            return (true, Array.Empty<string>());
        }

        public (bool Succeeded, string[] Errors) DeleteCustomer(Customer customer)
        {
            _appContext.Customers.Remove(customer);
            return (true, Array.Empty<string>());
        }

        public async Task<Customer> GetCustomerByAccountNumberAsync(string accountNumber)
        {
            // SingleOrDefaultAsync gives null when no undeleted customer has this number and
            // throws if more than one does.
            return await _appContext.Customers.Where(c => c.AccountNumber == accountNumber && c.IsDeleted == false).SingleOrDefaultAsync();
        }

        public async Task<List<Download>> GetDownloadsAsync(int customerId, int page, int pageSize)
        {
            // Filtered includes keep only live subscriptions whose product is live, and under each
            // product only live builds ordered by ExpirationDate; AsNoTracking leaves the loaded
            // graph untracked.
            var customers = await _appContext.Customers.AsNoTracking()
                .Where(c => c.Id == customerId && c.IsDeleted == false && c.IsActive == true)
                .Include(c => c.Subscriptions.Where(s => s.IsDeleted == false && s.IsActive == true && s.Product != null && s.Product.IsDeleted == false && s.Product.IsActive == true))
                    .ThenInclude(s => s.Product.ProductBuilds
                        .Where(b => b.IsDeleted == false && b.IsActive == true)
                        .OrderBy(b => b.ExpirationDate))
                .ToListAsync();

            // One download for each build loaded, in the query's order.
            IEnumerable<Download> downloads = customers.SelectMany(c => c.Subscriptions).SelectMany(s => s.Product.ProductBuilds.Select(b => new Download
            {
                CustomerId = s.CustomerId,
                SubscriptionId = s.Id,
                ProductId = s.ProductId,
                ProductBuildId = b.Id,
                Code = s.Product.Code,
                Name = s.Product.Name,
                Version = b.Version,
                Description = b.Description,
                ExpirationDate = b.ExpirationDate,
                DownloadLink = b.DownloadLink,
                FileName = b.FileName,
                FileSize = b.FileSize,
                FileContentType = b.FileContentType
            }));
            // Paging runs in memory over the flattened list, so page 2 with pageSize 5 gives the
            // sixth to tenth downloads.
            if (page != -1)
                downloads = downloads.Skip((page - 1) * pageSize);
            if (pageSize != -1)
                downloads = downloads.Take(pageSize);
            return downloads.ToList();
        }

    }
}
