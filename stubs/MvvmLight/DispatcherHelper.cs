// Stand-in (not product code) for GalaSoft.MvvmLight's DispatcherHelper, free of WPF types: Initialize()
// keeps the calling thread's SynchronizationContext (the UI thread's in the App); CheckBeginInvokeOnUI posts
// to it, or runs the action at once when there is none or when already on it.
using System;
using System.Threading;

namespace GalaSoft.MvvmLight.Threading
{
	public static class DispatcherHelper
	{
		private static SynchronizationContext uiContext;

		public static void Initialize()
		{
			uiContext = SynchronizationContext.Current;
		}

		public static void CheckBeginInvokeOnUI(Action action)
		{
			if (uiContext == null || SynchronizationContext.Current == uiContext)
			{
				action();
			}
			else
			{
				uiContext.Post(_ => action(), null);
			}
		}
	}
}
