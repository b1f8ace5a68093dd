/*
 * Five string properties: a writer's name and profession plus Linkedin, X and Facebook values, all
 * null until set.
 */
namespace Dashboard.Backend.BLL.DTO.Partial
{
    public class Writer
    {
        public string Name { get; set; }
        public string Profession { get; set; }
        public string Linkedin { get; set; }
        public string X { get; set; }
        public string Facebook { get; set; }
    }

}
