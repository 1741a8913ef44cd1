/*
 * Validates product builds against their parent product before handing them to the build
 * repository, and commits through the unit of work only when a repository write succeeds. Create
 * enforces, in order, an active build, a non-blank download link, an existing active product and a
 * download link not already used by that product. Update, delete and purge rely on the
 * repository's result, and reads pass straight through.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Services.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure.Services;
public class ProductBuildService : BaseService, IProductBuildService
{
   public ProductBuildService(IUnitOfWork unitOfWork, ILogger<ProductBuildService> logger, ApplicationDbContext context, IHttpContextAccessor httpAccessor)
   {
      _unitOfWork = unitOfWork;
      _logger = logger;
      _context = context;
      _httpAccessor = httpAccessor;

      // Trimmed "sub" and "name" claim values go onto the injected context; they are null when
      // there is no HTTP context or claim.
      _context.CurrentUserId = httpAccessor.HttpContext?.User.FindFirst("sub")?.Value?.Trim();
      _context.CurrentUserName = httpAccessor.HttpContext?.User.FindFirst("name")?.Value?.Trim();
   }

   public async Task<(bool Succeeded, string[] Errors)> CreateProductBuildAsync(ProductBuild productBuild)
   {
      if (productBuild == null)
         throw new ArgumentNullException(nameof(productBuild));

      // A build cannot be created already soft-deleted.
      if (productBuild.IsDeleted)
         return (false, new[] { "Create productBuild with IsDeleted = true is not allowed." });

      // The download link cannot be empty.
      if (string.IsNullOrWhiteSpace(productBuild.DownloadLink))
         return (false, new[] { $"Create productBuild with empty download link is not allowed." });

      // Do not allow to create build for deleted product.
      var product = await _unitOfWork.Products.GetProductByIdAsync(productBuild.ProductId);
      // An unknown product id is an error result, and the message omits the id.
      if (product == null)
         return (false, new string[] { $"Create productBuild with invalid ProductId." });
      if (product.IsDeleted)
         return (false, new[] { "Create productBuild with deleted product is not allowed." });

      // There should be no duplicate download link for a product build.
      var productBuildInDb = await _unitOfWork.ProductBuilds.GetProductBuildAsync(productBuild.ProductId, productBuild.DownloadLink);
      // Uniqueness is per product: the lookup uses both ProductId and DownloadLink, so the same
      // link under another product passes.
      if (productBuildInDb != null)
         return (false, new[] { $"Duplicate product build with product = {product.Code}  and download link = {productBuild.DownloadLink} is not allowed." });

      var (Succeeded, Errors) = await _unitOfWork.ProductBuilds.CreateProductBuildAsync(productBuild);
      // Commit only after the repository accepted the build.
      if (Succeeded)
         await _unitOfWork.SaveChangesAsync();

      return (Succeeded, Errors);
   }

   public async Task<IEnumerable<ProductBuild>> GetProductBuildsAsync(int productId, int pageNumber, int pageSize)
   {
      return await _unitOfWork.ProductBuilds.GetProductBuildsAsync(productId, pageNumber, pageSize);
   }

   public async Task<ProductBuild> GetProductBuildByIdAsync(int id)
   {
      return await _unitOfWork.ProductBuilds.GetProductBuildByIdAsync(id);
   }

   public async Task<ProductBuild> GetProductBuildAsync(int productId, string downloadlink)
   {
      return await _unitOfWork.ProductBuilds.GetProductBuildAsync(productId, downloadlink);
   }

   /// <summary>
   /// This is a separate repository call from GetProductBuildByIdAsync; what it loads beyond the
   /// build is decided there.
   /// </summary>
   public async Task<ProductBuild> GetProductBuildIncludeParentsByIdAsync(int id)
   {
      return await _unitOfWork.ProductBuilds.GetProductBuildIncludeParentsByIdAsync(id);
   }

   public async Task<(bool Succeeded, string[] Errors)> UpdateProductBuildAsync(ProductBuild productBuildInDb, ProductBuild productBuildFromUser)
   {
      if (productBuildInDb == null)
         throw new ArgumentNullException(nameof(productBuildInDb));
      if (productBuildFromUser == null)
         throw new ArgumentNullException(nameof(productBuildFromUser));

      // Beyond null arguments no checks run here; the repository's result alone decides whether
      // anything is committed.
      var (Succeeded, Errors) = _unitOfWork.ProductBuilds.UpdateProductBuild(productBuildInDb, productBuildFromUser);
      if (Succeeded)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Array.Empty<string>());
      }

      return (Succeeded, Errors);
   }

   public async Task<(bool Succeeded, string[] Errors)> DeleteProductBuildAsync(ProductBuild productBuild)
   {
      if (productBuild == null)
         throw new ArgumentNullException(nameof(productBuild));

      // Unlike product and customer deletion, no dependent records are checked here before the
      // repository call.
      var (Succeeded, Errors) = _unitOfWork.ProductBuilds.DeleteProductBuild(productBuild);
      if (Succeeded)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Array.Empty<string>());
      }

      return (Succeeded, Errors);
   }

   public async Task<(bool Succeeded, int Count, string[] Errors)> PurgeProductBuildAsync(DateTime? expirationDate)
   {
      var (Succeeded, Count, Errors) = await _unitOfWork.ProductBuilds.PurgeProductBuildAsync(expirationDate);
      // Commits only when at least one build was purged; a success with zero, or any failure,
      // returns Count 0 and the repository's errors.
      if (Succeeded && Count > 0)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Count, Array.Empty<string>());
      }

      return (Succeeded, 0, Errors);
   }

   public async Task<IEnumerable<ProductBuild>> GetAllProductBuildsAsync(int pageNumber, int pageSize)
   {
      return await _unitOfWork.ProductBuilds.GetAllProductBuildsAsync(pageNumber, pageSize);
   }
}
