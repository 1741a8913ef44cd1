/*
 * One downloadable version of a product, with its link, file data, a begin date and an optional
 * expiration date. null! only silences the nullable warning, so Product stays null until it is set
 * or loaded.
 */
namespace Braritor.DownloadPortal.Domain;
public class ProductBuild
{
   public int Id { get; set; }
   public int ProductId { get; set; }
   public Product Product { get; set; } = null!;
   public string Version { get; set; } = string.Empty;
   public string? Description { get; set; }
   public bool IsActive { get; set; }
   public bool IsDeleted { get; set; }
   public DateTime BeginDate { get; set; }
   public DateTime? ExpirationDate { get; set; }
   public string DownloadLink { get; set; } = string.Empty;
   public string? FileName { get; set; }
   public long FileSize { get; set; }
   public string? FileContentType { get; set; }
}
