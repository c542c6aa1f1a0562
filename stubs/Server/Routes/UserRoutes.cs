// Stand-in for the portal's user routes: the profile page the app cuts its UserOutput from, and
// myIB's User.svc details.
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class UserRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // UserService.GetUserInfo takes the text after "myDravevioUserProfile = " and drops the last two
            // characters, so the page must end with exactly "<json>;\n".
            app.MapGet("/mvc/user/getCurrentUserGlobalVariables", (HttpContext http) =>
            {
                var user = store.UserFor(http);
                var profile = ProfileOf(user);
                var page = new StringBuilder();
                page.Append("<!DOCTYPE html>\n<html>\n<head><title>Customer portal</title></head>\n<body>\n");
                page.Append("<script type=\"text/javascript\">\n");
                page.Append("var myDravevioContextPath = \"/\";\n");
                page.Append("var myDravevioLanguage = \"en\";\n");
                page.Append("var myDravevioUserProfile = ").Append(Json.Serialize(profile)).Append(";\n");
                return Reply.Text(page.ToString(), "text/html; charset=utf-8");
            }).RequireHost(Hosts.Portals);

            store.Route("myib-route", "/User.svc/details/{email}", call =>
            {
                var user = call.Store.FindUser(call["email"]);
                if (user == null)
                {
                    return new JsonObject
                    {
                        ["Status"] = "ERROR", ["ResponseStatus"] = "ERROR", ["StatusText"] = "User not found",
                        ["Description"] = "No user " + call["email"], ["User"] = null,
                    };
                }
                return new JsonObject
                {
                    ["Status"] = "OK",
                    ["ResponseStatus"] = "OK",
                    ["StatusText"] = "OK",
                    ["Description"] = "",
                    ["User"] = new JsonObject
                    {
                        ["FirstName"] = user.Str("Name"),
                        ["LastName"] = user.Str("LastName"),
                        ["Email"] = user.Str("Email"),
                        ["CountryCode"] = user.Str("CountryCode"),
                        ["IsExternal"] = !user.Bool("Internal"),
                    },
                };
            });
        }

        /// <summary>UserOutput: Authenticated false without a session.</summary>
        private static JsonObject ProfileOf(JsonObject user)
        {
            if (user == null)
            {
                return new JsonObject
                {
                    ["Authenticated"] = false, ["Internal"] = false, ["Name"] = null, ["LastName"] = null,
                    ["UserName"] = null, ["Telephone"] = null, ["CountryCode"] = null,
                };
            }
            return new JsonObject
            {
                ["Authenticated"] = true,
                ["Internal"] = user.Bool("Internal"),
                ["Name"] = user.Str("Name"),
                ["LastName"] = user.Str("LastName"),
                ["UserName"] = user.Str("Email"),
                ["Telephone"] = user.Str("Telephone"),
                ["CountryCode"] = user.Str("CountryCode"),
            };
        }
    }
}
