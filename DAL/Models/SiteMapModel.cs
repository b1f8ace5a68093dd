/*
 * Sitemap payload: a list of string entries together with a version string.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.DAL.Models
{
    public class SiteMapModel
    {
        public List<string> data { get; set; }
        public string version { get; set; }
    }
}
