// Stand-in for the sign-in service (an OpenID Connect identity provider), not rebuilt: discovery, JWKS,
// authorization code flow with a pick from users.json, token, userinfo and end session for the portal's OAUTH2 sign-in;
// and a SAML2 identity provider for its SAML2 sign-in: metadata, single sign-on with the same pick, logout.
// and for the directory import, a small Microsoft Graph: /v1.0/users (the users of users.json) and /v1.0/groups (groups.json).
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.IdentityModel.Tokens.Saml2;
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
// A new RSA key and key id are made on each start, so ID tokens signed before a restart no longer
// verify against /jwks. Codes and access tokens are kept only in memory and are lost on restart.
string keyId = Guid.NewGuid().ToString("N");
ConcurrentDictionary<string, (Dictionary<string, string> User, string Nonce, string RedirectUri, DateTime Expires)> codes = new();
ConcurrentDictionary<string, (Dictionary<string, string> User, DateTime Expires)> accessTokens = new();

string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";
string Html(string text) => WebUtility.HtmlEncode(text);
string NewToken() => WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
// The pick page sends the same request back with the chosen user.
IResult PickPage(IQueryCollection query)
{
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

// There is no password or session: any user of users.json can be chosen on the pick page. Only
// client_id, redirect_uri and response_type are checked; scope, prompt and PKCE parameters are
// ignored.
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
        return PickPage(query);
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
    // A code works once, because TryRemove takes it out even when a later check fails. It lives
    // five minutes and must come back with the same redirect_uri it was issued for.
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

// Unlike Microsoft Graph, these endpoints ask for no access token and return everything in one
// page without @odata.nextLink. givenName and surname come from splitting name at its first space,
// so "A B C" gives "A" and "B C", and a one-word name gives a null surname.
app.MapGet("/v1.0/users", () => Results.Json(new
{
    value = users.Select(u => new { id = u["oid"], userPrincipalName = u["preferred_username"], mail = u["email"], givenName = u["name"].Split(' ', 2)[0], surname = u["name"].Split(' ', 2).ElementAtOrDefault(1) }),
}));

app.MapGet("/v1.0/groups", () => Results.Json(new { value = groups }));

// No session is kept, so nothing is ended here; the browser is only sent on to
// post_logout_redirect_uri, with state appended when one was given.
app.MapGet("/logout", (HttpRequest request) =>
{
    string redirectUri = request.Query["post_logout_redirect_uri"], state = request.Query["state"];
    if (string.IsNullOrEmpty(redirectUri))
    {
        return Results.Content("<!DOCTYPE html><html><body><p>Signed out.</p></body></html>", "text/html");
    }
    return Results.Redirect(state == null ? redirectUri : QueryHelpers.AddQueryString(redirectUri, "state", state));
});

// SAML2: the responses are signed with a certificate made at start and published in the metadata;
// each attribute is a field of the user in users.json, named as there.
IConfigurationSection serviceProvider = app.Configuration.GetSection("Saml");
using X509Certificate2 samlCertificate = new CertificateRequest("CN=CyteNix sign-in stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
Saml2Configuration SamlConfig(HttpRequest request) => new() { Issuer = Issuer(request), SigningCertificate = samlCertificate };
async Task<ITfoxtec.Identity.Saml2.Http.HttpRequest> SamlRequest(HttpRequest request) => new()
{
    Method = request.Method,
    QueryString = request.QueryString.Value,
    Query = System.Web.HttpUtility.ParseQueryString(request.QueryString.Value ?? ""),
    Form = request.HasFormContentType ? System.Web.HttpUtility.ParseQueryString(await new StreamReader(request.Body).ReadToEndAsync()) : null,
};
IResult PostPage(Saml2Response message, string relayState) => Results.Content(new Saml2PostBinding { RelayState = relayState }.Bind(message).PostContent, "text/html");

app.MapGet("/saml/metadata", (HttpRequest request) =>
{
    EntityDescriptor entity = new(SamlConfig(request))
    {
        IdPSsoDescriptor = new IdPSsoDescriptor
        {
            SigningCertificates = [samlCertificate],
            SingleSignOnServices = [new SingleSignOnService { Binding = ProtocolBindings.HttpRedirect, Location = new Uri(Issuer(request) + "/saml/sso") }],
            SingleLogoutServices = [new SingleLogoutService { Binding = ProtocolBindings.HttpPost, Location = new Uri(Issuer(request) + "/saml/logout") }],
        },
    };
    return Results.Content(new Saml2Metadata(entity).CreateMetadata().ToXml(), "text/xml");
});

app.MapGet("/saml/sso", async (HttpRequest request) =>
{
    Saml2RedirectBinding binding = new();
    Saml2AuthnRequest authnRequest = new(SamlConfig(request));
    binding.Unbind(await SamlRequest(request), authnRequest);
    string userName = request.Query["user"];
    if (string.IsNullOrEmpty(userName))
    {
        return PickPage(request.Query);
    }
    Dictionary<string, string> user = users.FirstOrDefault(u => u["preferred_username"] == userName);
    if (user == null)
    {
        return Results.BadRequest("Unknown user.");
    }
    // The response always goes to the AssertionConsumerService from configuration, whatever
    // address the request names, and the user's oid is its persistent NameID.
    Saml2AuthnResponse response = new(SamlConfig(request))
    {
        InResponseTo = authnRequest.Id,
        Status = Saml2StatusCodes.Success,
        Destination = new Uri(serviceProvider["AssertionConsumerService"]),
        NameId = new Saml2NameIdentifier(user["oid"], NameIdentifierFormats.Persistent),
        ClaimsIdentity = new ClaimsIdentity(user.Select(p => new Claim(p.Key, p.Value))),
    };
    response.CreateSecurityToken(authnRequest.Issuer);
    return PostPage(response, binding.RelayState);
});

app.MapPost("/saml/logout", async (HttpRequest request) =>
{
    Saml2PostBinding binding = new();
    Saml2LogoutRequest logoutRequest = new(SamlConfig(request));
    binding.ReadSamlRequest(await SamlRequest(request), logoutRequest);
    return PostPage(new Saml2LogoutResponse(SamlConfig(request))
    {
        InResponseTo = logoutRequest.Id,
        Status = Saml2StatusCodes.Success,
        Destination = new Uri(serviceProvider["LoggedOut"]),
    }, binding.RelayState);
});

app.Run();
