/*
 * Declares submission of a contact form with an optional list of uploaded files and a language
 * code.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Request.Form;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IFormManager
    {
        Task<GenericResponse<object>> AddContactFormAsync(ContactFormRequest req, List<IFormFile>? file, string lang);
    }
}
