/*
 * Adds one entry to the configuration built by the base TransportManager. SystemAuthServer's code
 * is paired with its type and appended to SASystems after whatever the base already put there.
 */
using System.Collections.Generic;

using Shooter.Transport.Protocol;

namespace Shooter.Transport
{
    /// <summary>
    /// The lobby's transport: one dispatcher connection that carries the account system ("AS").
    /// </summary>
    class LobbyTransportManager : TransportManager
    {
        public LobbyTransportManager(ILogger logger, AppConfig cfg)
            : base(logger, cfg)
        {
        }

        protected override TransportConfiguration CreateServices()
        {
            // The base configuration is built first, so its systems are kept and this one is added
            // on top.
            TransportConfiguration configuration = base.CreateServices();
            configuration.SASystems.Add(new SystemConfiguration
            {
                Code = SystemAuthServer.SysCode,
                SystemType = typeof(SystemAuthServer)
            });
            return configuration;
        }
    }
}
