/*
 * Sends requests to the guide web service and wraps every outcome in a ForumWebApiResponse. The
 * typed calls pick a path and build a query string. ApiGetRequest and ApiPostRequest turn these
 * into an HttpRequestMessage. WebApiRequestAsync resolves relative paths against BaseUrl, sends
 * the request through one shared HttpClient, and maps status codes and exceptions to an AppStatus
 * instead of throwing. Position and battery reports are serialised to JSON bodies and posted the
 * same way.
 */
using Forum.Models;
using Forum.Models.AppConfig;
using Forum.Models.Guide;
using LannoLix.Common.Data.Queries;
using LannoLix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BeaconContentQuery = LannoLix.Common.Data.Queries.BeaconContentQuery;
using AppConfigurationQuery = LannoLix.Common.Data.Queries.AppConfigurationQuery;

namespace LannoLix.Common.Data
{
    /// <summary>
    /// The guide web service over HttpClient. Relative requests are sent against BaseUrl, which is
    /// the root configuration's BaseUrl unless set; every call ends in a ForumWebApiResponse whose
    /// AppStatus tells what went wrong.
    /// </summary>
    public class ForumWebApiService : IForumWebApiService
    {
        /// <summary>
        /// One static client serves every instance and every call. Its timeout comes from
        /// REQUEST_TIMEOUT_MS, and when that elapses the request ends as ConnectionTimeout in
        /// WebApiRequestAsync.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(SharedConstants.REQUEST_TIMEOUT_MS) };

        /// <summary>
        /// Used only when reading responses. StringEnumConverter lets enum values arrive as names
        /// as well as numbers.
        /// </summary>
        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> { new StringEnumConverter() }
        };

        string baseUrl;

        public string BaseUrl
        {
            // An explicitly set value wins. Otherwise the root configuration's BaseUrl is read at
            // each call, so later changes to it are picked up. When both are null, relative
            // requests end as RequestFailed.
            get => baseUrl ?? LannoLixImpl.RootConfiguration?.BaseUrl;
            set => baseUrl = value;
        }

        public Task<ForumWebApiResponse> RefreshClientConfigurationDataAsync(GetGuideConfigurationQuery query, bool deserializeJson)
        {
            // The caller's flag decides whether Data holds a parsed Configuration or the raw body
            // string.
            return ApiGetRequest<Configuration>(SharedConstants.RequestGetGuideConfiguration, query.ToQuery(), deserializeJson);
        }

        public Task<ForumWebApiResponse> ApiGetRequest<T>(string request, string query, bool deserializeJson)
        {
            // A null or empty query sends the path alone. Otherwise the query is appended after
            // "?" as given: "exhibitions" and "id=3" give "exhibitions?id=3".
            var uri = string.IsNullOrEmpty(query) ? request : request + "?" + query;
            return WebApiRequestAsync<T>(new HttpRequestMessage(HttpMethod.Get, uri), null, deserializeJson);
        }

        public Task<ForumWebApiResponse> ApiPostRequest<T>(string request, HttpContent data, bool deserializeJson)
        {
            return WebApiRequestAsync<T>(new HttpRequestMessage(HttpMethod.Post, request) { Content = data }, null, deserializeJson);
        }

        public Task<ForumWebApiResponse> GetExhibitionsDataAsync(GetExhibitionQuery query)
        {
            return ApiGetRequest<List<Exhibition>>(SharedConstants.RequestGetExhibitions, query.ToQuery(), true);
        }

        public Task<ForumWebApiResponse> GetExhibitionItemDataAsync(GetExhibitionItemQuery query)
        {
            return ApiGetRequest<ExhibitionItem>(SharedConstants.RequestGetExhibitionItem, query.ToQuery(), true);
        }

        public Task<ForumWebApiResponse> GetBeaconsAsync(BeaconContentQuery query)
        {
            return ApiGetRequest<List<Beacon>>(SharedConstants.RequestGetBeacons, query.ToQuery(), true);
        }

        public Task<ForumWebApiResponse> GetBeaconsMapsAsync(GetMapsByBeaconsQuery query)
        {
            return ApiGetRequest<List<DisplayMap>>(SharedConstants.RequestGetMaps, query.ToQuery(), true);
        }

        public Task<ForumWebApiResponse> GetAppConfigurationAsync(AppConfigurationQuery query, bool deserializeJson)
        {
            return ApiGetRequest<AppConfiguration>(SharedConstants.RequestGetAppConfiguration, query.ToQuery(), deserializeJson);
        }

        public Task ReportClientPositionAsync(Guid guid, DateTime time, IEnumerable<DisplayDistance> distances, GuideDisplay nearest,
            int? displayedContentId, int? mapId, double? positionX, double? positionY, bool? test)
        {
            // Builds a single report. The time is converted with ToUniversalTime unless it is
            // already UTC, and that call treats an unspecified kind as local. Distances whose
            // display or display id is missing are dropped, because DisplayId needs a value. A
            // null distances list gives a null array.
            var report = new ClientLocationReport
            {
                Time = time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime(),
                DisplayedContentId = displayedContentId,
                NearestDisplayId = nearest?.Id,
                MapId = mapId,
                PositionX = positionX,
                PositionY = positionY,
                Distances = distances?.Where(d => d.Display?.Id != null).Select(d => new ClientDisplayDistance
                {
                    DisplayId = d.Display.Id.Value,
                    Average = d.Distance.Average,
                    AverageSquared = d.Distance.AverageSquared,
                    Maximum = d.Distance.Maximum,
                    Minimum = d.Distance.Minimum,
                    Samples = (int)d.Distance.Count
                }).ToArray()
            };
            // Wraps the single report in a command of one, so both overloads post through the same
            // path.
            return ReportClientPositionAsync(new ReportClientLocationCommand { ClientId = guid, Test = test, Reports = new List<ClientLocationReport> { report } });
        }

