/*
 * Settings for the cloud share client, bound from the NextCloud section. Unset keys keep these
 * defaults: Enabled is false, the timeout is 100 seconds and CacheValidHours is 0.
 */
namespace Braritor.DownloadPortal.Domain;
public class NextCloudConfiguration
{
   // The url of the shares api, e.g. https://cloud.example/ocs/v2.php/apps/files_sharing/api/v1/shares
   public string DataUrl { get; set; } = string.Empty;
   public int HttpTimeoutInSeconds { get; set; } = 100;
   public string UserName { get; set; } = string.Empty;
   public string Password { get; set; } = string.Empty;
   public bool Enabled { get; set; }
   public int CacheValidHours { get; set; }
   public List<string> Folders { get; set; } = new List<string>();
}
