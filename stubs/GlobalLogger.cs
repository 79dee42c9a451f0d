// Stand-in: the service's global logger, a logger of the console ILoggerFactory.
namespace Stubs
{
    using Brimerel.Xcalibur.Service.Contracts;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Hands out one logger made by the logger factory.
    /// </summary>
    public class GlobalLogger : IGlobalLogger
    {
        /// <summary>
        ///     The logger handed out.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GlobalLogger" /> class.
        /// </summary>
        /// <param name="loggerFactory">The <see cref="ILoggerFactory" /> interface.</param>
        public GlobalLogger(ILoggerFactory loggerFactory)
        {
            this._logger = loggerFactory.CreateLogger("Workflow");
        }

        /// <inheritdoc />
        public ILogger GetLogger() => this._logger;
    }
}
