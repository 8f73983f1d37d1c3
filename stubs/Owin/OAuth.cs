// Stand-in for Katana's OAuth bearer tokens (Microsoft.Owin.Security, .OAuth and
// UseOAuthBearerTokens): an authentication ticket is serialised, encrypted with AES and signed
// with HMAC-SHA256 under keys derived from the AccessTokenKey setting (appSettings; the start
// command writes a random one into the run folder). No key is held in code.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        public DateTimeOffset? IssuedUtc { get; set; }
        public DateTimeOffset? ExpiresUtc { get; set; }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
    }

    public interface ISecureDataFormat<TData>
    {
        string Protect(TData data);
        TData Unprotect(string protectedText);
    }

    /// <summary>
    /// Turns a ticket into URL-safe text and back; Unprotect returns null for text that was not
    /// made with the same key, was altered, or has expired.
    /// </summary>
    public class TicketDataFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private readonly byte[] _encryptionKey;
        private readonly byte[] _signingKey;

        public TicketDataFormat(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ConfigurationErrorsException("The AccessTokenKey setting is empty; the start command writes one into the run folder.");
            using (var sha = SHA256.Create())
            {
                _encryptionKey = sha.ComputeHash(Encoding.UTF8.GetBytes("encrypt:" + key));
                _signingKey = sha.ComputeHash(Encoding.UTF8.GetBytes("sign:" + key));
            }
        }

        public string Protect(AuthenticationTicket data)
        {
            var plain = new MemoryStream();
            using (var writer = new BinaryWriter(plain, Encoding.UTF8, true))
            {
                // Only the authentication type, the two times and each claim's type and value are
                // written. Katana's ticket serializer also keeps the name and role claim types,
                // each claim's issuer, value type and properties, and the other ticket properties,
                // all of which are lost here.
                writer.Write(data.Identity.AuthenticationType ?? string.Empty);
                writer.Write((data.Properties.IssuedUtc ?? DateTimeOffset.UtcNow).UtcTicks);
                writer.Write((data.Properties.ExpiresUtc ?? DateTimeOffset.MaxValue).UtcTicks);
                writer.Write(data.Identity.Claims.Count());
                foreach (var claim in data.Identity.Claims)
                {
                    writer.Write(claim.Type);
                    writer.Write(claim.Value);
                }
            }
            using (var aes = Aes.Create())
            using (var hmac = new HMACSHA256(_signingKey))
            {
                aes.Key = _encryptionKey;
                aes.GenerateIV();
                var cipher = aes.CreateEncryptor().TransformFinalBlock(plain.ToArray(), 0, (int)plain.Length);
                var body = aes.IV.Concat(cipher).ToArray();
                return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray())
                    .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            byte[] token;
            try
            {
                var text = protectedText.Replace('-', '+').Replace('_', '/');
                token = Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
            }
            catch (FormatException)
            {
                return null;
            }
            if (token.Length < 16 + 16 + 32)
                return null;
            var body = token.Take(token.Length - 32).ToArray();
            using (var hmac = new HMACSHA256(_signingKey))
            {
                var mac = hmac.ComputeHash(body);
                var diff = 0;
                for (int i = 0; i < 32; i++)
                    diff |= mac[i] ^ token[body.Length + i];
                if (diff != 0)
                    return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = _encryptionKey;
                aes.IV = body.Take(16).ToArray();
                var plain = aes.CreateDecryptor().TransformFinalBlock(body, 16, body.Length - 16);
                using (var reader = new BinaryReader(new MemoryStream(plain), Encoding.UTF8))
                {
                    var identity = new ClaimsIdentity(reader.ReadString());
                    var properties = new AuthenticationProperties
                    {
                        IssuedUtc = new DateTimeOffset(reader.ReadInt64(), TimeSpan.Zero),
                        ExpiresUtc = new DateTimeOffset(reader.ReadInt64(), TimeSpan.Zero)
                    };
                    for (int count = reader.ReadInt32(); count > 0; count--)
                        identity.AddClaim(new Claim(reader.ReadString(), reader.ReadString()));
                    // Katana's TicketDataFormat does not check expiry; its bearer authentication
                    // handler does. Here Unprotect itself returns null for an expired ticket.
                    if (properties.ExpiresUtc < DateTimeOffset.UtcNow)
                        return null;
                    return new AuthenticationTicket(identity, properties);
                }
            }
        }
    }
}

namespace Microsoft.Owin.Security.OAuth
{
    public static class OAuthDefaults
    {
        public const string AuthenticationType = "Bearer";
    }

    public class OAuthAuthorizationServerOptions
    {
        public OAuthAuthorizationServerOptions()
        {
            AuthenticationType = OAuthDefaults.AuthenticationType;
        }

        public string AuthenticationType { get; set; }
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }
    }

    /// <summary>
    /// The bearer-token options that UseOAuthBearerTokens switched on, for the host and for
    /// HostAuthenticationFilter to read tokens with.
    /// </summary>
    public static class OAuthBearerAuthentication
    {
        public static OAuthAuthorizationServerOptions Options { get; internal set; }

        /// <summary>
        /// The identity carried by an "Authorization: Bearer" header value, or null.
        /// </summary>
        public static ClaimsIdentity Authenticate(string authorization)
        {
            const string scheme = "Bearer ";
            if (Options == null || authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                return null;
            var ticket = Options.AccessTokenFormat.Unprotect(authorization.Substring(scheme.Length).Trim());
            return ticket == null ? null : ticket.Identity;
        }
    }
}

namespace Owin
{
    public static class OAuthAuthorizationServerExtensions
    {
        /// <summary>
        /// Katana adds the authorization server, with its token endpoint, and the bearer
        /// authentication middleware here. This stub only fills in a default token format and
        /// stores the options.
        /// </summary>
        public static IAppBuilder UseOAuthBearerTokens(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            if (options.AccessTokenFormat == null)
                options.AccessTokenFormat = new TicketDataFormat(ConfigurationManager.AppSettings["AccessTokenKey"]);
            OAuthBearerAuthentication.Options = options;
            app.Properties[typeof(OAuthAuthorizationServerOptions).FullName] = options;
            return app;
        }
    }
}
