using System;

namespace AlbeRen.AlbeRenWPF.Services;

/// <summary>
/// Timing constants and wait math for the splash screen, kept apart from the window
/// itself so they need no WPF window to use.
/// </summary>
public static class SplashScreenTiming
{
    /// <summary>
    /// For example, 1.2 s elapsed leaves 1.8 s of this minimum. Any elapsed time of 3 s or more
    /// leaves zero, never a negative wait.
    /// </summary>
    public static readonly TimeSpan MinimumDuration = TimeSpan.FromSeconds(3);

    public static readonly TimeSpan CoverArtWaitLimit = TimeSpan.FromSeconds(10);

    /// <summary>
    /// How much of the enforced minimum-display duration is still left after
    /// <paramref name="elapsed"/>. Returns <see cref="TimeSpan.Zero"/> once the minimum
    /// has already passed.
    /// </summary>
    public static TimeSpan RemainingMinimum(TimeSpan elapsed) =>
        elapsed >= MinimumDuration ? TimeSpan.Zero : MinimumDuration - elapsed;
}
