using Dashboard.Backend.API;
using Dashboard.Backend.BLL;
using Dashboard.Backend.BLL.Managers.Utilities;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddBLLServices(builder.Configuration);

// What the BLL's constructors take and AddBLLServices leaves out.
// The client the code names for the next CMS checks server certificates like any other, since
// the sign-in credentials and bearer token go over it.
builder.Services.AddHttpClient("HttpClientWithSSLUntrusted");
builder.Services.AddAutoMapper(cfg => cfg.AddProfile<MappingProfile>());
builder.Services.AddMemoryCache();

var tokenOptions = builder.Configuration.GetSection("TokenOptions").Get<TokenOptions>();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        // Claim names stay as TokenHelper writes them ("id", "email", "Permissions", "Pages").
        options.MapInboundClaims = false;
        options.TokenValidationParameters = TokenHelper.ValidationParameters(tokenOptions);
    });
builder.Services.AddAuthorization();

var app = builder.Build();

using (var db = new DashboardContext())
{
    db.Database.EnsureCreated();
}
Seed.Run();

app.UseAuthentication();
app.UseAuthorization();

app.Run();

public partial class Program { }
