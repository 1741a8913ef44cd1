/*
 * Download-history data operations: create, read by id, and paged reads for one customer, either
 * all records, only one product code, or the CustomerUser variant. Update and delete of a single
 * record are synchronous and return (Succeeded, Errors). The bulk deletes by customer or by
 * product, and the purge with an optional date, are async and also return a Count.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces
{
    public interface IDownloadHistoryRepository : IRepository<DownloadHistory>
    {
        Task<(bool Succeeded, string[] Errors)> CreateDownloadHistoryAsync(DownloadHistory downloadHistory);
        Task<List<DownloadHistory>> GetDownloadHistoryForCustomerAsync(int customerId, int page, int pageSize);
        Task<List<DownloadHistory>> GetDownloadHistoryForCustomerSubAsync(int customerId, string productCode, int page, int pageSize);
        Task<List<DownloadHistory>> GetDownloadHistoryForCustomerUserAsync(int customerId, int page, int pageSize);
        Task<DownloadHistory> GetDownloadHistoryByIdAsync(int id);
        (bool Succeeded, string[] Errors) UpdateDownloadHistory(DownloadHistory downloadHistoryInDb);
        (bool Succeeded, string[] Errors) DeleteDownloadHistory(DownloadHistory downloadHistory);
        Task<(bool Succeeded, int Count, string[] Errors)> DeleteCustomerDownloadHistory(int customerId);
        Task<(bool Succeeded, int Count, string[] Errors)> DeleteProductDownloadHistory(int productId);
        Task<(bool Succeeded, int Count, string[] Errors)> PurgeDownloadHistoryAsync(DateTime? expirationDate);
    }
}
