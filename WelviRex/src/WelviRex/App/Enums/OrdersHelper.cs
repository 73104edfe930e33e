using System;

namespace WelviRex.App.Enums
{
  public static class OrdersHelper
  {
    /// <summary>
    /// Определить тип события заказа по его состоянию
    /// </summary>
    public static OrderEvents EventType(this OrderStt status)
    {
      // Only Created maps to Create, and only Complete and Cancelled map to Closure.
      // CompleteSuccessfully, CompleteUnsuccessfully and every other status map to Change.
      switch (status)
      {
        case OrderStt.Created:
          return OrderEvents.Create;

        case OrderStt.Complete:
        case OrderStt.Cancelled:
          return OrderEvents.Closure;

        default:
          return OrderEvents.Change;
      }
    }

    /// <summary>
    /// Определить состояние заказа по его подсостоянию
    /// </summary>
    public static OrderStt Stt(this OrderSubStt subStatus)
    {
      // Every OrderSubStt member needs a case here; a member added to the enum without one throws
      // at the default branch. The name prefix does not decide the group: CompleteWaitPay maps to
      // Complete, while CompleteSuccessfullyPayed maps to CompleteSuccessfully.
      switch (subStatus)
      {
        // Черновик
        case OrderSubStt.CreatedCreated:
        case OrderSubStt.CreatedCalculating:
        case OrderSubStt.CreatedClientConfirmation:
          return OrderStt.Created;

        // Поиск машины
        case OrderSubStt.CarSearchEstimate:
        case OrderSubStt.CarSearchAuto:
        case OrderSubStt.CarSearchClientSelect:
        case OrderSubStt.CarSearchClientWaitingAnswer:
        case OrderSubStt.CarSearchByDispatcher:
        case OrderSubStt.CarSearchBroadcast:
          return OrderStt.CarSearch;

        // Назначение
        case OrderSubStt.CarOnRoadDriverConfirmed:
        case OrderSubStt.CarOnRoadDriverStarts:
        case OrderSubStt.CarOnRoadDriverIsLate:
          return OrderStt.CarOnRoad;

        // Ожидание
        case OrderSubStt.CarWaitingDriverArrived:
        case OrderSubStt.CarWaitingClientNotified:
        case OrderSubStt.CarWaitingIdleCharges:
          return OrderStt.CarWaiting;

        // В выполнении
        case OrderSubStt.InProgressWithClient:
        case OrderSubStt.InProgressStartTaximeter:
          return OrderStt.InProgress;

        // Выполнено
        case OrderSubStt.CompleteWaitPay:
            return OrderStt.Complete;

        // Отменено
        case OrderSubStt.CancelledCarNotFound:
        case OrderSubStt.CancelledClientNotOut:
        case OrderSubStt.CancelledDriverRejection:
        case OrderSubStt.CancelledClientRejection:
          return OrderStt.Cancelled;

        // Завершено успешно
        case OrderSubStt.CompleteSuccessfullyPayed:
        case OrderSubStt.CompleteSuccessfullyFilingFeesCar:
          return OrderStt.CompleteSuccessfully;

        // Завершено неуспешно
        case OrderSubStt.CompleteUnsuccessfullyCarNotFound:
        case OrderSubStt.CompleteUnsuccessfullyClientRejection:
        case OrderSubStt.CompleteUnsuccessfullyInvalidCalculation:
        case OrderSubStt.CompleteUnsuccessfullyOperatorGuilty:
        case OrderSubStt.CompleteUnsuccessfullyDriverGuilty:
        case OrderSubStt.CompleteUnsuccessfullyInvalidRoute:
        case OrderSubStt.CompleteUnsuccessfullyClientNotSelect:
        case OrderSubStt.CompleteUnsuccessfullyCarSearchCancellation:
          return OrderStt.CompleteUnsuccessfully;

        default:
          // Also reached by integers cast to OrderSubStt that name no member.
          throw new ArgumentOutOfRangeException("subStatus", subStatus, "Invalid value");
      }
    }
  }
}
