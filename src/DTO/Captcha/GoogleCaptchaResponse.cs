/*
 * Newtonsoft target for a Google reCAPTCHA verification reply, mapping the success flag and the
 * hyphenated error-codes field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Captcha;

public class GoogleCaptchaResponse
{
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("error-codes")]
    public List<string> ErrorCodes { get; set; }
}
