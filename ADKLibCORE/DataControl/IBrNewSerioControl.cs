using System.Threading.Tasks;

namespace Norvirex.DataControl
{
    public interface IBrNewSerioControl
    {
        Task<IBrSessionControl> CreateSessionControl();
    }
}
