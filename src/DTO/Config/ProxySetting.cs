/*
 * Proxy host, port held as a string, and credentials.
 */
namespace Dashboard.Backend.BLL.DTO.Config;

public class ProxySetting
{
    public string Host { get; set; }
    public string Port { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
}
