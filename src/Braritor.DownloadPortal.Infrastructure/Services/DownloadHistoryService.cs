/*
 * Records and manages download history entries. Creating one first runs a private validation that
 * loads the referenced customer, subscription, product and build, rejects any that are missing or
 * soft-deleted, and copies their details plus the current user's identity onto the entry. Only
 * then is the date set and the repository asked to add it. Every write commits through the unit of
 * work only when the repository reports success, and the bulk deletes also need a nonzero count.
 * Reads pass straight to the repository.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Services.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure.Services;
public class DownloadHistoryService : BaseService, IDownloadHistoryService
{
   public DownloadHistoryService(IUnitOfWork unitOfWork, ILogger<DownloadHistoryService> logger, ApplicationDbContext context, IHttpContextAccessor httpAccessor)
   {
      _unitOfWork = unitOfWork;
      _logger = logger;
      _context = context;
      _httpAccessor = httpAccessor;

      // These trimmed "sub" and "name" claim values are what create and update copy onto entries;
      // they are null when no HTTP context or claim is present.
      _context.CurrentUserId = httpAccessor.HttpContext?.User.FindFirst("sub")?.Value?.Trim();
      _context.CurrentUserName = httpAccessor.HttpContext?.User.FindFirst("name")?.Value?.Trim();
   }

   /// <summary>
   /// Returns the first validation error unchanged. On success, the same object passed in has been
   /// filled with copied fields, dated in UTC and handed to the repository.
   /// </summary>
   public async Task<(bool Succeeded, string[] Errors)> CreateDownloadHistoryAsync(DownloadHistory downloadHistory)
   {
      // Validate the download history then update it with respective properties.
      var (Succeeded, Errors) = await ValidateAndUpdateDownloadHistoryAsync("Create", downloadHistory);
      if (Succeeded)
      {
         // Set the download date.
         downloadHistory.DownloadDate = DateTime.UtcNow;

         // Save to database.
         (Succeeded, Errors) = await _unitOfWork.DownloadHistory.CreateDownloadHistoryAsync(downloadHistory);
         // Commit only when the repository accepted the new entry.
         if (Succeeded)
            await _unitOfWork.SaveChangesAsync();
      }

      return (Succeeded, Errors);
   }

   public async Task<DownloadHistory> GetDownloadHistoryByIdAsync(int id)
   {
      return await _unitOfWork.DownloadHistory.GetDownloadHistoryByIdAsync(id);
   }

   public async Task<List<DownloadHistory>> GetDownloadHistoryAsync(int customerId, int pageNumber, int pageSize)
   {
      return await _unitOfWork.DownloadHistory.GetDownloadHistoryForCustomerAsync(customerId, pageNumber, pageSize);
   }

   /// <summary>
   /// Overload that also passes a product code, to a separate repository query.
   /// </summary>
   public async Task<List<DownloadHistory>> GetDownloadHistoryAsync(int customerId, string productCode, int pageNumber, int pageSize)
   {
      return await _unitOfWork.DownloadHistory.GetDownloadHistoryForCustomerSubAsync(customerId, productCode, pageNumber, pageSize);
   }

   public async Task<List<DownloadHistory>> GetDownloadHistoryForCustomerUserAsync(int customerId, int pageNumber, int pageSize)
   {
      return await _unitOfWork.DownloadHistory.GetDownloadHistoryForCustomerUserAsync(customerId, pageNumber, pageSize);
   }

   /// <summary>
   /// Unlike create, this runs no validation and does not touch UserId. It only refreshes the date
   /// to now in UTC and overwrites UserName with the current request's name, which may be null.
   /// </summary>
   public async Task<(bool Succeeded, string[] Errors)> UpdateDownloadHistoryAsync(DownloadHistory downloadHistory)
   {
      // Set the download date.
      downloadHistory.DownloadDate = DateTime.UtcNow;

      // Set the user name.
      downloadHistory.UserName = _context.CurrentUserName;

      // Database operation.
      var (Succeeded, Errors) = _unitOfWork.DownloadHistory.UpdateDownloadHistory(downloadHistory);
      if (Succeeded)
         await _unitOfWork.SaveChangesAsync();

      return (Succeeded, Errors);
   }

   /// <summary>
   /// A null entry throws; otherwise the repository decides, and only a success is committed and
   /// reported with an empty error array.
   /// </summary>
   public async Task<(bool Succeeded, string[] Errors)> DeleteDownloadHistoryAsync(DownloadHistory downloadHistory)
   {
      if (downloadHistory == null)
         throw new ArgumentNullException(nameof(downloadHistory));

      var (Succeeded, Errors) = _unitOfWork.DownloadHistory.DeleteDownloadHistory(downloadHistory);
      if (Succeeded)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Array.Empty<string>());
      }

      return (Succeeded, Errors);
   }

   public async Task<(bool Succeeded, int Count, string[] Errors)> DeleteCustomerDownloadHistoryAsync(int customerId)
   {
      var (Succeeded, Count, Errors) = await _unitOfWork.DownloadHistory.DeleteCustomerDownloadHistory(customerId);
      // A successful call that removed nothing, for example (true, 0, []), skips the commit and
      // falls through to the return below.
      if (Succeeded && Count > 0)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Count, Array.Empty<string>());
      }

      // Count is forced to 0 on this path, so a failure never reports a partial count.
      return (Succeeded, 0, Errors);
   }

   public async Task<(bool Succeeded, int Count, string[] Errors)> DeleteProductDownloadHistoryAsync(int productId)
   {
      var (Succeeded, Count, Errors) = await _unitOfWork.DownloadHistory.DeleteProductDownloadHistory(productId);
      if (Succeeded && Count > 0)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Count, Array.Empty<string>());
      }

      return (Succeeded, 0, Errors);
   }

   /// <summary>
   /// The optional expiration date, including null, is passed through unchanged and its meaning is
   /// left to the repository. Commit and return follow the same count rule as the other bulk
   /// deletes.
   /// </summary>
   public async Task<(bool Succeeded, int Count, string[] Errors)> PurgeDownloadHistoryAsync(DateTime? expirationDate)
   {
      var (Succeeded, Count, Errors) = await _unitOfWork.DownloadHistory.PurgeDownloadHistoryAsync(expirationDate);
      if (Succeeded && Count > 0)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Count, Array.Empty<string>());
      }

      return (Succeeded, 0, Errors);
   }

   /// <summary>
   /// Checks customer, subscription, product and build in that order and returns at the first
   /// problem, so the caller sees one error. The operation argument prefixes each message, for
   /// example "Create downloadHistory with invalid ProductId = 7."
   /// </summary>
   private async Task<(bool Succeeded, string[] Errors)> ValidateAndUpdateDownloadHistoryAsync(string operation, DownloadHistory downloadHistory)
   {
      if (downloadHistory == null)
         throw new ArgumentNullException(nameof(downloadHistory));

      // Valid customer, not deleted.
      var customer = await _unitOfWork.Customers.GetCustomerByIdAsync(downloadHistory.CustomerId);
      // A missing customer is an error result, not an exception; only a null entry throws.
      if (customer == null)
         return (false, new string[] { $"{operation} downloadHistory with invalid CustomerId = {downloadHistory.CustomerId}." });
      if (customer.IsDeleted)
         return (false, new string[] { $"{operation} downloadHistory with mark as deleted customer is not allowed." });

      // Valid subscription, not deleted.
      var subscription = await _unitOfWork.Subscriptions.GetSubscriptionByIdAsync(downloadHistory.SubscriptionId);
      if (subscription == null)
         return (false, new string[] { $"{operation} downloadHistory with invalid customer subscription = {downloadHistory.SubscriptionId}." });
      if (subscription.IsDeleted)
         return (false, new string[] { $"{operation} downloadHistory with deleted subscription is not allowed." });

      // Valid product, not deleted.
      var product = await _unitOfWork.Products.GetProductByIdAsync(downloadHistory.ProductId);
      if (product == null)
         return (false, new string[] { $"{operation} downloadHistory with invalid ProductId = {downloadHistory.ProductId}." });
      if (product.IsDeleted)
         return (false, new string[] { $"{operation} downloadHistory with mark as deleted product is not allowed." });

      // Valid product build, not deleted.
      var productBuild = await _unitOfWork.ProductBuilds.GetProductBuildByIdAsync(downloadHistory.ProductBuildId);
      if (productBuild == null)
         return (false, new string[] { $"{operation} downloadHistory with invalid ProductBuildId = {downloadHistory.ProductBuildId}." });
      if (productBuild.IsDeleted)
         return (false, new string[] { $"{operation} downloadHistory with mark as deleted product build is not allowed." });

      // The build must have a download link.
      if (string.IsNullOrWhiteSpace(productBuild.DownloadLink))
         return (false, new string[] { $"{operation} downloadHistory with empty download link is not allowed." });

      // Merge build, product and customer properties.
      downloadHistory.AccountNumber = customer.AccountNumber;
      // Values are copied rather than only ids being kept, so the entry carries the customer,
      // product and build details, including the download link and file metadata, as they were
      // when it was created.
      downloadHistory.CompanyName = customer.Name;
      downloadHistory.Code = product.Code;
      downloadHistory.ProductName = product.Name;
      downloadHistory.ProductBuildVersion = productBuild.Version;
      downloadHistory.ProductBuildDescription = productBuild.Description;
      downloadHistory.ProductBuildExpirationDate = productBuild.ExpirationDate;
      downloadHistory.DownloadLink = productBuild.DownloadLink;
      downloadHistory.FileName = productBuild.FileName;
      downloadHistory.FileSize = productBuild.FileSize;
      downloadHistory.FileContentType = productBuild.FileContentType;

      // Set the user identity.
      // The value of CurrentUserId is set in the constructor.
      downloadHistory.UserId = _context.CurrentUserId;

      // The value of CurrentUserName is set in the constructor.
      downloadHistory.UserName = _context.CurrentUserName;

      // No error means the passed-in entry was changed in place and is ready for the repository.
      return (true, Array.Empty<string>());
   }
}
