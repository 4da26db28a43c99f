namespace Norvirex.DataControl
{
    public interface IBrCapabilities
    {
        bool SupportDPK();
        bool SupportDataPort();
        bool SupportAction();
    }
}
