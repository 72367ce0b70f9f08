/*
 * Configures the web host of a Blazor Server portal: ConfigureServices registers the database
 * factory, one sign-in scheme chosen from configuration, authorization policies, application
 * services and UI libraries, and Configure then builds the request pipeline. The chosen
 * authentication type is stored in Global during ConfigureServices and read back in Configure to
 * decide whether SAML2 middleware is added, so ConfigureServices must run first, as the ASP.NET
 * Core host does. AD and OAUTH2 sign-ins enrich the user at token validation with claims loaded
 * through SecurityService, while Windows and SAML2 register a ClaimsTransformer instead. Several
 * settings are copied into static Global fields that the rest of the program reads.
 */
using Aspose.Cells;
using Aspose.Imaging;
using Aspose.Pdf;
using BlazorPro.BlazorSize;
using CECommon;
using CECommon.Structures;
using CEStructures;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore.Configuration;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using ITfoxtec.Identity.Saml2.Util;
using MatBlazor;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpsPolicy;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Identity.Web;
using Microsoft.Identity.Web.UI;
using Microsoft.IdentityModel.Tokens;
using NetEscapades.AspNetCore.SecurityHeaders;
using CyteNix.AuthenticationOptions;
using CyteNix.Data;
using CyteNix.Data.AuthenticationProviders;
using CyteNix.Data.Requirements;
using CyteNix.Extensions;
using CyteNix.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Telerik.Blazor.Services;

namespace CyteNix;

public class Startup
{
    /// <summary>
    /// Static so that the SAML2 options delegate, which runs later when those options are first
    /// resolved, can map the signing certificate path against the content root; it holds null until
    /// the constructor has run.
    /// </summary>
    public static IWebHostEnvironment AppEnvironment { get; private set; } = null!;

    public Startup(IWebHostEnvironment env, Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        AppEnvironment = env;
        Configuration = configuration;
    }

    public Microsoft.Extensions.Configuration.IConfiguration Configuration { get; }

