/*
 * Seven outcome values for a bind: three kinds of success followed by four non-success states.
 */
namespace TordeLor.FinalExporter
{
    public enum BindStatus
    {
        Success,
        SuccessAfterCleanup,
        SuccessAfterNuclearRecovery,
        Failed,
        NotFound,
        Detached,
        Deleted
    }
}
