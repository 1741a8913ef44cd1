/*
 * Build data operations: create, paged reads per product or across all products, and reads by id
 * with or without parent rows. Builds can also be looked up by product id plus download link, a
 * product can be checked for any build, and a dated purge returns recordsDeleted. Tuple element
 * names do not affect conversion, so these lower-case results convert to the services'
 * Succeeded/Errors tuples.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces
{
    public interface IProductBuildRepository : IRepository<ProductBuild>
    {
        Task<(bool success, string[] errors)> CreateProductBuildAsync(ProductBuild productBuild);
        Task<List<ProductBuild>> GetProductBuildsAsync(int productId, int page, int pageSize);
        Task<ProductBuild> GetProductBuildAsync(int productId, string downloadLink);
        Task<ProductBuild> GetProductBuildByIdAsync(int id);
        Task<ProductBuild> GetProductBuildIncludeParentsByIdAsync(int id);
        Task<bool> ProductHasBuildAsync(int productId);
        (bool success, string[] errors) UpdateProductBuild(ProductBuild productBuildInDb, ProductBuild productBuildFromUser);
        (bool success, string[] errors) DeleteProductBuild(ProductBuild productBuild);
        Task<(bool success, int recordsDeleted, string[] errors)> PurgeProductBuildAsync(DateTime? expirationDate);
        Task<List<ProductBuild>> GetAllProductBuildsAsync(int page, int pageSize);
    }
}
