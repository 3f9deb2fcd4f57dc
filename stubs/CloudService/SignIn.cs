// Stand-in for the maker's cloud service: licences, access tokens with expiry, the refresh cookie and the service's clock.
using System;
using System.Linq;
using System.Net;
using System.Text;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CloudService
{
    /// <summary>
    /// Refusals carry the codes the app's wrapper acts on: SEC_05 (token not valid: sign in again
    /// with the licence), SEC_06 (licence expired: renew it), SEC_07 (licence revoked or unknown).
    /// </summary>
    internal sealed class SignIn
    {
        private readonly Store _store;

        public SignIn(Store store)
        {
            _store = store;
        }

        public void Map(CloudServer server)
        {
            server.Map("POST", "gnos/api/license", IssueLicence, anonymous: true);
            server.Map("PUT", "gnos/api/license", RenewLicence, anonymous: true);
            server.Map("GET", "gnos/api/device/token", IssueToken, anonymous: true);
            server.Map("GET", "gnos/api/dtsvc", call => DateTimeOffset.UtcNow, anonymous: true);
        }

        /// <summary>The sign-in of the call's access token: "GNOS" on gnos paths, "Bearer" on the others.</summary>
        public Session Authenticate(Call call)
        {
            var scheme = call.Path.StartsWith("gnos/", StringComparison.OrdinalIgnoreCase) ? "GNOS" : "Bearer";
            if (!string.Equals(call.Scheme, scheme, StringComparison.OrdinalIgnoreCase) || call.Credentials == null || !_store.Tokens.TryGetValue(call.Credentials, out var session))
            {
                throw Refuse("SEC_05", $"A valid {scheme} access token is needed");
            }

            if (session.Expires <= DateTimeOffset.UtcNow)
            {
                throw Refuse("SEC_05", "The access token has expired");
            }

            Check(session.Licence);
            return session;
        }

        private object IssueLicence(Call call)
        {
            var request = call.Read<AppLicenseRequestModel>();
            var licence = Store.NewSecret();
            _store.Licences[licence] = new Licence
            {
                ClientID = call.Read<ClientLicense>().ClientID,
                Issued = DateTimeOffset.UtcNow,
                Expires = DateTimeOffset.UtcNow.AddDays(_store.Settings.LicenceDays),
                HIIDs = request.HearingInstruments?.Select(h => h.HIID).ToList() ?? new System.Collections.Generic.List<string>(),
            };
            Console.WriteLine("Licence issued for {0}", string.Join(", ", _store.Licences[licence].HIIDs));
            return new ClientLicense { License = licence, ClientID = _store.Licences[licence].ClientID };
        }

        /// <summary>Renews a licence (sent as issued or in Base64); the old one is superseded and its tokens move to the new one.</summary>
        private object RenewLicence(Call call)
        {
            var sent = call.Read<ClientLicense>().License ?? "";
            var old = _store.Licences.ContainsKey(sent) ? sent : FromBase64(sent);
            if (old == null || !_store.Licences.TryGetValue(old, out var licence) || licence.State != LicenceState.Active)
            {
                throw Refuse("SEC_07", "The licence is not known or no longer valid");
            }

            var renewed = Store.NewSecret();
            _store.Licences[renewed] = new Licence
            {
                ClientID = licence.ClientID,
                Issued = DateTimeOffset.UtcNow,
                Expires = DateTimeOffset.UtcNow.AddDays(_store.Settings.LicenceDays),
                HIIDs = licence.HIIDs,
                Challenges = licence.Challenges,
            };
            licence.State = LicenceState.Renewed;
            foreach (var session in _store.Tokens.Values.Where(s => s.Licence == old))
            {
                session.Licence = renewed;
            }

            return new ClientLicense { License = renewed, IsRenewal = true, ClientID = licence.ClientID };
        }

        /// <summary>A token for a licence (Basic) or for a refresh token (cookie), which is used up.</summary>
        private object IssueToken(Call call)
        {
            string licence;
            var refresh = call.Cookie("RefreshToken");
            if (string.Equals(call.Scheme, "Basic", StringComparison.OrdinalIgnoreCase))
            {
                licence = FromBase64(call.Credentials) ?? throw Refuse("SEC_07", "The licence is not known");
            }
            else if (refresh != null)
            {
                var used = _store.Tokens.FirstOrDefault(t => t.Value.RefreshToken == refresh);
                if (used.Key == null)
                {
                    throw Refuse("SEC_05", "The refresh token is not valid");
                }

                _store.Tokens.Remove(used.Key);
                licence = used.Value.Licence;
            }
            else
            {
                throw Refuse("SEC_05", "Sign in with a licence or a refresh token");
            }

            Check(licence);
            var token = new Token
            {
                AccessToken = Store.NewSecret(),
                RefreshToken = Store.NewSecret(),
                ExpirationDate = DateTimeOffset.UtcNow.AddMinutes(_store.Settings.TokenMinutes),
            };
            _store.Tokens[token.AccessToken] = new Session { Licence = licence, RefreshToken = token.RefreshToken, Expires = token.ExpirationDate };
            return token;
        }

        private void Check(string key)
        {
            if (key == null || !_store.Licences.TryGetValue(key, out var licence) || licence.State != LicenceState.Active)
            {
                throw Refuse("SEC_07", "The licence is revoked or not known");
            }

            if (licence.Expires <= DateTimeOffset.UtcNow)
            {
                throw Refuse("SEC_06", "The licence has expired");
            }
        }

        private static string FromBase64(string text)
        {
            try
            {
                return text == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static CloudError Refuse(string code, string message) => new CloudError(HttpStatusCode.Unauthorized, code, message);
    }
}
