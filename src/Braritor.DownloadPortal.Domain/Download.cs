/*
 * Flat view that joins a subscription to a product and one of its builds. The four ids locate the
 * rows. Code and Name mirror Product, and the rest mirror ProductBuild's version, link and file
 * fields. The example matches DownloadLink against the cloud service's list.
 */
namespace Braritor.DownloadPortal.Domain;

// One build that a customer may download through one of its subscriptions.
public class Download
{
   public int CustomerId { get; set; }
   public int SubscriptionId { get; set; }
   public int ProductId { get; set; }
   public int ProductBuildId { get; set; }
   public string Code { get; set; } = string.Empty;
   public string Name { get; set; } = string.Empty;
   public string Version { get; set; } = string.Empty;
   public string? Description { get; set; }
   public DateTime? ExpirationDate { get; set; }
   public string DownloadLink { get; set; } = string.Empty;
   public string? FileName { get; set; }
   public long FileSize { get; set; }
   public string? FileContentType { get; set; }
}
