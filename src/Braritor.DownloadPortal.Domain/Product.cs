/*
 * A product identified by Code, with active and deleted flags and the builds that point back to it
 * through ProductId.
 */
namespace Braritor.DownloadPortal.Domain;
public class Product
{
   public int Id { get; set; }
   public string Code { get; set; } = string.Empty;
   public string Name { get; set; } = string.Empty;
   public string? Description { get; set; }
   public bool IsActive { get; set; }
   public bool IsDeleted { get; set; }

   public List<ProductBuild> ProductBuilds { get; set; } = new List<ProductBuild>();
}
