using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using System;
using System.Linq;
using BradeLin.Common.Registers;
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex.App.Enums;
using NorviVik;

namespace BradeLin.Common
{   public class GlobalResources
    {   private GlobalResources ()
        {   ActivityOrdersPorchText = Application.Context.Resources.GetString ( Resource.String.Generic_Text_Porch ) + " " ;
            // A trailing space is appended to the porch and apartment labels, unlike the kilometer
            // and minute strings below, so code that concatenates them must not add its own.
            ActivityOrdersApartText = Application.Context.Resources.GetString ( Resource.String.Generic_Text_Apart ) + " " ;
            StringKilometers = Application.Context.Resources.GetString ( Resource.String.Generic_Text_Kilometers );
            StringMinutes = Application.Context.Resources.GetString ( Resource.String.Generic_Text_Minutes );
            // Each gradient is the leftmost pixel column of a bitmap resource, one colour per
            // pixel row, for the night, night-red, day and day-red button backgrounds.
            ButtonNightGradient = GradientFromResource ( Resource.Drawable.BackgroundAppButtonsTopNight );
            ButtonNightRedGradient = GradientFromResource ( Resource.Drawable.BackgroundAppButtonsTopRedNight );
            ButtonDayGradient = GradientFromResource ( Resource.Drawable.BackgroundAppButtonsTopDay );
            ButtonDayRedGradient = GradientFromResource ( Resource.Drawable.BackgroundAppButtonsTopRedDay );
        }
    #region SINGLETON
        /// <summary>
        /// Guards creation of the single instance and is taken only while _instance is still null.
        /// </summary>
        private     static      readonly    object      _lock = new object ();
        private     static                  GlobalResources   _instance;
        /// <summary>
        /// Double-checked lazy creation: the outer null test skips locking once the instance
        /// exists, and the inner test stops two threads that both saw null from building it twice.
        /// </summary>
        public      static      GlobalResources    I
        {   get
            {   if ( _instance == null )
                {   lock ( _lock )
                    {   if ( _instance == null )
                        {   _instance = new GlobalResources ();
                        }
                    }
                }
                // Not null after the first read, because creation finishes under the lock before
                // any thread returns.
                return _instance;
            }
        }
    #endregion SINGLETON

        /// <summary>
        /// Decodes the drawable resource and copies column x = 0 from top to bottom into an array,
        /// so a bitmap 48 pixels high yields 48 colour ints with index 0 as the top row; the bitmap
        /// and drawable are disposed before the array is returned.
        /// </summary>
        private static int[] GradientFromResource ( int resource )
        {   using ( Bitmap bm = BitmapFactory.DecodeResource ( Application.Context.Resources, resource ) )
            using ( BitmapDrawable drawable = new BitmapDrawable ( Application.Context.Resources, bm ) )
            {   int             height = drawable.Bitmap.Height;
                // The array length equals the bitmap height, so an image of height 0 gives an
                // empty gradient.
                int[]           gradient = new int[ height ];
                for ( int i = 0 ;  i < gradient.Length ;  ++i )
                {   gradient [ i ] = drawable.Bitmap.GetPixel ( 0 , i );
                }
                return gradient;
            }
        }

        /// <summary>
        /// Maps an order type to its drawable icon id; Undefined maps to the OrderFromA icon.
        /// </summary>
        public static   int     OrderTypeIcon   ( OrderTypes orderType )
        {   switch ( orderType )
            {   case    OrderTypes.OrderToBar               :   return  Resource.Drawable.OrderToBar;               
                case    OrderTypes.OrderToPost              :   return  Resource.Drawable.OrderToPost;              
                case    OrderTypes.OrderToEvent             :   return  Resource.Drawable.OrderToEvent;             
                case    OrderTypes.Persistent               :   return  Resource.Drawable.Persistent;               
                case    OrderTypes.OrderToSchool            :   return  Resource.Drawable.OrderToSchool;            
                case    OrderTypes.OrderDriverToEvent       :   return  Resource.Drawable.OrderDriverToEvent;       
                case    OrderTypes.OrderPayWithBonus        :   return  Resource.Drawable.OrderPayWithBonus;        
                case    OrderTypes.OrderToCafe              :   return  Resource.Drawable.OrderToCafe;              
                case    OrderTypes.OrderToHospital          :   return  Resource.Drawable.OrderToHospital;          
                case    OrderTypes.OrderToRestaurant        :   return  Resource.Drawable.OrderToRestaurant;        
                case    OrderTypes.OrderDriverGetCleaner    :   return  Resource.Drawable.OrderDriverGetCleaner;    
                case    OrderTypes.OrderPayByCard           :   return  Resource.Drawable.OrderPayByCard;           
                case    OrderTypes.OrderToClinic            :   return  Resource.Drawable.OrderToClinic;            
                case    OrderTypes.OrderToShop              :   return  Resource.Drawable.OrderToShop;              
                case    OrderTypes.OrderToCapital           :   return  Resource.Drawable.OrderToCapital;           
                case    OrderTypes.OrderToOtherLocal        :   return  Resource.Drawable.OrderToOtherLocal;        
                case    OrderTypes.OrderFromB               :   return  Resource.Drawable.OrderFromB;
                case    OrderTypes.Undefined                :   return  Resource.Drawable.OrderFromA;
                case    OrderTypes.OrderToGuest             :   return  Resource.Drawable.OrderToGuest;
                case    OrderTypes.OrderInCourtesyToClient  :   return  Resource.Drawable.OrderInCourtesyToClient;
                case    OrderTypes.OrderDPPEntrust          :   return  Resource.Drawable.OrderDPPEntrust;
                case    OrderTypes.OrderWithBooking         :   return  Resource.Drawable.OrderWithBooking;
            }
            // Any value not listed above, including an integer cast to OrderTypes that matches no
            // member, gets the Nothing drawable.
            return  Resource.Drawable.Nothing;
        }

        /// <summary>
        /// Returns a localized label for the listed order types; for any other value it falls back
        /// to the name held in the loaded order-type register.
        /// </summary>
        public static   string  OrderTypeString ( OrderTypes orderType )
        {   switch ( orderType )
            {   case    OrderTypes.OrderToBar               :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToBar                 )   ;
                case    OrderTypes.OrderToPost              :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToPost                )   ;
                case    OrderTypes.OrderToEvent             :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToEvent               )   ;
                // As with the icons, Undefined is labelled with the OrderFromA string.
                case    OrderTypes.Undefined                :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderFromA                 )   ;
                case    OrderTypes.Persistent               :   return  Global.ResourceGetString ( Resource.String.OrderType_Persistent                 )   ;
                case    OrderTypes.OrderToSchool            :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToSchool              )   ;
                case    OrderTypes.OrderDriverToEvent       :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderDriverToEvent         )   ;
                case    OrderTypes.OrderPayWithBonus        :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderPayWithBonus          )   ;
                case    OrderTypes.OrderToCafe              :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToCafe                )   ;
                case    OrderTypes.OrderToHospital          :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToHospital            )   ;
                case    OrderTypes.OrderToRestaurant        :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToRestaurant          )   ;
                case    OrderTypes.OrderDriverGetCleaner    :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderDriverGetCleaner      )   ;
                case    OrderTypes.OrderPayByCard           :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderPayByCard             )   ;
                case    OrderTypes.OrderToClinic            :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToClinic              )   ;
                case    OrderTypes.OrderDPPEntrust          :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderDPPEntrust            )   ;
                case    OrderTypes.OrderToShop              :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToShop                )   ;
                case    OrderTypes.OrderToCapital           :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToCapital             )   ;
                case    OrderTypes.OrderToOtherLocal        :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToOtherLocal          )   ;
                case    OrderTypes.OrderFromB               :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderFromB                 )   ;
                case    OrderTypes.OrderToGuest             :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderToGuest               )   ;
                case    OrderTypes.OrderInCourtesyToClient  :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderInCourtesyToClient    )   ;
                case    OrderTypes.OrderWithBooking         :   return  Global.ResourceGetString ( Resource.String.OrderType_OrderWithBooking           )   ;
            }
            // The register may not be loaded; every step of the lookup is null-conditional, so a
            // missing register, entry or name gives null.
            ManageDictionaries.OrderType[]   orderTypes = RegistersData.OrderTypes;
            string  resultString = orderTypes?.FirstOrDefault ( x => x.CD == orderType )?.NM?.Trim ();
            // Register names are cut to four characters and trimmed again, e.g. "Airport" becomes
            // "Airp" and "Ab  cd" becomes "Ab"; names of four characters or fewer are kept whole.
            if  ( ! string.IsNullOrWhiteSpace ( resultString ) && resultString.Length > 4 )
            {   resultString = resultString.Substring ( 0 , 4 ).Trim ();
            }
            // Callers can receive null when no label is found.
            return  resultString;
        }

        /// <summary>
        /// Maps a sound choice to the string resource id of its display name; BoomTz and
        /// OrderUpdAlarm have no entry here and, like any unlisted value, give -1.
        /// </summary>
        public static int SongStringResource ( EvbeBexConfig.Songs song )
        {   switch ( song )
            {   case    EvbeBexConfig.Songs.Spring           :   return  Resource.String.Generic_Song_Spring         ;
                case    EvbeBexConfig.Songs.Taxi             :   return  Resource.String.Generic_Song_Taxi           ;
                case    EvbeBexConfig.Songs.BarabumBoom      :   return  Resource.String.Generic_Song_BarabumBoom    ;
                case    EvbeBexConfig.Songs.Alarm            :   return  Resource.String.Generic_Song_Alarm          ;
                case    EvbeBexConfig.Songs.Tick             :   return  Resource.String.Generic_Song_Tick           ;
                case    EvbeBexConfig.Songs.SiWi             :   return  Resource.String.Generic_Song_SiWi           ;
                case    EvbeBexConfig.Songs.Serenity         :   return  Resource.String.Generic_Song_Serenity       ;
                case    EvbeBexConfig.Songs.Offer            :   return  Resource.String.Generic_Song_Offer          ;
                case    EvbeBexConfig.Songs.Skyline          :   return  Resource.String.Generic_Song_Skyline        ;
                case    EvbeBexConfig.Songs.Dontbethatway    :   return  Resource.String.Generic_Song_Dontbethatway  ;
                case    EvbeBexConfig.Songs.Rush             :   return  Resource.String.Generic_Song_Rush           ;
                case    EvbeBexConfig.Songs.Walking          :   return  Resource.String.Generic_Song_Walking        ;
                case    EvbeBexConfig.Songs.Vanished         :   return  Resource.String.Generic_Song_Vanished       ;
                case    EvbeBexConfig.Songs.Demonstration    :   return  Resource.String.Generic_Song_Demonstration  ;
            }
            // -1 marks an unmapped sound; Android resource ids are positive, so it cannot be
            // mistaken for a real one.
            return  -1;
        }

        /// <summary>
        /// Maps a sound choice to its raw audio resource; unlike the name mapping this one also
        /// covers BoomTz and OrderUpdAlarm, and only values outside the list give -1.
        /// </summary>
        public static int SongRawResource ( EvbeBexConfig.Songs song )
        {   switch ( song )
            {   case    EvbeBexConfig.Songs.Spring           :   return  Resource.Raw.Spring             ;
                case    EvbeBexConfig.Songs.Taxi             :   return  Resource.Raw.Taxi               ;
                case    EvbeBexConfig.Songs.BarabumBoom      :   return  Resource.Raw.BarabumBoom        ;
                case    EvbeBexConfig.Songs.BoomTz           :   return  Resource.Raw.BoomTz             ;
                case    EvbeBexConfig.Songs.Alarm            :   return  Resource.Raw.Alarm              ;
                case    EvbeBexConfig.Songs.Tick             :   return  Resource.Raw.Tick               ;
                case    EvbeBexConfig.Songs.SiWi             :   return  Resource.Raw.SiWi               ;
                case    EvbeBexConfig.Songs.Serenity         :   return  Resource.Raw.Serenity           ;
                case    EvbeBexConfig.Songs.Offer            :   return  Resource.Raw.Offer              ;
                case    EvbeBexConfig.Songs.Skyline          :   return  Resource.Raw.Skyline            ;
                case    EvbeBexConfig.Songs.Dontbethatway    :   return  Resource.Raw.Dontbethatway      ;
                case    EvbeBexConfig.Songs.Rush             :   return  Resource.Raw.Rush               ;
                case    EvbeBexConfig.Songs.Walking          :   return  Resource.Raw.Walking            ;
                case    EvbeBexConfig.Songs.Vanished         :   return  Resource.Raw.Vanished           ;
                case    EvbeBexConfig.Songs.OrderUpdAlarm    :   return  Resource.Raw.OrderUpdAlarm      ;
                case    EvbeBexConfig.Songs.Demonstration    :   return  Resource.Raw.Demonstration      ;
            }
            return  -1;
        }

        /// <summary>
        /// Gives the vibration length paired with each sound, e.g. 100 for Spring and 3000 for
        /// Skyline; OrderUpdAlarm, Demonstration and any unlisted value return -1, which is not a
        /// usable length.
        /// </summary>
        public static int VibrationDuration ( EvbeBexConfig.Songs song )
        {   switch ( song )
            {   case    EvbeBexConfig.Songs.Spring           :   return  100     ;
                case    EvbeBexConfig.Songs.Taxi             :   return  200     ;
                case    EvbeBexConfig.Songs.BarabumBoom      :   return  500     ;
                case    EvbeBexConfig.Songs.Alarm            :   return  500     ;
                case    EvbeBexConfig.Songs.Tick             :   return  500     ;
                case    EvbeBexConfig.Songs.SiWi             :   return  300     ;
                case    EvbeBexConfig.Songs.Serenity         :   return  100     ;
                case    EvbeBexConfig.Songs.Offer            :   return  100     ;
                case    EvbeBexConfig.Songs.Skyline          :   return  3000    ;
                case    EvbeBexConfig.Songs.Dontbethatway    :   return  100     ;
                case    EvbeBexConfig.Songs.Rush             :   return  1000    ;
                case    EvbeBexConfig.Songs.Walking          :   return  1000    ;
                case    EvbeBexConfig.Songs.Vanished         :   return  100     ;
                case    EvbeBexConfig.Songs.BoomTz           :   return  1000    ;
                case    EvbeBexConfig.Songs.OrderUpdAlarm    :   return  -1      ;
                case    EvbeBexConfig.Songs.Demonstration    :   return  -1      ;
            }
            return  -1;
        }

        /// <summary>
        /// Filled once by the constructor from GradientFromResource; the arrays are public and
        /// mutable, so a caller that changes an entry changes it for every later user of the
        /// singleton.
        /// </summary>
        public              int []      ButtonNightGradient;
        public              int []      ButtonNightRedGradient;
        public              int []      ButtonDayGradient;
        public              int []      ButtonDayRedGradient;
        /// <summary>
        /// Localized unit labels are read once at construction and are not refreshed by this class.
        /// </summary>
        public              string      StringKilometers;
        public              string      StringMinutes;
        /// <summary>
        /// These carry the trailing space added in the constructor.
        /// </summary>
        public              string      ActivityOrdersPorchText;
        public              string      ActivityOrdersApartText;
    }
}
