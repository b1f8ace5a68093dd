/*
 * Wraps the file type repository's create, read, update, delete and search calls in ServiceResult
 * responses. File types form a tree: FLT_ParentID points at the parent entry's FLT_ID, and a null
 * parent marks a top-level entry. Each method makes its own repository calls and shares no state
 * beyond the repository.
 */
using System.Collections.Generic;
using System.Linq;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services;

public class FileTypeService : IFileTypeService
{
    private readonly IFileTypeRepository _repository;

    public FileTypeService(IFileTypeRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Success depends only on the repository returning a non-null entity, which becomes Data.
    /// </summary>
    public ServiceResult<FileType> Add(FileType entity)
    {
        var result = _repository.Add(entity);
        if (result != null)
        {
            return new ServiceResult<FileType>
            {
                Success = true,
                Message = "FileType added successfully",
                Data = result
            };
        }

        return new ServiceResult<FileType>
        {
            Success = false,
            Message = "Failed to add FileType"
        };
    }

    /// <summary>
    /// Success is reported whenever the repository call returns without throwing.
    /// </summary>
    public ServiceResult<FileType> Delete(FileType entity)
    {
        _repository.Delete(entity);
        return new ServiceResult<FileType>
        {
            Success = true,
            Message = "FileType deleted successfully"
        };
    }

    /// <summary>
    /// Makes two queries. The first confirms that an entry whose FLT_ID is parentId exists, and the
    /// second looks for a child of it whose FLT_DataID equals id. The two failure messages tell
    /// which step failed.
    /// </summary>
    public ServiceResult<FileType> GetByDataId(int parentId, int id)
    {
        var parent = _repository.Get(t => t.FLT_ID == parentId);
        if (parent != null)
        {
            var data = _repository.Get(t => t.FLT_ParentID == parentId && t.FLT_DataID == id);
            if (data != null)
            {
                return new ServiceResult<FileType>
                {
                    Data = data,
                    Success = true
                };
            }

            return new ServiceResult<FileType>
            {
                Success = false,
                Message = "FileType not found"
            };
        }

        return new ServiceResult<FileType>
        {
            Success = false,
            Message = "Parent folder not found"
        };
    }

    public ServiceResult<FileType> GetById(int id)
    {
        var result = _repository.Get(t => t.FLT_ID == id);
        if (result != null)
        {
            return new ServiceResult<FileType>
            {
                Data = result,
                Success = true
            };
        }

        return new ServiceResult<FileType>
        {
            Success = false,
            Message = "FileType not found"
        };
    }

    /// <summary>
    /// An id of 0 stands for the root and becomes a null parent. So GetSubFolderList(0) returns the
    /// top-level entries, and any other id returns only that entry's direct children.
    /// </summary>
    public ServiceResult<List<FileType>> GetSubFolderList(int id)
    {
        int? parentid = null;
        if (id != 0)
        {
            parentid = id;
        }

        var result = _repository.GetList(t => t.FLT_ParentID == parentid);
        if (result.Any())
        {
            return new ServiceResult<List<FileType>>
            {
                Data = result.ToList(),
                Success = true
            };
        }

        return new ServiceResult<List<FileType>>
        {
            Success = false,
            Message = "No subfolders found"
        };
    }

    /// <summary>
    /// ToList never returns null, so this succeeds even when nothing matches and returns an empty
    /// list as Data, unlike FileService.Search.
    /// </summary>
    public ServiceResult<List<FileType>> Search(string searchKey)
    {
        var result = _repository.GetList(t => t.FLT_Name.Contains(searchKey)).ToList();
        if (result != null)
        {
            return new ServiceResult<List<FileType>>
            {
                Data = result,
                Success = true
            };
        }

        return new ServiceResult<List<FileType>>
        {
            Success = false,
            Message = "FileType not found"
        };
    }

    /// <summary>
    /// As in Add, a null result from the repository is the only failure case.
    /// </summary>
    public ServiceResult<FileType> Update(FileType entity)
    {
        var result = _repository.Update(entity);
        if (result != null)
        {
            return new ServiceResult<FileType>
            {
                Data = result,
                Success = true
            };
        }

        return new ServiceResult<FileType>
        {
            Success = false,
            Message = "Failed to update FileType"
        };
    }
}
