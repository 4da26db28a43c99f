namespace Norvirex.DataControl
{
    interface IBrDeepCopyProcessor
    {
        T DeepCopyProcess<T>(T origin);
    }
}
