/*
 * Customer operations for the host: create, paged and delegate-filtered reads, read by id, the
 * customer's Download rows, update and delete. Each write returns (Succeeded, Errors), which the
 * example prints.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Services.Interfaces;
public interface ICustomerService
{
   Task<(bool Succeeded, string[] Errors)> CreateCustomerAsync(Customer customer);
   Task<IEnumerable<Customer>> GetCustomersAsync(int pageNumber, int pageSize);
   List<Customer> Search(Func<Customer, bool> predicate);
   Task<Customer> GetCustomerByIdAsync(int id);
   Task<List<Download>> GetDownloadsAsync(int customerId, int page, int pageSize);
   Task<(bool Succeeded, string[] Errors)> UpdateCustomerAsync(Customer customerInDb, Customer customerFromUser);
   Task<(bool Succeeded, string[] Errors)> DeleteCustomerAsync(Customer customer);
}
