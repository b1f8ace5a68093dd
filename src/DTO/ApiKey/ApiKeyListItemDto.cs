/*
 * List row for an API key: owner and creator user ids, name, key prefix, status code, optional
 * expiry and last-use times, and creation time. No full key value is carried.
 */
namespace Dashboard.Backend.BLL.DTO.ApiKey;

public class ApiKeyListItemDto
{
    public int Id { get; set; }
    public int OwnerUserId { get; set; }
    public int CreatedByUserId { get; set; }
    public string Name { get; set; }
    public string Prefix { get; set; }
    public int Status { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public DateTime? LastUsedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
