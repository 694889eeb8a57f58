using Forum.Models;
using LannoLix.Common.Data.Commands;
using LannoLix.Common.Data.Queries;
using LannoLix.Util.Helpers;
using System;
using System.Threading.Tasks;

namespace LannoLix.Common.Data
{
    /// <summary>
    /// The calls the app makes to the guide web service. Every query and command gets this
    /// device's ClientId, the current venue (when the caller left it empty) and the test flag.
    /// </summary>
    public class ForumWebApiManager
    {
        public ForumWebApiManager(IForumWebApiService service)
        {
            Service = service;
        }

        public IForumWebApiService Service { get; }

        T Fill<T>(T query) where T : ApiRequestBase
        {
            query.ClientId = query.ClientId ?? new Guid(Settings.DeviceId);
            query.Test = query.Test ?? LannoLixImpl.IsAppInTestMode;
            return query;
        }

        public Task<ForumWebApiResponse> GetGuideConfiguration(GetGuideConfigurationQuery query)
        {
            return Service.RefreshClientConfigurationDataAsync(Fill(query), false);
        }

        public Task<ForumWebApiResponse> GetExhibitions(GetExhibitionQuery query)
        {
            query.VenueId = query.VenueId ?? LannoLixImpl.CurrentAppConfig?.Id;
            return Service.GetExhibitionsDataAsync(Fill(query));
        }

        public Task<ForumWebApiResponse> GetExhibitionItem(GetExhibitionItemQuery query)
        {
            query.VenueId = query.VenueId ?? LannoLixImpl.CurrentAppConfig?.Id;
            return Service.GetExhibitionItemDataAsync(Fill(query));
        }

        public Task<ForumWebApiResponse> GetMaps(GetMapsByBeaconsQuery query)
        {
            query.VenueId = query.VenueId ?? LannoLixImpl.CurrentAppConfig?.Id;
            return Service.GetBeaconsMapsAsync(Fill(query));
        }

        /// <summary>
        /// Data is the venue's games as a list.
        /// </summary>
        public Task<ForumWebApiResponse> GetGames(int languageId, int? audienceId)
        {
            return GetGames(new GetGameQuery(languageId, audienceId));
        }

        /// <summary>
        /// The games list asked for one game; the caller picks it from the list by id.
        /// </summary>
        public Task<ForumWebApiResponse> GetGame(int gameId, int languageId, int? audienceId)
        {
            return GetGames(new GetGameQuery(gameId, languageId, audienceId));
        }

        Task<ForumWebApiResponse> GetGames(GetGameQuery query)
        {
            query.VenueId = query.VenueId ?? LannoLixImpl.CurrentAppConfig?.Id;
            return Service.ApiGetRequest<System.Collections.Generic.List<Forum.Models.GameApi.Game>>(SharedConstants.RequestGetGames, Fill(query).ToQuery(), true);
        }

        /// <summary>
        /// Data is the server's answer as a string: the games list as JSON, or "false".
        /// </summary>
        public Task<ForumWebApiResponse> StartGame(int gameId)
        {
            return PostGameCommand(SharedConstants.RequestPostStartGame, new GameCommand { GameId = gameId });
        }

        public Task<ForumWebApiResponse> StopGame()
        {
            return PostGameCommand(SharedConstants.RequestPostStopGame, new GameCommand { GameId = LannoLixImpl.ActiveGame?.Id });
        }

        public Task<ForumWebApiResponse> UseGameHint(int gameTaskId)
        {
            return PostGameCommand(SharedConstants.RequestPostUseGameTaskHint, new GameCommand { GameId = LannoLixImpl.ActiveGame?.Id, TaskId = gameTaskId });
        }

        Task<ForumWebApiResponse> PostGameCommand(string request, GameCommand command)
        {
            command.VenueId = LannoLixImpl.CurrentAppConfig?.Id;
            command.LanguageId = LannoLixImpl.ContentLanguage?.Id;
            command.AudienceId = LannoLixImpl.ContentAudience?.Id;
            return Service.ApiPostRequest<object>(request, Fill(command).ToHttpContent(), false);
        }

        public Task ReportLocation(ReportClientLocationCommand report)
        {
            report.Test = report.Test ?? LannoLixImpl.IsAppInTestMode;
            return Service.ReportClientPositionAsync(report);
        }

        /// <summary>
        /// Data is the app configuration JSON as a string (none when the stored copy is current).
        /// </summary>
        public Task<ForumWebApiResponse> GetAppConfigurationAsync(int? version = null, DateTime? lastModified = null)
        {
            var query = new AppConfigurationQuery
            {
                PackageName = LannoLixImpl.PackageName,
                Version = version,
                LastModified = lastModified
            };
            return Service.GetAppConfigurationAsync(Fill(query), false);
        }
    }
}
