/*
 * Reads and stages changes to product builds through the Entity Framework context shared with the
 * base repository. Create, update, delete and purge only mark entities in the change tracker and
 * always report success with no errors, so nothing reaches the database until the unit of work
 * saves. Listing methods page with Skip and Take after ordering by expiration date. Lookups differ
 * in whether they skip soft-deleted rows: only the lookup by download link does.
 */
using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Braritor.DownloadPortal.Infrastructure.Persistence
{
    public class ProductBuildRepository : Repository<ProductBuild>, IProductBuildRepository
    {
        public ProductBuildRepository(ApplicationDbContext context) : base(context)
        {
        }

        public async Task<(bool success, string[] errors)> CreateProductBuildAsync(ProductBuild productBuild)
        {
            await _appContext.ProductBuilds.AddAsync(productBuild);
            return (true, Array.Empty<string>());
        }

        /// <summary>
        /// Passing -1 for both page and pageSize returns every build of the product. Otherwise page
        /// is 1-based, so page 3 with pageSize 10 skips 20 rows and takes the next 10.
        /// </summary>
        public async Task<List<ProductBuild>> GetProductBuildsAsync(int productId, int page, int pageSize)
        {
            // Ordering before Skip and Take gives each page a defined position in the list.
            IQueryable<ProductBuild> query = _appContext.ProductBuilds.Where(b => b.ProductId == productId).OrderBy(b => b.ExpirationDate);
            
            if (page != -1)
                query = query.Skip((page - 1) * pageSize);

            if (pageSize != -1)
                query = query.Take(pageSize);

            return await query.ToListAsync();
        }

        public async Task<ProductBuild> GetProductBuildAsync(int productId, string downloadLink)
        {
            // Soft-deleted builds are ignored here. Returns null when nothing matches, and
            // SingleOrDefault throws if two live builds of the product share the link.
            return await _appContext.ProductBuilds.Where(b => b.ProductId == productId && b.DownloadLink == downloadLink && b.IsDeleted == false)
                                                        .SingleOrDefaultAsync();
        }

        public async Task<ProductBuild> GetProductBuildByIdAsync(int id)
        {
            // FindAsync looks in the tracked entities first and then queries by key; it does not
            // filter out soft-deleted builds and returns null for an unknown id.
            return await _appContext.ProductBuilds.FindAsync(id);
        }

        public async Task<ProductBuild> GetProductBuildIncludeParentsByIdAsync(int id)
        {
            // Loads the owning Product in the same query so callers can read it without a further
            // lookup.
            return await _appContext.ProductBuilds.Where(b => b.Id == id).Include(p => p.Product).SingleOrDefaultAsync();
        }

        public async Task<bool> ProductHasBuildAsync(int productId)
        {
            // Counts soft-deleted and inactive builds as well.
            return await _appContext.ProductBuilds.Where(s => s.ProductId == productId).AnyAsync();
        }

        /// <summary>
        /// Copies the editable fields onto the tracked entity, and the change tracker turns them
        /// into an update on the next save. Id and ProductId are not copied, so a build cannot be
        /// moved to another product here.
        /// </summary>
        public (bool success, string[] errors) UpdateProductBuild(ProductBuild productBuildInDb, ProductBuild productBuildFromUser)
        {
            if (productBuildFromUser == null)
                throw new ArgumentNullException(nameof(productBuildFromUser));

            if (productBuildInDb == null)
                throw new ArgumentNullException(nameof(productBuildInDb));

            productBuildInDb.Version = productBuildFromUser.Version;
            productBuildInDb.Description = productBuildFromUser.Description;
            productBuildInDb.IsActive = productBuildFromUser.IsActive;
            productBuildInDb.IsDeleted = productBuildFromUser.IsDeleted;
            productBuildInDb.BeginDate = productBuildFromUser.BeginDate;
            productBuildInDb.ExpirationDate = productBuildFromUser.ExpirationDate;
            productBuildInDb.DownloadLink = productBuildFromUser.DownloadLink;
            productBuildInDb.FileName = productBuildFromUser.FileName;
            productBuildInDb.FileSize = productBuildFromUser.FileSize;
            productBuildInDb.FileContentType = productBuildFromUser.FileContentType;

            return (true, Array.Empty<string>());
        }

        public (bool success, string[] errors) DeleteProductBuild(ProductBuild productBuild)
        {
            _appContext.ProductBuilds.Remove(productBuild);
            return (true, Array.Empty<string>());
        }

        /// <summary>
        /// Only the calendar date is compared, and the test is strictly less than: with a cutoff
        /// day, a build expiring the day before is removed while one expiring on the cutoff day is
        /// kept. Builds with no expiration date are never purged.
        /// </summary>
        public async Task<(bool success, int recordsDeleted, string[] errors)> PurgeProductBuildAsync(DateTime? expirationDate)
        {
            List<ProductBuild> productBuilds;

            if (expirationDate != null)
            {
                productBuilds = await _appContext.ProductBuilds
                        .Where(pb => pb.ExpirationDate.HasValue && pb.ExpirationDate.Value.Date < expirationDate.Value.Date).ToListAsync();
            }
            else
            {
                // Without a cutoff, today's UTC date is used.
                productBuilds = await _appContext.ProductBuilds
                        .Where(pb => pb.ExpirationDate.HasValue && pb.ExpirationDate.Value.Date < DateTime.UtcNow.Date).ToListAsync();
            }

            _appContext.ProductBuilds.RemoveRange(productBuilds);

            // The count is the number of builds staged for removal; the rows stay in the database
            // until the unit of work saves.
            return (true, productBuilds.Count, Array.Empty<string>());
        }

        public async Task<List<ProductBuild>> GetAllProductBuildsAsync(int page, int pageSize)
        {
            // Same paging rules as GetProductBuildsAsync, across all products.
            IQueryable<ProductBuild> query = _appContext.ProductBuilds.OrderBy(p => p.ExpirationDate);

            if (page != -1)
                query = query.Skip((page - 1) * pageSize);

            if (pageSize != -1)
                query = query.Take(pageSize);

            return await query.ToListAsync();
        }

        /// <summary>
        /// The constructor only accepts an ApplicationDbContext, so this cast of the base context
        /// yields that same instance for objects built through it.
        /// </summary>
        private ApplicationDbContext? _appContext
        {
            get { return _context as ApplicationDbContext; }
        }
    }
}
