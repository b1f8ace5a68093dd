/*
 * Checks a captcha response string synchronously and wraps the Google captcha reply in a
 * GenericResponse.
 */
using Dashboard.Backend.BLL.DTO.Captcha;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ICaptchaManager
    {
        GenericResponse<GoogleCaptchaResponse> Control(string gresponse);
    }
}
