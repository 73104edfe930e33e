using Android.App;
using Android.OS;
using BradeLin.Platform;

namespace BradeLin.Platform
{
	public class PowerManagement
	{
		private readonly PowerManager.WakeLock _wakeLock;
		private volatile bool _acquired;

		public PowerManagement()
		{
			PowerManager mPowerManager = (PowerManager)Application.Context.GetSystemService(Android.Content.Context.PowerService);
			// Without a power manager both Acquire and Release do nothing.
			if(mPowerManager == null)
				return;
			_wakeLock = mPowerManager.NewWakeLock(WakeLockFlags.Partial, "BradeLin WakeLock");
		}
		
		/// <summary>
		/// Null until the keeper service is connected; callers must check before acquiring.
		/// </summary>
		public static PowerManagement I
		{
			get
			{
				return !(App.Ctx == null || App.Ctx.KS == null)
						? App.Ctx.KS.PowerManagement
						: null;
			}
		}
		
		public void Acquire()
		{
			if(_wakeLock == null)
				return;
			// The flag makes repeated Acquire calls take the lock once, so one Release frees it.
			if(_acquired)
				return;
			_acquired = true;
			_wakeLock.Acquire();
		}

		public void Release()
		{
			if(_wakeLock == null)
				return;
			if(!_acquired)
				return;
			_acquired = false;
			_wakeLock.Release();
		}
	}
}
