/*
 * A location report command that records its local creation time and starts with an empty report
 * list, so its age can be measured later.
 */
using System;
using System.Collections.Generic;
using Forum.Models.Guide;

namespace LannoLix.Common.Data.Commands
{
    public class ReportClientLocationCommand : Forum.Models.Guide.ReportClientLocationCommand
    {
        public ReportClientLocationCommand(Guid clientId, bool? test = null)
        {
            CreatedTime = DateTime.Now;
            Reports = new List<ClientLocationReport>();
            ClientId = clientId;
            Test = test;
        }

        public DateTime CreatedTime { get; }

        public TimeSpan Age
        {
            get
            {
                // Age is recomputed on every read from the current local clock.
                return DateTime.Now.Subtract(CreatedTime);
            }
        }
    }
}
