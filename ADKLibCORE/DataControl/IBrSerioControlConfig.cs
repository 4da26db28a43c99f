namespace Norvirex.DataControl
{
    public interface IBrSerioControlConfig
    {
        string getPhoenixNodeName();
        string getUA();
        string getUsername();
        string getPassword();
        BrSessionLockPolicy getSessionLockPolicy();
    }
}
