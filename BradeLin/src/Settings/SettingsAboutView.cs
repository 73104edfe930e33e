/*
 * Builds the About screen: a logo sized to a third of the work height, the app version, the last
 * update date as day-month-year, a taximeter availability line and a button that opens the privacy
 * policy in an external viewer. When the global state reports a client update, it also shows the
 * downloadable version and a button that starts acquiring it. All of this sits in a scroll view
 * inside the outer layout.
 */
namespace BradeLin.Settings
{
	using System;
	using Android.Content;
	using Android.Net;
	using Android.Views;
	using Taximeter.Calculations;
	using UI;
	using BradeLin.SolvoTia.RegisterMessages;
	using NorviVik;

	public class SettingsAboutView : SettingsInnerView
	{
		readonly UILinearLayout _view;

		public SettingsAboutView(ActivitySettings mainView)
		{
			_view = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			_view.SetGravity(GravityFlags.Top);
			UILinearLayout outer = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			outer.SetGravity(GravityFlags.Top);
			int imageSize = UIActivity.WorkHeightPX / 3;
			UIImageView iv = new UIImageView(mainView, imageSize, Resource.Drawable.logo_about);
			UINameValue nvVersion = new UINameValue(Resource.String.stringAppVersion, Platform.AppVersion, mainView, -1);
			UINameValue nvVersionDate = new UINameValue(Resource.String.stringVersionDate, Platform.AppLastUpdate.ToString("dd-MM-yyyy"), mainView, -1);
			string availability = MessageBuilder.TaximeterAvailabilityString(TaximeterCalculate.Availability);
			UITextView tvAvailability = new UITextView(mainView, availability, false);
			UIButton bPrivacyPolicy = new UIButton(mainView, Resource.String.stringPrivacyPolicy, (s, a) =>
			{
				// The page request carries the platform language in lower case as a parameter, so
				// the policy is requested in the app's current language.
				Android.Net.Uri uri = Android.Net.Uri.Parse($"http://docs.example:8000/BradeLinCenter/EvbeBexHdCommon?command=GetPage&params=privacy_policy.html,{Platform.Language.ToString().ToLower()}");
				// The intent is disposed once StartActivity returns; with no global state or
				// current activity the tap does nothing.
				using (Intent i = new Intent(Intent.ActionView).SetData(uri))
				{
					Global.I?.CurrentActivity?.StartActivity(i);
				}
			});
			outer.AddView(iv);
			outer.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
			outer.AddView(nvVersion);
			outer.AddView(nvVersionDate);
			outer.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
			outer.AddView(tvAvailability);
			outer.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
			outer.AddView(bPrivacyPolicy);
			// The update block is added only when the global flag is set, and a missing global
			// object counts as no update.
			if (Global.I?.ClientUpdateAvailable ?? false)
			{
				UINameValue nvNewVersionVersion = new UINameValue(Resource.String.stringNewAppVersion, Global.I?.ClientDownloadableVersion, mainView, -1);
				outer.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
				outer.AddView(nvNewVersionVersion);
				UIButton bDownload = new UIButton(mainView, Resource.String.stringDownloadUpdate, (s, a) => Global.I?.AcquireClientUpdate());
				outer.AddView(new UIHorizontalDelimiter(mainView, 1));
				outer.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
				outer.AddView(bDownload);
			}
			UIScrollView sv = new UIScrollView(mainView, ViewGroup.LayoutParams.MatchParent);
			sv.AddView(outer);
			_view.AddView(sv);
		}

		public override View View => _view;

		public override string Title => _view.Resources.GetString(Resource.String.stringAbout);
	}
}
