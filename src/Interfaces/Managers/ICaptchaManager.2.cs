/*
 * Declares a synchronous check of a captcha response string, returning a GoogleCaptchaResponse
 * inside a GenericResponse.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Captcha;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
public interface ICaptchaManager
{
    GenericResponse<GoogleCaptchaResponse> Control(string gresponse);
}
}
