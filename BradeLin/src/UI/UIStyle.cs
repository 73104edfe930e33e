/*
 * Central source of theme values. Every color and button background is picked from the current
 * color scheme, which comes from the logged-in user's data and is otherwise the enum default.
 * Per-scheme tables hold defaults for log message, chat message and payment type colors. Log and
 * pay type lookups prefer tables stored in user data and seed them with the defaults when they are
 * missing. ActualizeColorScheme picks Day or Night from sunrise and sunset at the region's center,
 * saves user data, and raises OnStyleChanged on the UI thread so that subscribed IStylized views
 * can repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;

using BradeLin.Common;
using BradeLin.SolvoTia.RegisterChats;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using EvbeBexConfig;
using MelneRia.DateAndTime;
using DataOrder = WelviRex.Xchg.DataOrder;
using GlobalResources = BradeLin.Common.GlobalResources;

namespace BradeLin.UI
{
    // ReSharper disable InconsistentNaming
    public class UIStyle
    {
        /// <summary>
        /// Implemented by views that repaint from the current scheme. The widgets in this namespace
        /// call ApplyStyle when attached and on each OnStyleChanged.
        /// </summary>
        public interface IStylized
        {
            void ApplyStyle();
        }

        /// <summary>
        /// When Global.I is null or no user is logged in, this returns default(ColorSchemes), the
        /// enum member whose value is zero.
        /// </summary>
        public static ColorSchemes CurrentScheme => Global.I is {UserLoggedIn:true} ? Global.I.UserData.ColorScheme : default (ColorSchemes);
        
        public delegate void StyleChangedEventHandler();

        /// <summary>
        /// A static event keeps a reference to each handler until it is removed, so the views
        /// unsubscribe when detached from their window.
        /// </summary>
        public static event StyleChangedEventHandler OnStyleChanged;
        public static void RaiseOnStyleChanged()
        {
            // Handlers run on the calling thread. ActualizeColorScheme therefore posts this call
            // to the UI thread, because handlers change view colors.
            OnStyleChanged?.Invoke();
        }

        /// <summary>
        /// Values are ARGB ints. The three-argument Color is fully opaque, while Comfort passes
        /// alpha 170. Lookups index [scheme][group] directly, so a missing scheme or group throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<ColorSchemes, Dictionary<MessageGroups, int>> DefaultLogMessageColors =
            new Dictionary
                <ColorSchemes, Dictionary<MessageGroups, int>>
                {
                    {
                    ColorSchemes.Night, 
                        new Dictionary<MessageGroups, int>
                            {
                                {MessageGroups.RegularStatus, new Color(51, 51, 51).ToArgb()},
                                {MessageGroups.ErrorStatus, new Color(77, 77, 78).ToArgb()},
                                {MessageGroups.Comfort, new Color(193, 39, 45, 170).ToArgb()},
                            }
                    },
                    {
                    ColorSchemes.Day, 
                        new Dictionary<MessageGroups, int>
                            {
                                {MessageGroups.RegularStatus, new Color(248, 247, 239).ToArgb()},
                                {MessageGroups.ErrorStatus, new Color(232, 224, 199).ToArgb()},
                                {MessageGroups.Comfort, new Color(248, 247, 239, 170).ToArgb()},
                            }
                    },
                };

        /// <summary>
        /// ChatMessageColor indexes this table directly, so a message type without an entry throws
        /// KeyNotFoundException. DESPATCH_TO_DRIVER and DriverNotification share one color in each
        /// scheme.
        /// </summary>
        private static readonly Dictionary<ColorSchemes, Dictionary<MessageType, int>> DefaultChatMessageColors =
            new Dictionary <ColorSchemes, Dictionary<MessageType, int>>
                {
                    {ColorSchemes.Night, new Dictionary<MessageType, int>
                        {
                            {MessageType.REGULAR, new Color (0, 51, 204).ToArgb ()},
                            {MessageType.DESPATCH_TO_DRIVER, new Color (0, 76, 26).ToArgb ()},
                            {MessageType.DriverNotification, new Color (0, 76, 26).ToArgb ()},
                            {MessageType.DESPATCH_PANIC, new Color (230, 138, 0).ToArgb ()},
                            {MessageType.DRIVER_PANIC, new Color (204, 0, 0).ToArgb ()},
                        }
                    },
                    {ColorSchemes.Day, new Dictionary<MessageType, int>
                        {
                            {MessageType.REGULAR, new Color (199, 237, 252).ToArgb ()},
                            {MessageType.DESPATCH_TO_DRIVER, new Color (204, 255, 102).ToArgb ()},
                            {MessageType.DriverNotification, new Color (204, 255, 102).ToArgb ()},
                            {MessageType.DESPATCH_PANIC, new Color (222, 174, 54).ToArgb ()},
                            {MessageType.DRIVER_PANIC, new Color (255, 112, 77).ToArgb ()},
                        }
                    }
                };

        /// <summary>
        /// Cashless, Card and ServiceWallet share one color per scheme, and Cash has its own.
        /// OrderPayTypeBackColor may store this same instance in user data.
        /// </summary>
        public static readonly Dictionary<ColorSchemes, Dictionary<PayTypes, int>> DefaultPayTypeColors
            = new Dictionary<ColorSchemes, Dictionary<PayTypes, int>>
                {
                    {
                        ColorSchemes.Night,
                        new Dictionary<PayTypes, int>
                            {
                                {PayTypes.Cashless, new Color(100, 95, 232).ToArgb()},
                                {PayTypes.Card, new Color(100, 95, 232).ToArgb()},
                                {PayTypes.ServiceWallet, new Color(100, 95, 232).ToArgb()},
                                {PayTypes.Cash, Color.DimGray.ToArgb()},
                            }
                    },
                    {
                        ColorSchemes.Day,
                        new Dictionary<PayTypes, int>
                            {
                                {PayTypes.Cashless, new Color(204, 229, 239).ToArgb()},
                                {PayTypes.Card, new Color(204, 229, 239).ToArgb()},
                                {PayTypes.ServiceWallet, new Color(204, 229, 239).ToArgb()},
                                {PayTypes.Cash, new Color(232, 224, 199).ToArgb()},
                            }
                    }
                };

        /// <summary>
        /// Each property reads CurrentScheme on every access, so values follow the user's scheme as
        /// soon as it changes. Any scheme other than Day gets the night variant.
        /// </summary>
        public static Color ActivityBackgroundColor
        {
            get
            {
                return CurrentScheme == ColorSchemes.Day
                               ? Color.WhiteSmoke
                               : Color.Black;
            }
        }

        public static Color AlternativeActivityBackgroundColor
        {
            get
            {
                return CurrentScheme == ColorSchemes.Day
                               ? new Color(232, 224, 199)
                               : Color.DimGray;
            }
        }

        public static Color BorderColor
        {
            get
            {
                return CurrentScheme == ColorSchemes.Day ? new Color(221, 209, 177) : Color.White;
            }
        }

        /// <summary>
        /// The day shadow is a gray with alpha 170. The night shadow is black with alpha 159.
        /// </summary>
        public static Color ShadowColor
        {
            get
            {
                return CurrentScheme == ColorSchemes.Day
                               ? new Color(182, 182, 184, 170)
                               : new Color(0, 0, 0, 159);
            }
        }

        public static Color TextColor
        {
            get
            {
                return CurrentScheme == ColorSchemes.Day ? new Color(89, 48, 49) : Color.White;
            }
        }
        public static Color TextColorDisabled
        {
            get
            {
                return CurrentScheme == ColorSchemes.Day
                               ? Color.Gray
                               : new Color(179, 179, 179);
            }
        }
        public static Color RedColor { get { return CurrentScheme == ColorSchemes.Day ? Color.IndianRed : Color.Red; } }
        public static Color GreenColor { get { return CurrentScheme == ColorSchemes.Day ? Color.DarkSeaGreen : Color.Green; } }
        public static Color BlueColor { get { return CurrentScheme == ColorSchemes.Day ? Color.CornflowerBlue : Color.DeepSkyBlue; } }

        /// <summary>
        /// Builds a new drawable on each access from the scheme's gradient in GlobalResources. It
        /// uses the button border size and corner radius, rounded on all four corners.
        /// </summary>
        public static UIRoundedCorners ButtonBackground
        {
            get
            {
                return CurrentScheme == ColorSchemes.Day
                       ? new UIRoundedCorners(GlobalResources.I.ButtonDayGradient, UIConstants.ButtonBorderSizePX, UIConstants.BorderRadiusPX, UIRoundedCorners.Corners.all)
                       : new UIRoundedCorners(GlobalResources.I.ButtonNightGradient, UIConstants.ButtonBorderSizePX, UIConstants.BorderRadiusPX, UIRoundedCorners.Corners.all);
            }
        }
        public static UIRoundedCorners ButtonClickBackground
        {
            get
            {
                // The pressed state uses the same gradient with its colors reversed. LINQ Reverse
                // builds a new sequence, so the shared gradient array in GlobalResources is not
                // changed.
                return CurrentScheme == ColorSchemes.Day
                               ? new UIRoundedCorners(GlobalResources.I.ButtonDayGradient.Reverse().ToArray(), UIConstants.ButtonBorderSizePX, UIConstants.BorderRadiusPX, UIRoundedCorners.Corners.all)
                               : new UIRoundedCorners(GlobalResources.I.ButtonNightGradient.Reverse().ToArray(), UIConstants.ButtonBorderSizePX, UIConstants.BorderRadiusPX, UIRoundedCorners.Corners.all);
            }
        }
        public static UIRoundedCorners ButtonRedBackground
        {
            get
            {
                return CurrentScheme == ColorSchemes.Day
                               ? new UIRoundedCorners(GlobalResources.I.ButtonDayRedGradient, UIConstants.ButtonBorderSizePX, UIConstants.BorderRadiusPX, UIRoundedCorners.Corners.all)
                               : new UIRoundedCorners(GlobalResources.I.ButtonNightRedGradient, UIConstants.ButtonBorderSizePX, UIConstants.BorderRadiusPX, UIRoundedCorners.Corners.all);
            }
        }

        /// <summary>
        /// A new solid drawable filled with ShadowColor at the time of the call. It does not update
        /// if the scheme changes afterwards.
        /// </summary>
        public static GradientDrawable WindowMask
        {
            get
            {
                var drawable = new GradientDrawable();
                drawable.SetColor(ShadowColor);
                return drawable;
            }
        }

        /// <summary>
        /// Keeps the red, green and blue channels and replaces alpha. For example,
        /// SetAlpha(Color.Red, 128) gives half-transparent red.
        /// </summary>
        public static Color SetAlpha(Color c, int alpha)
        {
            return new Color(c.R, c.G, c.B, alpha);
        }

        /// <summary>
        /// Without user data the built-in defaults are read. With user data, a missing table is
        /// first filled with the defaults, so later calls and saves see a table.
        /// </summary>
        public static Color LogMessageColor (MessageGroups groups)
        {
            if (Global.I?.UserData == null)
            {
                return new Color (DefaultLogMessageColors [CurrentScheme][groups]);
            }
            if (Global.I.UserData.LogMessageColors == null)
            {
                // This assigns the same dictionary instance, not a copy. Edits to the user's table
                // therefore also change DefaultLogMessageColors.
                Global.I.UserData.LogMessageColors = DefaultLogMessageColors;
            }
            return new Color (Global.I.UserData.LogMessageColors [CurrentScheme][groups]);
        }

        public static Color ChatMessageColor(MessageType type)
        {
            return new Color(DefaultChatMessageColors[CurrentScheme][type]);
        }

        public static Color ChatMessageColor (RstChatsToShow message)
        {
            // MSGTYPE must have an entry for the current scheme, or the lookup throws.
            var color = DefaultChatMessageColors [CurrentScheme][message.MSGTYPE];
            // A message counts as the user's own when its sender id equals the session profile's
            // RID. If the session or profile is null, the id is compared with null.
            if (message.DRIVERFROMID == SessionData.I?.Profile?.RID)
            {
                // OR with 0xFF000000 sets every alpha bit, then AND with int.MaxValue (0x7FFFFFFF)
                // clears the top one, so alpha becomes 0x7F (127). For example, night REGULAR
                // 0xFF0033CC becomes 0x7F0033CC, about half transparent.
                color = (color | unchecked((int) 0xFF000000)) & (int.MaxValue);
            }
            return new Color (color);
        }

        /// <summary>
        /// Same pattern as LogMessageColor: defaults without user data, otherwise the user's table,
        /// seeded with the shared default instance when missing.
        /// </summary>
        public static Color OrderPayTypeBackColor(DataOrder order)
        {
            if (Global.I?.UserData == null)
                return new Color(DefaultPayTypeColors [CurrentScheme][order.PayType]);
            if (Global.I.UserData.PayTypeColors == null)
            Global.I.UserData.PayTypeColors = DefaultPayTypeColors;
            return new Color(Global.I.UserData.PayTypeColors[CurrentScheme][order.PayType]);
        }

        public static Color OrderAssignmentColor (DataOrder order)
        {
            // An order counts as assigned when it is in the dispatcher car-search substate or a
            // driver has claimed it.
            return OrderAssignmentColor (order.SubStt == OrderSubStt.CarSearchByDispatcher || order.DriverClaimed);
        }

        public static Color OrderAssignmentColor (bool appointment)
        {
            // Assigned orders get a fixed red-pink that is the same in both schemes. Others get
            // the activity background.
            return appointment ? new Color (249, 0, 75) : (ActivityBackgroundColor);
        }

        /// <summary>
        /// With setupOnly, only the in-memory scheme changes; user data is not saved and
        /// OnStyleChanged is not raised.
        /// </summary>
        public static void ActualizeColorScheme (bool setupOnly = false)
        {
            if (ServiceSettings.I == null)
            {
                return;
            }
            // Returns early unless a user is logged in, auto switching is on, the region center is
            // defined and the standard UTC offset is known. The offset is only checked here and is
            // not used below.
            if (Global.I?.UserLoggedIn != true || Global.I.UserData?.ColorSchemeAutoSet != true || Global.I?.Region?.GPScenter?.Defined != true || ServiceSettings.I?.UTCStandardOffset == null)
            {
                return;
            }
            // Any exception below is swallowed. If UserDataSave throws, the new scheme stays in
            // memory unsaved and no style change is raised.
            try
            {
                var now = DateTime.UtcNow;
                // Day runs from 30 minutes after sunrise to 30 minutes before sunset. For example,
                // with sunrise at 05:00 and sunset at 20:00 UTC, Day lasts from 05:30 to 19:30.
                var dayStart = TimeSunRiseSetUtils.SunriseTimeUtc (now, Global.I.Region.GPScenter.Latitude, Global.I.Region.GPScenter.Longitude)?.AddMinutes (30);
                var dayEnd = TimeSunRiseSetUtils.SunsetTimeUtc (now, Global.I.Region.GPScenter.Latitude, Global.I.Region.GPScenter.Longitude)?.AddMinutes (-30);
                // Comparisons with a null time are false, so if either sun time cannot be computed
                // the result is Day. The exact boundary instants also count as Day.
                var dayNow = now < dayStart || now > dayEnd ? ColorSchemes.Night : ColorSchemes.Day;
                // Nothing is saved or raised when the scheme already matches, so calling this
                // repeatedly only redoes the sun calculation.
                if (dayNow != CurrentScheme)
                {
                    if (Global.I?.UserData != null)
                    {
                        Global.I.UserData.ColorScheme = dayNow;
                    }
                    if (!setupOnly)
                    {
                        Global.I?.UserDataSave();
                        Global.RunOnUiThread(RaiseOnStyleChanged);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Falls back to 14 when no user is logged in, or the stored size is null or not positive.
        /// </summary>
        public static float TextSize => Global.I?.UserData?.TextSize > 0 && Global.I.UserLoggedIn ? Global.I.UserData.TextSize : 14;

        /// <summary>
        /// A size of 22 or more counts as large, so the fallback of 14 never does.
        /// </summary>
        public static bool TextIsLarge => TextSize >= 22;
    }

    // ReSharper restore InconsistentNaming
}
