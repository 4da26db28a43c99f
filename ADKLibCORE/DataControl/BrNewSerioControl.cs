using System.Threading.Tasks;

namespace Norvirex.DataControl
{
    /// <summary>Serio control whose calls take the session explicitly (see CreateSessionControl).</summary>
    public class BrNewSerioControl : BrSerioControlImpl, IBrNewSerioControl
    {
        public BrNewSerioControl(IBrSerioControlConfig config) : base(config)
        {
        }

        protected IBrSerioControlConfig _config => config;

        public Task<IBrSessionControl> CreateSessionControl()
        {
            return BrSessionControl.Open(HTTP_PREFIX, _config);
        }
    }
}
