using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
	public sealed class AsyncLock
	{
		private readonly SemaphoreSlim _sem = new SemaphoreSlim(1, 1);
		private readonly Task<IDisposable> _rel;

		public AsyncLock()
		{
			_rel = Task.FromResult((IDisposable)new Releaser(this));
		}

		public Task<IDisposable> LockAsync()
		{
			var wait = _sem.WaitAsync();
			return wait.IsCompleted
				? _rel
				: wait.ContinueWith(
					(_, state) => (IDisposable)state,
					_rel.Result,
					CancellationToken.None,
					TaskContinuationOptions.ExecuteSynchronously,
					TaskScheduler.Default);
		}

		private sealed class Releaser : IDisposable
		{
			private readonly AsyncLock _toRelease;

			internal Releaser(AsyncLock toRelease)
			{
				_toRelease = toRelease;
			}

			public void Dispose()
			{
				_toRelease._sem.Release();
			}
		}
	}
}
