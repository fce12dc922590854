// Sign-in stand-in: a small OpenID Connect server for trying DalneRa's sign-in here, where no real one can be had.
// It answers the password grant at auth/realms/{realm}/protocol/openid-connect/token for the users, client id and
// secret in its settings (section "SignIn"), and introspection at .../token/introspect with active true only for
// a live token it issued.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var settings = app.Configuration.GetSection("SignIn");
var tokens = new ConcurrentDictionary<string, DateTime>();

bool IsClient(IFormCollection form)
    => form["client_id"] == settings["ClientId"] && form["client_secret"] == settings["ClientSecret"];

app.MapPost("auth/realms/{realm}/protocol/openid-connect/token", async (string realm, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string password = settings[$"Users:{form["username"]}"];
    if (realm != settings["Realm"] || !IsClient(form) || form["grant_type"] != "password" || password == null || form["password"] != password)
    {
        return Results.Json(new { error = "invalid_grant" }, statusCode: 401);
    }
    int lifetime = settings.GetValue("TokenLifetimeSeconds", 300);
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = DateTime.UtcNow.AddSeconds(lifetime);
    return Results.Json(new { access_token = token, expires_in = lifetime, token_type = "Bearer" });
});

app.MapPost("auth/realms/{realm}/protocol/openid-connect/token/introspect", async (string realm, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (realm != settings["Realm"] || !IsClient(form))
    {
        return Results.Json(new { error = "invalid_client" }, statusCode: 401);
    }
    bool active = tokens.TryGetValue(form["token"].ToString(), out var expiry) && expiry > DateTime.UtcNow;
    return Results.Json(new { active });
});

app.Run();
