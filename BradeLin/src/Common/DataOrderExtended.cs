/*
 * Extension methods that read a DataOrder's status pair (Stt and SubStt) and turn it into yes/no
 * answers, display text and a drawable id, plus a route-distance step that fills
 * CalculatedDistance. The predicates compare enum members with > and >=, so they rely on the
 * declared order of OrderStt and OrderSubStt. RouteDistance first seeds a straight-line distance.
 * Then, when CanCalcRouteDistance allows it, RouteDistance asks the Google geo service for a route
 * distance and writes the result back into the order from a callback. The DistanceCalculation*
 * flags on the order carry that request's state from one call to the next.
 */
using WelviRex.App.Enums;
using WelviRex.App.GeoInfo;
using WelviRex.Xchg;



namespace BradeLin.Common
{
  public static class DataOrderExtended
  {
    #region Properties

    /// <summary>
    /// True only for a preorder that has no driver assigned (DriverId 0) and is still in the
    /// Created status; if any one condition fails, the result is false.
    /// </summary>
    public static bool IsPreliminary (this DataOrder order)
    {
      return order.Preorder &&
             order.DriverId == 0 &&
             order.Stt == OrderStt.Created;
    }//static DataOrder.IsPreliminary


    /// <summary>
    /// Decides whether the route may be shown to the driver. An explicit RouteOffered wins
    /// outright. Otherwise one of three triggers is needed: the global setting, a status past
    /// OnLine, or OnLine with SubStt at or beyond a threshold. The threshold is
    /// DriverStartSearchNearOrders when DriverCanContinueProcessOrderAfterStarts is set, else
    /// DriverArriving. A missing ServiceSettings.I reads every setting as false.
    /// </summary>
    public static bool IsOfferOrderRoute (this DataOrder order)
    {
      if (order.RouteOffered)
        return true;
      else if ((ServiceSettings.I?.OfferOrderRouteToDriver ?? false) ||
               order.Stt > OrderStt.OnLine ||
               (order.Stt == OrderStt.OnLine &&
                order.SubStt >= (ServiceSettings.I?.DriverCanContinueProcessOrderAfterStarts ?? false ? OrderSubStt.DriverStartSearchNearOrders : OrderSubStt.DriverArriving)))
      {
        // Even after a trigger matched, this setting narrows the answer to CarWaiting and later
        // statuses. Example: setting on, Stt OnLine, SubStt DriverArriving and the continue
        // setting off: the trigger matches, but OnLine is below CarWaiting, so the result is
        // false.
        if (ServiceSettings.I?.OfferOrderRouteToDriverSttCarWaiting ?? false)
          return order.Stt >= OrderStt.CarWaiting;
        else
          return true;
      }
      else
        return false;
    }//static DataOrder.IsOfferOrderRoute


    /// <summary>
    /// True for either completed status; Closed builds on this.
    /// </summary>
    public static bool Complete (this DataOrder order)
    {
      return order.Stt == OrderStt.CompletedPayed ||
             order.Stt == OrderStt.CompletedCacheless;
    }//static DataOrder.Complete


    /// <summary>
    /// True for both failure statuses and for every status that Complete accepts; all other
    /// statuses count as still open.
    /// </summary>
    public static bool Closed (this DataOrder order)
    {
      return order.Stt == OrderStt.FailedByAdmin ||
             order.Stt == OrderStt.FailedByClient ||
             order.Complete ();
    }//static DataOrder.Closed


