namespace Brimerel.Xcalibur.Service.Contracts
{
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Hands out the service's logger.
    /// </summary>
    public interface IGlobalLogger
    {
        /// <summary>
        /// Gets the service's logger.
        /// </summary>
        /// <returns>The <see cref="ILogger" /> interface.</returns>
        ILogger GetLogger();
    }
}