    // This method gets called by the runtime. Use this method to add services to the container.
    public void ConfigureServices(IServiceCollection services)
    {
        // With a singleton lifetime the factory can be injected into singleton services as well as
        // scoped ones. The provider is picked by an exact, case-sensitive match: "PostgreSQL"
        // selects Npgsql, and any other value, including a missing setting, falls back to SQL
        // Server. Both read the connection string named "0:connectionString", which
        // GetConnectionString looks up under the ConnectionStrings section.
        services.AddDbContextFactory<SqlDbContext>(options =>
            _ = Configuration.GetValue<string>("DatabaseProvider") == "PostgreSQL" ? options.UseNpgsql(Configuration.GetConnectionString("0:connectionString")) : options.UseSqlServer(Configuration.GetConnectionString("0:connectionString")), ServiceLifetime.Singleton);

        // These values are copied once at startup into static fields; GetValue returns 0 or false
        // for a missing key, so an absent DownloadProperties section gives sizes of 0 rather than
        // an error.
        Global.DownloadMaxSize = Configuration.GetValue<int>("DownloadProperties:DownloadMaxSize");
        Global.DownloadPartSize = Configuration.GetValue<int>("DownloadProperties:DownloadPartSize");
        Global.EnableJwtViews = Configuration.GetValue<bool>("EnableJwtViews");

        // Turns off the renaming of inbound JWT claim types to long URI forms, so claims keep the
        // short names the token carries, such as "ipaddr" looked up below. It is a static switch
        // and has to be set before any token handler is created.
        JwtSecurityTokenHandler.DefaultMapInboundClaims = false;

        // Get returns null when the Authentication section is absent and the next line then fails,
        // so the section is required; its AuthenticationType picks one of the branches below.
        AuthenticationOptions.AuthenticationOptions authConfig = Configuration.GetSection("Authentication").Get<AuthenticationOptions.AuthenticationOptions>();

        // Configure reads this back through Global.AuthenticationType to decide on UseSaml2, so it
        // has to be set here, before the pipeline is built.
        Global.SetAuthenticationType(authConfig.AuthenticationType);

        // Calls to Scopes need to be validated by the web api
        string[]? initialScopes = Configuration.GetValue<string>("DownstreamApi:Scopes")?.Split(' ');

        // Only one scheme is registered per run. An unknown type, a Windows section whose Enable
        // isn't true, or a SAML2 section without IdPMetadata registers no authentication handler
        // at all, and OAUTH2 without an OAuthProvider section registers only the
        // HttpContextAccessor and Graph client.
        switch (authConfig.AuthenticationType)
        {
            case AuthenticationTypes.AD:
                // Microsoft Identity Web registers OpenID Connect with cookies for Azure AD,
                // acquires tokens for the space-separated DownstreamApi:Scopes (null when unset)
                // and exposes a GraphServiceClient built from the DownstreamApi section. The token
                // cache lives in process memory, so cached tokens are lost on restart and aren't
                // shared between instances.
                services.AddAuthentication(OpenIdConnectDefaults.AuthenticationScheme)
                    .AddMicrosoftIdentityWebApp(Configuration.GetSection("Authentication:AzureAd"))
                    .EnableTokenAcquisitionToCallDownstreamApi(initialScopes)
                    .AddMicrosoftGraph(Configuration.GetSection("DownstreamApi"))
                    .AddInMemoryTokenCaches();

                // The options name "OpenIdConnect" matches
                // OpenIdConnectDefaults.AuthenticationScheme, so this configuration reaches the
                // handler set up above; the handler already present in Events is captured so it is
                // chained rather than replaced.
                services.Configure<OpenIdConnectOptions>("OpenIdConnect", options =>
                {
                    Func<TokenValidatedContext, Task>? existingOnTokenValidatedHandler = options.Events.OnTokenValidated;
                    // Runs once per sign-in, after the ID token has been validated. The original
                    // handler runs first, then the application claims are attached as a second
                    // identity on the principal, leaving the issued identity unchanged.
                    options.Events.OnTokenValidated = async ctx =>
                    {
                        try
                        {
                            // Invoke any original handler first
                            await existingOnTokenValidatedHandler!(ctx);

                            using IServiceScope scope = ctx.HttpContext.RequestServices.GetRequiredService<IServiceScopeFactory>().CreateScope();
                            // A new scope is created from the request services so that
                            // SecurityService, registered as transient, and what it depends on are
                            // disposed when this handler finishes; GetService would return null if
                            // that registration were removed.
                            SecurityService securityService = scope.ServiceProvider.GetService<SecurityService>()!;

                            ClaimsGroup rolesClaim = await securityService.LoadClaims(ctx.Principal!);

                            ClaimsIdentity identity = new();
                            // This branch requires an "ipaddr" claim in the token: FindFirst
                            // returns null when it is absent, AddClaim rejects null, and the
                            // exception reaches the catch below, so the sign-in fails.
                            identity.AddClaim(ctx.Principal!.FindFirst("ipaddr")!);

                            foreach (Claim newClaim in rolesClaim.Claims)
                            {
                                identity.AddClaim(newClaim);
                            }

                            // An extra "IsGlobalAdmin" claim with value "1" is added next to the
                            // loaded claims when the loaded group reports global admin rights.
                            if (rolesClaim.HasGlobalAdmin())
                            {
                                identity.AddClaim(new Claim("IsGlobalAdmin", "1"));
                            }

                            ctx.Principal!.AddIdentity(identity);
                        }
                        catch (Exception ex)
                        {
                            // Logging before rethrowing keeps the cause in the Serilog log, while
                            // the rethrow still makes the sign-in fail instead of continuing with
                            // a partly built principal.
                            Log.Error(ex, "Error on user login");
                            throw;
                        }
                    };
                });
                break;

            case AuthenticationTypes.Windows:
                // A missing Windows section or Enable set to false leaves this type with no
                // authentication handler.
                if (authConfig.Windows?.Enable ?? false)
                {
                    // Negotiate signs users in with Kerberos or NTLM from their Windows session;
                    // the transient ClaimsTransformer is invoked by AuthenticateAsync on each
                    // authenticated request and may reshape the principal there.
                    services.AddAuthentication(NegotiateDefaults.AuthenticationScheme).AddNegotiate();
                    services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
                    services.AddTransient<IClaimsTransformation, ClaimsTransformer>();
#pragma warning disable MA0045 // Do not use blocking calls in a sync method
                    // A scoped Graph client built with DummyAuthenticationProvider lets services
                    // that take a GraphServiceClient be resolved under this sign-in type.
                    services.AddScoped(_ => new GraphServiceClient(new DummyAuthenticationProvider()));
#pragma warning restore MA0045 // Do not use blocking calls in a sync method
                }
                break;

            case AuthenticationTypes.SAML2:
                // SAML2 is set up only when IdPMetadata holds a URL or file path; otherwise
                // nothing is registered for it.
                if (authConfig.Saml2 != null && !string.IsNullOrWhiteSpace(authConfig.Saml2.IdPMetadata))
                {
                    // Binds the Saml2 section first; the delegate below is registered after it and
                    // options delegates run in registration order, so it sees the bound Issuer.
                    // Both run lazily, the first time Saml2Configuration is requested, which is
                    // also when the metadata is read and when the exception below can surface.
                    services.Configure<Saml2Configuration>(Configuration.GetSection("Authentication:Saml2"));
                    services.Configure<Saml2Configuration>(saml2Config =>
                    {
                        if (!string.IsNullOrWhiteSpace(authConfig.Saml2.SigningCertificateFile))
                        {
                            saml2Config.SigningCertificate = CertificateUtil.Load(ITfoxtec.Identity.Saml2.MvcCore.MapFileExtensions
                                .MapToPhysicalFilePath(AppEnvironment, authConfig.Saml2.SigningCertificateFile), authConfig.Saml2.SigningCertificatePassword!);
                        }

                        // The service provider's own Issuer is accepted as an audience in
                        // responses coming back from the identity provider.
                        saml2Config.AllowedAudienceUris.Add(saml2Config.Issuer);

                        EntityDescriptor entityDescriptor = new();
                        string idPMetadata = authConfig.Saml2.IdPMetadata!;
                        if (idPMetadata.ToLower().Contains("http"))
                        {
                            entityDescriptor.ReadIdPSsoDescriptorFromUrl(new Uri(authConfig.Saml2.IdPMetadata));
                        }
                        else
                        {
                            entityDescriptor.ReadIdPSsoDescriptorFromFile(authConfig.Saml2.IdPMetadata);
                        }
                        // The issuer, the location of the first listed single sign-on service and
                        // all IdP signing certificates are taken from the metadata; First throws
                        // when the metadata lists no sign-on service.
                        if (entityDescriptor.IdPSsoDescriptor != null)
                        {
                            saml2Config.AllowedIssuer = entityDescriptor.EntityId;
                            saml2Config.SingleSignOnDestination = entityDescriptor.IdPSsoDescriptor.SingleSignOnServices.First().Location;
                            saml2Config.SignatureValidationCertificates.AddRange(entityDescriptor.IdPSsoDescriptor.SigningCertificates);

                            if (!string.IsNullOrWhiteSpace(authConfig.Saml2.SigningCertificateFile))
                            {
                                // Authentication requests are signed only when a certificate file
                                // was given to sign with.
                                saml2Config.SignAuthnRequest = true;
                            }
                        }
                        else
                        {
                            // Failing here keeps SAML2 from running without an allowed issuer or
                            // validation certificates.
                            throw new Exception("IdPSsoDescriptor not loaded from metadata.");
                        }
                    });

                    // Sliding expiration renews the session cookie's lifetime while the user stays
                    // active.
                    services.AddSaml2(slidingExpiration: true);
                    services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
                    // Same accessor, claims transformer and Graph client registrations as the
                    // Windows branch.
                    services.AddTransient<IClaimsTransformation, ClaimsTransformer>();

#pragma warning disable MA0045 // Do not use blocking calls in a sync method
                    services.AddScoped(_ => new GraphServiceClient(new DummyAuthenticationProvider()));
#pragma warning restore MA0045 // Do not use blocking calls in a sync method
                }
                break;

            case AuthenticationTypes.OAUTH2:
                // If OAuthProvider is null no handler is registered, but the accessor and Graph
                // client after this block still are.
                if (authConfig.OAuthProvider != null)
                {
                    OAuthProvider? oauth = authConfig.OAuthProvider;

                    // The cookie is the default scheme for authenticating and signing in, while
                    // challenges go to OpenID Connect, so an unauthenticated request is redirected
                    // to the provider and the outcome is stored in the cookie.
                    services.AddAuthentication(options =>
                        {
                            options.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                            options.DefaultChallengeScheme = OpenIdConnectDefaults.AuthenticationScheme;
                            options.DefaultSignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                        })
                        .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme, options =>
                        {
                            // The 8-hour lifetime is extended on activity because of
                            // SlidingExpiration; SameSite None lets the cookie be sent on
                            // cross-site requests, and browsers accept SameSite None only on
                            // Secure cookies, which SecurePolicy Always guarantees.
                            options.LoginPath = "/auth/login";
                            options.LogoutPath = "/auth/logout";
                            options.ExpireTimeSpan = TimeSpan.FromHours(8);
                            options.SlidingExpiration = true;
                            options.Cookie.HttpOnly = true;
                            options.Cookie.SameSite = SameSiteMode.None;
                            options.Cookie.SecurePolicy = CookieSecurePolicy.Always;

                        })
                        .AddOpenIdConnect(OpenIdConnectDefaults.AuthenticationScheme, options =>
                        {
                            options.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;

                            options.Authority = oauth.Authority;
                            options.ClientId = oauth.ClientId;
                            options.ClientSecret = oauth.ClientSecret;
                            // Authorization code flow; SaveTokens keeps the issued tokens in the
                            // cookie's authentication properties, and the user-info endpoint is
                            // queried for further claims after the code exchange.
                            options.ResponseType = "code";
                            options.UsePkce = false;
                            options.SaveTokens = true;
                            
                            options.GetClaimsFromUserInfoEndpoint = true;

                            options.CallbackPath = oauth.CallbackPath;

                            // The default scopes are cleared so exactly the configured list is
                            // requested: Scopes ["openid", "email"] yields "openid email" and
                            // nothing more.
                            options.Scope.Clear();
                            foreach (string scope in oauth.Scopes)
                            {
                                options.Scope.Add(scope);
                            }

                            // A token is accepted only when it comes from one of ValidIssuers, is
                            // addressed to the client id, is within its lifetime and carries a
                            // valid signature.
                            options.TokenValidationParameters = new TokenValidationParameters
                            {
                                ValidateIssuer = true,
                                ValidIssuers = oauth.ValidIssuers,
                                ValidateAudience = true,
                                ValidAudience = oauth.ClientId,
                                ValidateLifetime = true,
                                ValidateIssuerSigningKey = true,
                            };

                            // Guarantees an events object exists before its current handler is
                            // read.
                            options.Events ??= new OpenIdConnectEvents();
                            Func<TokenValidatedContext, Task>? existingOnTokenValidatedHandler = options.Events.OnTokenValidated;
                            // Same enrichment as the AD branch, except that the original handler
                            // runs outside the try and may be null, and the "ipaddr" claim is
                            // optional here.
                            options.Events.OnTokenValidated = async ctx =>
                            {
                                // Invoke any original handler first
                                if (existingOnTokenValidatedHandler != null)
                                {
                                    await existingOnTokenValidatedHandler(ctx);
                                }

                                try
                                {
                                    using IServiceScope scope = ctx.HttpContext.RequestServices.GetRequiredService<IServiceScopeFactory>().CreateScope();
                                    SecurityService securityService = scope.ServiceProvider.GetService<SecurityService>()!;

                                    ClaimsGroup rolesClaim = await securityService.LoadClaims(ctx.Principal!);

                                    // Start with an empty identity
                                    ClaimsIdentity identity = new();

                                    // Add ipaddr claim if present
                                    Claim? ipClaim = ctx.Principal!.FindFirst("ipaddr");
                                    if (ipClaim != null)
                                    {
                                        identity.AddClaim(ipClaim);
                                    }
                                    
                                    // Add roles from rolesClaim
                                    foreach (Claim newClaim in rolesClaim.Claims)
                                    {
                                        identity.AddClaim(newClaim);
                                    }

                                    // Add special IsGlobalAdmin claim if applicable
                                    if (rolesClaim.HasGlobalAdmin())
                                    {
                                        identity.AddClaim(new Claim("IsGlobalAdmin", "1"));
                                    }

                                    // Finally, attach this enriched identity to the principal
                                    ctx.Principal!.AddIdentity(identity);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex, "Error on user login");
                                    throw;
                                }
                            };
                        });
                }

