namespace Norvirex.DataControl
{
    public enum BrAction
    {
        Reboot,
    }
}
