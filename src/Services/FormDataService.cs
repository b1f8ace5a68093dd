/*
 * Stores submitted form data and reads it back through the form data repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services;

public class FormDataService : IFormDataService
{
    private readonly IFormDataRepository _formDataRepository;

    public FormDataService(IFormDataRepository formDataRepository)
    {
        _formDataRepository = formDataRepository;
    }

    /// <summary>
    /// Returns true only when the repository returns a non-null entity. Repository exceptions are
    /// not caught here.
    /// </summary>
    public bool AddFormData(FormData formData)
    {
        var data = _formDataRepository.Add(formData);
        if (data != null) return true;
        return false;
    }

    /// <summary>
    /// The query runs to a list inside the try, so a failing query becomes a Fail result carrying
    /// the exception's message instead of being thrown. An empty match is still Ok.
    /// </summary>
    public ServiceResult<List<FormData>> GetList(System.Linq.Expressions.Expression<Func<FormData, bool>> predicate)
    {
        ServiceResult<List<FormData>> result = new();
        try
        {
            result = ServiceResult<List<FormData>>.Ok(_formDataRepository.GetList(predicate).ToList(), Messages.Success);
        }
        catch (Exception ex)
        {
            result = ServiceResult<List<FormData>>.Fail(ex.Message, Messages.Error);
        }

        return result;
    }
}
