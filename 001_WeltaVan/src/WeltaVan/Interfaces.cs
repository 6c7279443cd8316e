/*
 * Two small contracts: one exposes a cancellation token, the other a settable SQL string.
 */
#pragma warning disable SA1600 // Elements should be documented

using System.Threading;

namespace WeltaVan
{
    public interface ICancellation
    {
        CancellationToken GetCancellationToken { get; }
    }

    public interface IExtendedLogging
    {
        string ActiveSql { get; set; }
    }
}
