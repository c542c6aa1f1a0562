// Stand-in for the back end's service routes: recommended services (RS) and service events (SE) of an
// installation (registration for external and internal users, lists and details), the dictionaries their
// forms use (service and problem types per CID, people lookup, CID names), the notification posts, and the
// attachment upload (the payment dictionary, attachment lists and downloads are ProductRoutes' and
// SiteRoutes'). Answers from and writes to data.json
// "recommendedServices", "serviceEvents", "documents", "notifications" and "dictionaries"; an uploaded file is
// written to a temporary folder of the server process and its document names it by full path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class ServiceRoutes
    {
        /// <summary>Where uploaded files go (one folder per server process; data.json's files stay untouched).</summary>
        private static readonly string UploadDirectory = Path.Combine(Path.GetTempPath(), "altavel-server-uploads-" + Environment.ProcessId);

        public static void Map(WebApplication app, Store store)
        {
            // ---- external users (servis-sites) ----

            // NewRecommendedServiceOutput; form: installationId, serviceDate, description.
            store.Route("servis-sites", "RegisterRecommendedService", call =>
            {
                var product = call.Store.FindProduct(call["installationId"]);
                var refusal = RefuseRegistration(call, product, "ADD_RS", call["description"]);
                if (refusal != null) return refusal;
                var id = call.Store.NextId("recommendedServices", "Id");
                call.Store.Section("recommendedServices").Add(new JsonObject
                {
                    ["Id"] = id,
                    ["InstallationId"] = product.Str("InstallationId"),
                    ["TypeCode"] = "",
                    ["Status"] = "OPEN",
                    ["PlannedDate"] = call["serviceDate"],
                    ["Comment"] = call["description"],
                    ["CreatedBy"] = call.Email,
                    ["CreationDate"] = Today(),
                    ["IsForCase"] = false,
                    ["NotificationEmails"] = new JsonArray(),
                    ["ManualPrice"] = "",
                    ["ManualHours"] = "",
                    ["IsExternallyVisible"] = true,
                });
                return Registered("Recommended service registered", id);
            });

            // NewServiceEventOutput; form: installationId, serviceDate, shortDescription, orderNumber.
            store.Route("servis-sites", "RegisterServiceEvent", call =>
            {
                var product = call.Store.FindProduct(call["installationId"]);
                var refusal = RefuseRegistration(call, product, "CREATE_SE", call["shortDescription"]);
                if (refusal != null) return refusal;
                var id = call.Store.NextId("serviceEvents", "Id");
                call.Store.Section("serviceEvents").Add(new JsonObject
                {
                    ["Id"] = id,
                    ["InstallationId"] = product.Str("InstallationId"),
                    ["Date"] = call["serviceDate"],
                    ["TypeCode"] = "",
                    ["PaymentCode"] = "",
                    ["ServiceEngineerId"] = null,
                    ["ProblemTypeCode"] = "",
                    ["OrderNumber"] = call["orderNumber"] ?? "",
                    ["ServiceHours"] = "",
                    ["Description"] = call["shortDescription"],
                    ["Report"] = "",
                    ["StatusCode"] = "OPEN",
                    ["IsExternallyVisible"] = true,
                    ["ContractNumber"] = product.Str("ContractNumber") ?? "",
                    ["CreatedBy"] = call.Email,
                });
                return Registered("Service event registered", id);
            });

            // RecommendedServiceOutput: the installation's visible RS, oldest planned first (the app shows them reversed).
            store.Route("servis-sites", "recommended/{email}/{id}", call =>
            {
                var product = call.Store.FindProduct(call["id"]);
                var items = product == null ? new List<object>() : call.Store.Section("recommendedServices").Objects()
                    .Where(rs => Json.Same(rs.Str("InstallationId"), product.Str("InstallationId")) && rs.Bool("IsExternallyVisible"))
                    .OrderBy(rs => rs.Str("PlannedDate"), StringComparer.Ordinal)
                    .Select(rs => (object)new
                    {
                        ServiceStatus = Name(call.Store, "recommendedServiceStatuses", rs.Str("Status")),
                        ServiceType = TypeName(call.Store, rs.Str("TypeCode")),
                        ServiceCid = product.Str("Cid"),
                        PlannedDate = rs.Str("PlannedDate"),
                        PlannedRecommended = rs.Str("CreationDate"),
                        Comment = rs.Str("Comment"),
                        Attachments = Attachments(call, "RecommendedService", rs.Str("Id")),
                    }).ToList();
                return new { Total = items.Count, Page = 1, Status = "OK", StatusText = "OK", Description = "", CodeText = "", Items = items };
            });

            // ServiceEventOutput: the installation's visible SE, newest first.
            store.Route("servis-sites", "history/{email}/{id}", call =>
            {
                var product = call.Store.FindProduct(call["id"]);
                var items = product == null ? new List<object>() : call.Store.Section("serviceEvents").Objects()
                    .Where(se => Json.Same(se.Str("InstallationId"), product.Str("InstallationId")) && se.Bool("IsExternallyVisible"))
                    .OrderByDescending(se => se.Str("Date"), StringComparer.Ordinal)
                    .Select(se => (object)new
                    {
                        ServiceDate = se.Str("Date"),
                        ServiceType = TypeName(call.Store, se.Str("TypeCode")),
                        ServiceCid = product.Str("Cid"),
                        ServiceEngineer = call.Store.DictionaryValue("people", "Id", se.Str("ServiceEngineerId"), "FullName") ?? "",
                        ServiceOrder = se.Str("OrderNumber"),
                        PaymentType = Name(call.Store, "paymentTypes", se.Str("PaymentCode")),
                        ServiceReport = se.Str("Report"),
                        ShortDescription = se.Str("Description"),
                        Cid = product.Str("Cid"),
                        SerialNumber = product.Str("SerialNumber"),
                        ServisID = se.Str("Id"),
                        Attachments = Attachments(call, "ServiceEvent", se.Str("Id")),
                    }).ToList();
                return new { Total = items.Count, Page = 1, Status = "OK", StatusText = "OK", Description = "", CodeText = "", Items = items };
            });

            // ---- internal users (myIB) ----

            // AddRecommendedServiceInternalOutput; form: objectId, date, serviceTypeCode, comment (escaped by the
            // app), notificationEmails (JSON array or empty), isForCase, manualPrice, manualHours.
            store.Route("myib-recommended-service-add", "/", call =>
            {
                var product = call.Store.FindProduct(call["objectId"]);
                var refusal = RefuseInternal(call, product, "ADD_RS");
                if (refusal != null) return refusal;
                var emails = new JsonArray();
                if (!string.IsNullOrEmpty(call["notificationEmails"]))
                {
                    foreach (var email in JsonNode.Parse(call["notificationEmails"]).Strings()) emails.Add(email);
                }
                var id = call.Store.NextId("recommendedServices", "Id");
                call.Store.Section("recommendedServices").Add(new JsonObject
                {
                    ["Id"] = id,
                    ["InstallationId"] = product.Str("InstallationId"),
                    ["TypeCode"] = call["serviceTypeCode"],
                    ["Status"] = "OPEN",
                    ["PlannedDate"] = call["date"],
                    ["Comment"] = Uri.UnescapeDataString(call["comment"] ?? ""),
                    ["CreatedBy"] = call.Email,
                    ["CreationDate"] = Today(),
                    ["IsForCase"] = Json.Same(call["isForCase"], "true"),
                    ["NotificationEmails"] = emails,
                    ["ManualPrice"] = call["manualPrice"] ?? "",
                    ["ManualHours"] = call["manualHours"] ?? "",
                    ["IsExternallyVisible"] = true,
                });
                return Added("Recommended service added", id);
            });

            // AddServiceEventInternalOutput; form: date, serviceTypeCode, paymentCode, serviceEngineerId,
            // problemTypeCode, orderNumber, serviceHours, description, report.
            store.Route("myib-route", "/ServiceEvent.svc/add/{id}", call =>
            {
                var product = call.Store.FindProduct(call["id"]);
                var refusal = RefuseInternal(call, product, "CREATE_SE");
                if (refusal != null) return refusal;
                if (!call.Store.Dictionary("paymentTypes").Objects().Any(x => x.Str("Key") == call["paymentCode"]))
                    return Refused("Unknown payment type " + call["paymentCode"]);
                if (call.Store.DictionaryEntry("people", "Id", call["serviceEngineerId"]) == null)
                    return Refused("Unknown service engineer " + call["serviceEngineerId"]);
                if (!ForCid(call.Store.Dictionary("problemTypes"), product.Str("Cid")).Any(x => x.Str("Key") == call["problemTypeCode"]))
                    return Refused("Problem type " + call["problemTypeCode"] + " does not apply to " + product.Str("Cid"));
                var id = call.Store.NextId("serviceEvents", "Id");
                call.Store.Section("serviceEvents").Add(new JsonObject
                {
                    ["Id"] = id,
                    ["InstallationId"] = product.Str("InstallationId"),
                    ["Date"] = call["date"],
                    ["TypeCode"] = call["serviceTypeCode"],
                    ["PaymentCode"] = call["paymentCode"],
                    ["ServiceEngineerId"] = call["serviceEngineerId"],
                    ["ProblemTypeCode"] = call["problemTypeCode"],
                    ["OrderNumber"] = call["orderNumber"] ?? "",
                    ["ServiceHours"] = call["serviceHours"] ?? "",
                    ["Description"] = call["description"] ?? "",
                    ["Report"] = call["report"] ?? "",
                    ["StatusCode"] = "CLOSED",
                    ["IsExternallyVisible"] = true,
                    ["ContractNumber"] = product.Str("ContractNumber") ?? "",
                    ["CreatedBy"] = call.Email,
                });
                return Added("Service event added", id);
            });

            // RecommendedServiceInternalOutput: a page (startRow is 1-based) of the installation's RS, newest
            // planned first; form filters statusCode, typeCode, minPlannedDate when not empty.
            store.Route("myib-route", "/RecommendedService.svc/for-installation/{id}/{start}/{rows}", call =>
            {
                var all = call.Store.Section("recommendedServices").Objects()
                    .Where(rs => Json.Same(rs.Str("InstallationId"), call["id"]))
                    .Where(rs => string.IsNullOrEmpty(call["statusCode"]) || rs.Str("Status") == call["statusCode"])
                    .Where(rs => string.IsNullOrEmpty(call["typeCode"]) || rs.Str("TypeCode") == call["typeCode"])
                    .Where(rs => string.IsNullOrEmpty(call["minPlannedDate"]) || string.CompareOrdinal(rs.Str("PlannedDate"), call["minPlannedDate"]) >= 0)
                    .OrderByDescending(rs => rs.Str("PlannedDate"), StringComparer.Ordinal)
                    .ToList();
                var items = Page(all, call).Select(rs => new
                {
                    Id = rs.Str("Id"),
                    Date = rs.Str("PlannedDate"),
                    Type = TypeName(call.Store, rs.Str("TypeCode")),
                    Status = Name(call.Store, "recommendedServiceStatuses", rs.Str("Status")),
                    Description = rs.Str("Comment"),
                }).ToList();
                return new { Total = all.Count, Status = "OK", StatusText = "OK", Code = "2", Description = "", Items = items };
            });

            // ServiceEventInternalOutput: a page of the installation's SE, newest first; form filters typeCode,
            // minPlannedDate when not empty.
            store.Route("myib-route", "/ServiceEvent.svc/for-installation/{id}/{start}/{rows}", call =>
            {
                var all = call.Store.Section("serviceEvents").Objects()
                    .Where(se => Json.Same(se.Str("InstallationId"), call["id"]))
                    .Where(se => string.IsNullOrEmpty(call["typeCode"]) || se.Str("TypeCode") == call["typeCode"])
                    .Where(se => string.IsNullOrEmpty(call["minPlannedDate"]) || string.CompareOrdinal(se.Str("Date"), call["minPlannedDate"]) >= 0)
                    .OrderByDescending(se => se.Str("Date"), StringComparer.Ordinal)
                    .ToList();
                var start = Math.Max(1, Int(call["start"], 1));
                var items = Page(all, call).Select((se, i) => new
                {
                    Id = se.Str("Id"),
                    Date = se.Str("Date"),
                    Description = se.Str("Description"),
                    Type = TypeName(call.Store, se.Str("TypeCode")),
                    TypeCode = se.Str("TypeCode"),
                    OrderNumber = se.Str("OrderNumber"),
                    Total = all.Count.ToString(CultureInfo.InvariantCulture),
                    RowNumber = (start + i).ToString(CultureInfo.InvariantCulture),
                }).ToList();
                return new { Total = all.Count, Page = 1, Status = "OK", StatusText = "OK", Code = "2", Description = "", CodeText = "", Items = items };
            });

            // RecommendedServiceDetailsInternalOutput.
            store.Route("myib-route", "/RecommendedService.svc/details/{id}", call =>
            {
                var rs = call.Store.Find("recommendedServices", "Id", call["id"]);
                if (rs == null) return new { Status = "ERROR", Code = "1", Description = "Recommended service " + call["id"] + " not found", Item = (object)null };
                return new
                {
                    Status = "OK",
                    Code = "2",
                    Description = "",
                    Item = new
                    {
                        Type = TypeName(call.Store, rs.Str("TypeCode")),
                        PlannedDate = rs.Str("PlannedDate"),
                        Status = Name(call.Store, "recommendedServiceStatuses", rs.Str("Status")),
                        Description = rs.Str("Comment"),
                        ManualPrice = rs.Str("ManualPrice"),
                        ManualHours = rs.Str("ManualHours"),
                    },
                };
            });

            // ServiceEventDetailsInternalOutput.
            store.Route("myib-route", "/ServiceEvent.svc/details/{id}", call =>
            {
                var se = call.Store.Find("serviceEvents", "Id", call["id"]);
                if (se == null) return new { Status = "ERROR", Code = "1", Description = "Service event " + call["id"] + " not found", Item = (object)null };
                var product = call.Store.FindProduct(se.Str("InstallationId"));
                var agreement = call.Store.FindSite(product?.Str("SiteId"))?["Agreements"].Objects()
                    .FirstOrDefault(a => a.Str("ContractNumber") == se.Str("ContractNumber"));
                return new
                {
                    Status = "OK",
                    StatusText = "OK",
                    Code = "2",
                    CodeText = "",
                    Description = "",
                    Item = new
                    {
                        Id = se.Str("Id"),
                        Date = se.Str("Date"),
                        Order = se.Str("OrderNumber"),
                        Type = TypeName(call.Store, se.Str("TypeCode")),
                        TypeCode = se.Str("TypeCode"),
                        Payment = Name(call.Store, "paymentTypes", se.Str("PaymentCode")),
                        PaymentCode = se.Str("PaymentCode"),
                        ServiceEngineer = call.Store.DictionaryValue("people", "Id", se.Str("ServiceEngineerId"), "FullName") ?? "",
                        Cid = product?.Str("Cid"),
                        ServiceName = product?.Str("ProductName"),
                        ServiceHours = se.Str("ServiceHours"),
                        Description = se.Str("Description"),
                        Report = se.Str("Report"),
                        ProblemType = Name(call.Store, "problemTypes", se.Str("ProblemTypeCode")),
                        ProblemTypeCode = se.Str("ProblemTypeCode"),
                        DocumentCount = SiteRoutes.Documents(call, "ServiceEvent", se.Str("Id")).Count().ToString(CultureInfo.InvariantCulture),
                        ContractId = se.Str("ContractNumber"),
                        ContractName = agreement?.Str("Description") ?? "",
                        IsExternallyVisible = se.Bool("IsExternallyVisible") ? "true" : "false",
                    },
                };
            });

            // ---- dictionaries ----

            // ServiceTypesInternalOutput: the general types plus those of the CID.
            store.Route("myib-route", "/Dictionary.svc/service-types/{cid}", call => new
            {
                Status = "OK",
                StatusText = "OK",
                Code = "2",
                Description = "",
                Items = ForCid(call.Store.Dictionary("serviceTypes"), call["cid"]).Select(x => new { Key = x.Str("Key"), Value = x.Str("Value") }).ToList(),
            });

            // ProblemTypesOutput: the general problem types plus those of the CID.
            store.Route("myib-route", "/Dictionary.svc/problem-types/{cid}", call => new
            {
                Code = 2,
                Description = "",
                Items = ForCid(call.Store.Dictionary("problemTypes"), call["cid"]).Select(x => new { Key = x.Str("Key"), Value = x.Str("Value") }).ToList(),
            });

            // PeopleLookupOutput: people whose name, e-mail or company holds the text.
            store.Route("myib-route", "/Dictionary.svc/people-lookup/{text}", call =>
            {
                var text = (call["text"] ?? "").Trim();
                if (text.Length == 0) return new { Code = 1, Description = "Search text is empty", Items = new List<object>() };
                return new
                {
                    Code = 2,
                    Description = "",
                    Items = call.Store.Dictionary("people").Objects()
                        .Where(p => new[] { p.Str("FullName"), p.Str("Email"), p.Str("Company") }
                            .Any(f => f != null && f.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                        .Select(p => (object)new { Id = p.Str("Id"), FullName = p.Str("FullName"), Company = p.Str("Company"), Email = p.Str("Email") })
                        .ToList(),
                };
            });

            // GetCidsNamesOutput; form: cids = JSON array of CIDs.
            store.Route("myib-route", "/Dictionary.svc/product-details", call =>
            {
                var cids = string.IsNullOrEmpty(call["cids"]) ? new List<string>() : JsonNode.Parse(call["cids"]).Strings();
                var items = call.Store.Dictionary("productCatalogue").Objects()
                    .Where(p => cids.Any(c => Json.Same(c, p.Str("Cid"))))
                    .Select(p => new
                    {
                        Cid = p.Str("Cid"),
                        ProductName = p.Str("ProductName"),
                        CategoryCode = p.Str("CategoryCode"),
                        CategoryName = call.Store.DictionaryValue("categories", "Code", p.Str("CategoryCode"), "Name"),
                    }).ToList();
                return new { Code = 2, Description = "", Items = items };
            });

            // ---- notifications (JSON bodies, kept in "notifications") ----

            foreach (var kind in new[] { "recommendedService", "issue" })
            {
                store.Route("stage/myIB/api/Notification/" + kind, null, call =>
                {
                    if (call.BodyJson == null) return Reply.Json(new { Status = "ERROR", Description = "Expected a JSON body" }, 400);
                    call.Store.Section("notifications").Add(new JsonObject
                    {
                        ["Type"] = kind,
                        ["From"] = call.Email,
                        ["Date"] = Today(),
                        ["Data"] = call.BodyJson.DeepClone(),
                    });
                    return new { Status = "OK", Description = "Notification sent" };
                }, hosts: new[] { Hosts.MyIb });
            }

            // ---- attachments ----

            // UploadAttachmentFileOutput (Code 2 = stored, 1 = no right to upload to this owner, 0 = refused);
            // multipart: email, isLocalId, description, isExternallyVisible, file.
            store.Route("servis-files-uploadAttachmentFiles", "/", call =>
            {
                var ownerType = SiteRoutes.OwnerType(call["idType"]);
                var file = call.Form?.Files.FirstOrDefault();
                if (ownerType == null || file == null || file.Length == 0)
                    return new { Code = 0, CodeText = "ERROR", Status = 2, StatusText = "ERROR", Description = "Expected an idType and a file" };
                var siteId = SiteOfOwner(call.Store, ownerType, call["id"], out var found);
                if (!found)
                    return new { Code = 0, CodeText = "ERROR", Status = 2, StatusText = "ERROR", Description = ownerType + " " + call["id"] + " not found" };
                if (!MayUpload(call.User, ownerType, siteId))
                    return new { Code = 1, CodeText = "NO_RIGHTS", Status = 1, StatusText = "WARNING", Description = "No right to upload files here" };

                var name = Path.GetFileName(file.FileName.Trim('"'));
                var id = call.Store.NextId("documents", "Id");
                // Kept in a folder of this run, named by its full path: Store.FilePath and Reply.File serve it like
                // the seed files.
                var path = Path.Combine(UploadDirectory, id + "-" + name);
                Directory.CreateDirectory(UploadDirectory);
                using (var stream = File.Create(path))
                {
                    file.CopyTo(stream);
                }
                call.Store.Section("documents").Add(new JsonObject
                {
                    ["Id"] = id,
                    ["Name"] = name,
                    ["File"] = path,
                    ["FileCategory"] = Reply.ContentTypeOf(name).StartsWith("image/") ? "PHO" : "OTH",
                    ["CreationDate"] = Today(),
                    ["UpdateDate"] = Today(),
                    ["IsExternallyVisible"] = !Json.Same(call["isExternallyVisible"], "false"),
                    ["OwnerType"] = ownerType,
                    ["OwnerId"] = call["id"],
                    ["Description"] = call["description"] ?? "",
                    ["UploadedBy"] = call.Email,
                });
                return new
                {
                    Code = 2, CodeText = "OK", Status = 0, StatusText = "OK", Description = "File uploaded",
                    AttachmentId = id, FileName = name, FileSize = (int)file.Length, ContentType = Reply.ContentTypeOf(name),
                };
            });

        }

        // ---- registration checks ----

        private static object RefuseRegistration(RouteCall call, JsonObject product, string privilege, string text)
        {
            if (product == null) return Failed("Installation " + (call["installationId"] ?? call["id"]) + " not found");
            if (!HasPrivilege(call.User, privilege, product.Str("SiteId"))) return Failed("You have no right to do this on site " + product.Str("SiteId"));
            if (!DateTime.TryParseExact(call["serviceDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return Failed("The date must be written as yyyy-MM-dd");
            if (string.IsNullOrWhiteSpace(text)) return Failed("The description is empty");
            return null;
        }

        private static object RefuseInternal(RouteCall call, JsonObject product, string privilege)
        {
            if (product == null) return Refused("Installation not found");
            if (!HasPrivilege(call.User, privilege, product.Str("SiteId"))) return Refused("You have no right to do this on site " + product.Str("SiteId"));
            if (!DateTime.TryParseExact(call["date"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return Refused("The date must be written as yyyy-MM-dd");
            if (!ForCid(call.Store.Dictionary("serviceTypes"), product.Str("Cid")).Any(x => x.Str("Key") == call["serviceTypeCode"]))
                return Refused("Service type " + call["serviceTypeCode"] + " does not apply to " + product.Str("Cid"));
            return null;
        }

        private static object Registered(string description, string id) =>
            new { Status = "OK", StatusText = "OK", CodeText = "", Description = description, Items = new[] { id } };

        private static object Failed(string description) =>
            new { Status = "ERROR", StatusText = "ERROR", CodeText = "", Description = description, Items = new string[0] };

        private static object Added(string description, string id) =>
            new { Item = int.Parse(id, CultureInfo.InvariantCulture), Status = "OK", StatusText = "OK", Code = "2", CodeText = "", Description = description };

        private static object Refused(string description) =>
            new { Item = 0, Status = "ERROR", StatusText = "ERROR", Code = "1", CodeText = "ERROR", Description = description };

        /// <summary>A user's privilege on a site: "*" holds those of every site.</summary>
        private static bool HasPrivilege(JsonObject user, string privilege, string siteId)
        {
            var privileges = user?["Privileges"] as JsonObject;
            if (privileges == null) return false;
            return privileges["*"].Strings().Contains(privilege) || (siteId != null && privileges[siteId].Strings().Contains(privilege));
        }

        private static bool MayUpload(JsonObject user, string ownerType, string siteId)
        {
            switch (ownerType)
            {
                case "RecommendedService": return HasPrivilege(user, "ADD_RS", siteId);
                case "ServiceEvent": return HasPrivilege(user, "CREATE_SE", siteId);
                case "InstallationIssue": return HasPrivilege(user, "UPLOAD_ISSUE_DOC", siteId);
                default: return user.Bool("Internal");
            }
        }

        /// <summary>The site an attachment owner belongs to; found is false when the owner does not exist.</summary>
        private static string SiteOfOwner(Store store, string ownerType, string id, out bool found)
        {
            JsonObject owner;
            switch (ownerType)
            {
                case "RecommendedService": owner = store.Find("recommendedServices", "Id", id); break;
                case "ServiceEvent": owner = store.Find("serviceEvents", "Id", id); break;
                case "InstallationIssue": owner = store.Find("issues", "Id", id); break;
                case "Installation": owner = store.FindProduct(id); break;
                case "Site":
                    found = store.FindSite(id) != null;
                    return id;
                default:
                    found = !string.IsNullOrEmpty(id);
                    return null;
            }
            found = owner != null;
            if (owner == null) return null;
            return owner.Str("SiteId") ?? store.FindProduct(owner.Str("InstallationId"))?.Str("SiteId");
        }

        // ---- reading the store ----

        /// <summary>RecommendedService.Attachment / ServiceEvent.Attachment of the external lists.</summary>
        private static List<object> Attachments(RouteCall call, string ownerType, string ownerId)
        {
            return SiteRoutes.Documents(call, ownerType, ownerId).Select(d => (object)new
            {
                CreationDate = d.Str("CreationDate"),
                FileCategory = d.Str("FileCategory"),
                Id = d.Str("Id"),
                LastModificationDate = d.Str("UpdateDate"),
                Name = d.Str("Name"),
                Size = SiteRoutes.SizeOf(call.Store, d),
            }).ToList();
        }

        /// <summary>Entries of a per-CID dictionary: those for every CID (no Cids) and those naming this one.</summary>
        private static IEnumerable<JsonObject> ForCid(JsonArray dictionary, string cid)
        {
            return dictionary.Objects().Where(x => x["Cids"].Strings().Count == 0 || x["Cids"].Strings().Any(c => Json.Same(c, cid)));
        }

        private static string Name(Store store, string dictionary, string key)
        {
            return store.DictionaryValue(dictionary, "Key", key, "Value") ?? key ?? "";
        }

        /// <summary>A service type's name; services a customer registered have no type ("User service").</summary>
        private static string TypeName(Store store, string code)
        {
            return string.IsNullOrEmpty(code) ? "User service" : Name(store, "serviceTypes", code);
        }

        private static IEnumerable<JsonObject> Page(List<JsonObject> all, RouteCall call)
        {
            var start = Math.Max(1, Int(call["start"], 1));
            var rows = Math.Max(0, Int(call["rows"], 15));
            return all.Skip(start - 1).Take(rows);
        }

        private static int Int(string text, int fallback)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : fallback;
        }

        private static string Today() => DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
