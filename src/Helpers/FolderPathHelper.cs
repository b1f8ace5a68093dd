using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class FolderPathHelper
    {
        /// <summary>
        /// A folder's path under an upload root: its id, as the folder directories are made; with
        /// FLT_UseSlugPath, the slugs of the folder names from the top folder down instead.
        /// </summary>
        public static string ResolveRelativePath(IFileTypeService fileTypeService, FileType folder)
        {
            if (folder.FLT_UseSlugPath != true)
                return folder.FLT_ID.ToString();

            var segments = new List<string>();
            for (var current = folder; current != null;)
            {
                segments.Insert(0, GenericHelper.CreatorSlug(current.FLT_Name));
                current = current.FLT_ParentID is int parentId && parentId != current.FLT_ID
                    ? fileTypeService.GetById(parentId).Data
                    : null;
            }
            return string.Join("/", segments);
        }
    }
}
