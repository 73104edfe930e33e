/*
 * Keeps the driver registration form values in one static Data object and stores them as JSON in
 * the app data folder. Load must run first, because Save, Prepare and LoadDemoData all dereference
 * Data. Load never leaves Data null: it falls back to an empty object when the file is missing,
 * unreadable or holds JSON null. Save runs Prepare to derive the seed and password hash, then
 * writes everything except the plain password. LoadDemoData fills Data with random sample values
 * and saves them through the same path.
 */
using System;
using Newtonsoft.Json;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using EvbeBexConfig;
using NorviVik;
using MelneRia;

namespace GarvoNo
{
	/// <summary>
	/// Класс для хранения предоставляемых пользователем данных с целью их последующей автоматической подстановки при регистрации
	/// </summary>
	public static class StoredDataDriverRegistrationManager
	{
		public static readonly object KeeperHook = new object();


		/// <summary>
		/// Хранимые данные с последнего ввода
		/// </summary>
		public static DataDriverRegistration Data { get; private set; }

		/// <summary>
		/// Загружает хранимые данные с последнего ввода от пользователя
		/// </summary>
		public static DataDriverRegistration Load()
		{
			try
			{
				var fileName = Platform.PathCombine(Platform.AppDataFolder, "RegistrationData.xml"); //если поменять - могут потеряться сохранённые данные пользователя
				if (!Platform.FileExists(fileName))
					{ Data = new DataDriverRegistration(); return Data; }
				var text = Platform.FileReadAllText(fileName);
				// Deserializing the literal JSON null returns null, so the fallback keeps Data
				// non-null.
				Data = JsonConvert.DeserializeObject<DataDriverRegistration>(text) ?? new DataDriverRegistration();
			}
			catch (Exception ex)
			{
				// A read or parse failure is logged and replaced by empty data instead of reaching
				// the caller.
				Logger.Exception(ex);
				Data = new DataDriverRegistration();
			}
			return Data;
		}

		/// <summary>
		/// Сохраняет хранимые данные с последнего ввода от пользователя
		/// </summary>
		public static void Save()
		{
			Prepare();
			try
			{
				// The plain password is kept in a local and removed from Data only while it is
				// serialized. The file gets the hash but not the password, and the in-memory
				// object gets the password back right afterwards.
				var p = Data.Password; Data.Password = null;
				// Ignoring defaults and nulls keeps unset fields out of the file; Load gives them
				// back as the type's defaults.
				var text = JsonConvert.SerializeObject(Data, new JsonSerializerSettings
					{
						DefaultValueHandling = DefaultValueHandling.Ignore,
						NullValueHandling = NullValueHandling.Ignore,
					});
				Data.Password = p;
				var fileName = Platform.PathCombine(Platform.AppDataFolder, "RegistrationData.xml");
				Platform.FileWriteAllText(fileName, text);
			}
			catch { }
		}


		/// <summary>
		/// Подготовить объект к сохранению.
		/// </summary>
		public static void Prepare()
		{
			// The seed is computed from the upper-cased login, so letter case in the login does
			// not change its input. The password hash then takes that seed.
			Data.PasswordSeed = PasswordUtils.GetHash(Data.Login.ToUpper(), null);
			Data.PasswordHash = PasswordUtils.GetHash(Data.Password, Data.PasswordSeed);
		}



		/// <summary>
		/// Загрузить демо-данные
		/// </summary>
		public static DataDriverRegistration LoadDemoData()
		{
			var cc = new[] {'A', 'B', 'C', 'D'};
			var rnd = new Random();
			Data.Login = "petrov" + rnd.Next(1, 1000);
			Data.FirstName = "Иван";
			Data.LastName = "Петров";
			Data.MiddleName = "Сергеевич";
			Data.Gender = Gender.Male;
			Data.Birthdate = new DateTime(rnd.Next(1950, 1990), rnd.Next(1, 12), rnd.Next(1, 28));
			Data.PspSN = "СН" + rnd.Next(876543, 987654);
			Data.PspVendor = "РОВД Семичастного района г.Нефтевартовска";
			Data.PspDate = DateTime.Today.AddDays(rnd.Next(-3000, 0));
			Data.PspAddr = "г.Китеж, Васильковская " + rnd.Next(1, 120) + ", кв." + rnd.Next(1, 400);
			Data.RealAddr = "г.Лютеж, Крынниковская " + rnd.Next(1, 120) + ", кв." + rnd.Next(1, 400);
			Data.DrvLicense = "ВЛ" + rnd.Next(876543, 987654);
			Data.DrvCategory = cc[rnd.Next(0, cc.Length - 1)].ToString();
			Data.WorkPhone = "050" + rnd.Next(1234567, 9876543);
			Data.ContactPhone = "067" + rnd.Next(1234567, 9876543);
			Data.HomePhone = "044" + rnd.Next(1234567, 9876543);
			Data.CarNumber = "АВ" + rnd.Next(1234, 9876) + "МК";
			Data.RegCert = "CO" + rnd.Next(1234567, 9876543);
			Data.CarYear = rnd.Next(1990, 2010);
			Data.CarMaker = rnd.Next(1, 20);
			Data.CarModel = rnd.Next(1, 20);
			Data.CarColor = rnd.Next(1, 20);
			// Saving right away replaces any stored registration data with the demo values.
			Save();
			return Data;
		}
	}
}
