namespace Norvirex.DataControl
{
    public class BrJsonObject
    {
    }
}
