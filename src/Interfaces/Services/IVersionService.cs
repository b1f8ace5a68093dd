/*
 * Declares version history operations for a record, which is identified by an entity type and
 * entity id pair. Every operation reports its outcome through a ServiceResult.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services;

public interface IVersionService
{
    /// <summary>
    /// Label and note are optional and default to null.
    /// </summary>
    Task<ServiceResult<VRSVersion>> CreateVersionAsync(
        int entityType,
        int entityId,
        int source,
        int userId,
        string? label = null,
        string? note  = null);

    ServiceResult<List<VRSVersion>> GetVersionList(int entityType, int entityId);
    ServiceResult<VRSVersion> GetVersionById(int vrsId);
    Task<ServiceResult<bool>> DeleteVersionAsync(int vrsId);
    Task<ServiceResult<bool>> UpdateLabelAsync(int vrsId, string? label);
}
