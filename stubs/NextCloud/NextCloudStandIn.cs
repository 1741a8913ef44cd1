// A stand-in for the NextCloud server's share listing (the OCS files_sharing api), for this
// machine, where no NextCloud server can be had. It is not NextCloud: it answers only the call
// that NextCloudFileApiService makes,
//    GET /ocs/v2.php/apps/files_sharing/api/v1/shares?path=<folder>&subfiles=true&format=json
// with Basic credentials, listing one share for each file in that folder under a root directory.
// A share's url is this server's base address + "/s/" + a token made from the file's path
// relative to the root, so a file keeps its link from run to run.
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

public static class NextCloudStandIn
{
   public const string SharesPath = "/ocs/v2.php/apps/files_sharing/api/v1/shares";

   // NextCloudStandIn <root folder> <user> <password> <address, e.g. http://127.0.0.1:5080>
   public static async Task<int> Main(string[] args)
   {
      if (args.Length != 4)
      {
         Console.Error.WriteLine("usage: NextCloudStandIn <root folder> <user> <password> <address, e.g. http://127.0.0.1:5080>");
         return 2;
      }

      var app = await StartAsync(args[0], args[1], args[2], args[3]);
      Console.WriteLine($"NextCloud stand-in serving {Path.GetFullPath(args[0])} at {app.Urls.First()}{SharesPath}");
      await app.WaitForShutdownAsync();
      return 0;
   }

   // Starts the stand-in; with port 0 in the address, app.Urls tells the port taken.
   public static async Task<WebApplication> StartAsync(string root, string user, string password, string address)
   {
      var builder = WebApplication.CreateSlimBuilder();
      builder.Logging.ClearProviders();
      builder.WebHost.UseUrls(address);
      var app = builder.Build();

      app.MapGet(SharesPath, (HttpRequest request) =>
      {
         if (!AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var credentials)
             || !credentials.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase)
             || credentials.Parameter != Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)))
            return Results.Unauthorized();

         var folder = Path.Combine(root, request.Query["path"].ToString().Trim('/'));
         if (!Directory.Exists(folder))
            return Results.NotFound();

         var baseAddress = $"{request.Scheme}://{request.Host}";
         var shares = Directory.GetFiles(folder).Order()
            .Select(file => new { url = baseAddress + "/s/" + Token(Path.GetRelativePath(root, file)) });
         return Results.Json(new { ocs = new { meta = new { status = "ok", statuscode = 200, message = "OK" }, data = shares } });
      });

      await app.StartAsync();
      return app;
   }

   public static string Token(string relativePath)
   {
      var hash = SHA256.HashData(Encoding.UTF8.GetBytes(relativePath));
      return Convert.ToHexString(hash)[..15].ToLowerInvariant();
   }
}
