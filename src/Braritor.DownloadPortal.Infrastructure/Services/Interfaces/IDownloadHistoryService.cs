/*
 * Download-history operations for the host: record, read by id, and paged reads per customer,
 * optionally narrowed to a product code, plus the CustomerUser read. It also offers update,
 * delete, and bulk deletes by customer or product, as well as a dated purge that returns a Count.
 * Unlike the repository's synchronous versions, update and delete are async here.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Services.Interfaces;
public interface IDownloadHistoryService
{
   Task<(bool Succeeded, string[] Errors)> CreateDownloadHistoryAsync(DownloadHistory downloadHistory);
   Task<DownloadHistory> GetDownloadHistoryByIdAsync(int id);
   Task<List<DownloadHistory>> GetDownloadHistoryAsync(int customerId, int pageNumber, int pageSize);
   Task<List<DownloadHistory>> GetDownloadHistoryAsync(int customerId, string productCode, int pageNumber, int pageSize);
   Task<List<DownloadHistory>> GetDownloadHistoryForCustomerUserAsync(int customerId, int pageNumber, int pageSize);
   Task<(bool Succeeded, string[] Errors)> UpdateDownloadHistoryAsync(DownloadHistory downloadHistory);
   Task<(bool Succeeded, string[] Errors)> DeleteDownloadHistoryAsync(DownloadHistory downloadHistory);
   Task<(bool Succeeded, int Count, string[] Errors)> DeleteCustomerDownloadHistoryAsync(int customerId);
   Task<(bool Succeeded, int Count, string[] Errors)> DeleteProductDownloadHistoryAsync(int productId);
   Task<(bool Succeeded, int Count, string[] Errors)> PurgeDownloadHistoryAsync(DateTime? expirationDate);
}
