/*
 * States an update run can be in, from waiting through checking, updating, finishing or error.
 */
namespace LocalFirmUpdateTool.App.Model
{
    public enum UpdateProgressState
    {
        Waitinig,
        Confirming,
        Updating,
        Finished,
        ErrorOccured,
        Checking
    }
}
