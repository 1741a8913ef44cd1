/*
 * A customer account with a name, an account number, active and deleted flags, and its
 * subscriptions.
 */
namespace Braritor.DownloadPortal.Domain;
public class Customer
{
   public int Id { get; set; }
   public string Name { get; set; } = string.Empty;
   public string AccountNumber { get; set; } = string.Empty;
   public bool IsActive { get; set; }
   public bool IsDeleted { get; set; }

   public List<Subscription> Subscriptions { get; set; } = new List<Subscription>();
}
