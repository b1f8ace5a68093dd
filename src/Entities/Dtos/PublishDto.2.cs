/*
 * Carries a user id, page id and numeric type together.
 */
using System;

namespace Entities.Dtos
{
    public class PublishDto
    {
        public int UserId { get; set; }
        public int PageId { get; set; }
        public int Type { get; set; }

    }
}
