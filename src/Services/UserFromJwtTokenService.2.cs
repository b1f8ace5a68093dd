/*
 * Reads the email and id claims from the bearer token in a request's Authorization header and
 * returns them in a JwtModel whose status says whether both were found.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Dashboard.Backend.BLL.Services.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Services;

public class UserFromJwtTokenService : IUserFromJwtTokenService
{
    public class JwtModel
    {
        public string email { get; set; }
        public string id { get; set; }
        public bool status { get; set; }
    }
    
    private readonly JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
    public UserFromJwtTokenService()
    {
    }
    public async Task<JwtModel> GetUserByIdFromTokenAsync(HttpRequest request)
    {
        JwtModel result = new JwtModel();
        // Stripping "Bearer " leaves an empty string when the header is absent, and the blank
        // check turns that into status false.
        string token = request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
        if (String.IsNullOrWhiteSpace(token))
        {
            result.status = false;
            return result;
        }
        var tokenData = handler.ReadJwtToken(token);
        // First throws if the token has no claim of that type, so a token lacking email or id
        // raises an exception rather than returning status false.
        result.email = tokenData.Claims.First(claim => claim.Type == "email").Value;
        result.id = tokenData.Claims.First(claim => claim.Type == "id").Value;
        if (string.IsNullOrEmpty(result.email) || string.IsNullOrEmpty(result.id))
        {
            result.status = false;
            return result;
        }

        result.status = true;
        return result;
    }
}
