// Stand-in for the sign-in service (an OpenID Connect identity provider), not rebuilt: discovery, JWKS,
// authorization code flow with a pick from users.json, token, userinfo and end session for the portal's OAUTH2 sign-in;
// and for the directory import, a small Microsoft Graph: /v1.0/users (the users of users.json) and /v1.0/groups (groups.json).
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

WebApplication app = WebApplication.CreateBuilder(args).Build();

IConfigurationSection client = app.Configuration.GetSection("Client");
string clientId = client["ClientId"], clientSecret = client["ClientSecret"];
string[] redirectUris = client.GetSection("RedirectUris").Get<string[]>();
List<Dictionary<string, string>> users = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(
    File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "users.json")));
List<Dictionary<string, string>> groups = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(
    File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "groups.json")));

using RSA rsa = RSA.Create(2048);
string keyId = Guid.NewGuid().ToString("N");
ConcurrentDictionary<string, (Dictionary<string, string> User, string Nonce, string RedirectUri, DateTime Expires)> codes = new();
ConcurrentDictionary<string, (Dictionary<string, string> User, DateTime Expires)> accessTokens = new();

string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";
string Html(string text) => WebUtility.HtmlEncode(text);
string NewToken() => WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
string SignJwt(Dictionary<string, object> payload)
{
    string signed = WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = keyId }))
        + "." + WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(payload));
    return signed + "." + WebEncoders.Base64UrlEncode(rsa.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
}

app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
{
    string issuer = Issuer(request);
    return Results.Json(new
    {
        issuer,
        authorization_endpoint = issuer + "/authorize",
        token_endpoint = issuer + "/token",
        userinfo_endpoint = issuer + "/userinfo",
        end_session_endpoint = issuer + "/logout",
        jwks_uri = issuer + "/jwks",
        response_types_supported = new[] { "code" },
        response_modes_supported = new[] { "form_post", "query" },
        grant_types_supported = new[] { "authorization_code" },
        subject_types_supported = new[] { "public" },
        id_token_signing_alg_values_supported = new[] { "RS256" },
        token_endpoint_auth_methods_supported = new[] { "client_secret_post" },
        scopes_supported = new[] { "openid", "profile", "email" },
        claims_supported = new[] { "sub", "oid", "tid", "preferred_username", "email", "name" },
    });
});

app.MapGet("/jwks", () =>
{
    RSAParameters key = rsa.ExportParameters(false);
    return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = keyId, n = WebEncoders.Base64UrlEncode(key.Modulus), e = WebEncoders.Base64UrlEncode(key.Exponent) } } });
});

app.MapGet("/authorize", (HttpRequest request) =>
{
    IQueryCollection query = request.Query;
    string redirectUri = query["redirect_uri"], state = query["state"], userName = query["user"];
    if (query["client_id"] != clientId || !redirectUris.Contains(redirectUri) || query["response_type"] != "code")
    {
        return Results.BadRequest("Unknown client_id, redirect_uri not allowed, or response_type not code.");
    }
    if (string.IsNullOrEmpty(userName))
    {
        // The pick page sends the same request back with the chosen user.
        StringBuilder page = new("<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in</h1><p>Choose a user:</p><form method=\"get\">");
        foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in query)
        {
            page.Append($"<input type=\"hidden\" name=\"{Html(pair.Key)}\" value=\"{Html(pair.Value)}\">");
        }
        foreach (Dictionary<string, string> u in users)
        {
            page.Append($"<p><button type=\"submit\" name=\"user\" value=\"{Html(u["preferred_username"])}\">{Html(u["name"])} ({Html(u["email"])})</button></p>");
        }
        return Results.Content(page.Append("</form></body></html>").ToString(), "text/html");
    }
    Dictionary<string, string> user = users.FirstOrDefault(u => u["preferred_username"] == userName);
    if (user == null)
    {
        return Results.BadRequest("Unknown user.");
    }
    string code = NewToken();
    codes[code] = (user, query["nonce"], redirectUri, DateTime.UtcNow.AddMinutes(5));
    if (query["response_mode"] == "form_post")
    {
        return Results.Content($"<!DOCTYPE html><html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"{Html(redirectUri)}\">"
            + $"<input type=\"hidden\" name=\"code\" value=\"{code}\"><input type=\"hidden\" name=\"state\" value=\"{Html(state)}\">"
            + "<noscript><button type=\"submit\">Continue</button></noscript></form></body></html>", "text/html");
    }
    return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, new Dictionary<string, string> { ["code"] = code, ["state"] = state ?? "" }));
});

app.MapPost("/token", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
    {
        return Results.Json(new { error = "invalid_client" }, statusCode: 401);
    }
    if (form["grant_type"] != "authorization_code" || !codes.TryRemove(form["code"].ToString(), out var grant)
        || grant.Expires < DateTime.UtcNow || form["redirect_uri"] != grant.RedirectUri)
    {
        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
    }
    string accessToken = NewToken();
    accessTokens[accessToken] = (grant.User, DateTime.UtcNow.AddHours(1));
    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    Dictionary<string, object> claims = grant.User.ToDictionary(c => c.Key, c => (object)c.Value);
    claims["sub"] = grant.User["oid"];
    claims["iss"] = Issuer(request);
    claims["aud"] = clientId;
    claims["iat"] = now;
    claims["exp"] = now + 3600;
    if (grant.Nonce != null)
    {
        claims["nonce"] = grant.Nonce;
    }
    return Results.Json(new { access_token = accessToken, token_type = "Bearer", expires_in = 3600, id_token = SignJwt(claims) });
});

app.MapMethods("/userinfo", ["GET", "POST"], (HttpRequest request) =>
{
    string authorization = request.Headers.Authorization;
    if (authorization == null || !authorization.StartsWith("Bearer ") || !accessTokens.TryGetValue(authorization[7..], out var token) || token.Expires < DateTime.UtcNow)
    {
        return Results.Unauthorized();
    }
    return Results.Json(new Dictionary<string, string>(token.User) { ["sub"] = token.User["oid"] });
});

app.MapGet("/v1.0/users", () => Results.Json(new
{
    value = users.Select(u => new { id = u["oid"], userPrincipalName = u["preferred_username"], mail = u["email"], givenName = u["name"].Split(' ', 2)[0], surname = u["name"].Split(' ', 2).ElementAtOrDefault(1) }),
}));

app.MapGet("/v1.0/groups", () => Results.Json(new { value = groups }));

app.MapGet("/logout", (HttpRequest request) =>
{
    string redirectUri = request.Query["post_logout_redirect_uri"], state = request.Query["state"];
    if (string.IsNullOrEmpty(redirectUri))
    {
        return Results.Content("<!DOCTYPE html><html><body><p>Signed out.</p></body></html>", "text/html");
    }
    return Results.Redirect(state == null ? redirectUri : QueryHelpers.AddQueryString(redirectUri, "state", state));
});

app.Run();
