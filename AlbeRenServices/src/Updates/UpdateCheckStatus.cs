/*
 * Three outcomes of an update check, with failure kept separate from up-to-date.
 */
namespace AlbeRen.AlbeRenServices.Updates
{
    public enum UpdateCheckStatus
    {
        UpToDate,
        UpdateAvailable,
        Failed
    }
}
