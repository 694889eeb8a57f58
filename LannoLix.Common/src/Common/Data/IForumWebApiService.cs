/*
 * Declares the asynchronous calls to a web API. Each fetch takes a typed query object or a raw
 * request and returns a ForumWebApiResponse. The position reports return a plain Task, and the
 * battery report returns a bool.
 */
using Forum.Models.Guide;
using LannoLix.Common.Data.Queries;
using BeaconContentQuery = LannoLix.Common.Data.Queries.BeaconContentQuery;
using LannoLix.Common.Services;
using LannoLix.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LannoLix.Common.Data
{
  public interface IForumWebApiService
  {
    Task<ForumWebApiResponse> RefreshClientConfigurationDataAsync(
      GetGuideConfigurationQuery query,
      bool deserializeJson);

    /// <summary>
    /// T appears in no parameter, so every caller must name it explicitly, as in
    /// ApiGetRequest&lt;Foo&gt;(...). The same holds for ApiPostRequest and WebApiRequestAsync.
    /// </summary>
    Task<ForumWebApiResponse> ApiGetRequest<T>(string request, string query, bool deserializeJson);

    Task<ForumWebApiResponse> ApiPostRequest<T>(
      string request,
      HttpContent data,
      bool deserializeJson);

    Task<ForumWebApiResponse> GetExhibitionsDataAsync(GetExhibitionQuery query);

    Task<ForumWebApiResponse> GetExhibitionItemDataAsync(GetExhibitionItemQuery query);

    Task<ForumWebApiResponse> GetBeaconsAsync(BeaconContentQuery query);

    Task<ForumWebApiResponse> GetBeaconsMapsAsync(GetMapsByBeaconsQuery query);

    Task<ForumWebApiResponse> GetAppConfigurationAsync(
      AppConfigurationQuery query,
      bool deserializeJson);

    /// <summary>
    /// Takes each position value as a separate argument; the overload below takes a single
    /// ReportClientLocationCommand instead.
    /// </summary>
    Task ReportClientPositionAsync(
      Guid guid,
      DateTime time,
      IEnumerable<DisplayDistance> distances,
      GuideDisplay nearest,
      int? displayedContentId,
      int? mapId,
      double? positionX,
      double? positionY,
      bool? test);

    Task ReportClientPositionAsync(ReportClientLocationCommand reports);

    Task<bool> ReportBatteryStatusAsync(ReportBatteryStatusCommand batteryStatus);

    Task<ForumWebApiResponse> WebApiRequestAsync<T>(
      HttpRequestMessage request,
      CancellationToken? cancellationToken,
      bool deserializeResponseData);
  }
}
