/*
 * Reads and stages changes to products through the shared Entity Framework context. Add, update
 * and delete only mark entities in the change tracker and always report success, so the unit of
 * work must save afterwards. Lists are ordered by name and paged the same way as the other
 * repositories, with -1 disabling Skip or Take.
 */
using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Braritor.DownloadPortal.Infrastructure.Persistence
{
    public class ProductRepository : Repository<Product>, IProductRepository
    {
        public ProductRepository(ApplicationDbContext context) : base(context)
        {
        }

        public async Task<(bool success, string[] errors)> CreateProductAsync(Product product)
        {
            await _appContext.Products.AddAsync(product);
            return (true, Array.Empty<string>());
        }

        public async Task<List<Product>> GetProductsAsync(int page, int pageSize)
        {
            // With page 2 and pageSize 25 this skips the first 25 products by name and returns the
            // next 25.
            IQueryable<Product> query = _appContext.Products.OrderBy(C => C.Name);

            if (page != -1)
                query = query.Skip((page - 1) * pageSize);

            if (pageSize != -1)
                query = query.Take(pageSize);

            return await query.ToListAsync();
        }

        public async Task<Product> GetProductByIdAsync(int id)
        {
            return await _appContext.Products.FindAsync(id);
        }

        /// <summary>
        /// The predicate is a Func rather than an expression, so Where binds to the in-memory LINQ
        /// overload: all products are loaded and then filtered in process.
        /// </summary>
        public List<Product> Search(Func<Product, bool> predicate)
        {
            return _appContext.Products.Where(predicate).ToList();
        }

        /// <summary>
        /// Copies five editable fields onto the tracked entity; the Id is left untouched, and the
        /// change is written on the next save.
        /// </summary>
        public (bool success, string[] errors) UpdateProduct(Product ProductInDb, Product ProductFromUser)
        {
            if (ProductFromUser == null)
                throw new ArgumentNullException(nameof(ProductFromUser));

            if (ProductInDb == null)
                throw new ArgumentNullException(nameof(ProductInDb));

            ProductInDb.Name = ProductFromUser.Name;
            ProductInDb.Description = ProductFromUser.Description;
            ProductInDb.Code = ProductFromUser.Code;
            ProductInDb.IsActive = ProductFromUser.IsActive;
            ProductInDb.IsDeleted = ProductFromUser.IsDeleted;

            return (true, Array.Empty<string>());
        }

        public (bool success, string[] errors) DeleteProduct(Product product)
        {
            _appContext.Products.Remove(product);
            return (true, Array.Empty<string>());
        }

        public async Task<Product> GetProductByCodeAsync(string code)
        {
            // Skips soft-deleted products; returns null when no live product has the code and
            // throws if more than one does.
            return await _appContext.Products.Where(c => c.Code == code && c.IsDeleted == false)
                                                            .SingleOrDefaultAsync();
        }

        private ApplicationDbContext? _appContext
        {
            get { return _context as ApplicationDbContext; }
        }
    }
}
