/*
 * Turns a shared-content command into a compact UTF-8 JSON request body, leaving out every
 * property whose value is null.
 */
using Forum.Models.GuideApi;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace LannoLix.Common.Data.Commands
{
    public class UpdateSharedContentCommand : SharedContentCommand
    {
        public HttpContent ToHttpContent()
        {
            var jsonString = JsonConvert.SerializeObject(
                this,
                Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            return new StringContent(jsonString, Encoding.UTF8, "application/json");
        }
    }
}
