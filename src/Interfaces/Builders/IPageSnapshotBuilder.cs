/*
 * Contract for building the snapshot model of one page by its id.
 */
using Dashboard.Backend.BLL.DTO.Version;

namespace Dashboard.Backend.BLL.Interfaces.Builders;

public interface IPageSnapshotBuilder
{
    Task<PageSnapshotModel> BuildAsync(int pageId);
}
