/*
 * Product data operations: create, paged read, and lookup by id or by Code. Update applies a user
 * copy onto the stored row, and there is a delete. Search takes a plain delegate, so its filter
 * runs in .NET code rather than SQL.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces
{
    public interface IProductRepository : IRepository<Product>
    {
        Task<(bool success, string[] errors)> CreateProductAsync(Product product);
        Task<List<Product>> GetProductsAsync(int page, int pageSize);
        Task<Product> GetProductByIdAsync(int id);
        List<Product> Search(Func<Product, bool> predicate);
        (bool success, string[] errors) UpdateProduct(Product ProductInDb, Product ProductFromUser);
        (bool success, string[] errors) DeleteProduct(Product product);
        Task<Product> GetProductByCodeAsync(string code);
    }
}
