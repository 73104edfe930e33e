/*
 * Opens the user's chosen external navigation app, either on one point or on a route from the
 * device's current position to an order address. ShowRoute fills a shared list with the current
 * position first and a destination second. When the destination has no usable coordinates, a
 * coordinate query is sent and the entry waits until AcceptLocation gets a matching result and
 * fills it in. _ShowRoute reruns after each fill, so it can fall back to showing a single point
 * until both ends are known. Each app has a pair of Show methods that build an intent, check that
 * some activity can handle it, and otherwise offer to open the store page through
 * LoadNavigatorFromMarket.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.Platform
{
	/// <summary>
	/// Holds the route currently being built in _locations, so it must stay a single shared
	/// instance reached through I.
	/// </summary>
	public class Navigator
	{
		#region Singleton
		/// <summary>
		/// Guards only the lazy creation of _instance.
		/// </summary>
		private static readonly object _lock = new object();
		private static Navigator _instance = null;

		/// <summary>
		/// The null check is made once outside the lock and again inside it, so two threads racing
		/// on first access still create only one Navigator.
		/// </summary>
		public static Navigator I
		{
			get
			{
				if (_instance == null)
				{
					lock (_lock)
					{
						if (_instance == null) _instance = new Navigator();
					}
				}
				return _instance;
			}
		}
		#endregion

		#region Constants
		/// <summary>
		/// Compared against the lowercased exception message, so this text must stay all lowercase
		/// to match.
		/// </summary>
		private const string NoActivityFound = "no activity found to handle intent";
		#region For Yandex Navigator
		/// <summary>
		/// The route and point actions go to the same package; YandexNavigatorInstalled probes with
		/// the point action alone.
		/// </summary>
		private const string YandexIntentRoute = "ru.yandex.yandexnavi.action.BUILD_ROUTE_ON_MAP";
		private const string YandexIntentPoint = "ru.yandex.yandexnavi.action.SHOW_POINT_ON_MAP";
		private const string YandexPackage = "ru.yandex.yandexnavi";
		private const string YandexNavigatorAtMarket = "market://details?id=ru.yandex.yandexnavi";
		#endregion
		#region For Google Maps
		/// <summary>
		/// The placeholders are start latitude and longitude, then target latitude and longitude,
		/// filled with invariant formatting in ShowGoogle.
		/// </summary>
		private const string GoogleMapsRouteUrl = "https://maps.google.com/maps?t=m&saddr={0},{1}&daddr={2},{3}&directionsmode=driving";
		private const string GoogleMapsPointUrl = "https://maps.google.com/maps?t=m&q=loc:{0}+{1}";
		private const string GoogleMapClass = "com.google.android.apps.maps";
		private const string GoogleActivityClass = "com.google.android.maps.MapsActivity";
		private const string GoogleNavigatorAtMarket = "market://details?id=com.google.android.apps.maps";

		#endregion
		#region For CityGuide
		/// <summary>
		/// The leading placeholder gets a literal number from the caller: 1 for a point and 2 for a
		/// route, followed by the coordinates.
		/// </summary>
		private const string CityGuideCmdPoint = "cgcmd delroute setroute {0} {1} {2}";
		private const string CityGuideCmdRoute = "cgcmd delroute setroute {0} {1} {2} {3} {4}";
		private const string CityGuidePackage = "cityguide.probki.net";
		private const string CityGuideNavigatorAtMarket = "market://details?id=cityguide.probki.net";
		#endregion
		#region For GeoNet
		private const string GeoNetCmdPoint = "cgcmd delroute setroute {0} {1} {2}";
		private const string GeoNetCmdRoute = "cgcmd delroute setroute {0} {1} {2} {3} {4}";
		private const string GeoNetPackage = "net.probki.geonet";
		private const string GeoNetNavigatorAtMarket = "market://details?id=net.probki.geonet";
		#endregion
		#region For Tour Map
		/// <summary>
		/// This and the other geo templates take only latitude and longitude, so their route
		/// methods pass just the target point.
		/// </summary>
		private const string TourMapCmd = "geo:{0},{1}";
		private const string TourMapPackage = "ru.mobilenav.tourmap";
		private const string TourMapNavigatorAtMarket = "market://details?id=ru.mobilenav.tourmap";
		#endregion
		#region For Maps.me
		private const string MapsMeCmd = "geo:{0},{1}";
		private const string MapsMePackage = "com.mapswithme.maps.pro";
		private const string MapsMeNavigatorAtMarket = "market://details?id=com.mapswithme.maps.pro";
		#endregion
		#region For Here We Go
		private const string HereWeGoCmd = "geo:{0},{1}";
		private const string HereWeGoPackage = "com.here.app.maps";
		private const string HereWeGoNavigatorAtMarket = "market://details?id=com.here.app.maps";
		#endregion
		#region For AzNav
		private const string AzNavCmd = "geo:{0},{1}";
		private const string AzNavPackage = "com.mireo.aznav";
		private const string AzNavNavigatorAtMarket = "market://details?id=com.mireo.aznav";
		#endregion
		#region For Waze
		/// <summary>
		/// The route form adds navigate=yes to the same coordinates that the point form uses, and
		/// it also carries only the target.
		/// </summary>
		private const string WazeMapsRouteUrl = "waze://?ll={0},{1}&navigate=yes";
		private const string WazeMapsPointUrl = "waze://?ll={0},{1}";
		private const string WazePackage = "com.waze";
		private const string WazeNavigatorAtMarket = "market://details?id=com.waze";

		#endregion

		#endregion

		/// <summary>
		/// Index 0 is always the device position and index 1 the destination; ShowRoute replaces
		/// the whole collection, and AcceptLocation fills entries in it later.
		/// </summary>
		SynchronizedCollection<NavigatorWaitLocation> _locations = new SynchronizedCollection<NavigatorWaitLocation>();

		private Navigator()
		{ }

		#region Navigation
		/// <summary>
		/// Fills a waiting destination from a coordinate lookup result and retries the route. A
		/// null result, a result with no points, or a result that matches no entry reports not
		/// found.
		/// </summary>
		public void AcceptLocation(DataUtilitiesResult result)
		{
			NavigatorWaitLocation location;
			lock (_locations.SyncRoot)
			{
				// The entry for the current position has a null ObjectPoint and is skipped, so
				// only address entries can match on town, street and house.
				location = _locations.FirstOrDefault(
				location => location.ObjectPoint != null
						 && location.ObjectPoint.StreetId == result?.StreetId
						 && location.ObjectPoint.House == result?.House
						 && location.ObjectPoint.TownId == result?.TownId);
			}
			// Only the first returned point is used; any further points in the result are ignored.
			if (location != null && result?.Points?.Length > 0)
			{
				location.Location = result.Points[0];
				_ShowRoute();
			}
			else Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_found, true);
		}

		/// <summary>
		/// Decides between a route, a single point or an error based on how many entries exist and
		/// which are Accepted. Index 1 is read only after the checks below prove there are at least
		/// two entries and all of them are accepted. Entries beyond the second are never read.
		/// </summary>
		private void _ShowRoute()
		{
			if (_locations.Count < 1)
			{
				Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_found, true);
				return;
			}
			// One accepted entry, for example when no destination could be found, shows just the
			// current position.
			if (_locations.Count < 2 && _locations[0].Accepted)
			{
				ShowPoint(_locations[0].Location);
				return;
			}
			// While the destination still waits for its lookup, the current position is shown as a
			// point. The full route opens later, when AcceptLocation calls back in here.
			if (!_locations.All(location => location.Accepted))
			{
				if (_locations[0].Accepted) ShowPoint(_locations[0].Location);
				else Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_found, true);
				return;
			}
			// When start and target lie within WelviRex.Constants.GeoDataPrecisionForTransfer of each other
			// on both axes, a route would have zero length, so a single point is shown.
			if (Math.Abs(_locations[0].Location.lat - _locations[1].Location.lat) < WelviRex.Constants.GeoDataPrecisionForTransfer &&
				Math.Abs(_locations[0].Location.lon - _locations[1].Location.lon) < WelviRex.Constants.GeoDataPrecisionForTransfer)
			{
				ShowPoint(_locations[0].Location);
				return;
			}
			UIActivity context = Global.I?.CurrentActivity;
			if (context == null)
			{
				Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
				return;
			}
			try
			{
				// Yandex is swapped for Google only when all three hold: the region flag is true,
				// Yandex is the saved choice, and its app cannot be resolved.
				var navi = Global.I?.UserData.Navigator;
				if (Global.I?.IsRegionUkraine == true && navi == NavigatorType.Yandex && !YandexNavigatorInstalled)
					navi = NavigatorType.Google;
				// There is no default branch, so a null or unlisted navigator value launches
				// nothing and shows no message.
				switch (navi)
				{
					case NavigatorType.Yandex:
						ShowYandex(context, _locations[0].Location, _locations[1].Location);
						break;
					case NavigatorType.Google:
						ShowGoogle(context, _locations[0].Location, _locations[1].Location);
						break;
					case NavigatorType.CityGuide:
						ShowCityGuide(context, _locations[0].Location, _locations[1].Location);
						break;
					case NavigatorType.TourMap:
						ShowTourMap(context, _locations[0].Location, _locations[1].Location);
						break;
					case NavigatorType.MapsMe:
						ShowMapsMe(context, _locations[0].Location, _locations[1].Location);
						break;
					case NavigatorType.HereWeGo:
						ShowHereWeGo(context, _locations[0].Location, _locations[1].Location);
						break;
					case NavigatorType.AzNav:
						ShowAzNav(context, _locations[0].Location, _locations[1].Location);
						break;
					case NavigatorType.Waze:
						ShowWaze(context, _locations[0].Location, _locations[1].Location);
						break;
					case NavigatorType.GeoNet:
						ShowGeoNet(context, _locations[0].Location, _locations[1].Location);
						break;
					}
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
				Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
			}
		}

		/// <summary>
		/// Uses the same app selection and Yandex fallback as _ShowRoute but sends a single point.
		/// A null or undefined point, or a null Global, returns silently without a message.
		/// </summary>
		public void ShowPoint(Point point)
		{
			if (point == null || !point.Defined) return;
			if (Global.I == null) return;
			UIActivity context = Global.I?.CurrentActivity;
			if (context == null)
			{
				Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
				return;
			}
			try
			{
				var navi = Global.I?.UserData.Navigator;
				if (Global.I?.IsRegionUkraine == true && navi == NavigatorType.Yandex && !YandexNavigatorInstalled)
					navi = NavigatorType.Google;
				switch (navi)
				{
					case NavigatorType.Yandex:
						ShowYandex(context, point);
						break;
					case NavigatorType.Google:
						ShowGoogle(context, point);
						break;
					case NavigatorType.CityGuide:
						ShowCityGuide(context, point);
						break;
					case NavigatorType.TourMap:
						ShowTourMap(context, point);
						break;
					case NavigatorType.MapsMe:
						ShowMapsMe(context, point);
						break;
					case NavigatorType.HereWeGo:
						ShowHereWeGo(context, point);
						break;
					case NavigatorType.AzNav:
						ShowAzNav(context, point);
						break;
					case NavigatorType.Waze:
						ShowWaze(context, point);
						break;
					case NavigatorType.GeoNet:
						ShowGeoNet(context, point);
						break;
					}
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
				Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
			}
		}

		/// <summary>
		/// Builds a new two-entry list and starts navigation. The destination is the given
		/// ObjectPoint, or is taken from the current order when none is given.
		/// </summary>
		public void ShowRoute(ObjectPoint destination = null)
		{
			// Clearing first means an early return below leaves no entries from an earlier route
			// for AcceptLocation to match.
			_locations.Clear();
			if (Global.I == null) return;
			if (Global.I?.Location?.AnyLocationAvailable != true)
			{
				Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_found, true);
				return;
			}
			UIActivity context = Global.I?.CurrentActivity;
			if (context == null)
			{
				Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
				return;
			}
			ManageLocation.CurrentLocation currentloc = Global.I?.Location?.AnyLocation;
			// A missing location becomes 0,0, which the Defined check is then relied on to reject.
			Point currentlocation = new Point(currentloc?.lat ?? 0, currentloc?.lon ?? 0);
			if (!currentlocation.Defined)
			{
				Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_found, true);
				return;
			}
			DataOrder order = SessionData.I?.CurrentOrder;
			// The collection is replaced rather than added to, so a lock held on the old SyncRoot
			// in AcceptLocation does not cover the new one.
			_locations = new SynchronizedCollection<NavigatorWaitLocation>() { new NavigatorWaitLocation(currentlocation) };
			// The precedence is: an explicit destination first. Otherwise, the order's From when
			// its status is at or before CarWaiting in the enum order. Otherwise, the order's To.
			// If none applies, only the current position remains.
			if (destination != null) _locations.Add(new NavigatorWaitLocation(destination));
			else if (order != null && order.Stt <= WelviRex.App.Enums.OrderStt.CarWaiting) _locations.Add(new NavigatorWaitLocation((ObjectPoint)order.From));
			else if (order?.To != null) _locations.Add(new NavigatorWaitLocation(order.To));
			// A destination that needs a lookup is not yet Accepted here, so this first call can
			// show only the current position.
			_ShowRoute();
		}

		/// <summary>
		/// Shows a yes/no prompt offering to open the given store URI. The work runs on a pool
		/// thread, so the caller returns at once.
		/// </summary>
		private static void LoadNavigatorFromMarket(string uri)
		{
			ThreadPool.QueueUserWorkItem(
				(o) =>
				{
					// The prompt appears only after a one-second pause on the pool thread.
					Thread.Sleep(1000);
					// The callback runs only when the user agrees; the not-started message below
					// is shown when Show itself returns false.
					if (!UIDialogYesNo.Show(Resource.String.message_navi_loadit,
						(s, a) =>
						{
							try
							{
								UIActivity context = Global.I?.CurrentActivity;
								if (context == null)
								{
									Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
									return;
								}
								// The activity is looked up again when the callback runs, because
								// it may have changed during the delay and the prompt.
								using (Intent intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri)))
								{
									// ResolveActivity returning null means no installed app
									// handles the store URI, so a message is shown instead of
									// starting the intent.
									if (intent.ResolveActivity(Application.Context.PackageManager) != null) context.StartActivity(intent);
									else Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
								}
							}
							catch (Exception ex)
							{
								Logger.Exception(ex);
								Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
							}
						}))
					{
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
					}
					return;
				});
		}

		#region Yandex Methods
		/// <summary>
		/// Every Show method follows this pattern. It asks the package manager for activities
		/// matching the intent; with none, it goes straight to the store prompt. If StartActivity
		/// still throws, it logs the error and shows a message, and offers the store only when the
		/// message names a missing activity.
		/// </summary>
		private static void ShowYandex(UIActivity context, Point from, Point to)
		{
			using (Intent intent = new Intent(YandexIntentRoute).SetPackage(YandexPackage))
			{
				// Flags 0 means no extra match filtering; a null or empty list counts as not
				// installed.
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						// Coordinates travel as four separate extras rather than in a URI.
						intent.PutExtra("lat_from", from.lat).PutExtra("lon_from", from.lon)
							.PutExtra("lat_to", to.lat).PutExtra("lon_to", to.lon);
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						// Other start failures only log and show the message, so the user is not
						// sent to the store for errors unrelated to installation.
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadYandexNavigatorFromMarket();
					}
				}
				else LoadYandexNavigatorFromMarket();
			}
		}

		/// <summary>
		/// Uses the point action with lat and lon extras; the handling is otherwise the same as the
		/// route overload.
		/// </summary>
		private static void ShowYandex(UIActivity context, Point point)
		{
			using (Intent intent = new Intent(YandexIntentPoint).SetPackage(YandexPackage))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						intent.PutExtra("lat", point.lat).PutExtra("lon", point.lon);
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadYandexNavigatorFromMarket();
					}
				}
				else LoadYandexNavigatorFromMarket();
			}
		}

		private static void LoadYandexNavigatorFromMarket()
		{
			LoadNavigatorFromMarket(YandexNavigatorAtMarket);
		}

		/// <summary>
		/// Resolves against the application context rather than an activity, so it can be checked
		/// before any UI exists. It uses the point action as the probe.
		/// </summary>
		public static bool YandexNavigatorInstalled
		{
			get
			{
				using (Intent intent = new Intent(YandexIntentPoint).SetPackage(YandexPackage))
				{
					// Treated as installed when at least one activity matches the explicit
					// package; a null list yields false.
					IList<Android.Content.PM.ResolveInfo> acts = Application.Context.PackageManager.QueryIntentActivities(intent, 0);
					return acts != null ? acts.Count > 0 : false;
				}
			}
		}
		#endregion

		#region Google Methods
		private static void ShowGoogle(UIActivity context, Point from, Point to)
		{
			// InvariantCulture keeps a dot as the decimal separator. For example, 55.75 would
			// otherwise become 55,75 under a Russian locale and break the comma-separated pair.
			string data = string.Format(CultureInfo.InvariantCulture, GoogleMapsRouteUrl, from.lat, from.lon, to.lat, to.lon);
			// The explicit class name pins the intent to one activity, so the query below finds
			// nothing if that activity is absent.
			using (Intent intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(data))
							.SetClassName(GoogleMapClass, GoogleActivityClass))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadGoogleMapsFromMarket();
					}
				}
				else LoadGoogleMapsFromMarket();
			}
		}

		private static void ShowGoogle(UIActivity context, Point point)
		{
			string data = string.Format(CultureInfo.InvariantCulture, GoogleMapsPointUrl, point.lat, point.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(data))
							.SetClassName(GoogleMapClass, GoogleActivityClass))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadGoogleMapsFromMarket();
					}
				}
				else LoadGoogleMapsFromMarket();
			}
		}

		private static void LoadGoogleMapsFromMarket()
		{
			LoadNavigatorFromMarket(GoogleNavigatorAtMarket);
		}
		#endregion

		#region CityGuide Methods
		private static void ShowCityGuide(UIActivity context, Point from, Point to)
		{
			// With from at 55.75,37.62 and to at 55.8,37.5, this yields the command followed by 2
			// 55.75 37.62 55.8 37.5.
			string data = string.Format(CultureInfo.InvariantCulture, CityGuideCmdRoute, 2, from.lat, from.lon, to.lat, to.lon);
			// The command travels as text in a send intent with a custom MIME type, limited to one
			// package.
			using (Intent intent = new Intent(Intent.ActionSend).SetType("vnd.android.cursor.item/vnd.net.probki.cityguide.cmd")
							.SetPackage(CityGuidePackage).PutExtra(Intent.ExtraText, data))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadCityGuideFromMarket();
					}
				}
				else LoadCityGuideFromMarket();
			}
		}

		private static void ShowCityGuide(UIActivity context, Point point)
		{
			// The point form fills three placeholders: the literal 1, then latitude and longitude.
			string data = string.Format(CultureInfo.InvariantCulture, CityGuideCmdPoint, 1, point.lat, point.lon);
			using (Intent intent = new Intent(Intent.ActionSend).SetType("vnd.android.cursor.item/vnd.net.probki.cityguide.cmd")
							.SetPackage(CityGuidePackage).PutExtra(Intent.ExtraText, data))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadCityGuideFromMarket();
					}
				}
				else LoadCityGuideFromMarket();
			}
		}

		private static void LoadCityGuideFromMarket()
		{
			LoadNavigatorFromMarket(CityGuideNavigatorAtMarket);
		}
		#endregion

		#region GeoNet Methods
		private static void ShowGeoNet(UIActivity context, Point from, Point to)
		{
			string data = string.Format(CultureInfo.InvariantCulture, GeoNetCmdRoute, 2, from.lat, from.lon, to.lat, to.lon);
			// GeoNet reuses the same MIME type and command layout as ShowCityGuide and differs
			// only in the target package.
			using (Intent intent = new Intent(Intent.ActionSend).SetType("vnd.android.cursor.item/vnd.net.probki.cityguide.cmd")
							.SetPackage(GeoNetPackage).PutExtra(Intent.ExtraText, data))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadGeoNetFromMarket();
					}
				}
				else LoadGeoNetFromMarket();
			}
		}

		private static void ShowGeoNet(UIActivity context, Point point)
		{
			string data = string.Format(CultureInfo.InvariantCulture, GeoNetCmdPoint, 1, point.lat, point.lon);
			using (Intent intent = new Intent(Intent.ActionSend).SetType("vnd.android.cursor.item/vnd.net.probki.cityguide.cmd")
							.SetPackage(GeoNetPackage).PutExtra(Intent.ExtraText, data))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadGeoNetFromMarket();
					}
				}
				else LoadGeoNetFromMarket();
			}
		}

		private static void LoadGeoNetFromMarket()
		{
			LoadNavigatorFromMarket(GeoNetNavigatorAtMarket);
		}
		#endregion

		#region TourMap Methods
		private static void ShowTourMap(UIActivity context, Point from, Point to)
		{
			// Only to is formatted into the geo URI; the route reaches this app as a single target
			// point.
			string data = string.Format(CultureInfo.InvariantCulture, TourMapCmd, to.lat, to.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(TourMapPackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadTourMapFromMarket();
					}
				}
				else LoadTourMapFromMarket();
			}
		}

		private static void ShowTourMap(UIActivity context, Point point)
		{
			string data = string.Format(CultureInfo.InvariantCulture, TourMapCmd, point.lat, point.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(TourMapPackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadTourMapFromMarket();
					}
				}
				else LoadTourMapFromMarket();
			}
		}

		private static void LoadTourMapFromMarket()
		{
			LoadNavigatorFromMarket(TourMapNavigatorAtMarket);
		}
		#endregion

		#region Maps.me Methods
		private static void ShowMapsMe(UIActivity context, Point from, Point to)
		{
			// As in ShowTourMap, the route overload sends only the target as a geo URI.
			string data = string.Format(CultureInfo.InvariantCulture, MapsMeCmd, to.lat, to.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(MapsMePackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadMapsMeFromMarket();
					}
				}
				else LoadMapsMeFromMarket();
			}
		}

		private static void ShowMapsMe(UIActivity context, Point point)
		{
			string data = string.Format(CultureInfo.InvariantCulture, MapsMeCmd, point.lat, point.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(MapsMePackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadMapsMeFromMarket();
					}
				}
				else LoadMapsMeFromMarket();
			}
		}

		private static void LoadMapsMeFromMarket()
		{
			LoadNavigatorFromMarket(MapsMeNavigatorAtMarket);
		}
		#endregion

		#region HereWeGo Methods
		private static void ShowHereWeGo(UIActivity context, Point from, Point to)
		{
			// Only the target goes into the geo URI, restricted to this package.
			string data = string.Format(CultureInfo.InvariantCulture, HereWeGoCmd, to.lat, to.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(HereWeGoPackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadHereWeGoFromMarket();
					}
				}
				else LoadHereWeGoFromMarket();
			}
		}

		private static void ShowHereWeGo(UIActivity context, Point point)
		{
			string data = string.Format(CultureInfo.InvariantCulture, HereWeGoCmd, point.lat, point.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(HereWeGoPackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadHereWeGoFromMarket();
					}
				}
				else LoadHereWeGoFromMarket();
			}
		}

		private static void LoadHereWeGoFromMarket()
		{
			LoadNavigatorFromMarket(HereWeGoNavigatorAtMarket);
		}
		#endregion

		#region AzNav Methods
		private static void ShowAzNav(UIActivity context, Point from, Point to)
		{
			// The route overload gives the same intent as the point overload called with to.
			string data = string.Format(CultureInfo.InvariantCulture, AzNavCmd, to.lat, to.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(AzNavPackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadAzNavFromMarket();
					}
				}
				else LoadAzNavFromMarket();
			}
		}

		private static void ShowAzNav(UIActivity context, Point point)
		{
			string data = string.Format(CultureInfo.InvariantCulture, AzNavCmd, point.lat, point.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(AzNavPackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadAzNavFromMarket();
					}
				}
				else LoadAzNavFromMarket();
			}
		}

		private static void LoadAzNavFromMarket()
		{
			LoadNavigatorFromMarket(AzNavNavigatorAtMarket);
		}
		#endregion

		#region Waze Methods
		private static void ShowWaze(UIActivity context, Point from, Point to)
		{
			// Uses the navigate form with the target only; the start is left to the app.
			string data = string.Format(CultureInfo.InvariantCulture, WazeMapsRouteUrl, to.lat, to.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(WazePackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadWazeFromMarket();
					}
				}
				else LoadWazeFromMarket();
			}
		}

		private static void ShowWaze(UIActivity context, Point point)
		{
			// Omits the navigate parameter, so it shows the point without starting guidance.
			string data = string.Format(CultureInfo.InvariantCulture, WazeMapsPointUrl, point.lat, point.lon);
			using (Intent intent = new Intent(Intent.ActionView).SetPackage(WazePackage).SetData(Android.Net.Uri.Parse(data)))
			{
				IList<Android.Content.PM.ResolveInfo> acts = context.PackageManager.QueryIntentActivities(intent, 0);
				if (acts != null && acts.Count > 0)
				{
					try
					{
						context.StartActivity(intent);
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						Global.I?.SetStatusAndShowMessage(Resource.String.message_nav_not_started, true);
						if (ex.Message.ToLower().Contains(NoActivityFound)) LoadWazeFromMarket();
					}
				}
				else LoadWazeFromMarket();
			}
		}

		private static void LoadWazeFromMarket()
		{
			LoadNavigatorFromMarket(WazeNavigatorAtMarket);
		}

		#endregion

		#region Navigator Helper Classes
		/// <summary>
		/// One end of a pending route: either a known point, or an address whose coordinates are
		/// still being looked up.
		/// </summary>
		class NavigatorWaitLocation
		{
			/// <summary>
			/// Null for the current-position entry; AcceptLocation uses it as the match key for
			/// lookup results.
			/// </summary>
			public readonly ObjectPoint ObjectPoint;

			/// <summary>
			/// Stays null until coordinates are known; AcceptLocation writes it after construction.
			/// </summary>
			public Point Location;

			public NavigatorWaitLocation(Point location)
			{
				Location = location;
				ObjectPoint = null;
			}

			/// <summary>
			/// Uses the address's own coordinates when they are defined. Otherwise it sends a
			/// lookup and leaves Location null. A null objectPoint throws here.
			/// </summary>
			public NavigatorWaitLocation(ObjectPoint objectPoint)
			{
				ObjectPoint = objectPoint;
				if (objectPoint.Coordinates != null && objectPoint.Coordinates.Defined) Location = objectPoint.Coordinates;
				else
				{
					Location = null;
					// The query carries the same town, street and house that AcceptLocation later
					// compares, so the match keys must stay aligned.
					DataUtilitiesQuery query = new DataUtilitiesQuery()
					{
						Requested = UtilityTypes.Coordinates,
						Lang = NorviVik.Platform.Language,
						Location = Global.I?.Location?.AnyLocation,
						TownId = objectPoint.TownId,
						StreetId = objectPoint.StreetId,
						House = objectPoint.House
					};
					// The send does not wait for an answer; nothing is sent when Global.I is null,
					// and then the entry never becomes Accepted.
					Global.I?.ClientSendMessage(query, MessageClasses.Primary);
				}
			}

			/// <summary>
			/// Both conditions are needed: a non-null point can still be undefined, as with 0,0 in
			/// ShowRoute.
			/// </summary>
			public bool Accepted { get { return Location != null && Location.Defined; } }
		}
		#endregion
		#endregion
	}
}