        public Task ReportClientPositionAsync(ReportClientLocationCommand reports)
        {
            // The body is not parsed. The response is returned only as a plain Task, so callers
            // can await completion but can't see Success.
            return ApiPostRequest<object>(SharedConstants.RequestPostReportClientLocation, ToJsonContent(reports), false);
        }

        public async Task<bool> ReportBatteryStatusAsync(ReportBatteryStatusCommand batteryStatus)
        {
            var response = await ApiPostRequest<object>(SharedConstants.RequestPostReportBatteryStatus, ToJsonContent(batteryStatus), false);
            // Success is false for any error status or exception, because WebApiRequestAsync
            // catches them all.
            return response.Success;
        }

        /// <summary>
        /// Data is the body parsed as T, or the raw string when deserializeResponseData is false.
        /// A 304 is a success without data (the caller's copy is current). A refused or lost
        /// connection is NoConnection, an unknown host NotReachable, a timeout ConnectionTimeout.
        /// </summary>
        public async Task<ForumWebApiResponse> WebApiRequestAsync<T>(HttpRequestMessage request, CancellationToken? cancellationToken, bool deserializeResponseData)
        {
            var result = new ForumWebApiResponse();
            var token = cancellationToken ?? CancellationToken.None;
            try
            {
                // Relative paths are joined to BaseUrl by Uri rules. A base ending in "/api/" with
                // "beacons" gives ".../api/beacons", while a base ending in "/api" drops that last
                // segment and gives ".../beacons". A null BaseUrl makes the Uri constructor throw,
                // which ends in the last catch as RequestFailed.
                if (!request.RequestUri.IsAbsoluteUri)
                    request.RequestUri = new Uri(new Uri(BaseUrl), request.RequestUri.OriginalString);

                using (var response = await client.SendAsync(request, token))
                {
                    result.HttpStatusCode = response.StatusCode;
                    // The status code and Last-Modified are recorded before any early return, so
                    // 304 and error responses carry them too.
                    if (response.Content?.Headers?.LastModified is DateTimeOffset lastModified)
                        result.LastModified = lastModified.UtcDateTime;
                    // On a 304 the body isn't read and Data stays null.
                    if (response.StatusCode == HttpStatusCode.NotModified)
                    {
                        result.Success = true;
                        result.AppStatus = LannoLixStatus.OK;
                        return result;
                    }

                    var content = response.Content == null ? null : await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        // Codes of 500 and above become RequestFailed. Any other non-success code,
                        // such as 404, becomes WebContentError. The method, URI and body go into
                        // DebugMessage.
                        result.AppStatus = (int)response.StatusCode >= 500 ? LannoLixStatus.RequestFailed : LannoLixStatus.WebContentError;
                        result.DebugMessage = $"{request.Method} {request.RequestUri}: {(int)response.StatusCode} {response.ReasonPhrase} {content}";
                        return result;
                    }

                    // An empty or whitespace body isn't parsed, so Data then holds that string, or
                    // null, even when T was requested. A body that fails to parse lands in the
                    // JsonException handler.
                    result.Data = deserializeResponseData && !string.IsNullOrWhiteSpace(content)
                        ? JsonConvert.DeserializeObject<T>(content, jsonSettings)
                        : (object)content;
                    result.Success = true;
                    result.AppStatus = LannoLixStatus.OK;
                }
            }
            catch (JsonException e)
            {
                result.AppStatus = LannoLixStatus.JsonParsingFailed;
                result.DebugMessage = e.Message;
            }
            catch (OperationCanceledException e)
            {
                // The client timeout also surfaces as a cancellation, and the caller's token tells
                // the two cases apart. When no token is passed, None can never be cancelled, so
                // every cancellation is reported as a timeout.
                result.AppStatus = token.IsCancellationRequested ? LannoLixStatus.RequestCanceled : LannoLixStatus.ConnectionTimeout;
                result.DebugMessage = e.Message;
            }
            catch (HttpRequestException e)
            {
                // The SocketException is looked for one and two levels down. Only HostNotFound
                // counts as NotReachable; any other cause, or none, counts as NoConnection.
                var socket = e.InnerException as SocketException ?? e.InnerException?.InnerException as SocketException;
                result.AppStatus = socket?.SocketErrorCode == SocketError.HostNotFound ? LannoLixStatus.NotReachable : LannoLixStatus.NoConnection;
                result.DebugMessage = $"{request.RequestUri}: {e.Message}";
            }
            catch (Exception e)
            {
                // Everything else ends here, including a bad BaseUrl or URI, so no exception
                // leaves the method.
                result.AppStatus = LannoLixStatus.RequestFailed;
                result.DebugMessage = e.Message;
            }
            return result;
        }

        static HttpContent ToJsonContent(object data)
        {
            // jsonSettings isn't passed here, so its StringEnumConverter doesn't apply to request
            // bodies.
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }
    }
}
