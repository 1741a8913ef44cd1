/*
 * Given download links, returns a list, which Program treats as the valid ones.
 */
namespace Braritor.DownloadPortal.Infrastructure.Services.Interfaces;
public interface INextCloudFileApiService
{
   List<string> GetValidLinks(List<string> inputLinks);
}
