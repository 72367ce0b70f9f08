/*
 * Builds and serves this application's SAML2 service provider metadata at the Metadata route,
 * reachable without sign-in. The injected Saml2Configuration supplies the entity settings. Each
 * request builds an entity descriptor whose endpoint URLs come from the request's own scheme and
 * host, adds the signing certificate when one is configured, and returns the serialized metadata.
 * Requests get 400 unless the global authentication type is SAML2.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using CECommon;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using ITfoxtec.Identity.Saml2.Schemas;
using Serilog;
using System;

namespace CyteNix.Controllers
{
    [AllowAnonymous]
    [Route("Metadata")]
    public class MetadataController : Controller
    {
        private readonly Saml2Configuration config;

        public MetadataController(IOptions<Saml2Configuration> configAccessor)
        {
            // IOptions hands over the configured value once, so a reload of the options source
            // does not reach this instance.
            config = configAccessor.Value;
        }

        public IActionResult Index()
        {
            // Any other authentication type gets 400 Bad Request, so metadata is published only in
            // SAML2 mode.
            if (Global.AuthenticationType != AuthenticationTypes.SAML2)
            {
                return BadRequest();
            }

            var baseAddress = new Uri($"{Request.Scheme}://{Request.Host.ToUriComponent()}/");

            // Identity settings come from the injected configuration; only the service provider
            // endpoints and options are set here.
            var entityDescriptor = new EntityDescriptor(config)
            {
                ValidUntil = 365,
                SPSsoDescriptor = new SPSsoDescriptor
                {
                    AssertionConsumerServices = new[]
                    {
                        new AssertionConsumerService
                        {
                            // Identity providers post assertions to Auth/AssertionConsumerService
                            // on the same host, and the descriptor asks for signed assertions and
                            // X.509 subject name IDs.
                            Binding = ProtocolBindings.HttpPost,
                            Location = new Uri(baseAddress, "Auth/AssertionConsumerService")
                        }
                    },
                    WantAssertionsSigned = true,
                    NameIDFormats = new[] { NameIdentifierFormats.X509SubjectName },
                    SingleLogoutServices = new[]
                    {
                        new SingleLogoutService
                        {
                            // Logout requests arrive at Auth/SingleLogout and logout responses go
                            // to Auth/LoggedOut, both by HTTP POST.
                            Binding = ProtocolBindings.HttpPost,
                            Location = new Uri(baseAddress, "Auth/SingleLogout"),
                            ResponseLocation = new Uri(baseAddress, "Auth/LoggedOut")
                        }
                    }
                }
            };

            // Without a signing certificate, the metadata carries no signing key.
            if (this.config.SigningCertificate != null)
            {
                entityDescriptor.SPSsoDescriptor.SigningCertificates = new[] { this.config.SigningCertificate };
            }

            // Serializes the descriptor to metadata XML and wraps it as the action result.
            return new Saml2Metadata(entityDescriptor).CreateMetadata().ToActionResult();
        }
        private IEnumerable<RequestedAttribute> CreateRequestedAttributes()
        {
            yield return new RequestedAttribute("urn:oid:2.5.4.4", true, "urn:oasis:names:tc:SAML:2.0:attrname-format:basic");
            yield return new RequestedAttribute("urn:oid:2.5.4.3", false, "urn:oasis:names:tc:SAML:2.0:attrname-format:basic");
        }
    }

}
