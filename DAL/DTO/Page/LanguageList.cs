using System.Collections.Generic;

namespace Dashboard.Backend.DAL.DTO.Page
{
    /// <summary>
    /// The PAG_Language value of a page that has no other language versions yet.
    /// </summary>
    public class LanguageList : List<Language>
    {
        public LanguageList(int pageId)
        {
            Add(new Language { pageId = pageId });
        }
    }
}
