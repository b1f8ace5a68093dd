/*
 * Declares one asynchronous call that creates a backup and returns a BackupResult.
 */
namespace Dashboard.Backend.BLL.Services
{
    public interface IBackupService
    {
        Task<BackupResult> CreateBackupAsync();
    }
}
