using Norvirex.DataControl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DeployLib
{
	public class PhoenixSessionManager
	{
		public class PhoenixSessionManagerMaintainer : IDisposable
		{
			private bool disposedValue = false; // 重複する呼び出しを検出するには

			public PhoenixSessionManagerMaintainer(SettingCommunicationMode communicationMode)
			{
				PhoenixSessionManager.Instance.StartController(communicationMode);
			}

			protected virtual void Dispose(bool disposing)
			{
				if (!disposedValue)
				{
					if (disposing)
					{
						PhoenixSessionManager.Instance.StopController();
					}

					disposedValue = true;
				}
			}
		
			public void Dispose()
			{
				Dispose(true);
			}
		}

		public static PhoenixSessionManager Instance
		{
			get
			{
				_instance = _instance ?? new PhoenixSessionManager();
				return _instance;
			}
		}
		private static PhoenixSessionManager _instance = null;
		private static readonly long MAINTENANCE_TIME = 15 * 1000;
		private List<KeyValuePair<string, IBrSessionControl>> _sessionObjects = new List<KeyValuePair<string, IBrSessionControl>>();
		private System.Threading.Thread _controller = null;
		private System.Threading.ManualResetEvent _mre = new System.Threading.ManualResetEvent(false);
		private bool _inProcessing = false;
		private object _lockObj = new object();

		public void AddSessionObject(string settingProfileID, IBrSessionControl session)
		{
			lock (_lockObj)
			{
				if (!_sessionObjects.Any(e => string.Equals(e.Key, settingProfileID, StringComparison.InvariantCultureIgnoreCase)))
				{
					_sessionObjects.Add(new KeyValuePair<string, IBrSessionControl>(settingProfileID, session));
				}
			}
		}
		public void RemoveSessionObject(string settingProfileID)
		{
			lock (_lockObj)
			{
				KeyValuePair<string, IBrSessionControl>? valuePair = null;
				foreach (var sessionObject in _sessionObjects)
				{
					if (string.Equals(sessionObject.Key, settingProfileID, StringComparison.InvariantCultureIgnoreCase))
					{
						valuePair = sessionObject;
						break;
					}
				}
				if (valuePair != null)
				{
					_sessionObjects.Remove(valuePair.Value);
					valuePair.Value.Value.Dispose();
				}
			}
		}
		public void ClearSessionObject()
		{
			lock (_lockObj)
			{
				foreach (var session in _sessionObjects)
				{
					session.Value.Dispose();
				}

				_sessionObjects.Clear();
			}
		}

		public void StartController(SettingCommunicationMode communicationMode)
		{
			if (_controller == null && communicationMode == SettingCommunicationMode.Phoenix)
			{
				_inProcessing = true;
				_controller = new System.Threading.Thread(ManageSessionControls);
				_controller.Start();
			}
		}
		public void StopController()
		{
			if (_controller != null)
			{
				_inProcessing = false;
				_mre.Set();
				_controller.Join();
				_controller = null;
			}
		}

		private void ManageSessionControls(object state)
		{
			try
			{
				var sw = new Stopwatch();
				while (_sessionObjects.Count > 0 || _inProcessing)
				{
					List<KeyValuePair<string, IBrSessionControl>> sessions = null;

					lock (_lockObj)
					{
						sessions = new List<KeyValuePair<string, IBrSessionControl>>(_sessionObjects);
					}

					sw.Restart();

					foreach (var session in sessions)
					{
						try
						{
							session.Value.MaintainSession(true).GetAwaiter().GetResult();
						}
						catch (Exception)
						{
						}
					}

					sw.Stop();

					var passageTime = sw.ElapsedMilliseconds;
					var waitTime = MAINTENANCE_TIME - passageTime;
					if(waitTime > 0)
					{
						_mre.WaitOne((int)waitTime);
						_mre.Reset();
					}
				}
			}
			catch(Exception)
			{
			}
			
		}

		public IBrSessionControl GetSessionObject(string settingProfileID)
		{
			lock (_lockObj)
			{
				foreach (var sessionObject in _sessionObjects)
				{
					if (string.Equals(sessionObject.Key, settingProfileID, StringComparison.InvariantCultureIgnoreCase))
					{
						return sessionObject.Value;
					}
				}
				return null;
			}
		}
	}
}
