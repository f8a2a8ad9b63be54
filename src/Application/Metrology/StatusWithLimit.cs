/*
 * Pairs a measured value status with the tolerance it exceeded, and counts it as notable whenever
 * that tolerance differs from Common.Tolerance.Unbounded.
 */
using Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Metrology;

public class StatusWithLimit
{
    public bool IsNotable => ExceededTolerance != global::Common.Tolerance.Unbounded;
    public global::Common.Tolerance ExceededTolerance { get; }
    public MeasuredValueStatus Status { get; }

    public StatusWithLimit(MeasuredValueStatus status, global::Common.Tolerance exceededTolerance)
    {
        ExceededTolerance = exceededTolerance;
        Status = status;
    }
}
