/*
 * Each test gets a fresh temp folder and server through IAsyncLifetime, builds services pointed at
 * the server's shares path with the credentials the server was started with, and checks which
 * links GetValidLinks keeps.
 */
using Microsoft.AspNetCore.Builder;

using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Services;

namespace Braritor.DownloadPortal.Infrastructure.Tests;

// NextCloudFileApiService against the stand-in of stubs/NextCloud, started in-process on a free
// loopback port over a folder Builds that holds a.zip and b.zip.
public sealed class NextCloudTests : IAsyncLifetime
{
   private readonly string _root = Directory.CreateTempSubdirectory("nextcloud-").FullName;
   private WebApplication _standIn = null!;

   public async Task InitializeAsync()
   {
      Directory.CreateDirectory(Path.Combine(_root, "Builds"));
      File.WriteAllText(Path.Combine(_root, "Builds", "a.zip"), "a");
      File.WriteAllText(Path.Combine(_root, "Builds", "b.zip"), "b");
      // LinkOf and Service read the address from _standIn.Urls, so they follow whatever port was
      // taken.
      _standIn = await NextCloudStandIn.StartAsync(_root, "portal", "secret", "http://127.0.0.1:0");
   }

   public async Task DisposeAsync()
   {
      // The server is disposed before the folder it lists is deleted.
      await _standIn.DisposeAsync();
      Directory.Delete(_root, true);
   }

   /// <summary>
   /// Rebuilds a share url the way the server makes it and appends "/download", e.g. for a.zip the
   /// base address, "/s/", the token of "Builds/a.zip", then "/download".
   /// </summary>
   private string LinkOf(string file) => _standIn.Urls.First() + "/s/" + NextCloudStandIn.Token("Builds/" + file) + "/download";

   private NextCloudFileApiService Service(bool enabled = true, string password = "secret", int cacheValidHours = 1) =>
      new NextCloudFileApiService(new NextCloudConfiguration
      {
         DataUrl = _standIn.Urls.First() + NextCloudStandIn.SharesPath,
         UserName = "portal", Password = password, Enabled = enabled, CacheValidHours = cacheValidHours, Folders = { "Builds" }
      });

   [Fact]
   public void GetValidLinksKeepsOnlyTheLinksThatTheServerShares()
   {
      var links = new List<string> { LinkOf("a.zip"), "https://cloud.invalid/s/nothing/download" };

      Assert.Equal(new[] { LinkOf("a.zip") }, Service().GetValidLinks(links));
   }

   [Fact]
   public void GetValidLinksReturnsTheInputWhenDisabledKeepsItsListForCacheValidHoursAndFailsOnWrongCredentials()
   {
      var unknown = new List<string> { "https://cloud.invalid/s/nothing/download" };
      Assert.Same(unknown, Service(enabled: false).GetValidLinks(unknown));

      var cached = Service(cacheValidHours: 1);
      var uncached = Service(cacheValidHours: 0);
      // Both services read the listing here, before c.zip exists; without these calls the cached
      // one would first fetch after c.zip is written and would keep its link.
      Assert.Empty(cached.GetValidLinks(unknown));
      Assert.Empty(uncached.GetValidLinks(unknown));
      File.WriteAllText(Path.Combine(_root, "Builds", "c.zip"), "c");
      var newLink = new List<string> { LinkOf("c.zip") };
      // The 1-hour service still answers from the listing without c.zip, while the 0-hour one
      // fetches again and keeps the new link.
      Assert.Empty(cached.GetValidLinks(newLink));
      Assert.Equal(newLink, uncached.GetValidLinks(newLink));

      var exception = Assert.ThrowsAny<Exception>(() => Service(password: "wrong").GetValidLinks(newLink));
      // The server answers 401 to wrong Basic credentials, and the test asks only that the failure
      // mention that status.
      Assert.Contains("401", exception.ToString());
   }
}
