/*
 * Result of loading one package: a status flag, a message and the Package entity.
 */
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class PackageDetail
    {
        public bool status { get; set; }
        public string message { get; set; }
        public Package package { get; set; }
    }
}
