namespace Norvirex.DataControl
{
    public interface IBrFaxCaps
    {
    }
}