    /// <summary>
    /// Picks a localized string for the status pair via Global.ResourceGetString. Inside each inner
    /// switch, the default label shares its branch with a named case, so an unlisted SubStt gets
    /// that branch's general text. For example, Created with an unlisted SubStt shows the plain
    /// created text.
    /// </summary>
    public static string StatusText (this DataOrder order)
    {
      switch (order.Stt)
      {
        case OrderStt.Created :
          switch (order.SubStt)
          {
            default :
            case OrderSubStt.None : return Global.ResourceGetString (Resource.String.txt_data_state_created);
            case OrderSubStt.YandexCreated :  return Global.ResourceGetString (Resource.String.txt_data_state_created_yandex);
            case OrderSubStt.TaxiServiceCreated :  return Global.ResourceGetString (Resource.String.txt_data_state_created_service);
          }//switch

        case OrderStt.Confirmed :
          switch (order.SubStt)
          {
            default :
            case OrderSubStt.None : return Global.ResourceGetString (Resource.String.txt_data_state_confirmed);
            case OrderSubStt.YandexCarSearchBegin :  return Global.ResourceGetString (Resource.String.txt_data_state_confirmed_car_search_begin);
            case OrderSubStt.YandexCarSearchContinue :  return Global.ResourceGetString (Resource.String.txt_data_state_confirmed_car_search_continue);
            case OrderSubStt.YandexCarSearchNextOffer :  return Global.ResourceGetString (Resource.String.txt_data_state_confirmed_car_search_next_offer);
            case OrderSubStt.YandexCarSearchBackToStart :  return Global.ResourceGetString (Resource.String.txt_data_state_confirmed_car_search_back_to_start);
            case OrderSubStt.YandexCarNotFound :  return Global.ResourceGetString (Resource.String.txt_data_state_confirmed_car_not_found);
          }//switch

        case OrderStt.OnLine :
          switch (order.SubStt)
          {
            default :
            case OrderSubStt.DriverArriving : return Global.ResourceGetString (Resource.String.txt_data_state_on_line);
            case OrderSubStt.DriverStartSearchNearOrders : return Global.ResourceGetString (Resource.String.txt_data_state_on_line_driver_start_search_near_orders);
            case OrderSubStt.DriverCanContinueProcessOrderAfterStarts : return Global.ResourceGetString (Resource.String.txt_data_state_on_line_driver_can_continue_process_orders_after_starts);
          }//switch

        case OrderStt.CarWaiting :
          switch (order.SubStt)
          {
            case OrderSubStt.Preinformed : return Global.ResourceGetString (Resource.String.txt_data_state_carsearch_preinformed);
            default :
            case OrderSubStt.DriverWaiting :  return Global.ResourceGetString (Resource.String.txt_data_state_waiting);
            case OrderSubStt.Late :  return Global.ResourceGetString (Resource.String.txt_data_state_waiting_late);
          }//switch

        case OrderStt.Started :
          switch (order.SubStt)
          {
            default :
            case OrderSubStt.None :  return Global.ResourceGetString (Resource.String.txt_data_state_started);
            case OrderSubStt.WaitingFreePeriod : return Global.ResourceGetString (Resource.String.txt_data_state_order_start_waitting_free_period);
          }//switch

        // FailedByAdmin has one text whatever its SubStt.
        case OrderStt.FailedByAdmin :
          return Global.ResourceGetString (Resource.String.txt_data_state_cancelled);

        // Any Stt not listed, as well as CompletedPayed, lands here and is shown as completed,
        // unless SubStt is CompletedCacheless.
        default :
        case OrderStt.CompletedPayed :
          switch (order.SubStt)
          {
            default :
            case OrderSubStt.CompletedPayed :  return Global.ResourceGetString (Resource.String.txt_data_state_completed);
            case OrderSubStt.CompletedCacheless :  return Global.ResourceGetString (Resource.String.txt_data_state_completed_by_card);
          }//switch

        // NoClients shares the expired text also used for CompletedCacheless with Expired; any
        // unlisted SubStt reads as cancelled by client.
        case OrderStt.FailedByClient :
          switch (order.SubStt)
          {
            case OrderSubStt.NoClients :  return Global.ResourceGetString (Resource.String.txt_data_state_expired);
            case OrderSubStt.PaymentFailed :  return Global.ResourceGetString (Resource.String.txt_data_state_cancelled_by_payment);
            default :  return Global.ResourceGetString (Resource.String.txt_data_state_cancelled_by_client);
            case OrderSubStt.NoDrivers :  return Global.ResourceGetString (Resource.String.txt_data_state_no_drivers);
          }//switch

        // For this status the text depends on SubStt alone; an unlisted SubStt, FailedByDispatcher
        // included, falls to the dispatcher-cancelled text.
        case OrderStt.CompletedCacheless :
          switch (order.SubStt)
          {
            case OrderSubStt.Expired :  return Global.ResourceGetString (Resource.String.txt_data_state_expired);
            case OrderSubStt.DriverNotFound :  return Global.ResourceGetString (Resource.String.txt_data_state_no_drivers);
            case OrderSubStt.BadRoute :  return Global.ResourceGetString (Resource.String.txt_data_state_bad_route);
            case OrderSubStt.IAmLate :  return Global.ResourceGetString (Resource.String.txt_data_state_i_am_late);
            default :  return Global.ResourceGetString (Resource.String.txt_data_state_canceled_by_dispatcher);
            case OrderSubStt.DriverDontSeeClient :  return Global.ResourceGetString (Resource.String.txt_data_state_cant_find_client);
            case OrderSubStt.ClientLate :  return Global.ResourceGetString (Resource.String.txt_data_state_client_lost);
            case OrderSubStt.Cancelled :  return Global.ResourceGetString (Resource.String.txt_data_state_carsearch_cancelled);
          }//switch
      }//switch
    }//static DataOrder.StatusText


