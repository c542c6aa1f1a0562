// Stand-in for the sign-in service and the portal's session routes: the AD token endpoint (the app's
// sign-in stand-in posts username=<email>), Graph "me", and GetJsessionId / RefreshJssesionID on the portal.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class SessionRoutes
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static void Map(WebApplication app, Store store)
        {
            // AD knows everyone: any well-formed e-mail gets a token. The portal decides later who is a user.
            app.MapPost("/{tenant}/oauth2/v2.0/token", async (HttpContext http, string tenant) =>
            {
                if (!http.Request.HasFormContentType)
                    return Reply.Json(new { error = "invalid_request", error_description = "Expected a form body." }, 400);
                var form = await http.Request.ReadFormAsync();
                string email = form["username"];
                email = email?.Trim();
                if (string.IsNullOrEmpty(email) || !EmailPattern.IsMatch(email))
                    return Reply.Json(new { error = "invalid_grant", error_description = "AADSTS50034: The user account does not exist in the " + tenant + " directory." }, 400);
                return Reply.Json(new
                {
                    access_token = store.IssueAccessToken(email),
                    token_type = "Bearer",
                    expires_in = (int)Store.TokenLifetime.TotalSeconds,
                    scope = "User.Read",
                });
            }).RequireHost(Hosts.Login);

            app.MapGet("/v1.0/me", (HttpContext http) =>
            {
                var email = store.EmailForAccessToken(Store.BearerOf(http));
                if (email == null)
                    return Reply.Json(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is empty or invalid." } }, 401);
                string first, last;
                lock (store.Sync)
                {
                    var user = store.FindUser(email);
                    first = user.Str("Name");
                    last = user.Str("LastName");
                }
                if (string.IsNullOrEmpty(first) && string.IsNullOrEmpty(last))
                {
                    // Not a portal user: AD still has a name, made from the address ("jan.kowalski" -> "Jan Kowalski").
                    var words = email.Split('@')[0].Split('.', '_', '-').Where(w => w.Length > 0)
                        .Select(w => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(w)).ToArray();
                    first = words.FirstOrDefault() ?? email;
                    last = string.Join(" ", words.Skip(1));
                }
                return Reply.Json(new
                {
                    id = Guid.NewGuid().ToString(),
                    displayName = (first + " " + last).Trim(),
                    givenName = first,
                    surname = last,
                    mail = email,
                    userPrincipalName = email,
                });
            }).RequireHost(Hosts.Graph);

            // The portal swaps an AD access token for a session of one of its users.
            app.MapPost("/GetJsessionId", (HttpContext http) =>
            {
                var email = store.EmailForAccessToken(Store.BearerOf(http));
                bool known;
                lock (store.Sync) known = email != null && store.FindUser(email) != null;
                if (!known)
                    return Reply.Json(new { Status = "ERROR", StatusText = "Unauthorized", Description = email == null ? "Invalid access token" : "Not a portal user: " + email }, 401);
                return Reply.Json(new { JSessionId = store.OpenSession(email), ExpiresIn = (int)Store.SessionLifetime.TotalSeconds });
            }).RequireHost(Hosts.Portals);

            // A new session for the caller's user; the old one stays valid until it expires.
            app.MapPost("/RefreshJssesionID", (HttpContext http) =>
            {
                var user = store.UserFor(http);
                if (user == null)
                    return Reply.Json(new { Status = "ERROR", StatusText = "Unauthorized", Description = "No valid session" }, 401);
                return Reply.Json(new { JSessionId = store.OpenSession(user.Str("Email")), ExpiresIn = (int)Store.SessionLifetime.TotalSeconds });
            }).RequireHost(Hosts.Portals);
        }
    }
}
