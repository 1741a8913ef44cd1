/*
 * Holds the database context, unit of work, logger and HTTP context accessor that each derived
 * service fills in its constructor, with two logging shortcuts.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Braritor.DownloadPortal.Infrastructure.Services;
public abstract class BaseService
{
   protected ApplicationDbContext _context;
   protected IUnitOfWork _unitOfWork;
   protected ILogger _logger;
   protected IHttpContextAccessor _httpAccessor;

   protected void LogInfo(string message)
   {
      _logger.LogInformation(message);
   }

   protected void LogError(string message)
   {
      _logger.LogError(message);
   }
}
