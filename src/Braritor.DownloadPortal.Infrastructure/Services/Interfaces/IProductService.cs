/*
 * Product operations for the host: create, paged read, delegate-filtered Search, read by id,
 * update from a user copy, and delete. Each write returns (Succeeded, Errors).
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Services.Interfaces;
public interface IProductService
{
   Task<(bool Succeeded, string[] Errors)> CreateProductAsync(Product product);
   Task<IEnumerable<Product>> GetProductsAsync(int pageNumber, int pageSize);
   List<Product> Search(Func<Product, bool> predicate);
   Task<Product> GetProductByIdAsync(int id);
   Task<(bool Succeeded, string[] Errors)> UpdateProductAsync(Product productInDb, Product productFromUser);
   Task<(bool Succeeded, string[] Errors)> DeleteProductAsync(Product product);
}
