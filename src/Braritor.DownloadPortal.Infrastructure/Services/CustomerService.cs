/*
 * Applies customer rules, then hands the work to the customer repository in the unit of work, and
 * commits with SaveChangesAsync only after a repository call reports success. Create rejects
 * soft-deleted input and account numbers already in use, delete is refused while subscriptions
 * remain, and reads pass straight through.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Services.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure.Services;
public class CustomerService : BaseService, ICustomerService
{
   public CustomerService(IUnitOfWork unitOfWork, ILogger<CustomerService> logger, ApplicationDbContext context, IHttpContextAccessor httpAccessor)
   {
      _unitOfWork = unitOfWork;
      _logger = logger;
      _context = context;
      _httpAccessor = httpAccessor;

      // Stamps the signed-in user's trimmed "sub" and "name" claim values onto the injected
      // context. Both become null when there is no HTTP context or the claim is absent, and if
      // several services share the same context instance, the last one constructed sets the
      // values.
      _context.CurrentUserId = httpAccessor.HttpContext?.User.FindFirst("sub")?.Value?.Trim();
      _context.CurrentUserName = httpAccessor.HttpContext?.User.FindFirst("name")?.Value?.Trim();
   }

   public async Task<(bool Succeeded, string[] Errors)> CreateCustomerAsync(Customer customer)
   {
      if (customer == null)
         throw new ArgumentNullException(nameof(customer));

      // A new customer must start active, so a soft-deleted one comes back as an error result
      // rather than an exception.
      if (customer.IsDeleted)
         return (false, new[] { "Create customer with IsDeleted = true is not allowed." });

      var customerInDb = await _unitOfWork.Customers.GetCustomerByAccountNumberAsync(customer.AccountNumber);
      // Uniqueness is judged on account number alone; the name appears only in the message.
      if (customerInDb != null)
         return (false, new[] { $"Duplicate customer with name = {customer.Name}  and account number = {customer.AccountNumber} is not allowed." });

      var (Succeeded, Errors) = await _unitOfWork.Customers.CreateCustomerAsync(customer);
      // Only a successful repository create is committed; otherwise its errors are returned as
      // given.
      if (Succeeded)
         await _unitOfWork.SaveChangesAsync();

      return (Succeeded, Errors);
   }

   public async Task<IEnumerable<Customer>> GetCustomersAsync(int pageNumber, int pageSize)
   {
      return await _unitOfWork.Customers.GetCustomersAsync(pageNumber, pageSize);
   }

   public List<Customer> Search(Func<Customer, bool> predicate)
   {
      return _unitOfWork.Customers.Search(predicate);
   }

   public async Task<Customer> GetCustomerByIdAsync(int id)
   {
      return await _unitOfWork.Customers.GetCustomerByIdAsync(id);
   }

   public async Task<List<Download>> GetDownloadsAsync(int customerId, int page, int pageSize)
   {
      return await _unitOfWork.Customers.GetDownloadsAsync(customerId, page, pageSize);
   }

   public async Task<(bool Succeeded, string[] Errors)> UpdateCustomerAsync(Customer customerInDb, Customer customerFromUser)
   {
      if (customerInDb == null)
         throw new ArgumentNullException(nameof(customerInDb));
      if (customerFromUser == null)
         throw new ArgumentNullException(nameof(customerFromUser));

      var (Succeeded, Errors) = _unitOfWork.Customers.UpdateCustomer(customerInDb, customerFromUser);
      if (Succeeded)
      {
         await _unitOfWork.SaveChangesAsync();
         // Success always reports an empty error array, whatever the repository returned alongside
         // it.
         return (true, Array.Empty<string>());
      }

      return (Succeeded, Errors);
   }

   public async Task<(bool Succeeded, string[] Errors)> DeleteCustomerAsync(Customer customer)
   {
      if (customer == null)
         throw new ArgumentNullException(nameof(customer));

      // Existing subscriptions block deletion before the repository is touched, so they must be
      // removed first.
      if (await _unitOfWork.Subscriptions.CustomerHasSubscriptionAsync(customer.Id))
         return (false, new[] { $"Please delete the customer's subscriptions first then delete the customer." });

      var (Succeeded, Errors) = _unitOfWork.Customers.DeleteCustomer(customer);
      if (Succeeded)
      {
         await _unitOfWork.SaveChangesAsync();
         return (true, Array.Empty<string>());
      }

      return (Succeeded, Errors);
   }
}
