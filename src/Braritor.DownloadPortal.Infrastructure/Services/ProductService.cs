/*
 * Guards product creation and deletion with rule checks, then hands the work to the product
 * repository and commits through the unit of work only when the repository reports success.
 * Creation needs an active product with an unused code, and deletion is refused while builds or
 * subscriptions still reference the product.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Services.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure.Services;
public class ProductService : BaseService, IProductService
{
   public ProductService(IUnitOfWork unitOfWork, ILogger<ProductService> logger, ApplicationDbContext context, IHttpContextAccessor httpAccessor)
   {
      _unitOfWork = unitOfWork;
      _logger = logger;
      _context = context;
      _httpAccessor = httpAccessor;

      // Writes the trimmed "sub" and "name" claims onto the injected context; they are null when
      // no HTTP context or claim exists.
      _context.CurrentUserId = httpAccessor.HttpContext?.User.FindFirst("sub")?.Value?.Trim();
      _context.CurrentUserName = httpAccessor.HttpContext?.User.FindFirst("name")?.Value?.Trim();
   }

   public async Task<(bool Succeeded, string[] Errors)> CreateProductAsync(Product product)
   {
      if (product == null)
         throw new ArgumentNullException(nameof(product));

      // A product must be created active, so a soft-deleted one is rejected before any lookup.
      if (product.IsDeleted)
         return (false, new[] { "Create product with IsDeleted = true is not allowed." });

      // Product codes must be unique.
      var productInDb = await _unitOfWork.Products.GetProductByCodeAsync(product.Code);
      // The existing product is found by Code alone, and the message does not echo the code.
      if (productInDb != null)
         return (false, new[] { $"Duplicate product code." });

      var (Succeeded, Errors) = await _unitOfWork.Products.CreateProductAsync(product);
      if (Succeeded)
         await _unitOfWork.SaveChangesAsync();

      return (Succeeded, Errors);
   }

   public async Task<IEnumerable<Product>> GetProductsAsync(int pageNumber, int pageSize)
   {
      return await _unitOfWork.Products.GetProductsAsync(pageNumber, pageSize);
   }

   public List<Product> Search(Func<Product, bool> predicate)
   {
      return _unitOfWork.Products.Search(predicate);
   }

   public async Task<Product> GetProductByIdAsync(int id)
   {
      return await _unitOfWork.Products.GetProductByIdAsync(id);
   }

   public async Task<(bool Succeeded, string[] Errors)> UpdateProductAsync(Product productInDb, Product productFromUser)
   {
      if (productInDb == null)
         throw new ArgumentNullException(nameof(productInDb));
      if (productFromUser == null)
         throw new ArgumentNullException(nameof(productFromUser));

      // Only null arguments are checked here. Success yields an empty error array and a commit;
      // failure returns the repository's errors without a commit here.
      var (Succeeded, Errors) = _unitOfWork.Products.UpdateProduct(productInDb, productFromUser);
      if (Succeeded)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Array.Empty<string>());
      }

      return (Succeeded, Errors);
   }

   public async Task<(bool Succeeded, string[] Errors)> DeleteProductAsync(Product product)
   {
      if (product == null)
         throw new ArgumentNullException(nameof(product));

      // Builds are checked before subscriptions, so a product with both gets the builds message
      // first.
      if (await _unitOfWork.ProductBuilds.ProductHasBuildAsync(product.Id))
         return (false, new[] { $"Please delete the product's builds first then delete the product." });

      if (await _unitOfWork.Subscriptions.IsProductSubscribedAsync(product.Id))
         return (false, new[] { $"Please delete the product's subscriptions first then delete the product." });

      // Both dependency checks passed, so the repository performs the removal.
      var (Succeeded, Errors) = _unitOfWork.Products.DeleteProduct(product);
      if (Succeeded)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Array.Empty<string>());
      }

      return (Succeeded, Errors);
   }
}
