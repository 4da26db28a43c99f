namespace Norvirex.DataControl
{
    public interface IBrSerioControl
    {
    }
}
