/*
 * Stores per-service emergency state (coordinates, order id, a presence flag and a timestamp) as
 * JSON and returns it once on the next start. The constructor reads the file named after the
 * service id and deletes it at once, so the first manager that loads a saved record consumes it.
 * Save writes the record again only while Present is true.
 */
using System;
using Newtonsoft.Json;
using NorviVik;

namespace GarvoNo
{
	public class StoredEmergencyData
	{
		public double GPSlat;
		public double GPSlon;
		public int OrderId;
		public bool Present;
		public DateTime? Store;
	}


	public class StoredEmergencyDataManager
	{
		private readonly string _fileName;

		public StoredEmergencyDataManager(string serviceId)
		{
			try
			{
				// With a blank service id, both the file name and Data stay null; NeedSave and
				// Save handle that case.
				if (string.IsNullOrWhiteSpace(serviceId)) return;
				_fileName = "EmergencyData_" + serviceId + ".xml";

				var fileName = Platform.PathCombine(Platform.AppDataFolder, _fileName);
				if (!Platform.FileExists(fileName))
					{ Data = new StoredEmergencyData(); return; }
				var text = Platform.FileReadAllText(fileName);
				try { Platform.FileDelete(fileName); }
				catch { /* ignored */ }
				Data = JsonConvert.DeserializeObject<StoredEmergencyData>(text) ?? new StoredEmergencyData();
			}
			catch
				{ Data = new StoredEmergencyData(); }
		}

		public StoredEmergencyData Data { get; }

		private bool NeedSave
			{ get { return Data?.Present ?? false; } }


		public void Save()
		{
			try
			{
				if (!NeedSave) return;
				if (string.IsNullOrWhiteSpace(_fileName)) return;
				// Store records the save time. Because defaults and nulls are skipped, a record
				// with all-zero fields still writes Present and Store.
				Data.Store = DateTime.Now;
				var text = JsonConvert.SerializeObject(Data, new JsonSerializerSettings
					{
						DefaultValueHandling = DefaultValueHandling.Ignore,
						NullValueHandling = NullValueHandling.Ignore,
					});
				var fileName = Platform.PathCombine(Platform.AppDataFolder, _fileName);
				Platform.FileWriteAllText(fileName, text);
			}
			catch { /* ignored */ }
		}
	}
}
