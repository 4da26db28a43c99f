using System.Threading.Tasks;

namespace Norvirex.DataControl
{
    public interface IBrPhoenixControl
    {
        Task<IBrCapabilities> ExecuteGetMfpCapabilities();
    }
}
