/*
 * Customer data operations added to the generic IRepository set. These cover create, paged reads,
 * lookups by id or account number, and a delegate-based Search. Update applies a user-supplied
 * copy to the stored row. GetDownloadsAsync returns the flattened Download rows for one customer.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces
{
    public interface ICustomerRepository : IRepository<Customer>
    {
        Task<(bool Succeeded, string[] Errors)> CreateCustomerAsync(Customer customer);
        Task<List<Customer>> GetCustomersAsync(int page, int pageSize);
        Task<Customer> GetCustomerByIdAsync(int id);
        List<Customer> Search(Func<Customer, bool> predicate);
        (bool Succeeded, string[] Errors) UpdateCustomer(Customer customerInDb, Customer customerFromUser);
        (bool Succeeded, string[] Errors) DeleteCustomer(Customer customer);
        Task<Customer> GetCustomerByAccountNumberAsync(string accountNumber);
        Task<List<Download>> GetDownloadsAsync(int customerId, int page, int pageSize);
    }
}
