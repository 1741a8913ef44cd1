namespace Braritor.DownloadPortal.Domain;

// The JSON answer of the NextCloud shares api: {"ocs":{"meta":{...},"data":[{"url":...}, ...]}}
public class CloudResult
{
   public CloudOcs? Ocs { get; set; }
}

public class CloudOcs
{
   public List<CloudFile>? Data { get; set; }
}

public class CloudFile
{
   public string Url { get; set; } = string.Empty;
}
