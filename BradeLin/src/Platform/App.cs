using System;
using System.Threading;
using Android.App;
using Android.Content;

namespace BradeLin.Platform
{
	internal class App
	{
		/// <summary>
		/// Starts as an empty lambda so it can be invoked without a null check.
		/// </summary>
		EventHandler<ServiceConnectedEventArgs> KSConnected = (s, a) => {};
		readonly KeeperServiceConnection _keeperServiceConnection;

		public event EventHandler<ServiceConnectedEventArgs> KeeperServiceConnected
		{
			add
			{
				EventHandler<ServiceConnectedEventArgs> handler = KSConnected;
				EventHandler<ServiceConnectedEventArgs> wasHandler;
				// Lock-free add: retry until no other thread replaced the delegate between the
				// read and the swap, so concurrent subscribers are never lost.
				do
				{
					wasHandler = handler;
					EventHandler<ServiceConnectedEventArgs> newHandler = (EventHandler<ServiceConnectedEventArgs>)Delegate.Combine(wasHandler, value);
					handler = Interlocked.CompareExchange(ref KSConnected, newHandler, wasHandler);
				} 
				while (handler != wasHandler);
			}
			remove
			{
				EventHandler<ServiceConnectedEventArgs> handler = KSConnected;
				EventHandler<ServiceConnectedEventArgs> wasHandler;
				// Same retry loop as add, so a concurrent add is not undone by a removal.
				do
				{
					wasHandler = handler;
					EventHandler<ServiceConnectedEventArgs> newHandler = (EventHandler<ServiceConnectedEventArgs>)Delegate.Remove(wasHandler, value);
					handler = Interlocked.CompareExchange(ref KSConnected, newHandler, wasHandler);
				} 
				while (handler != wasHandler);
			}
		}

		public static App Ctx { get; private set; }

		static App()
		{
			ReInitialize();
		}

		public static void ReInitialize()
		{
			// An instance supplied through Global.I is used first; a new one is made only when
			// none is available.
			if(Ctx == null && Global.I != null)
				Ctx = Global.I.HookAppCtx;
			if(Ctx == null)
				Ctx = new App();
		}

		private App()
		{
			// Started as well as bound, so the service can outlive the binding.
			Application.Context.StartService(new Intent(Application.Context, typeof(KeeperService)));
			_keeperServiceConnection = new KeeperServiceConnection(null);
			_keeperServiceConnection.ServiceConnected += (s, a) => KSConnected(this, a);
			Intent ksPersistantServiceIntent = new Intent(Application.Context, typeof(KeeperService));
			Application.Context.BindService(ksPersistantServiceIntent, _keeperServiceConnection, Bind.AutoCreate);
		}

		/// <summary>
		/// Null until the binder is bound and alive, so callers must handle null.
		/// </summary>
		public KeeperService KS
		{
			get
			{
				return !(_keeperServiceConnection == null || 
						 _keeperServiceConnection.Binder == null || 
						 !_keeperServiceConnection.Binder.IsBound || 
						 !_keeperServiceConnection.Binder.IsBinderAlive) 
						? _keeperServiceConnection.Binder.Service 
						: null;
			}
		}
	}
}
