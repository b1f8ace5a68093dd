/*
 * Asynchronously creates a backup and reports a BackupResult.
 */
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Services;

public interface IBackupService
{
    Task<BackupResult> CreateBackupAsync();
}
