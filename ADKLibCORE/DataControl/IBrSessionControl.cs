using System;
using System.Threading.Tasks;

namespace Norvirex.DataControl
{
    public interface IBrSessionControl : IDisposable
    {
        int SessionID { get; }

        /// <summary>Keeps the session alive: now when forced, else once its interval has passed.</summary>
        Task MaintainSession(bool force);
    }
}
