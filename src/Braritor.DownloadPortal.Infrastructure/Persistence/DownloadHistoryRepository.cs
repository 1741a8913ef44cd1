/*
 * Queries and stages changes to download history records through the EF Core context, the same way
 * as the customer repository. Query methods build an ordered IQueryable and hand it to one private
 * paging helper, which applies Skip and Take and runs the query. Delete and purge methods first
 * load the matching rows, then mark them for removal with RemoveRange and report how many were
 * staged. Nothing here saves; the caller's unit of work must persist the changes.
 */
using Microsoft.EntityFrameworkCore;
using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure.Persistence
{
    public class DownloadHistoryRepository : Repository<DownloadHistory>, IDownloadHistoryRepository
    {
        public DownloadHistoryRepository(ApplicationDbContext context) : base(context) { }

        private ApplicationDbContext _appContext { get { return (ApplicationDbContext?)this._context; } }

        public async Task<(bool Succeeded, string[] Errors)> CreateDownloadHistoryAsync(DownloadHistory downloadHistory)
        {
            await _appContext.DownloadHistory.AddAsync(downloadHistory);
            return (true, Array.Empty<string>());
        }

        public async Task<List<DownloadHistory>> GetDownloadHistoryForCustomerAsync(int customerId, int page, int pageSize)
        {
            // History for one customer, grouped by product code and newest download first within
            // each code.
            var downloadHistoryQuery = _appContext.DownloadHistory
                .Where(dh => dh.CustomerId == customerId)
                .OrderBy(d => d.Code)
                .ThenByDescending(d => d.DownloadDate)
                .AsQueryable();
            return await GetDownloadHistoryAsync(downloadHistoryQuery, page, pageSize);
        }

        public async Task<List<DownloadHistory>> GetDownloadHistoryForCustomerSubAsync(int customerId, string productCode, int page, int pageSize)
        {
            var downloadHistoryQuery = _appContext.DownloadHistory
                .Where(dh => dh.CustomerId == customerId && dh.Code.ToLower() == productCode.ToLower())
                .OrderBy(d => d.Code)
                .ThenByDescending(d => d.DownloadDate)
                .AsQueryable();
            return await GetDownloadHistoryAsync(downloadHistoryQuery, page, pageSize);
        }

        public async Task<List<DownloadHistory>> GetDownloadHistoryForCustomerUserAsync(int customerId, int page, int pageSize)
        {
            var downloadHistoryQuery = _appContext.DownloadHistory
               .Where(dh => dh.CustomerId == customerId && (dh.ProductBuildExpirationDate == null || dh.ProductBuildExpirationDate.Value.Date >= DateTime.UtcNow.Date))
               .OrderByDescending(d => d.DownloadDate)
               .AsQueryable();
            return await GetDownloadHistoryAsync(downloadHistoryQuery, page, pageSize);
        }

        public async Task<DownloadHistory> GetDownloadHistoryByIdAsync(int id)
        {
            // FindAsync gives null when no record has this id.
            return await _appContext.DownloadHistory.FindAsync(id);
        }

        public (bool Succeeded, string[] Errors) UpdateDownloadHistory(DownloadHistory downloadHistoryInDb)
        {
            // Only validates the argument; any edits already made to a tracked entity are written
            // by the caller's next save.
            if (downloadHistoryInDb == null)
                throw new ArgumentNullException(nameof(downloadHistoryInDb));
            return (true, Array.Empty<string>());
        }

        public (bool Succeeded, string[] Errors) DeleteDownloadHistory(DownloadHistory downloadHistory)
        {
            _appContext.DownloadHistory.Remove(downloadHistory);
            return (true, Array.Empty<string>());
        }

        public async Task<(bool Succeeded, int Count, string[] Errors)> DeleteCustomerDownloadHistory(int customerId)
        {
            // Matching rows are loaded first so RemoveRange can mark them deleted; Count is the
            // number staged, zero when the customer has no history.
            var downloadHistories = await _appContext.DownloadHistory
                .Where(pb => pb.CustomerId.Equals(customerId))
                .ToListAsync();

            _appContext.DownloadHistory.RemoveRange(downloadHistories);
            return (true, downloadHistories.Count, Array.Empty<string>());
        }

        public async Task<(bool Succeeded, int Count, string[] Errors)> DeleteProductDownloadHistory(int productId)
        {
            var downloadHistories = await _appContext.DownloadHistory
                .Where(pb => pb.ProductId.Equals(productId))
                .ToListAsync();

            _appContext.DownloadHistory.RemoveRange(downloadHistories);
            return (true, downloadHistories.Count, Array.Empty<string>());
        }


        public async Task<(bool Succeeded, int Count, string[] Errors)> PurgeDownloadHistoryAsync(DateTime? expirationDate)
        {
            IQueryable<DownloadHistory> queryExpired;
            // The cutoff is the date part of expirationDate, or today's UTC date when none is
            // given. Only entries whose build expiration is strictly before it are removed, so a
            // build expiring on the cutoff day stays, as do entries with no expiration.
            if (expirationDate != null)
                queryExpired = _appContext.DownloadHistory.Where(pb => (pb.ProductBuildExpirationDate != null) && pb.ProductBuildExpirationDate.Value.Date < expirationDate.Value.Date);
            else
                queryExpired = _appContext.DownloadHistory.Where(pb => (pb.ProductBuildExpirationDate != null) && pb.ProductBuildExpirationDate.Value.Date < DateTime.UtcNow.Date);
            var downloadHistories = await queryExpired.ToListAsync();

            _appContext.DownloadHistory.RemoveRange(downloadHistories);
            return (true, downloadHistories.Count, Array.Empty<string>());
        }

        private async Task<List<DownloadHistory>> GetDownloadHistoryAsync(IQueryable<DownloadHistory> downloadHistoryQuery, int page, int pageSize)
        {
            // Shared paging for the query methods: page is 1-based, so page 2 with pageSize 20
            // skips 20 rows and takes 20, and -1 turns either step off. The caller's ordering is
            // applied before the skip.
            if (page != -1)
                downloadHistoryQuery = downloadHistoryQuery.Skip((page - 1) * pageSize);
            if (pageSize != -1)
                downloadHistoryQuery = downloadHistoryQuery.Take(pageSize);
            return await downloadHistoryQuery.ToListAsync();
        }
    }
}
