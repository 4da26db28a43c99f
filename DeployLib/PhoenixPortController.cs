using Norvirex.DataControl;
using SettingNativeConvertHelper;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DeployLib
{
	public class PhoenixPortController
	{
		private int? _sessionID;

		private static readonly string UserAgent = @"MDT";

		public static async Task<bool> IsDPKSettingSupported(DeviceProfile device)
		{
			try
			{
				if (device.Interface.PhoenixAvailable == true)
				{
					var cap = await GetPhoenixCapabilities(device).ConfigureAwait(false);
					return cap.SupportDPK();
				}
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
				throw e;
			}

			return false;
		}

		public static async Task<bool> IsDataPortSupported(DeviceProfile device)
		{
			try
			{
				if (device.Interface.PhoenixAvailable == true)
				{
					var cap = await GetPhoenixCapabilities(device).ConfigureAwait(false);
					return cap.SupportDataPort();
				}
			}
			catch (System.Exception e)
			{
				await SettingDebugger.Instance[device].WriteLine(SettingLogger.LogLevel.Error, e.Message).ConfigureAwait(false);
			}
			return false;
		}
		public static async Task<bool> IsActionSupported(DeviceProfile device)
		{
			try
			{
				if (device.Interface.PhoenixAvailable == true)
				{
					var cap = await GetPhoenixCapabilities(device).ConfigureAwait(false);
					return cap.SupportAction();
				}
			}
			catch (System.Exception e)
			{
				await SettingDebugger.Instance[device].WriteLine(SettingLogger.LogLevel.Error, e.Message).ConfigureAwait(false);
			}
			return false;
		}


		public static async Task<PhoenixPortController> CreatePhoenixPortController(string taskID, DeviceProfile device, string targetUser = "admin")
		{

			var controller = new PhoenixPortController(device, targetUser);

			try
			{
				var sessionObj = PhoenixSessionManager.Instance.GetSessionObject(taskID);
				if (sessionObj == null)
				{
					sessionObj = await controller.Controller.CreateSessionControl().ConfigureAwait(false);
					PhoenixSessionManager.Instance.AddSessionObject(taskID, sessionObj);
				}
				controller.SessionObject = sessionObj;

				await SettingDebugger.Instance[device].WriteLine(SettingLogger.LogLevel.Information, $"[PhoenixPortController] Session ID : {controller._sessionID}").ConfigureAwait(false);
				return controller;
			}
			catch (System.Exception e)
			{
				await SettingDebugger.Instance[device].WriteLine(SettingLogger.LogLevel.Error, e.Message).ConfigureAwait(false);
			}
			return null;
		}

		public IBrSessionControl SessionObject { get; private set; } = null;
		public IBrNewPhoenixControl Controller { get; private set; } = null;

		private PhoenixPortController(DeviceProfile device, string targetUser)
		{
			var controlConfig = new BrSerioControlConfig();
			controlConfig.setNodeName(device.Interface.IPAddress);
			controlConfig.setUA(UserAgent);
			controlConfig.setUsername(targetUser);
			controlConfig.setPassword(device.DevicePassword);
			controlConfig.setSessionLockPolicy(BrSessionLockPolicy.disable_lock_on_connect);

			Controller = Norvirex.Environment.Current.CreateNewPhoenixControl(controlConfig);
		}

		static async Task<IBrCapabilities> GetPhoenixCapabilities(DeviceProfile device)
		{
			var control = Norvirex.Environment.Current.CreatePhoenixControl(device.Interface.IPAddress, UserAgent);
			return await control.ExecuteGetMfpCapabilities().ConfigureAwait(false);
		}
		/// <summary>
		///  エラーコードがListにあるものであれば前処理をスキップ、そうでないならば処理を継続。
		/// </summary>
		/// <param name="status"></param>
		/// <param name="errors"></param>
		/// <returns></returns>
		public static bool CanProceed(BrDPKStatus status, ref List<SettingErrorInfo> errors)
		{
			try
			{
				int errorCode = status.Code;
				var errorType = PJLWrapper.ErrorDic[errorCode];
				if (errorType == PJLWrapper.ErrorType.Success ||
					errorType == PJLWrapper.ErrorType.DoneWithSomeUnsupportedItems)
				{
					return true;
				}
				else if (errorType == PJLWrapper.ErrorType.InvalidPassword ||
					errorType == PJLWrapper.ErrorType.EncDecError)
				{
					errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.AuthenticationError,
						"Password is incorrect or the specified .edpk file is not packaged with correct password."));
				}
				else if (errorType == PJLWrapper.ErrorType.AttributeError)
				{
					errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter,
						"The \"$.attributes.software_id\" field in the setting file is not compatible with the target device."));
				}
				else if (errorType == PJLWrapper.ErrorType.PjlUelNotFound ||
					errorType == PJLWrapper.ErrorType.HeaderError ||
					errorType == PJLWrapper.ErrorType.DataError ||
					errorType == PJLWrapper.ErrorType.UnpackError ||
					errorType == PJLWrapper.ErrorType.InvalidDataSize)
				{
					errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, errorType.ToString()));
				}
				else if (errorType == PJLWrapper.ErrorType.PrinterBusy ||
					errorType == PJLWrapper.ErrorType.MemoryError ||
					errorType == PJLWrapper.ErrorType.FileAccessError)
				{
					errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceError, errorType.ToString()));
				}
				else
				{
					errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, errorType.ToString()));
				}
			}
			catch (System.Exception e)
			{
				errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
			}

			return false;
		}
	}
}