                // Placed outside the OAuthProvider check, so registered for every OAUTH2
                // configuration.
                services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
                // This sign-in gets no Graph token: the directory import reads the Graph at
                // DownstreamApi:BaseUrl without authorization, as under Windows and SAML2.
                services.AddScoped(_ => new GraphServiceClient(new DummyAuthenticationProvider(), Configuration.GetValue<string>("DownstreamApi:BaseUrl")));

                break;

            default:
                break;
        }

        services.AddControllers();

        // A global AuthorizeFilter makes every MVC controller and view require an authenticated
        // user unless an action opts out with AllowAnonymous; AddMicrosoftIdentityUI adds
        // Microsoft Identity Web's sign-in and sign-out pages.
        _ = services.AddControllersWithViews(options =>
        {
            AuthorizationPolicy policy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();
            options.Filters.Add(new Microsoft.AspNetCore.Mvc.Authorization.AuthorizeFilter(policy));
        }).AddMicrosoftIdentityUI();

        services.AddAuthorization(options =>
        {
            // Each policy pairs a name that code can ask for with a ModuleRequirement for one
            // Modules value; the handlers that evaluate these requirements are registered as
            // singletons further down.
            options.AddPolicy("AppValidation", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.Login));
            });

            options.AddPolicy("AppZoneSelection", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.Zoneselection));
            });

            options.AddPolicy("AppOverview", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.DisplayOverview));
            });

            options.AddPolicy("AppReporting", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.Reporting));
            });

            options.AddPolicy("AppReportingCustom", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.ReportingCustom));
            });

            options.AddPolicy("AppAdmin", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.Admin));
            });

            options.AddPolicy("AppAdmin", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.Admin));
            });

            options.AddPolicy("AppMonitor", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.Monitor));
            });

            options.AddPolicy("AppImportBatch", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.Upload));
            });

            options.AddPolicy("AppDocReview", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.DocumentReview));
            });

            options.AddPolicy("ClaimGlobalAdmin", policy =>
            {
                policy.Requirements.Add(new GlobalAdminRequirement());
            });

            // A policy passes only if all of its requirements succeed, so this one needs both the
            // MonitorLog module and global admin.
            options.AddPolicy("AppMonitorLog", policy =>
            {
                policy.Requirements.Add(new ModuleRequirement(Modules.MonitorLog));
                policy.Requirements.Add(new GlobalAdminRequirement());
            });
        });

        // SecurityService is transient, matching the short-lived scope the token handlers above
        // create to resolve it.
        _ = services.AddTransient<SecurityService>();

        _ = services.AddTransient<UploadBatchService>();

        _ = services.AddTransient<ProjectManager>();

        _ = services.AddTransient<MonitorService>();

        _ = services.AddTransient<ReportingService>();
        _ = services.AddTransient<IReportCatalogService, ReportCatalogService>();
        _ = services.AddTransient<IReportExecutionService, ReportExecutionService>();
        _ = services.AddTransient<IReportConnectionStringProvider, ReportConnectionStringProvider>();
        // In Blazor Server a scoped service lives for one circuit, so user settings, the spinner,
        // local storage and zip handling are kept per connected user session.
        _ = services.AddScoped<IUserSettingsService, UserSettingsService>();
        // One ApplicationSettings instance built from Program.LevelSwitch is shared by the whole
        // process.
        _ = services.AddSingleton(new ApplicationSettings(Program.LevelSwitch));

        // These handlers evaluate the requirements added to the policies above; as singletons, one
        // instance of each serves all requests.
        _ = services.AddSingleton<IAuthorizationHandler, ModuleRequirementHandler>();
        _ = services.AddSingleton<IAuthorizationHandler, GeneralClaimRequirementHandler>();
        _ = services.AddSingleton<IAuthorizationHandler, GlobalAdminRequirementHandler>();

        _ = services.AddScoped<SpinnerService>();

        _ = services.AddScoped<LocalStorage>();

        _ = services.AddScoped<ZipHandlingService>();

        // The host starts MonitorLogHostedService at startup and stops it at shutdown;
        // IMonitorLogWorker is a single shared instance.
        _ = services.AddHostedService<MonitorLogHostedService>();
        _ = services.AddSingleton<IMonitorLogWorker, MonitorLogWorker>();

        _ = services.AddTelerikBlazor();
        // Replaces Telerik's string localizer with SampleResxLocalizer, one instance for all
        // users.
        _ = services.AddSingleton(typeof(ITelerikStringLocalizer), typeof(SampleResxLocalizer));

        // Timings are in milliseconds: a toast fades in for 500, stays 6000 and fades out for 500,
        // about 7 seconds in all; at most 3 show at once, newest on top, and an identical toast
        // isn't shown twice.
        _ = services.AddMatToaster(config =>
        {
            config.Position = MatBlazor.MatToastPosition.BottomRight;
            config.PreventDuplicates = true;
            config.NewestOnTop = true;
            config.ShowCloseButton = true;
            config.MaximumOpacity = 100;
            config.ShowTransitionDuration = 500;
            config.VisibleStateDuration = 6000;
            config.HideTransitionDuration = 500;
            config.MaxDisplayedToasts = 3;
            config.ShowProgressBar = false;
        });

        _ = services.AddBlazorModal();

        services.AddLocalization(options => options.ResourcesPath = "Resources");

        // Only English and Dutch are supported; a culture outside this list is ignored by the
        // providers below.
        List<System.Globalization.CultureInfo> supportedCultures =
        [
            new System.Globalization.CultureInfo("en"),
            new System.Globalization.CultureInfo("nl"),
        ];

        services.Configure<RequestLocalizationOptions>(options =>
        {
            // Dutch is used unless the query string (for example ?culture=en) or the culture
            // cookie picks another supported culture. Replacing the provider list drops the
            // default Accept-Language provider, so the browser's language setting has no effect.
            options.DefaultRequestCulture = new RequestCulture("nl");
            options.SupportedCultures = supportedCultures;
            options.SupportedUICultures = supportedCultures;

            options.RequestCultureProviders =
            [
                new QueryStringRequestCultureProvider(),
                new CookieRequestCultureProvider()
            ];
        });

        // Configure HSTS options
        services.AddHsts(options =>
        {
            // UseHsts in Configure emits these values: one year, subdomains included, marked for
            // preload. By default UseHsts doesn't send the header for localhost.
            options.Preload = true;
            options.IncludeSubDomains = true;
            options.MaxAge = TimeSpan.FromDays(365);
        });

        _ = services.AddRazorPages();

        // The consent handler lets components deal with consent and token acquisition exceptions
        // from Microsoft Identity Web.
        _ = services.AddServerSideBlazor().AddMicrosoftIdentityConsentHandler()
            .AddCircuitOptions(o => { });

        // 104857600 is 100 × 1024 × 1024 bytes; this limit applies only when hosted in IIS.
        services.Configure<IISServerOptions>(options =>
        {
            options.MaxRequestBodySize = 104857600; // Set the maximum request body size in bytes (e.g., 100 MB)
        });

        // Applies to messages clients send over SignalR hubs, including the Blazor Server circuit,
        // so large payloads from components aren't cut off by the default limit of 32 KB.
        services.Configure<HubOptions>(options =>
        {
            options.MaximumReceiveMessageSize = 102400000; // 100 MB
        });

        // One RefreshDisplayService is shared by all users and circuits.
        services.AddSingleton<RefreshDisplayService>();
    }

    // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        // Security headers are added only when AddSecurityHeaders is true; the middleware is
        // registered before everything else so its headers reach every response, including static
        // files and error pages.
        if (Configuration.GetValue<bool>("AddSecurityHeaders"))
        {
            HeaderPolicyCollection policyCollection = new HeaderPolicyCollection()
                    .AddFrameOptionsDeny()
                    .AddContentTypeOptionsNoSniff()
                    .AddStrictTransportSecurityMaxAgeIncludeSubDomainsAndPreload(maxAgeInSeconds: 60 * 60 * 24 * 365) // maxage = one year in seconds
                    .AddReferrerPolicyNoReferrer()
                    .RemoveServerHeader()
                    .AddPermissionsPolicy(builder =>
                    {
                        _ = builder.AddAccelerometer().None();
                        _ = builder.AddAutoplay().None();
                        _ = builder.AddCamera().None();
                        _ = builder.AddEncryptedMedia().None();
                        // Fullscreen is the only feature allowed for all origins; every other
                        // listed feature is disabled.
                        _ = builder.AddFullscreen().All();
                        _ = builder.AddGeolocation().None();
                        _ = builder.AddGyroscope().None();
                        _ = builder.AddMagnetometer().None();
                        _ = builder.AddMicrophone().None();
                        _ = builder.AddMidi().None();
                        _ = builder.AddPayment().None();
                        _ = builder.AddPictureInPicture().None();
                        _ = builder.AddSyncXHR().None();
                        _ = builder.AddUsb().None();
                    })
                    .AddContentSecurityPolicy(builder =>
                    {
                        // Resources may come only from the site itself, images and fonts may also
                        // use data: URIs, inline styles are allowed, and the one extra script
                        // allowed is the one matching the hash; the page may neither be framed nor
                        // frame others.
                        _ = builder.AddFrameAncestors().None();
                        _ = builder.AddDefaultSrc().Self();
                        _ = builder.AddBaseUri().Self();
                        _ = builder.AddFormAction().Self();
                        _ = builder.AddImgSrc().Self().Data();
                        _ = builder.AddObjectSrc().None();
                        _ = builder.AddScriptSrc().Self()
                        .WithHash256("uZSu7Uws+tBUS+uSSQHl8fsbAnZwLSuv9r/V3y10hcs=") //used by microsoft copy code button
                        ;
                        _ = builder.AddStyleSrc().Self().UnsafeInline();
                        _ = builder.AddFontSrc().Self().Data();
                        _ = builder.AddConnectSrc().Self();
                        _ = builder.AddFrameSrc().None();
                    }, asReportOnly: true);

            // Because of asReportOnly the policy is sent as Content-Security-Policy-Report-Only,
            // so browsers report violations without blocking them.
            _ = app.UseSecurityHeaders(policyCollection);
        }

        // Uses the RequestLocalizationOptions configured in ConfigureServices; placed early so the
        // culture is set before later middleware and components run.
        _ = app.UseRequestLocalization(app.ApplicationServices.GetService<Microsoft.Extensions.Options.IOptions<RequestLocalizationOptions>>()!.Value);

        // Configure the HTTP request pipeline.

        _ = app.UseExceptionHandler("/Home/Error");
        _ = app.UseHsts();

        // Static files are served before routing and authentication, so they need no sign-in.
        _ = app.UseHttpsRedirection();
        _ = app.UseStaticFiles();

        _ = app.UseRouting();
        // Reads the type stored during ConfigureServices; only SAML2 needs extra middleware, which
        // must sit after routing and before UseAuthentication.
        switch (Global.AuthenticationType)
        {
            case AuthenticationTypes.SAML2:
                _ = app.UseSaml2();
                break;

            case AuthenticationTypes.AD:
            case AuthenticationTypes.Windows:
            default:
                break;
        }

        // Authentication must come before authorization so policies see the signed-in user; the
        // request log and LogUserNameMiddleware come after both, so the user is already known when
        // they run.
        _ = app.UseAuthentication();
        _ = app.UseAuthorization();

        // Serilog request log
        _ = app.UseSerilogRequestLogging();

        // Add user name logging middleware
        _ = app.UseMiddleware<LogUserNameMiddleware>();

        // Controllers and the Blazor hub are mapped, and any other path falls back to the _Host
        // page so Blazor can route it in the browser.
        _ = app.UseEndpoints(endpoints =>
        {
            _ = endpoints.MapControllers();
            _ = endpoints.MapBlazorHub();
            _ = endpoints.MapFallbackToPage("/_Host");
        });

        Global.ExecutingAssembly = ExecutingAssembly.Portal;

        // Set Aspose
        _ = new Aspose.Pdf.License().SetLicense("Aspose.Total.NET.lic");
        // Each Aspose product used here is licensed separately, all from the same license file,
        // once while the pipeline is being built.
        _ = new Aspose.Cells.License().SetLicense("Aspose.Total.NET.lic");
        _ = new Aspose.Imaging.License().SetLicense("Aspose.Total.NET.lic");
    }
}