    /// <summary>
    /// Returns a Resource.Drawable id for the status pair. Most statuses map to a single image;
    /// OnLine, CarWaiting, FailedByClient and CompletedCacheless refine it by SubStt.
    /// FailedByAdmin, CompletedPayed and any unlisted Stt fall to the default, state_finished.
    /// </summary>
    public static int StatusImage (this DataOrder order)
    {
      switch (order.Stt)
      {
        case OrderStt.Created :
        return Resource.Drawable.state_new;

        case OrderStt.Confirmed :
        return Resource.Drawable.state_wait;

        case OrderStt.OnLine :
        {
          // Only DriverArriving gets the second on-line image; every other OnLine SubStt gets
          // state_on_line_1.
          if (order.SubStt == OrderSubStt.DriverArriving)
            return Resource.Drawable.state_on_line_2;

          return Resource.Drawable.state_on_line_1;
        }//case

        case OrderStt.CarWaiting :
        {
          if (order.SubStt == OrderSubStt.DriverWaiting)
            return Resource.Drawable.state_cw_driver_waiting;
          else
            return Resource.Drawable.state_cw;
        }//case

        case OrderStt.Started :
        return Resource.Drawable.state_prg;

        case OrderStt.FailedByClient :
        {
         switch (order.SubStt)
         {
           case OrderSubStt.NoClients :
           return Resource.Drawable.state_failed_1;

           case OrderSubStt.PaymentFailed :
           return Resource.Drawable.state_failed_2;

           case OrderSubStt.NoDrivers :
           return Resource.Drawable.state_failed_2;

           default :
           return Resource.Drawable.state_failed;
         }//switch
        }//switch

        case OrderStt.CompletedCacheless :
        {
         switch (order.SubStt)
         {
           case OrderSubStt.Expired :
           return Resource.Drawable.state_failed_1;

           case OrderSubStt.DriverNotFound :
           return Resource.Drawable.state_failed_2;

           case OrderSubStt.BadRoute :
           return Resource.Drawable.state_failed;

           case OrderSubStt.IAmLate :
           return Resource.Drawable.state_failed;

           case OrderSubStt.FailedByDispatcher :
           return Resource.Drawable.state_failed;

           case OrderSubStt.DriverDontSeeClient :
           return Resource.Drawable.state_failed;

           case OrderSubStt.ClientLate :
           return Resource.Drawable.state_failed_2;

           // Unlisted SubStt values share the Cancelled image, state_failed.
           default :
           case OrderSubStt.Cancelled :
           return Resource.Drawable.state_failed;
         }//switch
        }//switch

        default :
        return Resource.Drawable.state_finished;
      }//switch
    }//static DataOrder.StatusImage


