/*
 * A setting's display title and key, with an integer count.
 */
namespace Dashboard.Backend.BLL.DTO.Response
{
    public class SettingKeyValue
    {
        public string Title { get; set; }
        public string Key { get; set; }
        public int Count { get; set; }
    }
}
