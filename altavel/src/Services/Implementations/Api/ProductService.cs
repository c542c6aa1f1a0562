/*
 * Wraps the product, installation, service-event and dictionary calls of a remote API behind async
 * methods. Each method builds a relative route or a form body, hands it to the injected
 * IRestService, and unwraps the typed Object of the result. Most routes go through a "myib-route"
 * proxy whose url query parameter carries the inner service path. For that reason the inner query
 * values either pass through EscapeInner or the whole inner query is escaped with
 * Uri.EscapeDataString. Most methods return null when the rest service yields no response or no
 * Object, so callers treat null as failure. The only state is the injected rest service and a
 * fixed column list shared by the installations-app-post queries.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using altavel.Models.Api.Base;
using altavel.Models.Api.CheckIssues.Output;
using altavel.Models.Api.Product.Input;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Models.Api.Site.Output;
using altavel.Models.Cloud;
using altavel.Services.Implementations.Api.Base;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using Newtonsoft.Json;
using DocumentOutput = altavel.Models.Api.Site.Output.DocumentOutput;
using Response = altavel.Models.Api.Base.Response;

namespace altavel.Services.Implementations.Api
{
    /// <summary>
    /// Inherits EscapeInner from BaseService. The methods do not depend on one another and keep no
    /// results of their own. Any caching is requested from the rest service through its cache flag.
    /// </summary>
    public class ProductService : BaseService, IProductService
    {
        /// <summary>
        /// Performs every HTTP exchange. Its results expose Object, the typed body, which may be
        /// null, and HttpResponse, whose ResponseMsg and RestStatus the fallback paths below read.
        /// </summary>
        private readonly IRestService _restService;
        /// <summary>
        /// JSON array literal of the column names requested by the listing and search calls to
        /// installations-app-post. It is sent as a plain form value, so FormUrlEncodedContent
        /// encodes it once. Editing this list changes which columns every such request asks for.
        /// </summary>
        private readonly string _columns = "[\"CID\",\"DBU_NAME\",\"DSY_NAME\",\"SIT_SERVIS_ID\",\"MAT_SERVIS_ID\",\"MAT_SERIAL_NUMBER\",\"SIT_ADDRESS\",\"SIT_NAME\",\"SIT_LATITUDE\",\"SIT_LONGITUDE\",\"DPD_NAME\",\"MAT_STATUS_NAME\"]";

        /// <summary>
        /// Sort descriptor that Newtonsoft.Json serializes into the sort field of
        /// GetRegisteredProducts. The JsonProperty names, not the C# property names, fix the keys
        /// on the wire.
        /// </summary>
        public class PendingProductsSortInput
        {
            [JsonProperty(PropertyName = "COLUMN_NAME")]
            public string ColumnName { get; set; }
            /// <summary>
            /// A string flag rather than a bool, so the serialized JSON carries "IS_DESC":"Y" when
            /// GetRegisteredProducts sets it.
            /// </summary>
            [JsonProperty(PropertyName = "IS_DESC")]
            public string IsDesc { get; set; }
        }


        /// <summary>
        /// The caller supplies the rest service, and that instance performs every request made by
        /// this object.
        /// </summary>
        public ProductService(IRestService restService)
        {
            _restService = restService;
        }

        /// <summary>
        /// Pages through the sub-installations of objectId. startRow and rows are path segments, so
        /// with the defaults the inner path ends in /1/200. The email goes through EscapeInner
        /// before it is placed in the inner query.
        /// </summary>
        public async Task<GetSubinstallationsOutput> GetSubinstallations(string objectId, string email, int startRow = 1, int rows = 200)
        {
            var response = await _restService.GetResponse<GetSubinstallationsOutput>(
                $"myib-route?url=/Installation.svc/subinstallations/{objectId}/{startRow}/{rows}?email={EscapeInner(email)}&format=JSON&lang=EN");
            // Pattern shared by most methods here: a null response and a null Object both produce
            // null, so the caller sees one failure value for either case.
            if (response != null && response.Object != null)
            {
                return (GetSubinstallationsOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Clears the stored vertical coordinate through a GET route and returns the server's
        /// generic Response, whose status fields report the outcome.
        /// </summary>
        public async Task<Response> RemoveVerticalCoordinatesInternal(string email, string installationId)
        {
            var url = $"myib-route?url=/Installation.svc/remove/vertical-coordinates/{installationId}?email={EscapeInner(email)}&format=json&lang=en";
            var response = await _restService.GetResponse<Response>(url);
            if (response != null && response.Object != null)
            {
                return (Response)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Horizontal counterpart of RemoveVerticalCoordinatesInternal; it has the same request
        /// shape on a different route.
        /// </summary>
        public async Task<Response> RemoveHorizontalCoordinatesInternal(string email, string installationId)
        {
            var url = $"myib-route?url=/Installation.svc/remove/horizontal-coordinates/{installationId}?email={EscapeInner(email)}&format=json&lang=en";
            var response = await _restService.GetResponse<Response>(url);
            if (response != null && response.Object != null)
            {
                return (Response)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Takes coordinates as strings, which may be typed with a comma decimal separator, and
        /// normalizes them before they become path segments.
        /// </summary>
        public async Task<Response> ChangeHorizontalCoordinatesInternal(string email, string latitude, string longitude, string installationId)
        {
            // Replaces every comma with a dot, so "50,0875" becomes "50.0875". A null or empty
            // value is left as it is and ends up as an empty segment in the path.
            if (!string.IsNullOrEmpty(latitude) && latitude.Contains(","))
            {
                latitude = latitude.Replace(',', '.');
            }

            if (!string.IsNullOrEmpty(longitude) && longitude.Contains(","))
            {
                longitude = longitude.Replace(',', '.');
            }

            // Longitude comes before latitude in this path, the reverse of the parameter order, so
            // the two segments must keep this order if the route is edited.
            var url = $"myib-route?url=/Installation.svc/change/horizontal-coordinates/{installationId}/{longitude}/{latitude}?email={EscapeInner(email)}&format=json&lang=en";
            var response = await _restService.GetResponse<Response>(url);
            if (response != null && response.Object != null)
            {
                return (Response)response.Object;
            }

            return null;
        }

        /// <summary>
        /// The altitude is inserted into the path exactly as given, without the comma normalization
        /// that the horizontal variant applies.
        /// </summary>
        public async Task<Response> ChangeVerticalCoordinatesInternal(string email, string altitude, string installationId)
        {
            var url = $"myib-route?url=/Installation.svc/change/vertical-coordinates/{installationId}/{altitude}?email={EscapeInner(email)}&format=json&lang=en";
            var response = await _restService.GetResponse<Response>(url);
            if (response != null && response.Object != null)
            {
                return (Response)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Records a service event for the object id by POSTing a form. All nine keys are always
        /// sent, and the optional ones default to empty strings when the caller omits them.
        /// </summary>
        public async Task<AddServiceEventInternalOutput> AddServiceEventInternal(string id, string email, string date, string serviceTypeCode,
                                                                         string paymentCode, string serviceEngineerId, string problemTypeCode, string orderNumber = "", string serviceHours = "", string description = "", string report = "")
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "date", date },
                { "serviceTypeCode", serviceTypeCode },
                { "paymentCode", paymentCode },
                { "serviceEngineerId", serviceEngineerId },
                { "problemTypeCode", problemTypeCode },
                { "orderNumber", orderNumber },
                { "serviceHours", serviceHours },
                { "description", description },
                { "report", report }
            });
            var response = await _restService.PostResponse<AddServiceEventInternalOutput>(
                $"myib-route?url=/ServiceEvent.svc/add/{id}?email={EscapeInner(email)}&format=json&lang=en", 20000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (AddServiceEventInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Posts a recommended service to its own route instead of myib-route. The object id
        /// travels both in the query and in the form.
        /// </summary>
        public async Task<AddRecommendedServiceInternalOutput> AddRecommendedServiceInternal
                                                    (string id, string date, string serviceType,
                                                     string comment, string[] notifyEmails,
                                                     bool isForCase, string manualPrice,
                                                     string manualHours)
        {
            var val = "";
            // A null or empty email list sends notificationEmails as an empty string. Otherwise
            // the list is sent as a JSON array, so { "x", "y" } becomes ["x","y"].
            if (notifyEmails != null && notifyEmails.Length > 0)
            {
                val = JsonConvert.SerializeObject(notifyEmails);
            }

            // The comment is percent-escaped here, and FormUrlEncodedContent encodes the result
            // again. A space therefore becomes %20 and then %2520 in the body. A null comment is
            // sent as an empty value.
            string comm = Uri.EscapeDataString(comment ?? "");
            
            // bool.ToString yields "True" or "False" with a capital letter, and that is the form
            // isForCase takes in the body.
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "objectId", id },
                { "date", date },
                { "serviceTypeCode", serviceType },
                { "comment", comm },
                { "notificationEmails", val },
                { "isForCase", isForCase.ToString()},
                { "manualPrice", manualPrice },
                { "manualHours", manualHours },
            });

            var response = await _restService.PostResponse<AddRecommendedServiceInternalOutput>(
                $"myib-recommended-service-add?url=/?objectId={id}", 20000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (AddRecommendedServiceInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Instead of using EscapeInner, this builds the inner query and escapes it as one string.
        /// The ? after the path stays literal, while the &amp; and = inside the query become %26
        /// and %3D, so they remain inside the proxy's url parameter.
        /// </summary>
        public async Task<ChangeProdDetailInternalOutput> ChangeStatusInternal(string email, string installationId, string statusCode)
        {
            
            // The email is escaped twice. "a+b@x" becomes "a%2Bb%40x" in the inner query and then
            // "a%252Bb%2540x" in the outer URL, so after one level of decoding the inner query
            // still carries an escaped email.
            string rest = Uri.EscapeDataString("email=" + Uri.EscapeDataString(email ?? "") + "&format=JSON&lang=EN");
            var response = await _restService.GetResponse<ChangeProdDetailInternalOutput>($"myib-route?url=/Installation.svc/change/status/{installationId}/{statusCode}?{rest}", 20000);
            if (response != null && response.Object != null)
            {
                return (ChangeProdDetailInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Uses the same escaped-query scheme as ChangeStatusInternal, but the new tag travels in a
        /// POST form body instead of the path.
        /// </summary>
        public async Task<ChangeProdDetailInternalOutput> ChangeCustomerTagInternal(string email, string installationId, string customerTag)
        {
            string rest = Uri.EscapeDataString("email=" + Uri.EscapeDataString(email ?? "") + "&format=JSON&lang=EN");
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "customerTag", customerTag },
            });

            var response = await _restService.PostResponse<ChangeProdDetailInternalOutput>($"myib-route?url=/Installation.svc/change/customer-tag/{installationId}?{rest}", 20000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ChangeProdDetailInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Same shape as ChangeCustomerTagInternal; the description goes in the form body under the
        /// key "description".
        /// </summary>
        public async Task<ChangeProdDetailInternalOutput> ChangeDescriptionInternal(string email, string installationId, string description)
        {
            string rest = Uri.EscapeDataString("email=" + Uri.EscapeDataString(email ?? "") + "&format=JSON&lang=EN");
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "description", description }
            });

            var response = await _restService.PostResponse<ChangeProdDetailInternalOutput>($"myib-route?url=/Installation.svc/change/description/{installationId}?{rest}", 20000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ChangeProdDetailInternalOutput)response.Object;
            }

            return null;

        }

        /// <summary>
        /// Same shape again. manDate is sent exactly as the caller formats it, under the key
        /// manufacturingDate.
        /// </summary>
        public async Task<ChangeProdDetailInternalOutput> ChangeManufacturingDateInternal(string email, string installationId, string manDate)
        {
            string rest = Uri.EscapeDataString("email=" + Uri.EscapeDataString(email ?? "") + "&format=JSON&lang=EN");
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "manufacturingDate", manDate }
            });

            var response = await _restService.PostResponse<ChangeProdDetailInternalOutput>($"myib-route?url=/Installation.svc/change/manufacturing-date/{installationId}?{rest}", 20000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ChangeProdDetailInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Fetches the installation's comments with the email passed through EscapeInner into the
        /// inner query.
        /// </summary>
        public async Task<CommentsInternalOutput> GetCommentsInternal(string email, string installationId)
        {
            var response = await _restService.GetResponse<CommentsInternalOutput>
                ($"myib-route?url=/Installation.svc/comments/{installationId}?email={EscapeInner(email)}&format=json&lang=en");

            if (response != null && response.Object != null)
            {
                return (CommentsInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// The installation id is sent twice, in the route and in the form. The comment is
        /// pre-escaped as in AddRecommendedServiceInternal, and only the email is appended to the
        /// inner query.
        /// </summary>
        public async Task<AddCommentInternalOutput> AddCommentInternal(string email, string installationId, string comment)
        {
            var comm = Uri.EscapeDataString(comment ?? "");
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "installationId", installationId },
                { "comment", comm }
            });

            var response = await _restService.PostResponse<AddCommentInternalOutput>($"myib-route?url=/Installation.svc/add/comment/{installationId}?email={EscapeInner(email)}", 20000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (AddCommentInternalOutput)response.Object;
            }

            return null;

        }

        /// <summary>
        /// Service types are looked up per cid, and the inner query carries only the email.
        /// </summary>
        public async Task<ServiceTypesInternalOutput> GetServiceTypesInternal(string cid, string email)
        {
            var response = await _restService.GetResponse<ServiceTypesInternalOutput>($"myib-route?url=/Dictionary.svc/service-types/{cid}?email={EscapeInner(email)}");
            if (response != null && response.Object != null)
            {
                return (ServiceTypesInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Creates an installation on a site. Unlike the other POSTs here, a reply without a typed
        /// Object is turned into a synthetic result that carries the server's description.
        /// </summary>
        public async Task<AddInstallationInternalOutput> AddInstallationInternal(string email, string siteId, string cid, string comDate,
                                                                  string manDate, string serialNumber, double? latitude, double? longitude, double? altitude, string pg = "", string cc = "", string status = "",
                                                                  string description = "")
        {
            // A null product group or category code is replaced with an empty string, so those two
            // form keys always have a string value.
            pg = pg ?? string.Empty;
            cc = cc ?? string.Empty;
            // Nullable doubles are formatted with the current culture. A null coordinate becomes
            // "", and 50.5 may come out as "50,5", which the checks below turn into "50.5".
            var latString = latitude.ToString();
            var longString = longitude.ToString();
            if (!string.IsNullOrEmpty(latString) && latString.Contains(","))
            {
                latString = latString.Replace(',', '.');
            }
            if (!string.IsNullOrEmpty(longString) && longString.Contains(","))
            {
                longString = longString.Replace(',', '.');
            }

            // A coordinate that formats as exactly "0" is sent empty, so 0.0 is treated like no
            // value, while 0.5 is kept.
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "siteId", siteId },
                { "productCid", cid },
                { "commissionDate", comDate },
                { "manufacturingDate", manDate },
                { "latitude", latString == "0" ? "" : latString },
                { "longitude", longString == "0" ? "" : longString },
                { "serialNumber", serialNumber },
                { "status", status },
                { "description", description  },
                { "productGroup", pg },
                { "categoryCode", cc }
            });

            var response = await _restService.PostResponse<AddInstallationInternalOutput>
                ($"myib-route?url=/Installation.svc/add/{siteId}?email={EscapeInner(email)}&format=json&lang=en", 10000, httpContent: content);

            // The NoInternetConnection status ends the call with null before any fallback parsing
            // is tried.
            if (response.HttpResponse.RestStatus == RestService.ConnectionStatus.NoInternetConnection)
                return null;

            if (response != null && response.Object != null)
            {
                return (AddInstallationInternalOutput)response.Object;
            }
            // Object is null but a raw reply exists. The message is parsed as a generic Response
            // and wrapped with Status "2" and its Description, so the caller gets the server's
            // text instead of null.
            if (response != null && response.HttpResponse != null && response.Object == null)
            {
                try
                {
                    var resp = JsonConvert.DeserializeObject<Response>(response.HttpResponse.ResponseMsg);
                    return new AddInstallationInternalOutput()
                    {
                        Description = resp.Description,
                        Status = "2"
                    };
                }
                catch (Exception)
                {
                    // A missing message, text that is not valid JSON, or JSON that parses to null
                    // all end here, and the method returns null.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The product group is a path segment, and onlyVeryfied is interpolated as "True" or
        /// "False". Both sit inside the string that is escaped as a whole, so a "/" in the group
        /// becomes %2F rather than a new segment.
        /// </summary>
        public async Task<CategoriesInternalOutput> GetCategoriesInternal(string productGroup, bool onlyVeryfied, string email)
        {
            string rest = Uri.EscapeDataString($"{productGroup}?onlyVerified={onlyVeryfied}&email={Uri.EscapeDataString(email ?? "")}&format=JSON&lang=EN");
            var response = await _restService.GetResponse<CategoriesInternalOutput>($"myib-route?url=/Dictionary.svc/categories/{rest}");
            if (response != null && response.Object != null)
            {
                return (CategoriesInternalOutput)response.Object;
            }

            return null;
        }

        public async Task<ProductGroupsInternalOutput> GetProductGroupsInternal(bool onlyVerified, string email)
        {
            string rest = Uri.EscapeDataString("onlyVerified=false&email=" + Uri.EscapeDataString(email ?? "") + "&format=JSON&lang=EN");
            var response = await _restService.GetResponse<ProductGroupsInternalOutput>($"myib-route?url=/Dictionary.svc/product-groups?{rest}");
            if (response != null && response.Object != null)
            {
                return (ProductGroupsInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Free-text product lookup. The search text passes through EscapeInner and is placed as a
        /// path segment.
        /// </summary>
        public async Task<ProductLookupInternalOutput> ProductLookupInternal(string searchData, string email)
        {
            string val = EscapeInner(searchData);

            var response = await _restService.GetResponse<ProductLookupInternalOutput>($"myib-route?url=/Dictionary.svc/product-lookup/{val}?email={EscapeInner(email)}");
            if (response != null && response.Object != null)
            {
                return (ProductLookupInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Calls a separate smartsensor route whose url parameter carries the inner query. Its
        /// separators are written as %26, so installationId, siteId and comment stay inside that
        /// one parameter.
        /// </summary>
        public async Task<RegisterInstallationOnSiteInternalOutput> RegisterInstallationOnSiteInternal(string installationId, string siteId, string email, string comment = "")
        {
            var response =
                await _restService.GetResponse<RegisterInstallationOnSiteInternalOutput>
                ($"servis-smartsensor-site-registerinstallationonsite?url=/?installationId={installationId}%26siteId={siteId}%26comment={EscapeInner(comment)}%26format=JSON%26lang=EN");
            if (response != null && response.Object != null)
            {
                return (RegisterInstallationOnSiteInternalOutput)response.Object;
            }

            return null;
        }

        public async Task<Response> RelocateProductToSiteInternal(string email, string installationId, string siteId, string reason = "")
        {
            // The reason is escaped twice, so "a b" becomes "a%2520b" in the outer URL. A null
            // reason makes Uri.EscapeDataString throw ArgumentNullException.
            var resReason = Uri.EscapeDataString(Uri.EscapeDataString(reason));
            var response = await _restService.GetResponse<Response>
                ($"myib-route?url=/Installation.svc/relocate/{installationId}/{siteId}?force=false%26reason={resReason}%26email={EscapeInner(email)}");
            if (response != null && response.Object != null)
            {
                return (Response)response.Object;
            }

            return null;
        }

        /// <summary>
        /// The serial and its query are escaped as one string. A serial such as "AB/12" reaches the
        /// route as AB%2F12 and cannot add a path segment.
        /// </summary>
        public async Task<SearchProductInternalOutput> SearchProductBySerialInternal(string serialNumber, string email)
        {
            string res = Uri.EscapeDataString(serialNumber + "?email=" + Uri.EscapeDataString(email ?? "") + "&format=JSON&lang=EN");
            var response = await _restService.GetResponse<SearchProductInternalOutput>($"myib-route?url=/Installation.svc/search/serial/{res}");
            if (response != null && response.Object != null)
            {
                return (SearchProductInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Fetches one service event's details by id, with the email passed through EscapeInner.
        /// </summary>
        public async Task<ServiceEventDetailsInternalOutput> GetServiceEventDetailsInternal(string serviceEventId, string email)
        {
            var response = await _restService.GetResponse<ServiceEventDetailsInternalOutput>
                        ($"myib-route?url=/ServiceEvent.svc/details/{serviceEventId}?email={EscapeInner(email)}&format=JSON&lang=EN");
            if (response != null && response.Object != null)
            {
                return (ServiceEventDetailsInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Same as GetServiceEventDetailsInternal, but for one recommended service on the
        /// RecommendedService route.
        /// </summary>
        public async Task<RecommendedServiceDetailsInternalOutput> GetRecommendedServiceDetailsInternal(string recommendedServiceId, string email)
        {
            var response = await _restService.GetResponse<RecommendedServiceDetailsInternalOutput>
                        ($"myib-route?url=/RecommendedService.svc/details/{recommendedServiceId}?email={EscapeInner(email)}&format=JSON&lang=EN");
            if (response != null && response.Object != null)
            {
                return (RecommendedServiceDetailsInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Filters go in the form body and paging goes in the path. An empty type or minPlannedDate
        /// is still sent as a key with an empty value.
        /// </summary>
        public async Task<ServiceEventInternalOutput> GetServiceEventsInternal(string email, string installationId, int startRow = 1, int rows = 15, string type = "", string minPlannedDate = "")
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "typeCode", type },
                { "minPlannedDate", minPlannedDate }
            });
            var response = await _restService.PostResponse<ServiceEventInternalOutput>
                                    ($"myib-route?url=/ServiceEvent.svc/for-installation/{installationId}/{startRow}/{rows}?email={EscapeInner(email)}&format=JSON&lang=EN", 10000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ServiceEventInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Same split as GetServiceEventsInternal, with an extra statusCode filter in the body.
        /// </summary>
        public async Task<RecommendedServiceInternalOutput> GetRecommendedServicesInternal(string email, string installationId, int startRow = 1, int rows = 15, string status = "", string type = "", string minPlannedDate = "")
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "statusCode", status },
                { "typeCode", type },
                { "minPlannedDate", minPlannedDate }
            });
            var response = await _restService.PostResponse<RecommendedServiceInternalOutput>
                        ($"myib-route?url=/RecommendedService.svc/for-installation/{installationId}/{startRow}/{rows}?email={EscapeInner(email)}&format=JSON&lang=EN", 10000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (RecommendedServiceInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Fetches the details of one installation through myib-route.
        /// </summary>
        public async Task<ProductDetailsInternalOutput> GetProductDetailsInternal(string installationId, string email)
        {
            var response = await _restService.GetResponse<ProductDetailsInternalOutput>
                ($"myib-route?url=/Installation.svc/details/{installationId}?email={EscapeInner(email)}&format=JSON&lang=EN");
            if (response != null && response.Object != null)
            {
                return (ProductDetailsInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Lists the user's favourite installations; only the email identifies whose list is
        /// returned.
        /// </summary>
        public async Task<FavoritesProductsInternalOutput> GetFavoritesInternal(string email)
        {
            var response = await _restService.GetResponse<FavoritesProductsInternalOutput>($"myib-route?url=/Installation.svc/favourites?email={EscapeInner(email)}&format=JSON&lang=EN");
            if (response != null && response.Object != null)
            {
                return (FavoritesProductsInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Both favourite calls change state through GET requests and return the server's generic
        /// Response.
        /// </summary>
        public async Task<Response> DeleteProductFromFavoritesInternal(string installationId, string email)
        {
            var response = await _restService.GetResponse<Response>
                ($"myib-route?url=/Installation.svc/favourite/delete/{installationId}?email={EscapeInner(email)}");
            if (response != null && response.Object != null)
            {
                return (Response)response.Object;
            }

            return null;
        }

        public async Task<Response> AddProductToFavoritesInternal(string installationId, string email)
        {
            var response = await _restService.GetResponse<Response>($"myib-route?url=/Installation.svc/favourite/add/{installationId}?email={EscapeInner(email)}");
            if (response != null && response.Object != null)
            {
                return (Response)response.Object;
            }

            return null;
        }

        public async Task<ProductInternalOutput> FindProductsPerSiteInternal(string email, string siteId, int startRow = 1, int rows = 15,
                                                                     string serialNumber = "", string categoryCodes = "",
                                                                     string cids = "", string productGroups = "", bool favoritesOnly = false)
        {
            // Each non-empty filter is wrapped as a one-element JSON array, so "ABC" becomes
            // ["ABC"]. The value is not split, so "A,B" becomes ["A,B"], a single element.
            categoryCodes = !string.IsNullOrEmpty(categoryCodes) ? "[\"" + categoryCodes + "\"]" : "";
            cids = !string.IsNullOrEmpty(cids) ? "[\"" + cids + "\"]" : "";
            productGroups = !string.IsNullOrEmpty(productGroups) ? "[\"" + productGroups + "\"]" : "";

            // isFavourite is sent as "true" only when favoritesOnly is set, and as an empty string
            // otherwise.
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "serialNumber", serialNumber },
                { "categoryCodes", categoryCodes },
                { "cids", cids },
                { "productGroups", productGroups },
                { "isFavourite", favoritesOnly == false ? "" : "true"},
            });
            // Paging and email are escaped into one string, so their & and = survive inside the
            // proxy's url parameter. The email itself is escaped twice, as in
            // ChangeStatusInternal.
            string rest = Uri.EscapeDataString($"startRow={startRow}&rows={rows}&email={Uri.EscapeDataString(email ?? "")}");

            var response = await _restService.PostResponse<ProductInternalOutput>($"myib-route?url=/Installation.svc/find/{siteId}?{rest}", 10000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ProductInternalOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Lists the user's installations from installations-app-post with the shared column list.
        /// Paging values are strings passed through unchanged, defaulting to page 1 with 15 rows.
        /// </summary>
        public async Task<ProductOutput> GetProductsPerUser(string email, string page = "1", string pageSize = "15")
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "EMAIL", email },
                { "COLUMNS", _columns },
                { "Page", page },
                { "PageSize", pageSize },
            });
            var response = await _restService.PostResponse<ProductOutput>("installations-app-post", httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ProductOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// The same request as GetProductsPerUser, plus SEARCHTXT with a fixed Contains match type.
        /// </summary>
        public async Task<ProductOutput> SearchProductsPerUser(string email, string query, string page = "1", string pageSize = "15")
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "EMAIL", email },
                { "COLUMNS", _columns },
                { "SEARCHTXT", query },
                { "SEARCHTYPE", "Contains" },
                { "Page", page },
                { "PageSize", pageSize },
            });
            var response = await _restService.PostResponse<ProductOutput>("installations-app-post", httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ProductOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Restricts the listing to one site through a JSON filter on SIT_SERVIS_ID. No EMAIL field
        /// is sent in this form.
        /// </summary>
        public async Task<ProductOutput> GetProductsPerSite(string servisId, string email, string page = "1", string pageSize = "15")
        {
            // The filter JSON is escaped with Uri.EscapeDataString and then form-encoded again by
            // FormUrlEncodedContent, while COLUMNS is encoded only once.
            var filter = Uri.EscapeDataString("[{\"COLUMN_NAME\":\"SIT_SERVIS_ID\",\"CONDITION_TYPE\":\"Equal\",\"VALUES\":[\"" + servisId + "\"]}]");
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "COLUMNS", _columns },
                { "filter", filter },
                { "Page", page },
                { "PageSize", pageSize },
            });
            var response = await _restService.PostResponse<ProductOutput>("installations-app-post", httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ProductOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Site filter plus search text. In this form the search keys are spelled SearchTxt and
        /// SearchType.
        /// </summary>
        public async Task<ProductOutput> SearchProductsPerSite(string servisId, string email, string query, string page = "1", string pageSize = "15")
        {
            var filter = Uri.EscapeDataString("[{\"COLUMN_NAME\":\"SIT_SERVIS_ID\",\"CONDITION_TYPE\":\"Equal\",\"VALUES\":[\"" + servisId + "\"]}]");
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "COLUMNS", _columns },
                { "filter", filter },
                { "SearchTxt", query },
                { "SearchType", "Contains" },
                { "Page", page },
                { "PageSize", pageSize },
            });
            var response = await _restService.PostResponse<ProductOutput>("installations-app-post", httpContent: content);
            if (response != null && response.Object != null)
            {
                return (ProductOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Asks installations-app-post for the single column MAT_STATUS_NAME of the installation
        /// whose MAT_SERVIS_ID matches. The column list is escaped before form encoding, like the
        /// filter.
        /// </summary>
        public async Task<string> GetStatusPerProduct(string productServisId, string email)
        {
            var filter = Uri.EscapeDataString("[{\"COLUMN_NAME\":\"MAT_SERVIS_ID\",\"CONDITION_TYPE\":\"Equal\",\"VALUES\":[\"" + productServisId + "\"]}]");
            var column = Uri.EscapeDataString("[\"MAT_STATUS_NAME\"]");
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "COLUMNS", column },
                { "filter", filter },
            });
            var response = await _restService.PostResponse<ProductOutput>("installations-app-post", 20000, httpContent: content);
            if (response != null && response.Object != null)
            {
                var resp = (ProductOutput)response.Object;
                // Returns the status only when exactly one row matches. Zero rows or several rows
                // both give null.
                if (resp.Items.Count == 1)
                {
                    return resp.Items[0].MatStatusName;
                }
            }

            return null;
        }

        /// <summary>
        /// The route path is already percent-encoded in the literal, and the servis id is appended
        /// as it is. As in GetStatusPerProduct, a result comes back only when there is exactly one
        /// item.
        /// </summary>
        public async Task<ProductDetailsOutput.ProductDetails> GetProductDetails(string productServisId)
        {
            var response = await _restService.GetResponse<ProductDetailsOutput>("servis-sites?url=installation%2F%23%7Bemail%7D%2F" + productServisId);
            if (response != null && response.Object != null)
            {
                var resp = (ProductDetailsOutput)response.Object;
                if (resp.Items.Count == 1)
                {
                    return resp.Items[0];
                }
            }

            return null;
        }

        // Agreements
        public async Task<IList<AgreementsOutput.Agreement>> GetAgreementsPerProduct(string productServisId)
        {
            // Returns the whole agreement list, which may be empty. The result is null only when
            // the response or its Object is null, or when the list itself is null.
            var response = await _restService.GetResponse<AgreementsOutput>("installation-contracts-app&servis=" + productServisId);
            if (response != null && response.Object != null)
            {
                var resp = (AgreementsOutput)response.Object;
                return resp.Items;
            }

            return null;
        }

        // Documents
        public async Task<IList<DocumentOutput.Document>> GetDocumentsPerProduct(string servisId)
        {
            // Passes cache: true to the rest service, as the recommended-service and service-event
            // history lookups below also do.
            var response = await _restService.GetResponse<DocumentOutput>("servis-sites?url=productInformation%2F%23%7Bemail%7D%2F" + servisId, cache: true);
            if (response != null && response.Object != null)
            {
                var resp = (DocumentOutput)response.Object;
                return resp.Items;
            }

            return null;
        }

        /// <summary>
        /// The body comes from the rest service's CreateHttpContent. The as cast yields null when
        /// Object is null or of another type.
        /// </summary>
        public async Task<RegisterProductOutput> RegisterProduct(RegisterProductInput productInput)
        {
            var content = _restService.CreateHttpContent(productInput);

            var response = await _restService.PostResponse<RegisterProductOutput>("product-register-post", httpContent: content);
            return response.Object as RegisterProductOutput;
        }

        /// <summary>
        /// Posts the combined product and site input to the registerAsUnathorized route and casts
        /// the result with as, like RegisterProduct.
        /// </summary>
        public async Task<RegisterProductAndSiteOutput> RegisterProductAndSite(RegisterProductAndSiteInput productAndSiteInput)
        {
            var content = _restService.CreateHttpContent(productAndSiteInput);

            var response = await _restService.PostResponse<RegisterProductAndSiteOutput>("servis-productregister-registerAsUnathorized", 20000, httpContent: content);
            return response.Object as RegisterProductAndSiteOutput;
        }

        // Technical details
        public async Task<IList<TechnicalDetailsOutput.TechnicalDetails>> GetTechnicalDetails(string productServisId)
        {
            // The query part is pre-encoded in the literal, and the id is appended without
            // escaping.
            var response = await _restService.GetResponse<TechnicalDetailsOutput>("servis/Installation/getTechnicalDetails?url=%2F%3FinstallationId%3D" + productServisId);
            if (response != null && response.Object != null)
            {
                var resp = (TechnicalDetailsOutput)response.Object;
                return resp.Items;
            }

            return null;
        }

        public async Task<IList<RecommendedServiceOutput.RecommendedService>> GetRecommendedServicesPerProduct(string servisId)
        {
            var response = await _restService.GetResponse<RecommendedServiceOutput>("servis-sites?url=recommended%2F%23%7Bemail%7D%2F" + servisId, cache: true);
            if (response != null && response.Object != null)
            {
                var resp = (RecommendedServiceOutput)response.Object;
                return resp.Items;
            }

            return null;
        }

        public async Task<IList<ServiceEventOutput.ServiceEvent>> GetServiceEventsPerProduct(string servisId)
        {
            var response = await _restService.GetResponse<ServiceEventOutput>("servis-sites?url=history%2F%23%7Bemail%7D%2F" + servisId, cache: true);
            if (response != null && response.Object != null)
            {
                var resp = (ServiceEventOutput)response.Object;
                return resp.Items;
            }

            return null;
        }

        /// <summary>
        /// Fetches the full category dictionary. GetAllowedCategories calls a separate route but
        /// returns the same item type.
        /// </summary>
        public async Task<IList<ProductCategoriesOutput.ProductCategory>> GetProductCategories()
        {
            var response = await _restService.GetResponse<ProductCategoriesOutput>("servis-categories", 10000);
            if (response != null && response.Object != null)
            {
                var resp = (ProductCategoriesOutput)response.Object;
                return resp.Items;
            }

            return null;
        }

        public async Task<IList<ProductCategoriesOutput.ProductCategory>> GetAllowedCategories()
        {
            var response = await _restService.GetResponse<ProductCategoriesOutput>("servis-allowed-categories", 10000);
            if (response != null && response.Object != null)
            {
                var resp = (ProductCategoriesOutput)response.Object;
                return resp.Items;
            }

            return null;
        }


        /// <summary>
        /// Posts with errorResp set. When Object is null, the raw message is parsed into the same
        /// output type, so this method does not return null for a failed request. A message that is
        /// not valid JSON makes JsonConvert throw.
        /// </summary>
        public async Task<NewRecommendedServiceOutput> RegisterRecommendedService(NewRecommendedServiceInput serviceInput)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "installationId", serviceInput.InstallationId },
                { "serviceDate", serviceInput.ServiceDate },
                { "description", serviceInput.Description },
            });

            var response = await _restService.PostResponse<NewRecommendedServiceOutput>("servis-sites?url=RegisterRecommendedService", 20000, httpContent: content, errorResp: true);

            if (response.Object == null)
            {
                // Copies the text fields and collapses the status. Any value other than
                // ServisStatuses.OK becomes ServisStatuses.ERROR, so callers only need to test
                // those two.
                var resp = JsonConvert.DeserializeObject<NewRecommendedServiceOutput>(response.HttpResponse.ResponseMsg);
                return new NewRecommendedServiceOutput()
                {
                    StatusText = resp.StatusText,
                    CodeText = resp.CodeText,
                    Description = resp.Description,
                    Status = resp.Status != ServisStatuses.OK ? ServisStatuses.ERROR : ServisStatuses.OK
                };
            }
            else
            {
                return response.Object as NewRecommendedServiceOutput;
            }
        }

        /// <summary>
        /// Looks up a product by serial number on the registration search route and casts the
        /// result with as.
        /// </summary>
        public async Task<SearchProductInFCBySerialNumberOutput> SearchProductBySerialNumber(string serialNumber)
        {
            var response = await _restService.GetResponse<SearchProductInFCBySerialNumberOutput>("product-register-search?servis=" + serialNumber);
            if (response != null && response.Object != null)
            {
                return response.Object as SearchProductInFCBySerialNumberOutput;
            }

            return null;
        }

        /// <summary>
        /// Same flow as RegisterRecommendedService, with shortDescription and orderNumber in the
        /// form and the same status collapsing on the fallback path.
        /// </summary>
        public async Task<NewServiceEventOutput> RegisterServiceEvent(NewServiceEventInput serviceInput)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "installationId", serviceInput.InstallationId },
                { "serviceDate", serviceInput.ServiceDate },
                { "shortDescription", serviceInput.ShortDescription },
                { "orderNumber", serviceInput.OrderNumber },
            });

            var response = await _restService.PostResponse<NewServiceEventOutput>("servis-sites?url=RegisterServiceEvent", 20000, httpContent: content, errorResp: true);

            if (response.Object == null)
            {
                var resp = JsonConvert.DeserializeObject<NewServiceEventOutput>(response.HttpResponse.ResponseMsg);
                return new NewServiceEventOutput()
                {
                    StatusText = resp.StatusText,
                    CodeText = resp.CodeText,
                    Description = resp.Description,
                    Status = resp.Status != ServisStatuses.OK ? ServisStatuses.ERROR : ServisStatuses.OK
                };
            }
            else
            {
                return response.Object as NewServiceEventOutput;
            }
        }

        /// <summary>
        /// Lists product registrations, newest-first ordering being requested through the sort
        /// field. page and pageSize are passed as strings.
        /// </summary>
        public async Task<RegisteredProductsOutput> GetRegisteredProducts(string page = "1", string pageSize = "15")
        {
            var sortObj = new PendingProductsSortInput[]
            {
                new PendingProductsSortInput()
                {
                    ColumnName = "RegistrationDate",
                    IsDesc = "Y",
                }
            };

            // Serializes to [{"COLUMN_NAME":"RegistrationDate","IS_DESC":"Y"}], which asks for
            // descending RegistrationDate order.
            var sort = JsonConvert.SerializeObject(sortObj);
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "sort", sort },
                { "page", page },
                { "pageSize", pageSize },
            });

            var response = await _restService.PostResponse<RegisteredProductsOutput>("servis/ProductRegistration/registrations", 20000, httpContent: content);
            if (response != null && response.Object != null)
            {
                return (RegisteredProductsOutput)response.Object;
            }

            return null;
        }

        /// <summary>
        /// Unlike the other calls, this passes an absolute URL with useHardcodedValue set and hands
        /// data to the rest service as a positional argument. The result is cast with as, yielding
        /// null for a null or mismatched Object.
        /// </summary>
        public async Task<CheckProductIssuesOutput> CheckProductIssues(string data)
        {
            var response = await _restService.GetResponse<CheckProductIssuesOutput>("https://api.example/stage/myIB/api/QrCode/problems", 20000, false, data, useHardcodedValue: true);
            return response.Object as CheckProductIssuesOutput;
        }
    }
}
