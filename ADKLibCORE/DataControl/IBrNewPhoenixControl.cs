using System.IO;
using System.Threading.Tasks;

namespace Norvirex.DataControl
{
    public interface IBrNewPhoenixControl : IBrNewSerioControl
    {
        Task ExecuteAction(IBrSessionControl session, BrAction action);
        Task ExecuteApplySetting(IBrSessionControl session, BrDPKSettingData applyData);
        Task ExecuteDataPort(IBrSessionControl session, Stream request, Stream result = null);
        Task<BrDPKStatus> ExecuteGetStatus(IBrSessionControl session);
        Task<BrDPKSettingType> ExecuteRetrieveSetting(IBrSessionControl session, BrDPKSettingData applyData, Stream retrievedData);
    }
}
