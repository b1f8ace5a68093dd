/*
 * Carries a user, a page and a type for publishing.
 */
namespace Entities.Dtos;

public class PublishDto
{
    public int UserId { get; set; }
    public int PageId { get; set; }
    public int Type { get; set; }
}
