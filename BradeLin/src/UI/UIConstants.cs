/*
 * Holds the shared layout sizes, alpha fractions, column counts, colours and layout size codes
 * that screens read. The dp constants are the single source for the pixel fields at the bottom:
 * each PX field is computed from one of them through Config.DP2PX. Changing a dp value therefore
 * changes its pixel counterpart only from the next process start onward. A few PX constants are
 * plain pixel counts and are never scaled for density.
 */
using Android.Graphics;
using EvbeBexConfig;

namespace BradeLin.UI
    {
    /// <summary>
    /// Sizes are in dp, and the PX fields convert them once when the class is first used. Screens
    /// created after a density change keep the old pixel values.
    /// </summary>
    public static class UIConstants
        {
        /// <summary>
        /// Its pixel value is used twice by UIActivity: subtracted from both sides of the display
        /// width for WorkWidthPX, and set as Frame's left and right padding. Changing it moves the
        /// content and shrinks the width that UIButton compares against 500.
        /// </summary>
        public const float BaseLayoutHorizontalIndent = 8F;
        /// <summary>
        /// Its pixel value pads both the left and right sides of the status line container that
        /// UIActivity builds.
        /// </summary>
        public const float StatusHorizontalIndent = 8F;
        public const float LayoutHorizontalIndent = 0F;
        public const float ImageViewHorizontalIndent = 4F;
        public const float ImageViewVerticalIndent = 4F;
        public const float MenuHorizontalIndent = 4F;
        public const float MenuVerticalIndent = 16F;
        public const float PopupMenuIconSize = 18F;
        public const float BorderRadius = 8F;
        public const float BorderSize = 2F;
        public const float ButtonBorderSize = 1F;
        public const float TextSizeLargest = 40F;
        public const float TextSizeLarge = 22F;
        /// <summary>
        /// UIButton and the UIActivity status line use literal 18 and 22 sp rather than these
        /// constants, so editing them leaves those views as they are.
        /// </summary>
        public const float TextSizeMedium = 18F;
        public const float TextSizeSmall = 14F;
        public const float TaximeterPriceTextSize = 75F;
        public const float GroupDelimiterSize = 8F;
        public const float ElementDelimiterSize = 8F;

        public const float PagerTitleSize = 52F;
        public const float PagerNativeTitleSize = 28F;
        /// <summary>
        /// Already in pixels, unlike the dp sizes around it, so it has no PX twin and looks thinner
        /// on dense screens.
        /// </summary>
        public const int PagerHeaderElementsDelimiterPX = 4;
        public const float DesktopIconSize = 52F;
        public const float ProvisionIconSize = 22F;

        public const float OrderStatusIconSize = 26F;
        public const float OrderListLeftIndent = 10F;
        public const float OrderListBottomIndent = 2F;
        public const float OrderRemoveIconSize = 30F;

        public const float OrderDialogButtonsHeight = 50F;

        public const float OrdersFilterHeight = 50F;

        /// <summary>
        /// Negative value; the sign and fraction are used as given by the dialog code.
        /// </summary>
        public const float DialogsTopMerging = -0.22F;

        /// <summary>
        /// Alpha fractions in the 0 to 1 range.
        /// </summary>
        public const float ImageAlphaTransparent = 0.392F;
        public const float ImageAlphaMedium = 0.5F;
        public const float ImageAlphaOpaque = 1F;
        public const int StopsColumnsCount = 3;
        public const int StopsColumnsCountHorizontal = 4;

        /// <summary>
        /// Fraction of the screen given to message containers; 0.86 of 1000 px is 860 px.
        /// </summary>
        public const float MessageContainerSizeCoefficient = 0.86F;

        public const string FieldLabelDelimiter = ":";

        /// <summary>
        /// Layout size codes, the same numbers as ViewGroup.LayoutParams.MatchParent and WrapContent.
        /// </summary>
        public const int MatchParent = -1;
        public const int WrapContent = -2;
        /// <summary>
        /// Upper-case aliases with identical values, so either spelling compiles to -1 or -2.
        /// </summary>
        public const int MATCH_PARENT = MatchParent;
        public const int WRAP_CONTENT = WrapContent;

        /// <summary>
        /// Lets the two codes travel as a typed value; casting NonStandardSizes.WrapContent to int
        /// gives -2, which layout parameters accept directly.
        /// </summary>
        public enum NonStandardSizes
            {
            MatchParent = UIConstants.MatchParent,
            WrapContent = UIConstants.WrapContent
            }

        /// <summary>
        /// A raw pixel count like PagerHeaderElementsDelimiterPX, so a one-pixel line stays one
        /// pixel at every density.
        /// </summary>
        public const int SilverDelimiterPX = 1;

        /// <summary>
        /// Colours are static readonly rather than const because a C# const cannot hold a struct
        /// such as Color.
        /// </summary>
        public static readonly Color PopupMenuBackgroundColor = Color.DimGray;
        public static readonly Color PopupMenuBorderColor = Color.White;
        public static readonly Color PopupMenuAvailableColor = Color.White;
        public static readonly Color PopupMenuNotAvailableColor = Color.DarkSlateGray;

        public static readonly Color OrderPriceBackgroundColor = Color.DimGray;

        public static readonly Color TextEditColor = Color.Black;

        /// <summary>
        /// Depends on Config.DP2PX being usable at first access of UIConstants.
        /// </summary>
        public static readonly int BaseLayoutHorizontalIndentPX = Config.DP2PX(BaseLayoutHorizontalIndent);
        /// <summary>
        /// Static initializers run in textual order, but each of these reads only its own const, so
        /// reordering the lines changes nothing.
        /// </summary>
        public static readonly int StatusHorizontalIndentPX = Config.DP2PX(StatusHorizontalIndent);
        public static readonly int LayoutHorizontalIndentPX = Config.DP2PX(LayoutHorizontalIndent);
        public static readonly int ImageViewHorizontalIndentPX = Config.DP2PX(ImageViewHorizontalIndent);
        public static readonly int ImageViewVerticalIndentPX = Config.DP2PX(ImageViewVerticalIndent);
        public static readonly int MenuHorizontalIndentPX = Config.DP2PX(MenuHorizontalIndent);
        public static readonly int MenuVerticalIndentPX = Config.DP2PX(MenuVerticalIndent);
        public static readonly int GroupDelimiterSizePX = Config.DP2PX(GroupDelimiterSize);
        public static readonly int ElementDelimiterSizePX = Config.DP2PX(ElementDelimiterSize);
        public static readonly int PopupMenuIconSizePX = Config.DP2PX(PopupMenuIconSize);
        public static readonly int PagerTitleSizePX = Config.DP2PX(PagerTitleSize);
        public static readonly int PagerNativeTitleSizePX = Config.DP2PX(PagerNativeTitleSize);
        public static readonly int DesktopIconSizePX = Config.DP2PX(DesktopIconSize);
        public static readonly int ProvisionIconSizePX = Config.DP2PX(ProvisionIconSize);
        /// <summary>
        /// The field name drops "List" from its source constant OrderListLeftIndent, so search by
        /// either name when tracing uses.
        /// </summary>
        public static readonly int OrderLeftIndentPX = Config.DP2PX(OrderListLeftIndent);
        public static readonly int OrderListBottomIndentPX = Config.DP2PX(OrderListBottomIndent);
        public static readonly int OrderDialogButtonsHeightPX = Config.DP2PX(OrderDialogButtonsHeight);
        public static readonly int BorderRadiusPX = Config.DP2PX(BorderRadius);
        public static readonly int BorderSizePX = Config.DP2PX(BorderSize);
        public static readonly int ButtonBorderSizePX = Config.DP2PX(ButtonBorderSize);
        public static readonly int OrderStatusIconSizePX = Config.DP2PX(OrderStatusIconSize);
        public static readonly int OrderRemoveIconSizePX = Config.DP2PX(OrderRemoveIconSize);
        public static readonly int OrdersFilterHeightPX = Config.DP2PX(OrdersFilterHeight);
        }
    }
