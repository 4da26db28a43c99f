using System;
using System.Threading;
using System.Threading.Tasks;
using DeployLib;
using Norvirex.DataControl;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	public class PhoenixSessionManagerTests
	{
		/// <summary>A session whose keep-alive fails, or waits until released.</summary>
		private class Session : IBrSessionControl
		{
			public readonly TaskCompletionSource<bool> Release = new TaskCompletionSource<bool>();
			public readonly ManualResetEventSlim Maintaining = new ManualResetEventSlim();
			public bool Fails;

			public int SessionID => 0;

			public async Task MaintainSession(bool force)
			{
				if (this.Fails)
				{
					throw new ObjectDisposedException("session");
				}
				this.Maintaining.Set();
				await this.Release.Task;
			}

			public void Dispose()
			{
			}
		}

		[Fact]
		public void MaintenanceGoesOnPastAFailingSessionAndStopWaitsForIt()
		{
			var manager = PhoenixSessionManager.Instance;
			var failing = new Session { Fails = true };
			var kept = new Session();
			string failingID = Guid.NewGuid().ToString(), keptID = Guid.NewGuid().ToString();
			manager.AddSessionObject(failingID, failing);
			manager.AddSessionObject(keptID, kept);
			try
			{
				manager.StartController(SettingCommunicationMode.Phoenix);
				Assert.True(kept.Maintaining.Wait(5000));
				manager.RemoveSessionObject(failingID);
				manager.RemoveSessionObject(keptID);

				// the maintenance is still at work: stopping waits for it
				var stop = Task.Run(() => manager.StopController());
				Assert.False(stop.Wait(300));
				kept.Release.SetResult(true);
				Assert.True(stop.Wait(20000));
			}
			finally
			{
				kept.Release.TrySetResult(true);
				manager.RemoveSessionObject(failingID);
				manager.RemoveSessionObject(keptID);
				manager.StopController();
			}
		}
	}
}
