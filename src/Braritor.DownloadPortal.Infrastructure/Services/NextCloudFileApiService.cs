using System.Collections.Specialized;
using System.Net.Http.Headers;
using System.Text;
using System.Web;

using Newtonsoft.Json;

using Braritor.DownloadPortal.Domain;
using Braritor.DownloadPortal.Infrastructure.Services.Interfaces;

namespace Braritor.DownloadPortal.Infrastructure.Services;

/// <summary>
/// Keeps only those download links that exist in the configured Nextcloud folders. The folder
/// listing is cached for CacheValidHours.
/// </summary>
public class NextCloudFileApiService : INextCloudFileApiService
{
   private HttpClient _httpClient;
   private NextCloudConfiguration _nextCloudCfg;
   private DateTime? _lastRetrieved = null;

   // The key is the file url, the value is the cloud file.
   private Dictionary<string, CloudFile> _nextCloudLinks = new Dictionary<string, CloudFile>();

   public NextCloudFileApiService(NextCloudConfiguration nextCloudCfg)
   {
      _httpClient = new HttpClient();
      _httpClient.BaseAddress = new Uri(nextCloudCfg.DataUrl);
      _nextCloudCfg = nextCloudCfg;
      _httpClient.Timeout = TimeSpan.FromSeconds(nextCloudCfg.HttpTimeoutInSeconds);
      // The Nextcloud OCS API expects this header on its requests.
      _httpClient.DefaultRequestHeaders.Add("OCS-APIRequest", "true");

      // HTTP Basic authentication: the ASCII bytes of "user:password", base64 encoded.
      var plainTextBytes = Encoding.ASCII.GetBytes(nextCloudCfg.UserName + ":" + nextCloudCfg.Password);
      var base64String = Convert.ToBase64String(plainTextBytes);
      _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", base64String);
   }

   public List<string> GetValidLinks(List<string> inputLinks)
   {
      // The lock lets only one caller refresh and read the cache at a time.
      lock (this)
      {
         // Handle the case we have not enabled next cloud, just return
         // the input links.
         if (!_nextCloudCfg.Enabled)
            return inputLinks;

         // Recalculate the next cloud links from the api.
         if (_lastRetrieved == null ||
              _lastRetrieved.Value.AddHours(_nextCloudCfg.CacheValidHours) <= DateTime.UtcNow)
         {
            // Example: last retrieved at 10:00 with CacheValidHours = 6. The first call at or
            // after 16:00 reloads every folder.
            _nextCloudLinks.Clear();
            _nextCloudLinks = GetAllFilesAsync().Result;
            _lastRetrieved = DateTime.UtcNow;
         }

         // Filter the input links.
         List<string> validLinks = new List<string>();
         foreach (var link in inputLinks)
         {
            // Keys end in "/download", so an input link must match exactly in that form. Input
            // order and duplicates are kept.
            if (_nextCloudLinks.ContainsKey(link))
               validLinks.Add(link);
         }

         return validLinks;
      }
   }

   private async Task<Dictionary<string, CloudFile>> GetAllFilesAsync()
   {
      // Cherry pick the "url" json property from the underlying nextcloud service.
      Dictionary<string, CloudFile> allFiles = new Dictionary<string, CloudFile>();

      // Override the query string properties.
      UriBuilder builder = new UriBuilder(_httpClient.BaseAddress);
      NameValueCollection query = HttpUtility.ParseQueryString(builder.Query);
      // Other query parameters in DataUrl are kept. The builder is reused, and "path" is replaced
      // for each folder.
      query["subfiles"] = "true";
      query["format"] = "json";

      foreach (var folder in _nextCloudCfg.Folders)
      {
         query["path"] = folder;
         string queryString = query.ToString();
         builder.Query = queryString;
         string urlString = builder.ToString();

         // Invoke the next cloud service for each configured folder.
         var response = await _httpClient.GetAsync(urlString);
         // A non-success status throws for the whole listing, so the cache is not replaced.
         response.EnsureSuccessStatusCode();

         var str = await response.Content.ReadAsStringAsync();
         // Keys are the file Url plus "/download". A file listed under two folders keeps the last
         // entry.
         var cloudResult = JsonConvert.DeserializeObject<CloudResult>(str);

         // We only care about the url property (the download link)
         // from the underlying next cloud service.
         foreach (var cloudFile in cloudResult?.Ocs?.Data!)
            allFiles[cloudFile.Url + "/download"] = cloudFile;
      }

      return allFiles;
   }
}