    /// <summary>
    /// True only when all of these hold: settings, Global and its UserData exist; the geo distance
    /// service is enabled or DriverOrderCarToStartDrivingDistanceMax is positive (a null setting
    /// compares as false); the pickup coordinates are defined; a current location is available; and
    /// no earlier calculation has finished. RouteDistance checks this after seeding the linear
    /// estimate.
    /// </summary>
    public static bool CanCalcRouteDistance (this DataOrder order)
    {
      if (ServiceSettings.I != null &&
          Global.I != null && Global.I.UserData != null)
      {
        if (Global.I.UserData.UseGeoDistanceService ||
            ServiceSettings.I?.DriverOrderCarToStartDrivingDistanceMax > 0)
        {
          if (order.From?.Coordinates != null && order.From.Coordinates.Defined &&
              Global.I.Location != null && Global.I.Location.CurrentLocationAvailable &&
              !order.DistanceCalculationComplete)
            return true;
        }//if
      }//if

      return false;
    }//static DataOrder.CanCalcRouteDistance


    /// <summary>
    /// Returns true only when an asynchronous route request was started; the final distance then
    /// arrives through resultCallback, which receives this same order. A false return means either
    /// that nothing could be done or that only the straight-line estimate was set.
    /// </summary>
    public static bool RouteDistance (this DataOrder order, RouteDistanceResultDelegate resultCallback = null)
    {
      if (Global.I == null || ServiceSettings.I == null)
        return false;
      else if (order.Stt >= OrderStt.CarWaiting)
      {
        // From CarWaiting on, the order is marked finished with distance 0 and nothing left to
        // process, so CanCalcRouteDistance refuses later requests for it.
        order.DistanceCalculationComplete = true;
        order.DistanceCalculationCompletionNeedProcess = false;
        order.CalculatedDistance = 0;
        return false;
      }//else if

      // Any missing link in the Global.I.Location chain yields null, and the next check then
      // returns false.
      var location = Global.I?.Location?.CurrentLocation?.Clone;
      if (location == null || !location.Defined || order.From?.Coordinates == null || !order.From.Coordinates.Defined)
        return false;

      // Guards against a second concurrent request for the same order. From here on, every exit
      // path must clear DistanceCalculationInProgress, or later calls for this order would keep
      // returning false.
      if (order.DistanceCalculationInProgress)
        return false;

      order.DistanceCalculationInProgress = true;

      // The straight-line distance is only a seed used when no distance is stored yet; a positive
      // value from an earlier route result is kept.
      if (order.CalculatedDistance <= 0)
        order.CalculatedDistance = GeoInfo.LinearDistance (location, order.From.Coordinates);

      if (order.CanCalcRouteDistance ())
      {
        // The success callback stores the route distance, marks it complete, sets
        // DistanceCalculationCompletionNeedProcess and raises SessionData's data-changed event.
        // The failure callback only clears the in-progress flag, which leaves the linear estimate
        // in place and lets a later call retry.
        BradeLin.Common.GeoServices.GoogleGeoService.RouteDistance (location, order.From.Coordinates,
          result =>
          {
            order.CalculatedDistance = result;
            order.DistanceCalculationComplete = true;
            order.DistanceCalculationCompletionNeedProcess = true;
            order.DistanceCalculationInProgress = false;

            SessionData.I?.RaiseOnDataChanged ();

            resultCallback?.Invoke (order);
          },
          () =>
          {
            order.DistanceCalculationInProgress = false;
            resultCallback?.Invoke (order);
          },
          10000);

        return true;
      }//if

      // No route request was made, so the flag set above is released before returning false.
      order.DistanceCalculationInProgress = false;

      return false;
    }//static DataOrder.RouteDistance

    #endregion


    #region Delegates

    /// <summary>
    /// Callback type for RouteDistance; the argument is the order whose distance fields were just
    /// updated, or left as they were after a failure.
    /// </summary>
    public delegate void RouteDistanceResultDelegate (DataOrder result);

    #endregion
  }//class DataOrderExtended
}//namespace BradeLin.Common
