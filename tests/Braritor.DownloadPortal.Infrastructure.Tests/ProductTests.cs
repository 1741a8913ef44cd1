/*
 * Tests ProductService and ProductBuildService through a Portal: product listing order, update and
 * delete, then builds listed per product and across products, found by link, loaded with their
 * product, updated and deleted.
 */
using Braritor.DownloadPortal.Domain;

namespace Braritor.DownloadPortal.Infrastructure.Tests;

public class ProductTests
{
   [Fact]
   public async Task ProductsAreCreatedListedUpdatedAndDeleted()
   {
      using var portal = new Portal();
      await portal.AddProductAsync("B");
      var a = await portal.AddProductAsync("A");

      // B is added before A, yet the list comes back A, B, sorted by code.
      Assert.Equal(new[] { "A", "B" }, (await portal.Products.GetProductsAsync(-1, -1)).Select(p => p.Code));

      Assert.True((await portal.Products.UpdateProductAsync(a, new Product { Code = "A2", Name = "Zeta", Description = "renamed", IsActive = false })).Succeeded);
      portal.Context.ChangeTracker.Clear();
      var updated = await portal.Products.GetProductByIdAsync(a.Id);
      Assert.Equal(("A2", "Zeta", "renamed", false), (updated.Code, updated.Name, updated.Description, updated.IsActive));

      Assert.True((await portal.Products.DeleteProductAsync(updated)).Succeeded);
      Assert.Null(await portal.Products.GetProductByIdAsync(a.Id));
   }

   [Fact]
   public async Task ProductBuildsAreCreatedListedFoundUpdatedAndDeleted()
   {
      using var portal = new Portal();
      var product = await portal.AddProductAsync("P1");
      var other = await portal.AddProductAsync("P2");
      var later = await portal.AddBuildAsync(product, "2.0", DateTime.UtcNow.Date.AddDays(20));
      var earlier = await portal.AddBuildAsync(product, "1.0", DateTime.UtcNow.Date.AddDays(10));
      var otherBuild = await portal.AddBuildAsync(other, "1.0", DateTime.UtcNow.Date.AddDays(15));

      // earlier (+10 days) comes before later (+20 days) though added after it, so builds are
      // listed by expiration date.
      Assert.Equal(new[] { earlier.Id, later.Id }, (await portal.Builds.GetProductBuildsAsync(product.Id, -1, -1)).Select(b => b.Id));
      // Across all products the order by expiration is earlier (+10), otherBuild (+15), later
      // (+20), so page 2 of size 1 is otherBuild.
      Assert.Equal(new[] { otherBuild.Id }, (await portal.Builds.GetAllProductBuildsAsync(2, 1)).Select(b => b.Id));
      Assert.Equal(later.Id, (await portal.Builds.GetProductBuildAsync(product.Id, later.DownloadLink)).Id);
      // Without clearing, Product could be filled in from the already tracked product; after it,
      // the assertion shows the include itself loads it.
      portal.Context.ChangeTracker.Clear();
      Assert.Equal("P1", (await portal.Builds.GetProductBuildIncludeParentsByIdAsync(later.Id)).Product.Code);

      var build = await portal.Builds.GetProductBuildByIdAsync(later.Id);
      // FileContentType is left unset, and the assertion below checks only the fields this change
      // sets.
      var change = new ProductBuild { Version = "2.1", DownloadLink = "https://cloud.test/s/new/download", FileName = "new.zip", FileSize = 2048, IsActive = true, ExpirationDate = DateTime.UtcNow.Date.AddDays(40) };
      Assert.True((await portal.Builds.UpdateProductBuildAsync(build, change)).Succeeded);
      portal.Context.ChangeTracker.Clear();
      var updated = await portal.Builds.GetProductBuildByIdAsync(later.Id);
      Assert.Equal((change.Version, change.DownloadLink, change.FileName, change.FileSize, change.ExpirationDate), (updated.Version, updated.DownloadLink, updated.FileName, updated.FileSize, updated.ExpirationDate));

      Assert.True((await portal.Builds.DeleteProductBuildAsync(updated)).Succeeded);
      Assert.Null(await portal.Builds.GetProductBuildByIdAsync(later.Id));
   }
}
