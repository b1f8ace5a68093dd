/*
 * Declares a single method that returns a RemoteServerSettings object.
 */
using Dashboard.Backend.BLL.DTO.Config;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IRemoteServerSettingsProvider
    {
        RemoteServerSettings Get();
    }
}
