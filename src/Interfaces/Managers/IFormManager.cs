/*
 * Saves a contact form asynchronously, together with any uploaded files and a language code.
 */
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Request.Form;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IFormManager
    {
        Task<GenericResponse<object>> AddContactFormAsync(ContactFormRequest req,List<Microsoft.AspNetCore.Http.IFormFile> file,string lang);

    }
}
