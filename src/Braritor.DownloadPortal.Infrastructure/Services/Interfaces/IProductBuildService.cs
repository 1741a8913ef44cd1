/*
 * Build operations for the host: create, paged reads per product or across products, reads by id
 * with or without parents, and lookup by product id and link. It also covers update from a user
 * copy, delete, and a dated purge that returns a Count. Read lists come back as IEnumerable, not
 * the repository's List.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Services.Interfaces;
public interface IProductBuildService
{
   Task<(bool Succeeded, string[] Errors)> CreateProductBuildAsync(ProductBuild productBuild);
   Task<IEnumerable<ProductBuild>> GetProductBuildsAsync(int productId, int pageNumber, int pageSize);
   Task<ProductBuild> GetProductBuildByIdAsync(int id);
   Task<ProductBuild> GetProductBuildAsync(int productId, string downloadlink);
   Task<ProductBuild> GetProductBuildIncludeParentsByIdAsync(int id);
   Task<(bool Succeeded, string[] Errors)> UpdateProductBuildAsync(ProductBuild productBuildInDb, ProductBuild productBuildFromUser);
   Task<(bool Succeeded, string[] Errors)> DeleteProductBuildAsync(ProductBuild productBuild);
   Task<(bool Succeeded, int Count, string[] Errors)> PurgeProductBuildAsync(DateTime? expirationDate);
   Task<IEnumerable<ProductBuild>> GetAllProductBuildsAsync(int pageNumber, int pageSize);
}
