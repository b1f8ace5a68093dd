/*
 * Reads the email and id claims from the bearer token in a request's Authorization header and
 * reports in JwtModel.status whether both were found. The token is only parsed by
 * JwtSecurityTokenHandler.ReadJwtToken; its signature and lifetime are not validated.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
namespace Dashboard.Backend.BLL.Services
{
    public class UserFromJwtTokenService : IUserFromJwtTokenService
    {

        private readonly JwtSecurityTokenHandler handler = new();
        public UserFromJwtTokenService()
        { 
        }
        public async Task<JwtModel> GetUserByIdFromTokenAsync(HttpRequest request)
        {
            var model = new JwtModel();
            // "Bearer " kısmını kaldırarak tokeni al
            var authHeader = request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");

            // A missing header turns into an empty string, which gives status false. A non-empty
            // value that is not a well-formed JWT makes ReadJwtToken throw, and this method does
            // not catch that.
            if (string.IsNullOrWhiteSpace(authHeader))
            {
                model.status = false;
                return model;
            }

            // Token'ı çözümle
            var jsonToken = handler.ReadJwtToken(authHeader);

            // Kullanıcı email'ini al
            model.email = jsonToken.Claims.FirstOrDefault(claim => claim.Type == "email")?.Value;
            model.id = jsonToken.Claims.FirstOrDefault(claim => claim.Type == "id")?.Value;

            // Both claims must be present and non-empty for status to be true; any partial values
            // found stay on the returned model either way.
            if (string.IsNullOrEmpty(model.email) || string.IsNullOrEmpty(model.id))
            {
                model.status = false;
                return model;
            }
            model.status = true;  
            return model;
        }

        public class JwtModel {
            public string email { get; set; }
            public string id { get; set; }
            public bool status { get;set; }
        }
    }
}
