/*
 * Keeps one shared StoredUserData instance, which the static constructor loads from the local JSON
 * file and the Data getter reloads if it is null. Save writes it back and leaves out the password
 * unless the user chose to keep it or a session is running. Settings also travel to and from a
 * central store. LoadFromCentralStorage accepts a remote copy only if its StoreCounter is not
 * behind the local one. GetDataForSendToCenter exports a copy without the password, and only
 * between that load and EndSession, which _loaded tracks.
 */
using System;
using Newtonsoft.Json;
using WelviRex.Xchg;
using EvbeBexConfig;
using NorviVik;

namespace GarvoNo
{
	/// <summary>
	/// Класс для хранения пользовательских установок. Установки сохраняются на компьютере клиента для их последующей автоматической подстановки при работе приложения.
	/// </summary>
	public static class StoredUserDataManager
	{
		public static readonly object KeeperHook = new object();

		private static volatile bool _loaded;

		private static StoredUserData _data;

		/// <summary>
		/// Конструктор
		/// </summary>
		static StoredUserDataManager() { Load(); }



		/// <summary>
		/// Хранимые пользовательские установки
		/// </summary>
		public static StoredUserData Data
			{ get { if (_data == null) Load(); return _data; } }


		/// <summary>
		/// Загружает хранимые пользовательские установки
		/// </summary>
		public static void Load()
		{
			try
			{
				var fileName = Platform.PathCombine(Platform.AppDataFolder, "UserData.xml"); //если поменять - потеряются сохранённые установки
				if (!Platform.FileExists(fileName))
					{ _data = new StoredUserData(); return; }
				var text = Platform.FileReadAllText(fileName);
				_data = JsonConvert.DeserializeObject<StoredUserData>(text) ?? new StoredUserData();
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
				_data = new StoredUserData();
			}
		}

		/// <summary>
		/// Сохраняет хранимые пользовательские установки
		/// </summary>
		public static void Save()
		{
			try
			{
				var password = Data.Password;
				if (!Data.KeepPassword && !Data.SessionStarted)
					Data.Password = null;
				string text;
				// The finally restores the in-memory password even if serialization throws.
				try { text = JsonConvert.SerializeObject(Data); }
				finally { Data.Password = password; }
				var fileName = Platform.PathCombine(Platform.AppDataFolder, "UserData.xml");
				Platform.FileWriteAllText(fileName, text);
			}
			catch
				{ /* ignored */ }
		}


		public static void LoadFromCentralStorage(DataDriverProviderParameters parameters)
		{
			if (parameters == null) return;
			// This is set before the empty check, so export works even when the center sent no
			// settings.
			_loaded = true;
			var parametersUserData = parameters.UserData;
			if (string.IsNullOrWhiteSpace(parametersUserData)) return;
			try
			{
				var data = JsonConvert.DeserializeObject<StoredUserData>(parametersUserData);
				// With a local counter of 7, a remote 6 is ignored, while a remote 7 or 8 replaces
				// the local settings.
				if (data == null || data.StoreCounter < Data.StoreCounter) return;
				// These device-local values are saved here and copied over the incoming settings
				// after the swap.
				var appVersion = Data.AppVersion;
				var keepPassword = Data.KeepPassword;
				var sessionStarted = Data.SessionStarted;
				var login = Data.Login;
				var password = Data.Password;
				var taxiServiceId = Data.TaxiServiceId;
				var lastClientUpdateCheckTime = Data.LastClientUpdateCheckTime;
				_data = data;
				Data.KeepPassword = keepPassword;
				Data.SessionStarted = sessionStarted;
				Data.Login = login;
				Data.Password = password;
				Data.TaxiServiceId = taxiServiceId;
				Data.LastClientUpdateCheckTime = lastClientUpdateCheckTime;
				Data.AppVersion = appVersion;
				Save();

			}
			catch (Exception ex)
				{ Logger.Exception(ex); }
		}

		public static string GetDataForSendToCenter()
		{
			if (!_loaded) return null;
			// Each export raises the counter by one in memory before serializing. The file gets
			// the new value only on the next Save.
			Data.StoreCounter++;
			try { return JsonConvert.SerializeObject(Data.ShallowCopy()); }
			catch { return null; }
		}


		public static void BeginSession()
		{
			Data.SessionStarted = true;
			Save();
		}

		public static void EndSession(bool restart = false)
		{
			// A restart leaves the session flag, the password and _loaded unchanged.
			if (restart) // можем перезапустить сессию
				return;
			Data.SessionStarted = false;
			if (!Data.KeepPassword)
				Data.Password = null;
			Save();
			// Cleared last, so no settings are exported until the next LoadFromCentralStorage.
			_loaded = false;
		}
	}
}
