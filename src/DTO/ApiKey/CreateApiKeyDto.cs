/*
 * Request body for a new API key. Name and permission ids default to empty, and expiry defaults to
 * null.
 */
namespace Dashboard.Backend.BLL.DTO.ApiKey;

public class CreateApiKeyDto
{
    public string Name { get; set; } = "";
    public int[] ApiKeyPermissionIds { get; set; } = Array.Empty<int>();
    public DateTime? ExpiresAt { get; set; }
}
