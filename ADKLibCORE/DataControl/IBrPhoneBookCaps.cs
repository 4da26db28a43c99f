namespace Norvirex.DataControl
{
    public interface IBrPhoneBookCaps
    {
    }
}
