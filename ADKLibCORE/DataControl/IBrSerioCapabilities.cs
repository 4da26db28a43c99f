namespace Norvirex.DataControl
{
    public interface IBrSerioCapabilities
    {
    }
}
