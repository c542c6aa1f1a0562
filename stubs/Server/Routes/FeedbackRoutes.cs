// Stand-in for the back end's feedback route: POST https://api.example/stage/myIB/api/Feedback/send (JSON
// FeedbackData { User, UserDeviceInfo, Content }, with the session cookie) is kept in "feedback" with the
// calling user; Status 0 (OK) when stored, 2 (ERROR) for an empty text.
using System;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class FeedbackRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            store.Route("stage/myIB/api/Feedback/send", null, call =>
            {
                if (!(call.BodyJson is JsonObject body) || string.IsNullOrWhiteSpace(body.Str("Content")))
                    return Reply.Json(new { Status = 2, StatusText = "ERROR", Description = "The feedback text is empty" }, 400);
                var feedback = body.Copy();
                feedback["Id"] = call.Store.NextId("feedback", "Id");
                feedback["SentBy"] = call.Email;
                feedback["Received"] = DateTime.UtcNow.ToString("o");
                call.Store.Section("feedback").Add(feedback);
                return new JsonObject { ["Status"] = 0, ["StatusText"] = "OK", ["Description"] = "Feedback stored", ["Code"] = feedback["Id"]?.DeepClone() };
            }, hosts: new[] { Hosts.Api });
        }
    }
}
