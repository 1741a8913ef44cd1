namespace Braritor.DownloadPortal.Domain;

// A record of one download. It keeps plain ids and copies of the customer, product
// and build fields, so it outlives the rows it names.
public class DownloadHistory
{
   public int Id { get; set; }
   public int CustomerId { get; set; }
   public int SubscriptionId { get; set; }
   public int ProductId { get; set; }
   public int ProductBuildId { get; set; }
   public DateTime DownloadDate { get; set; }
   public string? UserId { get; set; }
   public string? UserName { get; set; }
   public string AccountNumber { get; set; } = string.Empty;
   public string CompanyName { get; set; } = string.Empty;
   public string Code { get; set; } = string.Empty;
   public string ProductName { get; set; } = string.Empty;
   public string ProductBuildVersion { get; set; } = string.Empty;
   public string? ProductBuildDescription { get; set; }
   public DateTime? ProductBuildExpirationDate { get; set; }
   public string DownloadLink { get; set; } = string.Empty;
   public string? FileName { get; set; }
   public long FileSize { get; set; }
   public string? FileContentType { get; set; }
}
