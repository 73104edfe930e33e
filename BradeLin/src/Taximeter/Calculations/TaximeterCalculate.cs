/*
 * Runs a taximeter for the driver's current order. Elapsed time and GPS positions are cut into
 * segments, each segment is priced by the active tariff, and running totals become the amount to
 * pay. While the taximeter runs, the background thread and each driver action (pause, continue,
 * tariff choice, provision change) go through CompletePreviousSegment. That method sets the
 * segment's finish, picks a tariff and calculates the segment, then either merges it into the last
 * stored segment or appends a copy and starts a new one. The working segment _seg carries the
 * running totals, and the list in _calc keeps per-segment figures and is saved through
 * ManageTaximeterCalcStore. State is guarded by _lock; Stop and Interrupt set _interrupting under
 * _lockInterrupting and wait for the thread to set _finished, and Prepare must come before Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BradeLin.Platform;
using BradeLin.Common;
using BradeLin.Common.GeoServices;
using WelviRex;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using WelviRex.App.GeoInfo;
using NorviVik;
using GarvoNo;
using MelneRia;
   using OrderCalculations;
using GeoInfo = WelviRex.App.GeoInfo.GeoInfo;
using DataOrder = WelviRex.Xchg.DataOrder;


namespace BradeLin.Taximeter.Calculations
{
  //< ORDER TAXIMETER CALCULATIONS
  public class TaximeterCalculate
  {
    // CALCULATIONS MODULE

    private static DateTime? _lastLocationAcquisitionTime;

    #region Calculate taximeter, private

    /// <summary>
    /// Runs the pricing steps in a fixed order: measurement, then the speed-based type, then tariff
    /// prices, then the cost parts that use them, and totals last. Provisions use the distance and
    /// duration cost as their base, so they must follow those two steps. Totals add _seg.Cost, so
    /// they must come after every step that adds to it. Speed and tariff setup also run inside
    /// CalculateDistanceAndDuration; the repeat here sees the type already decided.
    /// </summary>
    private void CalculateSegment(bool bypassUndefined)
    {
      lock(_lock)
      {
        CalculateDistanceAndDuration(bypassUndefined);
        CalculateSpeed(bypassUndefined);
        SetupParametersByTariff();
        CalculateCostByDistance();
        CalculateCostByDuration();
        CalculateCostByProvisions();
        CalculateCostByLate();
        CalculateStartSegment();
        CalculateTotals();
      }
    }

    private void CalculateDistanceAndDuration(bool bypassUndefined)
    {
      lock(_lock)
      {
        // When a segment was left open as Undefined on the previous pass, the running totals on
        // _seg already include its figures, so they are taken out before remeasuring;
        // CalculateTotals adds the new figures back. For other types PrepareNewSegment has zeroed
        // the per-segment figures, so these subtractions change nothing.
        _seg.TotalDistance -= _seg.Distance;
        _seg.TotalDuration -= _seg.Duration;
        // Only an Undefined segment keeps costs that were already added to the totals, so only
        // then are the cost totals rolled back and the segment costs cleared. Each cost step later
        // adds onto these fields.
        if(_seg.Type == SegmentType.Undefined)
        {
          _seg.TotalDurationStandby -= _seg.Duration;
          _seg.TotalCostByDistance = Math.Round(_seg.TotalCostByDistance - _seg.CostByDistance, 5);
          _seg.TotalCostByDuration = Math.Round(_seg.TotalCostByDuration - _seg.CostByDuration, 5);
          _seg.TotalCostByProvisions = Math.Round(_seg.TotalCostByProvisions - _seg.CostByProvisions, 5);
          _seg.TotalCost = Math.Round(_seg.TotalCost - _seg.Cost, 5);
          _seg.CostByDistance = 0;
          _seg.CostByDuration = 0;
          _seg.CostByProvisions = 0;
          _seg.Cost = 0;
        }

        // Whole seconds from start to finish, truncated: 95.8 s gives 95. DurationToCalc starts
        // equal to Duration and is cut below when free standby time applies.
        _seg.Duration = (int)(_seg.FinishTime - _seg.StartTime).TotalSeconds;
        _seg.DurationToCalc = _seg.Duration;

        // Straight-line distance between start and finish, or 0 when either point is missing or
        // has no fix. The code treats distances as metres: prices divide them by 1000, and the
        // speed cap is 200*1000/3600.
        _seg.Distance = CanCalculateDistance ? GeoInfo.LinearDistance(_seg.StartPoint, _seg.FinishPoint) : 0;
        // The type must be known before the merge and free-standby checks below, which apply only
        // to Undefined and Standby segments.
        CalculateSpeed(bypassUndefined);

        // needs new calculate
        SetupParametersByTariff();

        // An idle segment is folded into an idle last stored segment. That segment's figures are
        // taken out of the totals and zeroed, and _seg takes over its start place and time.
        // Duration and distance are then measured once over the whole idle stretch, as one
        // straight line from the earlier start, instead of adding two separate measurements.
        if(_seg.Type == SegmentType.Undefined || _seg.Type == SegmentType.Standby)
        {
          // concatenate with previous segment if it has the same type and position
          OrderTaximeterCalcSegment seg = _calc?.Segments?.LastOrDefault();
          if(seg != null)
          {
            if(seg.Type == SegmentType.Undefined || seg.Type == SegmentType.Standby)
            {
              // Both points of the stored segment need a fix, because its StartPoint becomes
              // _seg's start and distance is measured from it.
              if(SegmentsCanBeConcatenated && seg.StartPoint != null && seg.StartPoint.Defined && seg.FinishPoint != null && seg.FinishPoint.Defined)
              {
                _seg.TotalDistance -= seg.Distance;
                _seg.TotalDuration -= seg.Duration;
                _seg.TotalDurationStandby -= seg.Duration;
                _seg.TotalCostByDistance = Math.Round(_seg.TotalCostByDistance - seg.CostByDistance, 5);
                _seg.TotalCostByDuration = Math.Round(_seg.TotalCostByDuration - seg.CostByDuration, 5);
                _seg.TotalCostByProvisions = Math.Round(_seg.TotalCostByProvisions - seg.CostByProvisions, 5);
                _seg.TotalCost = Math.Round(_seg.TotalCost - seg.Cost, 5);
                seg.Distance = 0;
                seg.DistanceToCalc = 0;
                seg.Duration = 0;
                seg.DurationToCalc = 0;
                seg.CostByDistance = 0;
                seg.CostByDuration = 0;
                seg.CostByProvisions = 0;
                seg.Cost = 0;
                seg.StandbyPayment = null;
                _seg.StartPoint = new Point(seg.StartPoint);
                _seg.StartTime = seg.StartTime;
                _seg.Duration = (int)(_seg.FinishTime - _seg.StartTime).TotalSeconds;
                _seg.DurationToCalc = _seg.Duration;

                _seg.Distance = CanCalculateDistance ? GeoInfo.LinearDistance(_seg.StartPoint, _seg.FinishPoint) : 0;
              }
            }
          }

          // Free standby minutes are turned into seconds, and only the part of this segment past
          // the allowance is charged; TotalDurationStandby here excludes this segment. Example: 5
          // free minutes is 300 s, and 240 s used before plus 100 s now is 340 s, so 40 s is
          // charged. With PayForOverTimeStandby set, all 100 s are charged instead. With 240 + 50
          // = 290 s nothing is charged.
          if(_seg.FreeTimeStandby > 0)
          {
            // free standby time applies before the first ride only
            if(!(_calc?.Segments?.Any(x => x.Type == SegmentType.Riding) ?? false))
            {
              int totalDurationStandby = _seg.TotalDurationStandby;
              int duration = _seg.Duration;
              int totalDurationStandbyPlusCurrent = totalDurationStandby + duration;
              int freeTimeSeconds = _seg.FreeTimeStandby * 60;
              int durationToCalc;

              if(totalDurationStandbyPlusCurrent <= freeTimeSeconds)
                durationToCalc = 0;
              else
              {
                if(totalDurationStandby < freeTimeSeconds && !_seg.PayForOverTimeStandby)
                  durationToCalc = totalDurationStandbyPlusCurrent - freeTimeSeconds;
                else
                  durationToCalc = duration;
              }

              _seg.DurationToCalc = durationToCalc;
            }
          }
        }
        
        // The mounting distance is part of the base price, so only metres beyond it are charged;
        // TotalDistance excludes this segment here. Example: mounting 2000 m, 1800 m driven before
        // and 500 m now makes 2300 m, so 300 m is charged. With 2100 m before, all 500 m is
        // charged. DistanceToCalc is set for every type, but only Riding segments are charged by
        // distance.
        int totalDistance = _seg.TotalDistance;
        int distance = _seg.Distance;
        int totalDistancePlusCurrent = totalDistance + distance;
        // Non-Start segments have MountingDistance 0, so the first stored segment's value is used
        // whenever one exists.
        int mountingDistance = _calc?.First?.MountingDistance ?? _seg.MountingDistance;
        int distanceToCalc;
        if(totalDistancePlusCurrent <= mountingDistance)
          distanceToCalc = 0;
        else
        {
          if(totalDistance < mountingDistance)
            distanceToCalc = totalDistancePlusCurrent - mountingDistance;
          else
            distanceToCalc = distance;
        }
        _seg.DistanceToCalc = distanceToCalc;
      }
    }

    /// <summary>
    /// Sets the segment's average speed. Only an Undefined segment gets its type decided here
    /// (Riding or Standby); a segment that already has a type, such as Pause or a provision change,
    /// keeps it.
    /// </summary>
    private void CalculateSpeed(bool bypassUndefined)
    {
      lock(_lock)
      {
        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(CanCalculateSpeed)
        {
          // Speed is metres per second, rounded to 5 places. An Undefined segment becomes Riding
          // at or above the tariff's MinimalCarSpeed (default 1000/3600, i.e. 1 km/h) and Standby
          // below it; StandbyPauseOnly makes it Riding regardless. Example: 120 m in 60 s is 2
          // m/s, which counts as Riding at the default.
          _seg.AverageSpeedByInterval = Math.Round((double)_seg.Distance / _seg.Duration, 5);

          // may be needs correction by speed
          if(_seg.Type == SegmentType.Undefined)
            _seg.Type = _seg.AverageSpeedByInterval >= (parameters?.MinimalCarSpeed ?? 1000.0 / 3600) || parameters?.StandbyPauseOnly == true ? SegmentType.Riding : SegmentType.Standby;
        }
        else
        {
          // Without a usable speed (no fix, zero duration, or above the 200 km/h cap) the type
          // falls back to time. StandbyPauseOnly gives Riding, and 90 s or more gives Standby. A
          // shorter segment stays Undefined during periodic passes so the next pass remeasures it;
          // it becomes Standby only on a final completion with bypassUndefined false.
          _seg.AverageSpeedByInterval = 0;
          if(_seg.Type == SegmentType.Undefined)
          {
            // need correction
            if(parameters?.StandbyPauseOnly == true)
              _seg.Type = SegmentType.Riding;
            else if(_seg.Duration >= 90)
              _seg.Type = SegmentType.Standby;
            else if(!bypassUndefined && _seg.Type == SegmentType.Undefined)
              // segment finished, duration less then 90 seconds
              _seg.Type = SegmentType.Standby;
          }
        }
      }
    }

    private void CalculateCostByDistance()
    {
      lock(_lock)
      {
        // Distance is charged only for Riding, per kilometre of DistanceToCalc metres: 1500 m at
        // 30 per km is 45. The result is added onto Cost, which PrepareNewSegment or the Undefined
        // rollback has reset beforehand.
        _seg.CostByDistance = _seg.Type == SegmentType.Riding ? Math.Round(_seg.DistanceToCalc * _seg.PriceOfDistance / 1000.0, 5) : 0;
        _seg.Cost = Math.Round(_seg.Cost + _seg.CostByDistance, 5);
      }
    }

    private void CalculateCostByDuration()
    {
      lock(_lock)
      {
        // calculate
        switch(_seg.Type)
        {
          case SegmentType.Riding:
            // Prices are per minute and durations are in seconds, hence the division by 60: 90 s
            // of riding at 4 per minute is 6.
            _seg.CostByDuration = Math.Round(_seg.DurationToCalc * _seg.PriceOfTimeWorking / 60.0, 5);
            break;

          case SegmentType.Standby:
          case SegmentType.Undefined:
            // Standby and Undefined time use the standby price; types not listed here, such as
            // Start or provision changes, cost nothing by time.
            _seg.CostByDuration = Math.Round(_seg.DurationToCalc * _seg.PriceOfTimeStandby / 60.0, 5);
            break;

          // зачислять ли пауз диспетчера
          case SegmentType.Pause:
            // Pause time is charged at the standby price only when the pause is paid.
            _seg.CostByDuration = _seg.PaidPause ? Math.Round(_seg.DurationToCalc * _seg.PriceOfTimeStandby / 60.0, 5) : 0;
            break;

          default:
            _seg.CostByDuration = 0;
            break;
        }

        // доплата за простой
        if(_seg.Type == SegmentType.Standby || _seg.Type == SegmentType.Undefined || (_seg.Type == SegmentType.Pause && _seg.PaidPause))
        {
          // The standby surcharge is tiered over all idle time of the order: the current
          // DurationToCalc plus that of every stored Standby, Undefined or paid Pause segment. The
          // tier is the smallest threshold key at or above that total, or the largest key when the
          // total is past them all. Example: keys 300, 600 and 1200 with a total of 450 pick 600;
          // a total of 1500 picks 1200.
          OrderTaximeterTariffParameters parameters = TariffParameters;
          Dictionary<int, OrderTaximeterStandbyPrice> standbyPrices = parameters?.StandbyPrices;
          if(standbyPrices?.Count > 0)
          {
            int duration = _seg.DurationToCalc + (_calc?.Segments?.Where(x => x.Type == SegmentType.Standby || x.Type == SegmentType.Undefined || (x.Type == SegmentType.Pause && x.PaidPause)).Sum(x => x.DurationToCalc) ?? 0);
            List<int> values = standbyPrices.Keys.ToList();
            values.Sort((x, y) => x - y);
            int marginInSeconds = values.Any(x => x >= duration) ? values.First(x => x >= duration) : values.Max();
            OrderTaximeterStandbyPrice p = standbyPrices[marginInSeconds];
            if(p != null)
            {
              OrderTaximeterStandbyPayment payment = _seg.StandbyPayment = new OrderTaximeterStandbyPayment();
              payment.Duration = duration;
              // With RelationFromPreviousMargin, the per-minute part counts only the time past the
              // next lower threshold: 450 with keys 300 and 600 leaves 150. With no lower key,
              // LastOrDefault gives 0 and the whole total counts.
              if(p.RelationFromPreviousMargin)
              {
                int previousMargin = values.LastOrDefault(x => x < duration);
                duration = Math.Max(duration - previousMargin, 0);
              }
              payment.DurationToCalc = duration;
              // Surcharge already booked on stored idle segments is subtracted, so each segment
              // adds only the increase and the booked sum tracks the current tier's cost. Example:
              // Absolute 10, Relative 2 per minute and 150 s give 10 + 5 = 15; with 12 booked
              // before, this segment adds 3. A move to a cheaper tier gives a negative CostToCalc.
              double previousCost = _calc?.Segments?.Where(x => x.Type == SegmentType.Standby || x.Type == SegmentType.Undefined || (x.Type == SegmentType.Pause && x.PaidPause)).Sum(x => x.StandbyPayment?.CostToCalc ?? 0) ?? 0;
              payment.Relative = p.Relative;
              payment.Absolute = p.Absolute;
              payment.Cost = payment.Absolute;
              payment.Cost = Math.Round(payment.Cost + duration * payment.Relative / 60.0, 5);
              payment.PreviousCost = previousCost;
              payment.CostToCalc = Math.Round(payment.Cost - previousCost, 5);

              // The surcharge goes into CostByDuration, so the provision base and the driving rate
              // include it.
              _seg.CostByDuration += payment.CostToCalc;
            }
          }
        }

        _seg.Cost = Math.Round(_seg.Cost + _seg.CostByDuration, 5);
      }
    }

    private void CalculateCostByProvisions()
    {
      lock(_lock)
      {
        if(_seg.Provisions == null || _seg.Provisions.Count <= 0)
          return;

        // Relative provision charges are a percentage of this segment's distance and duration
        // cost: a base of 100 with RelativeAddition 10 gives 10. In this loop the absolute
        // addition is charged only on the Start segment; later absolute charges come from the
        // ProvisionAddition branch below. Deleted entries are skipped but stay in the list, so a
        // later addition can reactivate them.
        double baseCost = _seg.CostByDistance + _seg.CostByDuration;
        _seg.Provisions.Where(x => !x.Deleted).ToList().ForEach(x =>
        {
          x.Cost = Math.Round(baseCost * x.RelativeAddition / 100, 5);
          if(_seg.Type == SegmentType.Start)
            x.Cost += x.AbsoluteAddition;
          _seg.CostByProvisions += x.Cost;
        });

        if(_seg.Type == SegmentType.ProvisionAddition)
        {
          // On an addition segment, the absolute amount is charged when Multiply is set, when no
          // earlier addition of the same provision is stored, or when a deletion of it is stored.
          // The provision's Cost is replaced by that amount, while CostByProvisions keeps the
          // relative part as well. _seg is not yet in the list, so these lookups see only earlier
          // segments.
          OrderTaximeterProvision cp = _seg.Provisions.LastOrDefault(x => x.Provision == _seg.ChangedProvision && !x.Deleted);
          if(cp != null)
          {
            OrderTaximeterCalcSegment seg = _calc?.Segments?.LastOrDefault(x => x.Type == SegmentType.ProvisionAddition && x.ChangedProvision == _seg.ChangedProvision);
            OrderTaximeterCalcSegment deleteSeg = _calc?.Segments?.LastOrDefault(x => x.Type == SegmentType.ProvisionDeletion && x.ChangedProvision == _seg.ChangedProvision);
            if(cp.Multiply || seg == null || deleteSeg != null)
            {
              // increase always with multiply
              cp.Cost = cp.AbsoluteAddition;
              _seg.CostByProvisions += cp.AbsoluteAddition;
            }
          }
        }
        else if(_seg.Type == SegmentType.ProvisionDeletion)
        {
          // A deletion of a Reversable provision takes back the absolute amount of its latest
          // stored addition, which can make CostByProvisions negative.
          OrderTaximeterProvision cp = _seg.Provisions.FirstOrDefault(x => x.Provision == _seg.ChangedProvision && x.Deleted);
          if(cp != null && cp.Reversable)
          {
            OrderTaximeterCalcSegment prevSeg = _calc?.Segments?.LastOrDefault(x => x.Type == SegmentType.ProvisionAddition && x.ChangedProvision == _seg.ChangedProvision);
            OrderTaximeterProvision plusCp = prevSeg?.Provisions.LastOrDefault(x => x.Provision == _seg.ChangedProvision && !x.Deleted);
            if(plusCp != null)
            {
              cp.Cost -= plusCp.AbsoluteAddition;
              _seg.CostByProvisions -= plusCp.AbsoluteAddition;
            }
          }
        }

        _seg.Cost = Math.Round(_seg.Cost + _seg.CostByProvisions, 5);
      }
    }

    /// <summary>
    /// The late penalty is stored on the first stored segment and rebuilt only when the order's
    /// FactLate differs from the stored value, not on every pass. Positive values use penalty keys
    /// above 0 and negative values keys below 0. A value of 0 leaves a Late with no penalty set.
    /// </summary>
    private void CalculateCostByLate()
    {
      lock(_lock)
      {
        OrderTaximeterCalcSegment seg = _calc?.First;
        if(seg == null)
          return;

        if((seg.Late == null && _order.FactLate == 0) ||
           (seg.Late != null && seg.Late.Duration == _order.FactLate))
          return;

        seg.Late = new OrderTaximeterLate();
        OrderTaximeterLate late = seg.Late;
        late.Duration = _order.FactLate;
        int duration = _order.FactLate;

        OrderTaximeterTariffParameters parameters = TariffParameters;

        OrderTaximeterLatePenalty p = null;
        if(duration > 0)
        {
          Dictionary<int, OrderTaximeterLatePenalty> latePenalties = parameters?.LatePenalties?.Where(x => x.Key > 0).ToDictionary(x => x.Key, x => x.Value);
          if(latePenalties?.Count > 0)
          {
            List<int> values = latePenalties.Keys.ToList();
            values.Sort((x, y) => x - y);
            // Picks the smallest key at or above the lateness, or the largest key: keys 300 and
            // 900 with FactLate 400 pick 900, and with 1000 they also pick 900.
            int margin = values.Any(x => x >= duration) ? values.First(x => x >= duration) : values.Max();
            p = latePenalties[margin];
          }
        }
        else if(duration < 0)
        {
          Dictionary<int, OrderTaximeterLatePenalty> latePenalties = parameters?.LatePenalties?.Where(x => x.Key < 0).ToDictionary(x => x.Key, x => x.Value);
          if(latePenalties?.Count > 0)
          {
            List<int> values = latePenalties.Keys.ToList();
            values.Sort((x, y) => y - x);
            // Keys are sorted descending, and the first key at or below the value is chosen, else
            // the smallest key. Example: keys -60, -300 and -600 with -200 pick -300; with -900
            // they pick -600.
            int margin = values.Any(x => x <= duration) ? values.First(x => x <= duration) : values.Min();
            p = latePenalties[margin];
          }
        }

        if(p != null)
        {
          late.Relative = p.Relative;
          late.Absolute = p.Absolute;
          // For a negative value both the absolute part and the per-minute part are negative, so
          // the result lowers the total. Example: Absolute 50, Relative 1 and FactLate 400 give 50
          // + 400/60 = 56.66667; with -120 they give -50 - 2 = -52. The current segment's holiday,
          // weekday and additional rates then scale the result.
          late.Cost = duration < 0 ? -late.Absolute : late.Absolute;
          late.Cost = Math.Round(late.Cost + duration * late.Relative / 60.0, 5);

          // увеличить или уменьшить по тарифу
          if(_seg.HolidayRate != null)
            late.Cost = Math.Round(late.Cost * _seg.HolidayRate.Value, 5);
          if(_seg.WeekdayRate != null)
            late.Cost = Math.Round(late.Cost * _seg.WeekdayRate.Value, 5);
          if(_seg.AdditionalRate != null)
            late.Cost = Math.Round(late.Cost * _seg.AdditionalRate.Value, 5);
        }
      }
    }

    private void CalculateAgentFeeAccrual()
    {
      lock(_lock)
      {
        // Agent fee fields are refreshed from the session's current order when it is the same
        // order, so changes made there reach the next pass. agentPresent keeps the earlier flag,
        // so removing the agent clears the accrual from every stored segment.
        bool agentPresent = _order.AgentPresent;
        DataOrder currentOrder = SessionData.I?.CurrentOrder;
        if(currentOrder?.OrderId == _orderId)
        {
          _order.AgentPresent = currentOrder.AgentPresent;
          _order.AgentFeeAmount = currentOrder.AgentFeeAmount;
          _order.AgentFeePercent = currentOrder.AgentFeePercent;
          _order.AgentFeeFactPercent = currentOrder.AgentFeeFactPercent;
          _order.AgentFeeFactAmount = currentOrder.AgentFeeFactAmount;
          _order.AgentFeeSetManually = currentOrder.AgentFeeSetManually;
        }
        if(!_order.AgentPresent)
        {
          if(agentPresent)
          {
            // was present and now not
            _calc?.Segments?.ForEach(x => x.AgentFeeAccrual = null);
          }
          return;
        }

        // clear segments
        OrderTaximeterAgentFeeAccrual taf = _calc?.Segments?.FirstOrDefault(x => x.AgentFeeAccrual != null)?.AgentFeeAccrual;
        if(taf == null)
          taf = new OrderTaximeterAgentFeeAccrual();
        _calc?.Segments?.ForEach(x => x.AgentFeeAccrual = null);
        
        // calculate
        taf.Absolute = _order.AgentFeeAmount;
        taf.Percent = _order.AgentFeePercent;
        taf.FactPercent = _order.AgentFeeFactPercent;
        taf.SetManually = _order.AgentFeeSetManually;

        // The planned cost uses FactPercent first, then Percent, then the absolute amount.
        // Percentages apply to TotalCostToPay at this point, which is after rates and the late
        // penalty but before divisibility rounding and bonuses: 500 at 10 percent is 50. When all
        // three are 0, PlannedCost keeps whatever the reused object held. A manually set fee
        // replaces the planned one, and the result is added to the amount to pay.
        if(taf.FactPercent > 0)
          taf.PlannedCost = Math.Round(_seg.TotalCostToPay * taf.FactPercent / 100, 5);
        else if(taf.Percent > 0)
          taf.PlannedCost = Math.Round(_seg.TotalCostToPay * taf.Percent / 100, 5);
        else if(taf.Absolute > 0)
          taf.PlannedCost = taf.Absolute;

        taf.Cost = taf.SetManually ? _order.AgentFeeFactAmount : taf.PlannedCost;

        // set in segment
        _seg.AgentFeeAccrual = taf;
        _seg.TotalCostToPay = Math.Round(_seg.TotalCostToPay + taf.Cost, 5);
      }
    }

    private void CalculateStartSegment()
    {
      lock(_lock)
      {
        // Only the Start segment gets the mounting price and the supply payment;
        // SetupParametersByTariff zeroes PriceMounting on other segments.
        if(_seg.Type != SegmentType.Start)
          return;

        _seg.Cost = Math.Round(_seg.Cost + _seg.PriceMounting, 5);

        CalculateSupplyPayment();
      }
    }

    private void CalculateSupplyPayment()
    {
      lock(_lock)
      {
        // The supply payment prices the distance from the start point to the nearest checkpoint
        // and is worked out once, on the Start segment. The guards below leave it unset for the
        // external street source, when the tariff is not OutOfZones, when there are no checkpoints
        // or no count to process, and when the start is within SupplyExclusionDistance of any
        // exclusion point.
        if(_seg.Type != SegmentType.Start)
          return;

        if(_seg.SupplyPayment != null)
          return;

        if(_order.Source == OrderSources.InStreet_External)
          return;

        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(parameters == null)
          return;

        if(!parameters.OutOfZones)
          return;

        // если допконтроли не определены
        if(parameters.SupplyCheckpointsToProcess <= 0)
          return;

        if(parameters.Checkpoints == null || parameters.Checkpoints.Length <= 0)
          return;

        if(parameters.SupplyPriceOfDistance == null || parameters.SupplyPriceOfDistance.Count < 0)
          return;

        // если мы внутри исключения (центральной зоны или другого пространства)
        if(parameters.SupplyExclusionPoints != null && parameters.SupplyExclusionPoints.Length != 0 &&
           parameters.SupplyExclusionPoints.Any(x => GeoInfo.LinearDistance(_seg.StartPoint, x) <= parameters.SupplyExclusionDistance))
          return;

        OrderTaximeterSupplyPayment sp = _seg.SupplyPayment = new OrderTaximeterSupplyPayment();

        // till N nearby
        List<Checkpoint> nearbyCheckpoints = new List<Checkpoint>(parameters.Checkpoints);
        // Checkpoints are ordered by straight-line distance, and the nearest
        // SupplyCheckpointsToProcess are kept. The checks above make this at least one request, so
        // the countdown reaches zero.
        nearbyCheckpoints.Sort((x, y) => GeoInfo.LinearDistance(_seg.StartPoint, x.Location).CompareTo(GeoInfo.LinearDistance(_seg.StartPoint, y.Location)));
        nearbyCheckpoints = nearbyCheckpoints.Take(parameters.SupplyCheckpointsToProcess).ToList();

        AutoResetEvent signal = new AutoResetEvent(false);
        int itemsCount = nearbyCheckpoints.Count;
        foreach(Checkpoint cp in nearbyCheckpoints)
        {
          Checkpoint checkPoint = cp;
          // Each route request runs on the thread pool while this thread holds _lock; the
          // callbacks lock only signal and do not take _lock. The first callback receives a
          // driving distance and keeps the shortest, also replacing a checkpoint recorded with
          // distance 0. The second callback records a checkpoint only when none is set yet and
          // leaves DrivingDistance at 0, so the straight-line distance is used.
          ThreadPool.QueueUserWorkItem(o => GoogleGeoService.RouteDistance(_seg.StartPoint, checkPoint.Location, result =>
          {
            try
            {
              // need to be waited because setting properties here
              lock(signal)
              {
                if(!(sp.CheckpointLocation?.Defined ?? false) || result < sp.DrivingDistance || sp.DrivingDistance <= 0)
                {
                  sp.CheckpointName = checkPoint.Name;
                  sp.CheckpointLocation = checkPoint.Location;
                  sp.LinearDistance = GeoInfo.LinearDistance(_seg.StartPoint, checkPoint.Location);
                  sp.DrivingDistance = result;
                }
              }
            }
            finally
            {
              // Both callbacks decrement the shared count in finally, and the one that reaches
              // zero wakes the waiting thread.
              if(Interlocked.Decrement(ref itemsCount) <= 0)
                signal.Set();
            }
          }, () =>
          {
            try
            {
              // need to be waited because setting properties here
              lock(signal)
              {
                if(!(sp.CheckpointLocation?.Defined ?? false))
                {
                  sp.CheckpointName = checkPoint.Name;
                  sp.CheckpointLocation = checkPoint.Location;
                  sp.LinearDistance = GeoInfo.LinearDistance(_seg.StartPoint, checkPoint.Location);
                  sp.DrivingDistance = 0;
                }
              }
            }
            finally
            {
              if(Interlocked.Decrement(ref itemsCount) <= 0)
                signal.Set();
            }
          }, 10000, true));
        }

        // sp properties may be setted after new assign
        signal.WaitOne(20000);

        // calculate cost
        int distance = sp.DrivingDistance > 0 ? sp.DrivingDistance : sp.LinearDistance;
        // The driving distance is used when positive, otherwise the straight-line distance. The
        // price is the first entry, in dictionary order, whose key is at or above that distance,
        // or the default value when none is. Example: 3500 m at 20 per km costs 70.
        sp.PriceOfDistance = parameters.SupplyPriceOfDistance.FirstOrDefault(x => x.Key >= distance).Value;
        sp.Cost = Math.Round((double)distance * sp.PriceOfDistance / 1000, 5);
      }
    }

    private void ApplySupplyPayment()
    {
      lock(_lock)
      {
        // On the Stop segment, the supply payment moves from the first stored segment to the stop
        // segment and its cost is added there.
        if(_seg.Type != SegmentType.Stop)
          return;

        OrderTaximeterCalcSegment firstSeg = _calc?.First;
        if(firstSeg?.SupplyPayment == null)
          return;

        OrderTaximeterSupplyPayment sp = firstSeg.SupplyPayment;
        // The payment is removed from the first segment before the OutOfZones check, so a tariff
        // that is no longer OutOfZones drops it.
        firstSeg.SupplyPayment = null;

        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(parameters == null)
          return;

        // transferred to calculation segment
        if(!parameters.OutOfZones)
          return;

        _seg.SupplyPayment = sp;
        _seg.Cost = Math.Round(_seg.Cost + sp.Cost, 5);
      }
    }

    private void CalculateTotals()
    {
      lock(_lock)
      {
        // summary
        _seg.TotalDistance += _seg.Distance;
        _seg.TotalDuration += _seg.Duration;
        // Only Riding time counts as riding; Standby, Undefined and Pause time count as standby;
        // other types add to TotalDuration only.
        if(_seg.Type == SegmentType.Riding)
          _seg.TotalDurationRiding += _seg.Duration;
        else if(_seg.Type == SegmentType.Standby || _seg.Type == SegmentType.Undefined || _seg.Type == SegmentType.Pause)
          _seg.TotalDurationStandby += _seg.Duration;
        _seg.TotalCostByDistance = Math.Round(_seg.TotalCostByDistance + _seg.CostByDistance, 5);
        _seg.TotalCostByDuration = Math.Round(_seg.TotalCostByDuration + _seg.CostByDuration, 5);
        _seg.TotalCostByProvisions = Math.Round(_seg.TotalCostByProvisions + _seg.CostByProvisions, 5);
        _seg.TotalCost = Math.Round(_seg.TotalCost + _seg.Cost, 5);

        // The payable amount is built in this order: minimum cost, loyalty discount, source size,
        // holiday or weekday rate, driving rate, additional rate, late penalty, agent fee,
        // divisibility rounding, bonuses and final rounding. Example: TotalCost 380 with minimum
        // 400 gives 400; a discount of 20 plus 5 percent is 40, leaving 360; a holiday rate of 1.2
        // gives 432; a late cost of 10 gives 442.
        int minCost = _calc?.First?.PriceCostMinimal ?? _seg.PriceCostMinimal;
        _seg.TotalCostMin = Math.Max(_seg.TotalCost, minCost);
        _seg.TotalCostMin = Math.Max(_seg.TotalCostMin, 0);

        // discounts
        _seg.TotalDiscount = Math.Round(_seg.LoyalDiscountSize + _seg.TotalCostMin * _seg.LoyalDiscountPercent / 100, 5);

        _seg.TotalCostToPay = Math.Round(Math.Max(_seg.TotalCostMin - _seg.TotalDiscount, 0), 5);
        _seg.TotalCostToPay = Math.Max(_seg.TotalCostToPay, 0);

        // источники заявки
        if(_seg.SourceSize != null)
          _seg.TotalCostToPay = Math.Round(_seg.SourceSize.Absolute + _seg.TotalCostToPay * _seg.SourceSize.Rate, 5);

        // Source size has already been applied as Absolute plus amount times Rate. The holiday or
        // weekday rate then multiplies the amount; SetSegmentRates sets at most one of the two.
        if(_seg.HolidayRate != null)
          _seg.TotalCostToPay = Math.Round(_seg.TotalCostToPay * _seg.HolidayRate.Value, 5);
        if(_seg.WeekdayRate != null)
          _seg.TotalCostToPay = Math.Round(_seg.TotalCostToPay * _seg.WeekdayRate.Value, 5);

        if(_seg.DrivingRate != null)
        {
          // The driving rate does not multiply the amount. It adds a share of the distance and
          // duration totals, kept in TotalCostByDrivingRate: (200 + 100) × 0.1 = 30.
          _seg.TotalCostByDrivingRate = Math.Round((_seg.TotalCostByDistance + _seg.TotalCostByDuration) * _seg.DrivingRate.Value, 5);
          _seg.TotalCostToPay = Math.Round(_seg.TotalCostToPay + _seg.TotalCostByDrivingRate, 5);
        }

        if(_seg.AdditionalRate != null)
          _seg.TotalCostToPay = Math.Round(_seg.TotalCostToPay * _seg.AdditionalRate.Value, 5);

        // The late penalty lives on the first stored segment. A negative penalty can reduce the
        // amount, but not below 0.
        OrderTaximeterLate late = _calc?.First?.Late ?? _seg.Late;
        if(late != null)
          _seg.TotalCostToPay = Math.Round(Math.Max(_seg.TotalCostToPay + late.Cost, 0), 5);

        _seg.TotalCostToPay = Math.Max(_seg.TotalCostToPay, 0);

        // agent's percent accrual
        CalculateAgentFeeAccrual();

        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(parameters != null && parameters.Divisibility != 0)
          _seg.TotalCostToPay = MelneRia.Calculations.RoundDivisibility(_seg.TotalCostToPay, parameters.Divisibility);

        // Bonuses cover at most the amount to pay: 300 to pay with 500 bonuses uses 300 and leaves
        // 0 to calculate.
        _seg.TotalLoyalBonuses = Math.Min(_seg.TotalCostToPay, _seg.LoyalBonuses);

        _seg.TotalCostToCalc = Math.Round(_seg.TotalCostToPay - _seg.TotalLoyalBonuses, 5);
        // TotalCostToCalc is then rounded to a whole number, or to hundreds when RoundOrderPaySum
        // is set. Math.Round sends halves to even, so 342 gives 300, 250 gives 200 and 351 gives
        // 400.
        _seg.TotalCostToCalc = Math.Max(_seg.TotalCostToCalc, 0);

        // округлить до сотен
        _seg.TotalCostToCalc = (ServiceSettings.I?.RoundOrderPaySum ?? false) ? ((int)Math.Round(_seg.TotalCostToCalc / 100) * 100) : ((int)Math.Round(_seg.TotalCostToCalc));

        CleanupTotals();
      }
    }

    /// <summary>
    /// Totals and rates are cleared on every stored segment other than _seg. A copy stored just
    /// after this pass keeps its totals until the next pass clears them.
    /// </summary>
    private void CleanupTotals()
    {
      lock(_lock)
      {
        if(_calc?.Segments?.Count > 0)
        {
          foreach(OrderTaximeterCalcSegment seg in _calc.Segments.Where(x => x != _seg))
          {
            seg.TotalDistance = 0;
            seg.TotalDuration = 0;
            seg.TotalDurationRiding = 0;
            seg.TotalDurationStandby = 0;
            seg.TotalCostByDistance = 0;
            seg.TotalCostByDuration = 0;
            seg.TotalCostByDrivingRate = 0;
            seg.TotalCostByProvisions = 0;
            seg.TotalCost = 0;
            seg.TotalCostMin = 0;
            seg.TotalDiscount = 0;
            seg.TotalCostToPay = 0;
            seg.TotalLoyalBonuses = 0;
            seg.TotalCostToCalc = 0;
            seg.DrivingRate = null;
            seg.AdditionalRate = null;
          }
        }
      }
    }

    #endregion

    #region Calculate taximeter provisions and tariff control, private

    public static List<OrderTypes> CurrentSelectedProvisions
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return null;
        lock(taximeter._lock)
          return taximeter.SelectedProvisions;
      }
    }

    public List<OrderTypes> SelectedProvisions
    {
      get
      {
        lock(_lock)
        {
          // Active provisions come from the working segment, then the last stored segment, then
          // the list chosen before start, then the order itself. Deleted entries are left out.
          List<OrderTaximeterProvision> provisions = _seg != null ? _seg.Provisions : _calc?.Last?.Provisions;
          if(provisions != null)
            return provisions.Where(x => !x.Deleted).Select(x => x.Provision).ToList();
          if(_initialProvisions != null)
            return _initialProvisions;
          return _order?.Provisions?.ToList();
        }
      }
    }

    public List<OrderTypes> ProvisionsForSelection
    {
      get
      {
        lock(_lock)
        {
          // While running, only active provisions the driver can switch are offered. Before any
          // segment exists, the candidates are the chosen or ordered provisions that the current
          // tariff lists; if the tariff lists no provisions, null is returned.
          List<OrderTaximeterProvision> provisions = _seg != null ? _seg.Provisions : _calc?.Last?.Provisions;
          if(provisions != null)
            return provisions.Where(x => x.DriverCanSwitch && !x.Deleted).Select(x => x.Provision).ToList();
          OrderTaximeterTariffParameters parameters = CurrentTariff?.Parameters;
          Dictionary<OrderTypes, OrderTaximeterProvisionParameters> provisionParameters = parameters?.Provisions;
          if(provisionParameters == null)
            return null;
          if(_initialProvisions != null)
            return _initialProvisions.Where(x => provisionParameters.Any(y => y.Key == x)).ToList();
          return _order.Provisions?.Where(x => provisionParameters.Any(y => y.Key == x)).ToList();
        }
      }
      set
      {
        // Before start the list is only kept as the initial choice, which CopyProvisionsFromOrder
        // applies on Start.
        if(!_started)
        {
          _initialProvisions = value;
          OnDataChangeEvent(true);
          return;
        }

        lock(_lock)
        {
          OrderTaximeterTariffParameters parameters = TariffParameters;
          Dictionary<OrderTypes, OrderTaximeterProvisionParameters> provisions = parameters?.Provisions;

          List<OrderTypes> changedProvisions = value;
          List<OrderTaximeterProvision> currentProvisions = _seg != null ? _seg.Provisions : _calc?.Last?.Provisions;
          currentProvisions = currentProvisions?.Where(x => x.DriverCanSwitch).ToList();

          // The new list is compared with the active switchable provisions. Additions are listed
          // provisions that the tariff lets the driver switch and that are not already active;
          // deletions are active switchable provisions missing from the list. Each change is
          // recorded as its own segment, and a null list adds and deletes nothing.
          List<OrderTypes> additions = changedProvisions != null && provisions != null ? changedProvisions.Where(x => provisions.Any(y => y.Key == x && y.Value.DriverCanSwitch) && (currentProvisions == null || !currentProvisions.Any(y => y.Provision == x && !y.Deleted))).ToList() : null;
          List<OrderTypes> deletions = currentProvisions?.Where(x => changedProvisions != null && !x.Deleted && changedProvisions.All(y => y != x.Provision)).Select(x => x.Provision).ToList();

          if(additions != null)
          {
            foreach(OrderTypes provision in additions)
              ProvisionAddition(provision);
          }
          if(deletions != null)
          {
            foreach(OrderTypes provision in deletions)
              ProvisionDeletion(provision);
          }
        }
      }
    }

    public static OrderTaximeterTariffAndRule CurrentTariff
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return null;
        lock(taximeter._lock)
        {
          // The id comes from CurrentTariffId, which falls back to automatic selection; an id
          // missing from the captured tariffs gives null.
          TariffAndRule t = CurrentTariffId;
          if(t == null)
            return null;

          OrderTaximeterTariffAndRule tariff;
          taximeter._parameters.Tariffs.TryGetValue(t, out tariff);
          return tariff;
        }
      }
    }

    public static TariffAndRule CurrentTariffId
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return null;
        lock(taximeter._lock)
          return taximeter.TariffId ?? taximeter.AutoSelectTariffId();
      }
    }

    public static List<TariffAndRule> AvailableTariffIds
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return null;
        // With no tariff chosen, the automatic candidates are offered; otherwise only the chosen
        // tariff.
        lock(taximeter._lock)
          return (taximeter.TariffId == null ? taximeter.AutoSelectTariffIds() : new List<TariffAndRule> { taximeter.TariffId });
      }
    }

    public static bool CurrentAutoSelectTariffAvailable
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return false;
        lock(taximeter._lock)
          return taximeter.AutoSelectTariffAvailable;
      }
    }

    public static bool CurrentTariffSelectedManually
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return false;
        lock(taximeter._lock)
          // current.TariffId != null not correctly because if OrderTaximeterCalcSegment.TariffId always setted
          return taximeter._started || State == TaximeterState.Finished ? !taximeter.AutoSelectTariffAvailable : taximeter._initialTariffId != null;
      }
    }

    public static bool PauseAllowed
    {
      get
      {
        // Requires the service setting and at least one tariff that allows pause; Pause checks the
        // current tariff again.
        if(!(ServiceSettings.I?.TaximeterAllowPause ?? false))
          return false;
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return false;
        lock(taximeter._lock)
          return taximeter.PauseAllowedInAnyTariff;
      }
    }    
    
    public OrderTaximeterTariffAndRule Tariff
    {
      get
      {
        lock(_lock)
        {
          TariffAndRule t = TariffId;
          if(t == null)
            return null;
          OrderTaximeterTariffAndRule tariff;
          _parameters.Tariffs.TryGetValue(t, out tariff);
          return tariff;
        }
      }
    }

    public TariffAndRule TariffId
    {
      get
      {
        lock(_lock)
        {
          // Resolution order: the working segment, then the last stored segment. Before start and
          // finish, the initially chosen tariff is used if the captured tariffs contain it;
          // otherwise the order's tariff with no rule is used if present. After start or finish
          // the initial choice is ignored.
          TariffAndRule value = _seg?.TariffId;
          if(value == null)
            value = _calc?.Last?.TariffId;
          if(value == null)
          {
            if(!_started && !_finished && _parameters.Tariffs.Any(x => x.Key == _initialTariffId))
              value = _initialTariffId;
            else if(_order != null)
            {
              TariffAndRule orderTariffId = new TariffAndRule(_order.TariffId, null);
              if(_parameters.Tariffs.Any(x => x.Key == orderTariffId))
              {
                value = orderTariffId;
              }
            }
          }
          return value;
        }
      }
      set
      {
        // Setting goes through TariffManualSelection, which records a tariff change segment while
        // running.
        TariffManualSelection(value);
      }
    }

    public OrderTaximeterTariffParameters TariffParameters
    {
      get
      {
        lock(_lock)
          return Tariff?.Parameters;
      }
    }

    public bool PauseAllowedInAnyTariff
    {
      get
      {
        return _parameters.Tariffs.Any(x => x.Value.Parameters != null && x.Value.Parameters.PauseAllowed);
      }
    }
    
    public bool AutoSelectTariffAvailable
    {
      get
      {
        lock(_lock)
        {
          // The working segment's flag wins, then the last stored segment's. Before start and
          // finish automatic selection is available; otherwise it is not.
          if(_seg != null)
            return !_seg.AutoSelectTariffDisabled;
          if(_calc?.Segments != null)
          {
            OrderTaximeterCalcSegment seg = _calc.Last;
            if(seg != null)
              return !seg.AutoSelectTariffDisabled;
          }
          if(!_started && !_finished)
            return true;
          return false;
        }
      }
      set
      {
        lock(_lock)
        {
          // A Stop segment keeps its flag. Before start, turning automatic selection on discards
          // the initial tariff choice, and turning it off does nothing.
          if(_seg != null)
          {
            if(_seg.Type != SegmentType.Stop)
              _seg.AutoSelectTariffDisabled = !value;
            return;
          }
          if(!_started && !_finished)
          {
            if(value)
              _initialTariffId = null;
          }
        }
      }
    }

    private void SetupParametersByTariff()
    {
      lock(_lock)
      {
        // Loyalty values are copied from the order on every pass, so changes to the order reach
        // the totals.
        _seg.LoyalBonuses = _order.LoyalBonuses;
        _seg.LoyalDiscountSize = _order.LoyalDiscountSize;
        _seg.LoyalDiscountPercent = _order.LoyalDiscountPercent;

        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(parameters == null)
          return;

        // Mounting price, mounting distance and minimal cost are set only on the Start segment and
        // zeroed elsewhere, so each is counted once. PriceMountingDistance is in kilometres and
        // becomes metres: 2 becomes 2000.
        if(_seg.Type == SegmentType.Start)
        {
          _seg.PriceMounting = parameters.PriceMounting;
          _seg.MountingDistance = parameters.PriceMountingDistance * 1000;
          _seg.PriceCostMinimal = parameters.PriceCostMinimal;
        }
        else
        {
          _seg.PriceMounting = 0;
          _seg.MountingDistance = 0;
          _seg.PriceCostMinimal = 0;
        }
        _seg.PriceOfTimeWorking = parameters.PriceOfTimeWorking;
        _seg.PriceOfTimeStandby = parameters.PriceOfTimeStandby;
        _seg.FreeTimeStandby = parameters.FreeTimeStandby;
        _seg.PayForOverTimeStandby = parameters.PayForOverTimeStandby;
        // The distance price is tiered by distance already driven: it is the first entry, in
        // dictionary order, whose key is at or above TotalDistance, which here excludes the
        // current segment. Example: keys 5000 and 20000 with 7000 m driven use the 20000 entry.
        // Past every key the price is the default value.
        _seg.PriceOfDistance = parameters.PriceOfDistance?.Count > 0 ? parameters.PriceOfDistance.FirstOrDefault(x => x.Key >= _seg.TotalDistance).Value : 0;

        SetupProvisionsByTariff();
      }
    }

    private void SetupProvisionsByTariff()
    {
      lock(_lock)
      {
        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(parameters?.Provisions == null || parameters.Provisions.Count <= 0)
          return;
        if(_seg.Provisions == null || _seg.Provisions.Count <= 0)
          return;

        // Tariff settings are copied onto each provision the tariff lists; other provisions keep
        // their values.
        foreach(OrderTaximeterProvision p in _seg.Provisions)
        {
          OrderTaximeterProvisionParameters pp;
          if(parameters.Provisions.TryGetValue(p.Provision, out pp))
          {
            p.RelativeAddition = pp.RelativeAddition;
            p.AbsoluteAddition = pp.AbsoluteAddition;
            p.DriverCanSwitch = pp.DriverCanSwitch;
            p.Reversable = pp.Reversable;
            p.Multiply = pp.Multiply;
          }
        }
      }
    }

    private void AutoSelectTariff()
    {
      lock(_lock)
      {
        // Picks the tariff for the working segment and records its name, rule and price zone.
        // Automatic selection is skipped when it is disabled (PriceZoneId -1) or when the current
        // tariff is not auto-switchable (-2). Otherwise a current non-default tariff that still
        // matches is kept. Failing that, the order of preference is: the first matching
        // non-default tariff in dictionary order; the current default tariff if it matches; the
        // first matching default tariff; and, once started with no tariff resolved, the first
        // default tariff of any kind.
        if(!AutoSelectTariffAvailable)
        {
          _seg.TariffName = Tariff?.Name;
          _seg.RuleName = Tariff?.Rule;
          _seg.TariffAutoSwitchable = Tariff?.Parameters?.AutoSwitchable ?? false;
          _seg.PriceZoneId = -1;
          return;
        }

        OrderTaximeterTariffParameters parameters = TariffParameters;

        if(parameters != null && !parameters.AutoSwitchable)
        {
          _seg.TariffName = Tariff?.Name;
          _seg.RuleName = Tariff?.Rule;
          _seg.TariffAutoSwitchable = parameters.AutoSwitchable;
          _seg.PriceZoneId = -2;
          return;
        }

        int matchedPriceZoneId;
        string matchedPriceZoneName;

        if(parameters?.DefaultForTaximeter != true)
          if(CheckTariffIsMatched(parameters, out matchedPriceZoneId, out matchedPriceZoneName))
          {
            _seg.TariffName = Tariff?.Name;
            _seg.RuleName = Tariff?.Rule;
            _seg.TariffAutoSwitchable = Tariff?.Parameters?.AutoSwitchable ?? false;
            _seg.PriceZoneId = matchedPriceZoneId;
            _seg.PriceZoneName = matchedPriceZoneName;
            return;
          }

        TariffAndRule prevId = _seg.TariffId;

        // default tariff
        if(_parameters.Tariffs?.Count > 0)
        {
          // find all tariffs which match
          Dictionary<TariffAndRule, OrderTaximeterTariffAndRule> matchedTariffs = _parameters.Tariffs.Where(x => CheckTariffIsMatched(x.Value.Parameters, out matchedPriceZoneId, out matchedPriceZoneName)).ToDictionary(x => x.Key, x => x.Value);
          // matched default tariffs
          List<TariffAndRule> defaultMatchedTariffIds = matchedTariffs.Where(x => x.Value.Parameters?.DefaultForTaximeter ?? false).Select(x => x.Key).ToList();
          // matched tariffs except default ones, original order kept
          List<TariffAndRule> matchedTariffIds = matchedTariffs.Where(x => defaultMatchedTariffIds.All(y => y != x.Key)).Select(x => x.Key).ToList();
          if(matchedTariffIds.Count > 0)
            _seg.TariffId = matchedTariffIds.First();
          else
          {
            if(parameters?.DefaultForTaximeter == true && CheckTariffIsMatched(parameters, out matchedPriceZoneId, out matchedPriceZoneName))
            {
              _seg.TariffName = Tariff?.Name;
              _seg.RuleName = Tariff?.Rule;
              _seg.TariffAutoSwitchable = Tariff?.Parameters?.AutoSwitchable ?? false;
              _seg.PriceZoneId = matchedPriceZoneId;
              _seg.PriceZoneName = matchedPriceZoneName;
              return;
            }
            if(defaultMatchedTariffIds.Count > 0)
              _seg.TariffId = defaultMatchedTariffIds.First();
            else if(TariffParameters == null && _started)
            {
              List<TariffAndRule> defaultTariffIds = _parameters.Tariffs.Where(x => x.Value.Parameters?.DefaultForTaximeter ?? false).Select(x => x.Key).ToList();
              if(defaultTariffIds.Count > 0)
                _seg.TariffId = defaultTariffIds.First();
            }
          }
        }

        // The zone of the chosen tariff is recorded, or -3 when the tariff does not match the
        // current position. The selection event fires only when the id changed.
        if(CheckTariffIsMatched(TariffParameters, out matchedPriceZoneId, out matchedPriceZoneName))
        {
          _seg.PriceZoneId = matchedPriceZoneId;
          _seg.PriceZoneName = matchedPriceZoneName;
        }
        else
          _seg.PriceZoneId = -3;
        _seg.TariffName = Tariff?.Name;
        _seg.RuleName = Tariff?.Rule;
        _seg.TariffAutoSwitchable = Tariff?.Parameters?.AutoSwitchable ?? false;

        if(_seg.TariffId != prevId)
          OnTariffSelectionEvent();
      }
    }

    public TariffAndRule AutoSelectTariffId()
    {
      List<TariffAndRule> ids = AutoSelectTariffIds();
      if(ids == null)
        return null;
      return ids.FirstOrDefault();
    }

    public List<TariffAndRule> AutoSelectTariffIds()
    {
      lock(_lock)
      {
        // Returns candidate tariffs without changing anything. The current tariff alone is
        // returned when automatic selection is off, when the tariff is not auto-switchable, or
        // when it still matches. Otherwise the result is the matching default tariffs if any, else
        // all matching tariffs, else (once started with no tariff) all default tariffs. The
        // current id is the last fallback.
        if(!AutoSelectTariffAvailable)
          return TariffId == null ? null : new List<TariffAndRule> { TariffId };
        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(parameters != null && !parameters.AutoSwitchable)
          return TariffId == null ? null : new List<TariffAndRule> { TariffId };

        int matchedPriceZoneId;
        string matchedPriceZoneName;
        if(CheckTariffIsMatched(parameters, out matchedPriceZoneId, out matchedPriceZoneName))
          return TariffId == null ? null : new List<TariffAndRule> { TariffId };

        // default tariff
        if(_parameters.Tariffs?.Count > 0)
        {
          // find all tariffs which match
          Dictionary<TariffAndRule, OrderTaximeterTariffAndRule> matchedTariffs = _parameters.Tariffs.Where(x => CheckTariffIsMatched(x.Value.Parameters, out matchedPriceZoneId, out matchedPriceZoneName)).ToDictionary(x => x.Key, x => x.Value);
          // matched default tariffs
          Dictionary<TariffAndRule, OrderTaximeterTariffAndRule> defaultMatchedTariffs = matchedTariffs.Where(x => x.Value.Parameters?.DefaultForTaximeter ?? false).ToDictionary(x => x.Key, x => x.Value);

          // ids with default included only
          if(defaultMatchedTariffs.Count > 0)
            return defaultMatchedTariffs.Keys.ToList();

          // all matched tariffs
          if(matchedTariffs.Count > 0)
            return matchedTariffs.Keys.ToList();

          if(TariffParameters == null && _started)
          {
            // all default tariffs
            Dictionary<TariffAndRule, OrderTaximeterTariffAndRule> defaultTariffs = _parameters.Tariffs.Where(x => x.Value.Parameters?.DefaultForTaximeter ?? false).ToDictionary(x => x.Key, x => x.Value);
            if(defaultTariffs.Count > 0)
              return defaultTariffs.Keys.ToList();
          }
        }

        return TariffId == null ? null : new List<TariffAndRule> { TariffId };
      }
    }

    // matched by current tariff id
    private bool CheckTariffIsMatched(OrderTaximeterTariffParameters parameters, out int matchedPriceZoneId, out string matchedPriceZoneName)
    {
      // A tariff matches only if it is auto-switchable and every condition it sets holds: car
      // class; when OrderTypesNotSet is set, every order provision listed by the tariff; at least
      // one listed order type; pay type; hour of day; and price zone. A null or empty condition
      // list places no restriction. Zone id and name stay 0 and null unless an inside-zone
      // condition matched.
      matchedPriceZoneId = 0;
      matchedPriceZoneName = null;

      if(parameters == null)
        return false;

      if(!parameters.AutoSwitchable)
        return false;

      DataOrder order = _order;
      if(order == null)
        return false;

      // класс авто
      if(parameters.CarClasses != null && parameters.CarClasses.Length != 0)
      {
        CarClasses carClass = order.CarClass;
        if(parameters.CarClasses.All(x => x != carClass))
          return false;
      }

      // допуслуги
      if(parameters.OrderTypesNotSet)
      {
        OrderTypes[] orderProvisions = order.Provisions;
        Dictionary<OrderTypes, OrderTaximeterProvisionParameters> tariffProvisions = parameters.Provisions;
        if(orderProvisions != null && (tariffProvisions == null || orderProvisions.Any(x => tariffProvisions.Keys.All(y => y != x))))
          return false;
      }

      // вид заявки
      if(parameters.OrderTypes != null && parameters.OrderTypes.Length != 0)
      {
        OrderTypes[] orderProvisions = order.Provisions;
        if(orderProvisions == null || !parameters.OrderTypes.Any(x => orderProvisions.Any(y => y == x)))
          return false;
      }

      // способ оплаты
      if(parameters.PayTypes != null && parameters.PayTypes.Length != 0)
      {
        PayTypes payType = order.PayType;
        if(parameters.PayTypes.All(x => x != payType))
          return false;
      }

      // промежуток времени суток
      if(parameters.TimeIntervals != null && parameters.TimeIntervals.Length != 0)
      {
        int nowHour = DateTime.Now.Hour;

        // HoursTo is exclusive and intervals may wrap past midnight: 22 to 6 matches hours 22, 23
        // and 0 to 5. Equal bounds, such as 8 to 8, match every hour. The hour is local time.
        if(!parameters.TimeIntervals.Any(x =>
          x.HoursFrom < x.HoursTo ?
            x.HoursFrom <= nowHour && nowHour < x.HoursTo :
            x.HoursFrom <= nowHour && nowHour < 24 || 0 <= nowHour && nowHour < x.HoursTo))
          return false;
      }

      // дополнительная зона
      List<OrderPriceZone> priceZones = _priceZones;
      string[] priceZoneNames = parameters.PriceZoneNames;
      // Zones are checked only when zones were captured and the tariff names some; a missing or
      // undefined location then fails the match. Polygons with fewer than 3 points are ignored,
      // and names compare case-insensitively.
      if(priceZones?.Count > 0)
      {
        if(priceZoneNames != null && priceZoneNames.Length != 0)
        {
          Point currentLocation = Global.I?.Location?.CurrentLocation?.Clone;
          if(Global.I?.Location?.CurrentLocationAvailable != true || !(currentLocation?.Defined ?? false))
            return false;

          // containing zones
          List<OrderPriceZone> containingZones = priceZones.Where(x => x?.Regions?.Where(y => y != null && y.Length >= 3).Any(y => GeoInfo.PointInPolygon(y, currentLocation)) == true).ToList();
          // containing zones selected by tariff
          List<OrderPriceZone> containedTariffZones = containingZones.Where(x => priceZoneNames.Any(y => string.Equals(x.Name, y, StringComparison.OrdinalIgnoreCase))).ToList();
          // containing zones not selected by tariff
          List<OrderPriceZone> containedOtherZones = containingZones.Where(x => priceZoneNames.All(y => !string.Equals(x.Name, y, StringComparison.OrdinalIgnoreCase))).ToList();

          // An OutOfZones tariff fails when the car is inside any zone it names, and it sets no
          // zone id.
          if(parameters.OutOfZones)
          {
            // needs out of zone by tariff
            if(containedTariffZones.Count > 0)
              return false;
          }
          else
          {
            // needs in to zone by tariff
            OrderPriceZone containedTariffZone = containedTariffZones.FirstOrDefault();
            if(containedTariffZone == null)
              return false;
            if(containedOtherZones.Count > 0)
            {
              // if found other zone inside another zone then is correct because prices set in reverse order dispatcher : driver
              // so innermost zone take into account
              // if zone not found for tariff then conditions is matched (if this code is reached earlier)
              int containedTariffZoneIndex = priceZones.IndexOf(containedTariffZone);
              // Example: zones [A, B], the tariff names A and the car is inside both. Index 0 is
              // not above 1, so the tariff matches; with the list ordered [B, A] it does not.
              int containedOtherZoneIndex = priceZones.IndexOf(containedOtherZones.First());
              if(containedTariffZoneIndex > containedOtherZoneIndex)
                return false;
            }
            matchedPriceZoneId = containedTariffZone.Id;
            matchedPriceZoneName = containedTariffZone.Name;
          }
        }
      }

      return true;
    }

    public static bool TariffSelectable(OrderTaximeterTariffParameters parameters)
    {
      // Driver choice uses the same order checks as automatic matching but is gated by
      // SelectableByDriver instead of AutoSwitchable, and it skips the hour and zone checks.
      // parameters must be non-null, since it is read before any check.
      if(!parameters.SelectableByDriver)
        return false;

      TaximeterCalculate taximeter = I;
      if(taximeter == null)
        return false;

      lock(taximeter._lock)
      {
        DataOrder order = taximeter._order;

        if(order == null)
          return false;

        OrderTypes[] orderProvisions;

        // допуслуги
        if(parameters.OrderTypesNotSet)
        {
          orderProvisions = order.Provisions;
          Dictionary<OrderTypes, OrderTaximeterProvisionParameters> tariffProvisions = parameters.Provisions;
          if(orderProvisions != null && (tariffProvisions == null || orderProvisions.Any(x => tariffProvisions.Keys.All(y => y != x))))
            return false;
        }

        // класс авто
        if(parameters.CarClasses != null && parameters.CarClasses.Length != 0)
        {
          CarClasses carClass = order.CarClass;
          if(parameters.CarClasses.All(x => x != carClass))
            return false;
        }

        // вид заявки
        if(parameters.OrderTypes != null && parameters.OrderTypes.Length != 0)
        {
          orderProvisions = order.Provisions;
          if(orderProvisions == null || !parameters.OrderTypes.Any(x => orderProvisions.Any(y => y == x)))
            return false;
        }

        // способ оплаты
        if(parameters.PayTypes != null && parameters.PayTypes.Length != 0)
        {
          PayTypes payType = order.PayType;
          if(parameters.PayTypes.All(x => x != payType))
            return false;
        }
      }

      return true;
    }

    private bool CanCalculateDistance
    {
      get
      {
        lock(_lock)
        {
          if(_seg.StartPoint == null || _seg.FinishPoint == null)
            return false;
          if(!_seg.StartPoint.Defined || !_seg.FinishPoint.Defined)
            return false;
          return true;
        }
      }
    }

    private bool CanCalculateSpeed
    {
      get
      {
        lock(_lock)
        {
          if(!CanCalculateDistance)
            return false;

          if(_seg.Duration == 0)
            return false;

          // Speed is in m/s, and the cap 200 × 1000 / 3600 is about 55.56 m/s. So 1000 m in 10 s
          // (100 m/s) is rejected, and the type falls back to the duration rules.
          double d = (double)_seg.Distance / _seg.Duration;

          // >200 kmh
          if(d > 200 * 1000.0 / 3600)
            return false;

          return true;
        }
      }
    }

    private bool SegmentsCanBeConcatenated
    {
      get
      {
        lock(_lock)
        {
          // Two segments merge only when all of these hold: the same type among Standby, Riding,
          // Pause and Undefined; the same tariff, price zone and distance price; the same paid
          // flag for pauses; and a fix at both ends on both segments or on neither. With no last
          // segment nothing merges.
          if(_seg == null)
            return false;

          OrderTaximeterCalcSegment last = _calc.Last;
          if(last == null)
            return false;

          if(_seg.Type != SegmentType.Standby || last.Type != SegmentType.Standby)
            if(_seg.Type != SegmentType.Riding || last.Type != SegmentType.Riding)
              if(_seg.Type != SegmentType.Pause || last.Type != SegmentType.Pause)
                if(_seg.Type != SegmentType.Undefined || last.Type != SegmentType.Undefined)
                  return false;

          if(_seg.TariffId != last.TariffId)
            return false;
          if(_seg.PriceZoneId != last.PriceZoneId)
            return false;
          if(_seg.PriceOfDistance != last.PriceOfDistance)
            return false;

          if(_seg.Type == SegmentType.Pause)
            if(_seg.PaidPause != last.PaidPause)
              return false;

          if((_seg.StartPoint != null && _seg.StartPoint.Defined && _seg.FinishPoint != null && _seg.FinishPoint.Defined)
            != (last.StartPoint != null && last.StartPoint.Defined && last.FinishPoint != null && last.FinishPoint.Defined))
            return false;

          return true;
        }
      }
    }

    #endregion
    #region Calculate taximeter segments, private

    private void CreateCalculation(TariffAndRule tariffId = null)
    {
      lock(_lock)
      {
        // With nothing stored, a new calculation begins with a Start segment at the current time
        // and place. An initially chosen tariff is used with automatic selection disabled;
        // otherwise the order's tariff is used. An explicit tariffId overrides both and leaves
        // automatic selection on. The Start segment is calculated with bypassUndefined false, then
        // stored and saved immediately.
        if(_calc?.Last == null)
        {
          // new calculation for the order
          _calc = new OrderTaximeterCalculations()
          {
            OrderId = _orderId,
            InitialTariffId = _initialTariffId,
            InitialTariffName = _initialTariffId != null ? Tariff?.Name : null,
            InitialRuleName = _initialTariffId != null ? Tariff?.Rule : null,
            Version = NorviVik.Platform.AppVersion,
            Segments = new List<OrderTaximeterCalcSegment>(),
          };

          DateTime now = DateTime.Now;
          _seg = new OrderTaximeterCalcSegment()
          {
            Number = 0,
            Type = SegmentType.Start,
            StartTime = now,
            FinishTime = now,
            TariffId = _initialTariffId ?? new TariffAndRule(_order.TariffId, null),
            AutoSelectTariffDisabled = _initialTariffId != null,
          };
          if(tariffId != null)
          {
            lock(_lock)
            {
              _seg.TariffId = tariffId;
              _seg.AutoSelectTariffDisabled = false;
              _initialTariffId = null;
            }
          }

          SetSegmentStartAndFinish();

          // If the chosen tariff is not among the captured tariffs, automatic selection gets one
          // chance; if there is still none, the start fails with an exception.
          if(Tariff == null)
            AutoSelectTariff();

          if(Tariff == null)
            throw new Exception("Tariff not defined");

          _seg.TariffName = Tariff?.Name;
          _seg.RuleName = Tariff?.Rule;
          _seg.TariffAutoSwitchable = Tariff?.Parameters?.AutoSwitchable ?? false;

          CopyParametersFromOrder();
          SetSegmentRates();
          CalculateSegment(false);
          CompleteSegment(true);
          return;
        }

        // A resumed calculation continues from a copy of its last segment. PrepareNewSegment
        // starts that copy at the last segment's finish time, so the first pass covers all time
        // since then. A finished calculation gets no working segment.
        if(_calc.Last.Type != SegmentType.Stop)
        {
          _seg = _calc.Last.Clone();
          PrepareNewSegment();
        }
        else
          _seg = null;
      }
    }

    private void FinishCalculation()
    {
      lock(_lock)
      {
        // The working segment itself, not a copy, becomes the Stop segment: it gets the supply
        // payment and final totals, is appended and saved immediately, and the store is stopped.
        // State then reads Finished from the last segment.
        _seg.Type = SegmentType.Stop;
        ApplySupplyPayment();
        CalculateTotals();
        _calc.Segments.Add(_seg);
        _seg = null;
        ManageTaximeterCalcStore.I?.SaveChanges(_calc, true);
        ManageTaximeterCalcStore.I?.Stop();
      }
    }

    private void InterruptCalculation()
    {
      lock(_lock)
      {
        // Saves without adding a Stop segment, so the stored calculation stays open and a later
        // Prepare resumes it.
        _seg = null;
        ManageTaximeterCalcStore.I?.SaveChanges(_calc, true);
        ManageTaximeterCalcStore.I?.Stop();
      }
    }

    private void CopyParametersFromOrder()
    {
      lock(_lock)
      {
      }
    }

    private void CopyProvisionsFromOrder()
    {
      // Provisions chosen before start win over the order's, and the list is cleared so it is
      // applied only once. Each provision becomes its own ProvisionAddition segment, so this must
      // run after _started is set; ProvisionAddition returns otherwise.
      OrderTypes[] provisions = _initialProvisions?.ToArray() ?? _order.Provisions;
      _initialProvisions = null;
      if(provisions == null || provisions.Length == 0)
        return;
      foreach(OrderTypes p in provisions)
        ProvisionAddition(p);
    }

    private void SetSegmentStartAndFinish()
    {
      lock(_lock)
      {
        // Start and finish get the same fix, or both are null without one, so the segment starts
        // with zero distance.
        ManageLocation.CurrentLocation currentLocation = Global.I?.Location?.CurrentLocation?.Clone;
        if(Global.I?.Location?.CurrentLocationAvailable == true && currentLocation?.Defined == true)
        {
          _seg.StartPoint = new Point(currentLocation);
          _seg.StartSpeedByGPS = Math.Round(currentLocation.Speed, 5);
        }
        else
        {
          _seg.StartPoint = null;
          _seg.StartSpeedByGPS = 0;
        }

        _seg.FinishPoint = _seg.StartPoint != null ? new Point(_seg.StartPoint) : null;
        _seg.FinishSpeedByGPS = _seg.StartSpeedByGPS;
      }
    }

    private void SetSegmentRates()
    {
      lock(_lock)
      {
        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(parameters == null)
          return;

        _seg.SourceSize = null;
        if(parameters.SourceSizes != null && parameters.SourceSizes.Length > 0)
        {
          // A source size for the order's exact source and detail wins over one for that source
          // with no detail.
          OrderSourceSize sourceSize = parameters.SourceSizes.FirstOrDefault(x => x.Source == _order.Source && x.SrcDetail == _order.SrcDetail) ??
            parameters.SourceSizes.FirstOrDefault(x => x.Source == _order.Source && x.SrcDetail == null);
          if(sourceSize != null)
          {
            _seg.SourceSize = new OrderSourceSizeParameters { Rate = sourceSize.Rate, Absolute = sourceSize.Absolute };
          }
        }

        bool holidayRateApplied = false;

        _seg.HolidayRate = null;
        if(parameters.HolidayRates != null && parameters.HolidayRates.Length > 0)
        {
          // Holiday and weekday rates depend on the order's begin time (actual, else planned), not
          // on the current time, and stay null when there is none. A daytime rule needs the begin
          // date and hour inside its interval; Year 0 matches any year.
          DateTime? b = _order.FactBegin ?? _order.PlannedBegin;
          if(b != null)
            _seg.HolidayRate = parameters.HolidayRates.FirstOrDefault(x =>
            {
              if(x.HoursFrom < x.HoursTo)
              {
                if(x.Year != 0 && x.Year != b.Value.Year)
                  return false;
                if(x.Month != b.Value.Month)
                  return false;
                if(x.Day != b.Value.Day)
                  return false;
              }
              else if(x.HoursFrom <= b.Value.Hour && b.Value.Hour < 24)
              {
                if(x.Year != 0 && x.Year != b.Value.Year)
                  return false;
                if(x.Month != b.Value.Month)
                  return false;
                if(x.Day != b.Value.Day)
                  return false;
              }
              else if(0 <= b.Value.Hour && b.Value.Hour < x.HoursTo)
              {
                // An overnight rule belongs to the day it starts. With 22 to 6 and a begin at
                // 03:00, the rule must carry the previous day's date; at 23:00 it must carry the
                // same day. Hours outside the interval fail.
                DateTime d = b.Value.AddDays(-1);
                if(x.Year != 0 && x.Year != d.Year)
                  return false;
                if(x.Month != d.Month)
                  return false;
                if(x.Day != d.Day)
                  return false;
              }
              else
                return false;

              // check hour
              if(!(x.HoursFrom < x.HoursTo ?
                x.HoursFrom <= b.Value.Hour && b.Value.Hour < x.HoursTo :
                x.HoursFrom <= b.Value.Hour && b.Value.Hour < 24 || 0 <= b.Value.Hour && b.Value.Hour < x.HoursTo))
                return false;

              holidayRateApplied = true;
              return true;
            })?.Rate;
        }

        _seg.WeekdayRate = null;
        // A weekday rate is looked for only when no holiday rate matched. It uses the same
        // overnight rule, taking the previous day's weekday after midnight.
        if(!holidayRateApplied)
        {
          if(parameters.WeekdayRates != null && parameters.WeekdayRates.Length > 0)
          {
            DateTime? b = _order.FactBegin ?? _order.PlannedBegin;
            if(b != null)
            {
              DayOfWeek weekDay = b.Value.DayOfWeek;
              _seg.WeekdayRate = parameters.WeekdayRates.FirstOrDefault(x =>
              {
                if(x.HoursFrom < x.HoursTo)
                {
                  if(x.Weekday != weekDay)
                    return false;
                }
                else if(x.HoursFrom <= b.Value.Hour && b.Value.Hour < 24)
                {
                  if(x.Weekday != weekDay)
                    return false;
                }
                else if(0 <= b.Value.Hour && b.Value.Hour < x.HoursTo)
                {
                  DayOfWeek day = b.Value.AddDays(-1).DayOfWeek;
                  if(x.Weekday != day)
                    return false;
                }
                else
                  return false;

                // check hour
                if(!(x.HoursFrom < x.HoursTo ?
                  x.HoursFrom <= b.Value.Hour && b.Value.Hour < x.HoursTo :
                  x.HoursFrom <= b.Value.Hour && b.Value.Hour < 24 || 0 <= b.Value.Hour && b.Value.Hour < x.HoursTo))
                  return false;

                return true;
              })?.Rate;
            }
          }
        }

        _seg.DrivingRate = parameters.DrivingRate;

        _seg.AdditionalRate = parameters.AdditionalRate;
      }
    }

    private void SetSegmentFinish()
    {
      lock(_lock)
      {
        ManageLocation.CurrentLocation currentLocation = Global.I?.Location?.CurrentLocation?.Clone;
        // A segment that began without a fix is restarted at the current location for both ends,
        // so it measures no distance. Otherwise only the finish moves, and a lost fix leaves the
        // finish null. The finish time is always now.
        if(_seg.StartPoint == null || !_seg.StartPoint.Defined)
          SetSegmentStartAndFinish();
        else
        {
          if(Global.I?.Location?.CurrentLocationAvailable == true && currentLocation?.Defined == true)
          {
            _seg.FinishPoint = new Point(currentLocation);
            _seg.FinishSpeedByGPS = Math.Round(currentLocation.Speed, 5);
          }
          else
          {
            _seg.FinishPoint = null;
            _seg.FinishSpeedByGPS = 0;
          }
        }

        _seg.FinishTime = DateTime.Now;
      }
    }

    private void CompleteSegment(bool needStoreImmediately = false)
    {
      lock(_lock)
      {
        // A mergeable segment extends the last stored one in place. Otherwise a copy is stored,
        // because _seg carries on as the next segment. Saving happens outside the lock, passing
        // needStoreImmediately to the store.
        if(!TryConcatenateSegments())
        {
          OrderTaximeterCalcSegment calculatedSeg = _seg.Clone();
          _calc.Segments.Add(calculatedSeg);
        }
        PrepareNewSegment();
      }

      ManageTaximeterCalcStore.I?.SaveChanges(_calc, needStoreImmediately);
    }

    private bool TryConcatenateSegments()
    {
      lock(_lock)
      {
        if(!SegmentsCanBeConcatenated)
          return false;

        OrderTaximeterCalcSegment last = _calc.Last;
        if(last == null)
          return false;

        last.FinishPoint = _seg.FinishPoint != null ? new Point(_seg.FinishPoint) : null;
        last.FinishTime = _seg.FinishTime;
        last.FinishSpeedByGPS = _seg.FinishSpeedByGPS;
        // The merged average speed is the plain mean of the two, not weighted by time: 4 and 8 m/s
        // give 6.
        last.AverageSpeedByInterval = Math.Round((last.AverageSpeedByInterval + _seg.AverageSpeedByInterval) / 2, 5);

        last.Distance += _seg.Distance;
        last.DistanceToCalc += _seg.DistanceToCalc;
        last.Duration += _seg.Duration;
        last.DurationToCalc += _seg.DurationToCalc;
        last.CostByDistance = Math.Round(last.CostByDistance + _seg.CostByDistance, 5);
        last.CostByDuration = Math.Round(last.CostByDuration + _seg.CostByDuration, 5);
        last.CostByProvisions = Math.Round(last.CostByProvisions + _seg.CostByProvisions, 5);
        last.Cost = Math.Round(last.Cost + _seg.Cost, 5);

        // Totals are copied, not added, because _seg already holds the running totals.
        last.TotalDistance = _seg.TotalDistance;
        last.TotalDuration = _seg.TotalDuration;
        last.TotalDurationRiding = _seg.TotalDurationRiding;
        last.TotalDurationStandby = _seg.TotalDurationStandby;
        last.TotalCostByDistance = _seg.TotalCostByDistance;
        last.TotalCostByDuration = _seg.TotalCostByDuration;
        last.TotalCostByDrivingRate = _seg.TotalCostByDrivingRate;
        last.TotalCostByProvisions = _seg.TotalCostByProvisions;
        last.TotalCost = _seg.TotalCost;
        last.TotalCostToCalc = _seg.TotalCostToCalc;

        // Provision costs are added per provision type, using the first entry of that type in
        // _seg.
        if (last.Provisions?.Count > 0)
          if (_seg.Provisions?.Count > 0)
            last.Provisions.ForEach(x =>
            {
              OrderTaximeterProvision source =
                _seg.Provisions.FirstOrDefault(y => y.Provision == x.Provision);
              if (source != null)
                x.Cost += source.Cost;
            });

        // exchange payments
        // difference of prev Standby with current Standby
        if(_seg.StandbyPayment != null && last.StandbyPayment != null)
        {
          _seg.StandbyPayment.PreviousCost = last.StandbyPayment.PreviousCost; // not using, prev values saved in stored last segment
          // CostToCalc is summed so the merged segment keeps the whole surcharge booked for the
          // stretch, which the next pass subtracts as already booked.
          _seg.StandbyPayment.CostToCalc = Math.Round(last.StandbyPayment.CostToCalc + _seg.StandbyPayment.CostToCalc, 5);
        }
        last.StandbyPayment = _seg.StandbyPayment;

        // agent fee
        last.AgentFeeAccrual = _seg.AgentFeeAccrual;

        return true;
      }
    }

    private void PrepareNewSegment()
    {
      lock(_lock)
      {
        // Per-segment figures and one-off items are cleared, so the next segment starts at zero
        // while keeping the running totals.
        _seg.AverageSpeedByInterval = 0;
        _seg.Distance = 0;
        _seg.DistanceToCalc = 0;
        _seg.Duration = 0;
        _seg.DurationToCalc = 0;
        _seg.CostByDistance = 0;
        _seg.CostByDuration = 0;
        _seg.CostByProvisions = 0;
        _seg.Cost = 0;
        _seg.ChangedProvision = null;
        _seg.SupplyPayment = null;
        _seg.StandbyPayment = null;
        _seg.Late = null;
        _seg.Provisions?.ForEach(x => x.Cost = 0);

        OrderTaximeterCalcSegment prev = _calc.Last;

        if(prev != null)
          _seg.Number = prev.Number + 1;
        else
          _seg.Number = 0;

        if(prev != null)
        {
          // take type of last segment that is not a tariff or provision change
          bool first = false;
          // The type is taken from the latest stored segment that records movement, skipping
          // tariff and provision change segments, so a pause set before such a change carries on.
          // Any type but Pause then becomes Undefined, to be classified by speed later.
          for(int i = _calc.Segments.Count - 1; !first && i >= 0; i--)
          {
            OrderTaximeterCalcSegment s = _calc.Segments[i];
            if(s.Type == SegmentType.Undefined || s.Type == SegmentType.Start || s.Type == SegmentType.Stop ||
               s.Type == SegmentType.Pause || s.Type == SegmentType.Riding || s.Type == SegmentType.Standby)
            {
              _seg.Type = s.Type;
              _seg.PaidPause = s.PaidPause;
              first = true;
            }
          }
        }

        if(_seg.Type != SegmentType.Pause)
        {
          _seg.Type = SegmentType.Undefined;
          _seg.PaidPause = false;
        }

        // The new segment starts where and when the previous one finished, so consecutive segments
        // leave no gap. Rates are recomputed afterwards.
        if(_seg.FinishPoint != null)
        {
          _seg.StartPoint = new Point(_seg.FinishPoint);
          _seg.StartSpeedByGPS = _seg.FinishSpeedByGPS;
        }
        else if(_seg.StartPoint != null)
          _seg.StartPoint = new Point(_seg.StartPoint);
        else
          SetSegmentStartAndFinish();

        _seg.StartTime = _seg.FinishTime;
        _seg.FinishTime = _seg.StartTime;

        SetSegmentRates();
      }
    }

    #endregion
    #region States and flags, public

    public static TaximeterState State
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return TaximeterState.CannotRunning;
        lock(taximeter._lock)
        {
          if(!Available)
            return TaximeterState.CannotRunning;

          DataOrder o = taximeter._order;
          if(o == null)
            return TaximeterState.CannotRunning;

          if(o.Stt == OrderStt.OrderCanceled)
            return TaximeterState.CannotRunning;

          // The taximeter runs only while the order is between ClientGotIn and ClientGotOut, or
          // between DriverToClient and ClientGotIn when not in information mode. Outside that
          // window the state is Finished if anything was stored, else CannotRunning.
          if(!(o.Stt >= OrderStt.ClientGotIn && o.Stt < OrderStt.ClientGotOut))
            if(!(o.Stt >= OrderStt.DriverToClient && o.Stt < OrderStt.ClientGotIn && !taximeter._forInformation))
              return taximeter._calc?.Last != null ? TaximeterState.Finished : TaximeterState.CannotRunning;

          if(taximeter._calc?.Last == null)
            return TaximeterState.NotRunning;

          OrderTaximeterCalcSegment seg = taximeter._calc.Last;
          // Inside the window, a stored Stop segment means Finished, no working segment means
          // NotRunning, and a Pause working segment means Paused.
          if(seg.Type == SegmentType.Stop)
            return TaximeterState.Finished;

          if(taximeter._seg == null)
            return TaximeterState.NotRunning;

          if(taximeter._seg.Type == SegmentType.Pause)
            return TaximeterState.Paused;

          return TaximeterState.Running;
        }
      }
    }

    public static bool Modifiable
    {
      get
      {
        TaximeterState state = State;
        return state != TaximeterState.CannotRunning && state != TaximeterState.Finished;
      }
    }

    public static bool InProgress
    {
      get
      {
        if(ForInformation)
          return false;
        TaximeterState state = State;
        return state == TaximeterState.Running || state == TaximeterState.Paused;
      }
    }

    public static bool InProgressForInformation
    {
      get
      {
        if(!ForInformation)
          return false;
        TaximeterState state = State;
        return state == TaximeterState.Running || state == TaximeterState.Paused;
      }
    }

    public static bool ForInformation
    {
      get
      {
        return I?._forInformation ?? false;
      }
    }

    public static int OrderId
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return 0;
        lock(taximeter._lock)
          return taximeter._orderId;
      }
    }

    public static OrderTaximeterCalcSegment FirstCalculatedSegment
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return null;
        lock(taximeter._lock)
          return taximeter._calc?.First;
      }
    }

    public static OrderTaximeterCalcSegment LastCalculatedSegment
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return null;
        lock(taximeter._lock)
          return taximeter._calc?.Last;
      }
    }

    public static OrderTaximeterCalcSegment CurrentCalculatedSegment
    {
      get
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return null;
        lock(taximeter._lock)
          return taximeter._seg ?? LastCalculatedSegment;
      }
    }

    public static int TotalDuration
    {
      get
      {
        OrderTaximeterCalcSegment seg = CurrentCalculatedSegment;
        if(seg == null)
          return 0;
        int d = seg.TotalDuration;
        // While running, time since the working segment started is added until a pass gives it a
        // Duration: a total of 600 s with a segment started 7 s ago gives 607.
        if(State == TaximeterState.Running)
          d += seg.Duration != 0 ? 0 : (int)(DateTime.Now - seg.StartTime).TotalSeconds;
        return d;
      }
    }

    public static int TotalDurationStandby
    {
      get
      {
        OrderTaximeterCalcSegment seg = CurrentCalculatedSegment;
        if(seg == null)
          return 0;
        int d = seg.TotalDurationStandby;
        // Only an Undefined working segment older than 10 s with no measured Duration adds its
        // live time to standby, so short stops do not show at once.
        if(State == TaximeterState.Running && seg.Type == SegmentType.Undefined && seg.Duration == 0)
          // after 10s switch stanby/undefined
          if((int)(DateTime.Now - seg.StartTime).TotalSeconds > 10)
            d += seg.Duration != 0 ? 0 : (int)(DateTime.Now - seg.StartTime).TotalSeconds;
        return d;
      }
    }

    #endregion
    #region States and flags, private

    public static bool Available
    {
      get
      {
        return Availability == TaximeterAvailability.Available;
      }
    }

    public static bool Forbidden
    {
      get
      {
        return Availability == TaximeterAvailability.CurrentOrderTaximeterForbidden;
      }
    }

    public static bool CanBeUsed
    {
      get
      {
        TaximeterAvailability av = Availability;
        if(av == TaximeterAvailability.Available ||
          av == TaximeterAvailability.NoCurrentOrder ||
          av == TaximeterAvailability.CurrentOrderNotExecuted ||
          av == TaximeterAvailability.CurrentOrderTaximeterForbidden)
          return true;
        return false;
      }
    }

    public static bool CanBeSwitchedTo
    {
      get
      {
        TaximeterAvailability av = Switchability;
        if(av == TaximeterAvailability.Available ||
          av == TaximeterAvailability.CurrentOrderNotCalculatingByTaximeter)
          return true;
        return false;
      }
    }

    public static bool IsRunningOrFinished
    {
      get
      {
        TaximeterState st = State;
        if(st == TaximeterState.Finished ||
          st == TaximeterState.Running ||
          st == TaximeterState.Paused)
          return true;
        return false;
      }
    }

    public static TaximeterAvailability Availability
    {
      get
      {
        // Reasons are checked in order and the first failing one is returned: login, GPS, tariffs,
        // shift, a current order assigned to this driver, order status, taximeter forbidden and,
        // outside information mode, whether the order uses the taximeter.
        if(Global.I == null || SessionData.I == null)
          return TaximeterAvailability.DriverNotLoggedIn;

        if(!Global.I.Location.GPSIsOn)
          return TaximeterAvailability.GPSTurnedOff;

        OrderTaximeterRuleParameters parameters = Parameters;

        if(parameters?.Tariffs == null || parameters.Tariffs.Count <= 0)
          return TaximeterAvailability.TariffsAbsent;

        if(!SessionData.I.Loaded || !SessionData.I.IsOnShift)
          return TaximeterAvailability.DriverNotOnShift;

        DataOrder order = SessionData.I?.CurrentOrder;
        if(order == null)
          return TaximeterAvailability.NoCurrentOrder;

        if(order.OrderId == 0)
          return TaximeterAvailability.NoCurrentOrder;

        if(order.DriverId != SessionData.I.Profile?.RID)
          return TaximeterAvailability.NoCurrentOrder;

        // In information mode the order must already have reached ClientGotIn.
        if(order.Stt == OrderStt.OrderCanceled || order.Stt < OrderStt.DriverToClient || (order.Stt < OrderStt.ClientGotIn && ForInformation))
          return TaximeterAvailability.CurrentOrderNotExecuted;

        if(order.TaximeterForbidden)
          return TaximeterAvailability.CurrentOrderTaximeterForbidden;

        if(!ForInformation)
          if(!order.UsingTaximeter)
            return TaximeterAvailability.CurrentOrderNotCalculatingByTaximeter;

        return TaximeterAvailability.Available;
      }
    }

    public static TaximeterAvailability Switchability
    {
      get
      {
        if(Global.I == null || SessionData.I == null)
          return TaximeterAvailability.DriverNotLoggedIn;

        DataOrder order = SessionData.I?.CurrentOrder;
        if(order == null)
          return TaximeterAvailability.NoCurrentOrder;

        // Switching needs the order exactly at ClientGotIn; after that the usual availability
        // checks apply.
        if(order.Stt != OrderStt.ClientGotIn)
          return TaximeterAvailability.CurrentOrderNotExecuted;       

        return Availability;
      }
    }

    public static List<OrderPriceZone> PriceZones
    {
      get
      {
        List<OrderPriceZone> settingsValue = ServiceSettings.I?.PriceZones;

        TaximeterCalculate taximeter = I;
        if (taximeter == null)
            return settingsValue;

        // Once prepared or started, the values captured by Prepare are returned, so later settings
        // changes do not reach a running calculation.
        if (I._started || I._prepared)
          return I._priceZones;

        return settingsValue;
      }
      set
      {
        TaximeterCalculate taximeter = I;
        if (taximeter == null)
            return;

        // Zones can be replaced only after Prepare and before Start.
        if (taximeter._started || !taximeter._prepared)
          return;

        I._priceZones = value;
      }
    }

    public static OrderTaximeterRuleParameters Parameters
    {
      get
      {
        OrderTaximeterRuleParameters serviceValue = ServiceSettings.I?.TaximeterParameters;

        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return serviceValue;

        if (I._started || I._prepared)
          return I._parameters;

        return serviceValue;
      }
      set
      {
        TaximeterCalculate taximeter = I;
        if(taximeter == null)
          return;

        // Parameters can be replaced only before Prepare and Start.
        if(taximeter._started || taximeter._prepared)
          return;

        I._parameters = value;
      }
    }

    public bool NeedSendStop
    {
      get
      {
        if(_stopSent)
          return false;

        DataOrder order;

        lock(SessionData.CurrentOrderLocker)
          order = SessionData.I?.CurrentOrder;

        if(order == null || _orderId != order.OrderId)
          return false;

        // A stop is due when none was sent, the order is still current and still reported as
        // taximeter-started, and the local state is Finished.
        return order.Stt == OrderStt.ClientGotIn && order.SubStt == OrderSubStt.ClientGotInTaximeterStarted && State == TaximeterState.Finished;
      }
    }

    #endregion
    #region Event handlers, public
    #region Location module event

    private static void CurrentLocationChanged(ManageLocation.CurrentLocation currentLocation)
    {
      // Ends a pause automatically when the tariff sets PauseEndsOnRiding and the car keeps at
      // least MinimalCarSpeed for 5 s. The first fast reading stores its time, and any slow
      // reading or non-pause segment clears it. A fast reading 5 s or more after the stored time
      // calls Continue. Example: fast readings at 0, 3 and 6 s resume at 6 s; a slow reading at 4
      // s restarts the wait.
      if(currentLocation == null)
        return;

      OrderTaximeterTariffParameters tariffParameters = CurrentTariff?.Parameters;
      if(tariffParameters?.PauseEndsOnRiding != true)
        return;

      OrderTaximeterCalcSegment seg = CurrentCalculatedSegment;
      if(seg == null || seg.Type != SegmentType.Pause)
      {
        _lastLocationAcquisitionTime = null;
        return;
      }

      double minimalCarSpeed = tariffParameters?.MinimalCarSpeed ?? 1000.0 / 3600;
      if(currentLocation.Speed < minimalCarSpeed)
      {
        _lastLocationAcquisitionTime = null;
        return;
      }

      if(_lastLocationAcquisitionTime == null)
      {
        _lastLocationAcquisitionTime = DateTime.Now;
        return;
      }

      if((DateTime.Now - _lastLocationAcquisitionTime.Value).TotalSeconds < 5)
        return;

      I?.Continue();
      _lastLocationAcquisitionTime = null;
    }

    #endregion
    #region Common order module events

    public static void OnDataChanged(int orderId)
    {
      TaximeterCalculate taximeter = I;
      if(taximeter != null)
        if(taximeter._orderId == orderId)
          taximeter.OnDataChangeEvent(true);
    }

    #endregion
    #region Singleton

    /// <summary>
    /// The single instance through which the static properties read the taximeter state.
    /// </summary>
    public static readonly TaximeterCalculate I = new TaximeterCalculate();

    #endregion
    #region Notification events

    /// <summary>
    /// DataChangeEvent carries true when provisions or order data changed.
    /// </summary>
    public event TaximeterDataChangeNotifier DataChangeEvent;
    public event TaximeterTariffSelectionNotifier TariffSelectionEvent;

    #endregion
    #region Notification events raisers

    private void OnDataChangeEvent(bool orderChanged = false)
    {
      DataChangeEvent?.Invoke(orderChanged);
    }

    private void OnTariffSelectionEvent()
    {
      bool manualSelect = CurrentTariffSelectedManually;
      TariffAndRule tariffId = CurrentTariffId;
      OrderTaximeterTariffAndRule tariffDetailsCombo = CurrentTariff;
      // The event label is the rule name when set, else the tariff name.
      string tariffNameAndRuleName = tariffDetailsCombo?.Rule ?? tariffDetailsCombo?.Name;
      TariffSelectionEvent?.Invoke(manualSelect, tariffId, tariffNameAndRuleName);
    }

    #endregion
    #endregion
    #region Operation methods, public

    public void Prepare()
    {
      // Checked once without the lock for a quick exit, and again inside it, because other threads
      // may change the flags in between.
      if(_started || _prepared || _interrupting)
        return;

      lock(_lock)
      {
        if(_started || _prepared || _interrupting)
          return;

        if(Global.I == null || SessionData.I == null)
          throw new Exception("Driver not logged in");

        if(!Global.I.Location.GPSIsOn)
          throw new Exception("GPS turned off");

        // Price zones and taximeter parameters are captured here and kept for the whole
        // calculation. The checks that follow throw on the first failure.
        _priceZones = ServiceSettings.I?.PriceZones;

        _parameters = ServiceSettings.I?.TaximeterParameters;
        if(_parameters == null)
          throw new Exception("No taximeter parameters");
        if(_parameters.Tariffs == null || _parameters.Tariffs.Count <= 0)
          throw new Exception("No taximeter tariffs");

        if(!SessionData.I.Loaded || !SessionData.I.IsOnShift)
          throw new Exception("Driver is not on shift");

        DataOrder order = SessionData.I.CurrentOrder;
        if(order == null)
          throw new Exception("No current order");

        // A different order discards the tariff and provisions chosen for the previous one.
        if(_orderId != order.OrderId)
        {
          _initialTariffId = null;
          _initialProvisions = null;
        }

        _order = order;
        _orderId = order.OrderId;

        if(_orderId == 0)
          throw new Exception("No current order Id");

        if(order.Stt == OrderStt.OrderCanceled)
          throw new Exception("Order cancelled");

        if(order.Stt < OrderStt.DriverToClient || (order.Stt < OrderStt.ClientGotIn && _forInformation))
          throw new Exception("Order not executed");

        if(order.DriverId != SessionData.I.Profile?.RID)
          throw new Exception("Order not accepted by driver");

        // Opens stored data for the order. An unfinished stored calculation is resumed at once,
        // together with its background thread.
        _calc = ManageTaximeterCalcStore.I?.Start(_orderId, true);

        _prepared = true;

        if(_calc?.Last != null)
          if(_calc.Last.Type != SegmentType.Stop)
          {
            CreateCalculation();
            _started = true;
            _finished = false;
            _stopSent = false;
            new Thread(AutomaticCalculation).Start();
            OnDataChangeEvent();
            SessionData.I?.RaiseOnDataChanged();
          }

        // A finished calculation goes straight to Stop, which sends a stop command unless one was
        // sent. Otherwise location updates are watched so a pause can end automatically.
        if(State == TaximeterState.Finished)
          Stop();
        else
        {
          _lastLocationAcquisitionTime = null;
          if(Global.I?.Location != null)
            Global.I.Location.LocationChangeEvent += CurrentLocationChanged;
        }
      }
    }

    public void Start(TariffAndRule tariffId = null)
    {
      if(Global.I == null)
        return;

      if(_started || _interrupting)
        return;

      lock(_lock)
      {
        if(_started || _interrupting)
          return;

        // Start acts only from NotRunning.
        if(State != TaximeterState.NotRunning)
          return;

        if(NorviVik.Constants.TestingMode)
          if(NorviVik.Constants.DebugGPSEmulation)
            Global.I?.Location?.EmulationSwitch(true);

        // The Start segment is created before _started is set, and provisions are added after it,
        // because ProvisionAddition requires _started.
        CreateCalculation(tariffId);

        _started = true;
        _finished = false;
        _stopSent = false;

        CopyProvisionsFromOrder();

        new Thread(AutomaticCalculation).Start();
        SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterStarted, _order.OrderId);
        OnDataChangeEvent();
        SessionData.I?.RaiseOnDataChanged();
      }
    }

    public void StartInBackgroundWhenAvailable()
    {
      // Starts an information-only taximeter when the service runs it for all orders and the order
      // is at ClientGotIn without using the taximeter. Before that it sends a pending stop. For
      // taximeter orders already at ClientGotOut with stored data, it only calls Prepare. Any
      // failure interrupts.
      if(_interrupting)
        return;

      if(NeedSendStop)
      {
        try
        {
          Prepare();
          Stop();
        }
        catch { }
        return;
      }

      if(!(ServiceSettings.I?.UseTaximeter ?? false))
        return;

      if(!(ServiceSettings.I?.TaximeterRunsForAllOrders ?? false))
        return;

      if(!(SessionData.I?.IsOnOrder ?? false))
        return;

      SynchronizeCurrentOrder();

      DataOrder order;

      lock(SessionData.CurrentOrderLocker)
        order = SessionData.I?.CurrentOrder;

      if(order == null)
        return;

      if(order.UsingTaximeter)
      {
        if(order.Stt == OrderStt.ClientGotOut && CurrentCalculatedSegment == null)
        {
          if(!ManageTaximeterCalcStore.OrderDataPresent(order.OrderId))
            return;

          try
          {
            Prepare();
          }
          catch
          {
            Interrupt();
          }
        }
        return;
      }

      if(order.Stt != OrderStt.ClientGotIn || order.SubStt == OrderSubStt.ClientGotInTaximeterStarted)
        return;

      lock(_lock)
      {
        if(_started || _prepared || _interrupting)
          return;

        TaximeterAvailability av = Availability;
        if(av != TaximeterAvailability.Available && av != TaximeterAvailability.CurrentOrderTaximeterForbidden && av != TaximeterAvailability.CurrentOrderNotCalculatingByTaximeter)
          return;

        if(_parameters == null)
          _parameters = ServiceSettings.I?.TaximeterParameters;

        if(_order == null)
          _order = order;

        if((AvailableTariffIds?.Count ?? 0) <= 0)
          return;

        // State is read with information mode on, which removes the DriverToClient stage from its
        // window. The previous value is restored when the state shows a calculation in progress.
        bool forInformation = _forInformation;

        _forInformation = true;

        TaximeterState state = State;
        if(state != TaximeterState.NotRunning && state != TaximeterState.CannotRunning && state != TaximeterState.Finished)
        {
          _forInformation = forInformation;
          return;
        }

        try
        {
          Prepare();
          Start();
        }
        catch
        {
          Interrupt();
        }
      }
    }

    public void Stop(bool reset = false)
    {
      if(_interrupting)
        return;

      // _interrupting is set under _lockInterrupting, so only one Stop or Interrupt proceeds and
      // the background thread ends at its next check.
      lock(_lockInterrupting)
      {
        if(_interrupting)
          return;
        _interrupting = true;
      }

      lock(_lock)
      {
        if(!_started && !_prepared)
        {
          _forInformation = false;
          return;
        }

        try
        {

          // Prepared but never started: the store is closed, and a stop command is sent unless
          // this is a reset or one was already sent.
          if(!_started)
          {
            _prepared = false;
            _forInformation = false;
            ManageTaximeterCalcStore.I?.Stop();
            if(!reset && !_stopSent)
            {
              _stopSent = true;
              SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterStopped, _orderId, _calc);
            }
            return;
          }

          _started = false;
          _prepared = false;

          // Clearing _started ends the background loop, which sets _finished on exit; waiting here
          // keeps any pass from running during the final calculation. The thread takes _lock only
          // with a timeout, so holding _lock here does not block that exit.
          while(!_finished)
            Thread.Sleep(100);

          if(_calc != null && _seg != null && _order != null && _orderId != 0)
          {
            // The last segment is completed with bypassUndefined false, so a short undefined
            // stretch is classified and stored before the Stop segment.
            CompletePreviousSegment(false);
            FinishCalculation();
            if(!reset && !_stopSent)
            {
              _stopSent = true;
              SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterStopped, _orderId, _calc);
            }
          }

          _finished = false;
          _forInformation = false;

          if(Global.I?.Location != null)
            Global.I.Location.LocationChangeEvent -= CurrentLocationChanged;

          OnDataChangeEvent();
          SessionData.I?.RaiseOnDataChanged();
        }
        finally
        {
          _interrupting = false;
        }
      }
    }

    /// <summary>
    /// Drops all calculations, and counting starts at the beginning.
    /// </summary>
    public void Reset()
    {
      // If not started, only stored data is dropped. If started, the taximeter is stopped without
      // sending a stop command, the data is dropped and Prepare runs again on the empty store; a
      // failing Prepare interrupts instead.
      if(Global.I == null)
        return;

      if(_interrupting)
        return;

      if(!_started)
      {
        ManageTaximeterCalcStore.I?.Drop(_orderId);
        return;
      }

      lock(_lock)
      {
        if(_interrupting)
          return;

        if(!_started)
        {
          ManageTaximeterCalcStore.I?.Drop(_orderId);
          return;
        }

        Stop(true);

        ManageTaximeterCalcStore.I?.Drop(_orderId);

        try
        {
          Prepare();
        }
        catch
        {
          Interrupt();
        }

        SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterReset, _orderId, 0, 0, MessageClasses.Message);
      }

      OnDataChangeEvent();
      SessionData.I?.RaiseOnDataChanged();
    }

    public void SynchronizeCurrentOrder()
    {
      lock(_lock)
      {
        // no order, not interrupt
        if(!_started && !_prepared && _orderId == 0)
          return;

        // Interrupts when the session's current order is no longer the one being calculated; with
        // no order held, nothing happens.
        if(_orderId != SessionData.I?.CurrentOrder?.OrderId)
          Interrupt();

        return;
      }
    }

    public void OrderChangesImplement(DataOrder order)
    {
      lock(_lock)
      {
        SynchronizeCurrentOrder();

        // An update for another order matters only when it belongs to this driver and reports the
        // taximeter started. Missing local data is then loaded from the order's calculations, and
        // a reset is requested if there is still none.
        if(_orderId != order.OrderId)
        {
          // two last statuses may be combined that sync not worked in device
          if(SessionData.I != null && SessionData.I.Loaded)
            if(order.DriverId == SessionData.I.Profile?.RID && order.Stt == OrderStt.ClientGotIn && order.SubStt == OrderSubStt.ClientGotInTaximeterStarted)
            {
              if(!string.IsNullOrWhiteSpace(order.TaximeterCalculations) && !ManageTaximeterCalcStore.OrderDataPresent(order.OrderId))
                ManageTaximeterCalcStore.I?.UpdateFromServer(order);

              // if true, so UpdateFromServer has error
              if(!ManageTaximeterCalcStore.OrderDataPresent(order.OrderId))
                SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterReset, order.OrderId, 0, 0, MessageClasses.Message);
            }
          return;
        }

        // Only lateness is taken from the update; CalculateCostByLate picks up the change on the
        // next pass.
        _order.FactLate = order.FactLate;

        // An order that uses the taximeter ends information mode. A forbidden or non-taximeter
        // order is interrupted unless in information mode, and any other unavailability
        // interrupts.
        if(order.UsingTaximeter)
          _forInformation = false;

        switch(Availability)
        {
          case TaximeterAvailability.Available:
            break;

          case TaximeterAvailability.CurrentOrderTaximeterForbidden:
          case TaximeterAvailability.CurrentOrderNotCalculatingByTaximeter:
            if(!_forInformation)
            {
              Interrupt();
              return;
            }
            break;

          default:
            Interrupt();
            return;
        }

        if(order.Stt == OrderStt.DriverWaiting)
        {
          // At DriverWaiting, a finished taximeter, or one started by the driver and running, is
          // reported as started again. A status caused neither by login nor by the driver resets
          // the calculation.
          if(State == TaximeterState.Finished || (order.ByDriver && State == TaximeterState.Running && Available))
          {
            SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterStarted, _orderId, _calc, MessageClasses.Message);
            return;
          }
          if(!order.AfterLogin && !order.ByDriver)
          {
            Reset();
            return;
          }
        }
        else
        {
          // The calculation is terminated when the order is cancelled, is before DriverToClient,
          // is before ClientGotIn in information mode, or has left the taximeter-started status
          // for anything but ClientGotOut.
          if(order.Stt == OrderStt.OrderCanceled || order.Stt < OrderStt.DriverToClient || ((order.Stt < OrderStt.ClientGotIn && _forInformation) || (_order.Stt == OrderStt.ClientGotIn && _order.SubStt == OrderSubStt.ClientGotInTaximeterStarted && (order.Stt != OrderStt.ClientGotIn || order.SubStt != OrderSubStt.ClientGotInTaximeterStarted) && order.Stt != OrderStt.ClientGotOut)))
          {
            Terminate(order.OrderId);
            return;
          }
          if(order.Stt == OrderStt.ClientGotIn && order.SubStt == OrderSubStt.ClientGotInTaximeterStarted)
          {
            // A finish reported by the order or held locally stops the taximeter. Past
            // ClientGotIn, a reported taximeter status other than Finished stops it too.
            if((order.TaximeterStt.HasValue && order.TaximeterStt.Value == TaximeterStt.Finished) || State == TaximeterState.Finished)
            {
              Stop();
              return;
            }
          }
          if(order.Stt > OrderStt.ClientGotIn)
          {
            if(order.TaximeterStt.HasValue)
              if(order.TaximeterStt.Value != TaximeterStt.Finished)
                Stop();
          }
        }
      }
    }

    public void Terminate(int orderId)
    {
      if(_interrupting)
        return;

      lock(_lock)
      {
        if(_interrupting)
          return;

        // Stored data for the given order is dropped. The running taximeter is stopped, without a
        // stop command, only when it belongs to that order.
        SynchronizeCurrentOrder();

        if(!_started)
        {
          if(_orderId == orderId)
            _forInformation = false;
          ManageTaximeterCalcStore.I?.Drop(orderId);
          return;
        }

        if(_orderId == orderId)
          Stop(true);

        ManageTaximeterCalcStore.I?.Drop(orderId);
      }
    }

    /// <summary>
    /// Interrupt without conditions check
    /// </summary>
    public void Interrupt()
    {
      // Unlike Stop, no Stop segment is added: the last segment is stored, the data stays open and
      // all order state is cleared. An interrupted command is sent only if the taximeter was
      // available before stopping.
      if(_interrupting)
        return;

      lock(_lockInterrupting)
      {
        if(_interrupting)
          return;
        _interrupting = true;
      }

      lock(_lock)
      {
        try
        {
          if(!_started)
          {
            _calc = null;
            _seg = null;
            _order = null;
            _orderId = 0;

            _finished = false;
            _prepared = false;
            _forInformation = false;

            ManageTaximeterCalcStore.I?.Stop();
            return;
          }

          bool available = Available;

          _started = false; // stops the calculation thread
          _prepared = false;

          while(!_finished)
            Thread.Sleep(100);

          if(_calc != null && _seg != null && _order != null && _orderId != 0)
          {
            CompletePreviousSegment(false);
            InterruptCalculation();
            if(available)
              SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterInterrupted, _orderId, _calc, MessageClasses.Message);
          }

          _calc = null;
          _seg = null;
          _order = null;
          _orderId = 0;

          _finished = false;
          _forInformation = false;

          if(Global.I?.Location != null)
            Global.I.Location.LocationChangeEvent -= CurrentLocationChanged;
        }
        finally
        {
          _interrupting = false;
        }
      }
    }

    public void Pause(bool paid)
    {
      // Pause needs the service setting, the unpaid-pause setting when unpaid, and a tariff that
      // allows pause.
      if(!_started || _interrupting)
        return;
      if(!(ServiceSettings.I?.TaximeterAllowPause ?? false))
        return;
      if(!paid && !(ServiceSettings.I?.TaximeterAllowNonPaidPause ?? false))
        return;

      lock(_lock)
      {
        if(!_started || _interrupting)
          return;

        OrderTaximeterTariffParameters parameters = TariffParameters;
        if(parameters == null || !parameters.PauseAllowed)
          return;

        if(_seg.Type == SegmentType.Pause)
          return;

        // The current segment is completed first. The new segment is then typed Pause and
        // completed at once, which stores a near-zero Pause marker; following segments inherit
        // Pause from it through PrepareNewSegment.
        CompletePreviousSegment(false);
        _seg.Type = SegmentType.Pause;
        _seg.PaidPause = paid;
        CompletePreviousSegment();
        SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterPause, _orderId, _calc, MessageClasses.Message);
      }
      OnDataChangeEvent();
    }

    public void Continue()
    {
      if(!_started || _interrupting)
        return;

      lock(_lock)
      {
        if(!_started || _interrupting)
          return;

        if(_seg.Type != SegmentType.Pause)
          return;

        // The running pause is completed and stored. The next segment is then marked Undefined, so
        // speed decides its type on the next pass.
        CompletePreviousSegment();
        _seg.Type = SegmentType.Undefined;
        _seg.PaidPause = false;
        SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.TaximeterContinued, _orderId, _calc, MessageClasses.Message);
      }
      OnDataChangeEvent();
    }

    public void TariffManualSelection(TariffAndRule tariffId)
    {
      if(_interrupting)
        return;

      lock(_lock)
      {
        if(_interrupting)
          return;

        // not running
        if(!_started)
        {
          if(_initialTariffId == tariffId)
            return;

          _initialTariffId = tariffId;

          OnTariffSelectionEvent();
          OnDataChangeEvent();
          return;
        }

        // Nothing changes when the tariff and the automatic-selection flag are already as
        // requested. Otherwise the current segment is completed, and a TariffManualSelection
        // marker segment records the new tariff with automatic selection off, or with it back on
        // when the value is null.
        if(tariffId == TariffId && _seg.AutoSelectTariffDisabled == (tariffId != null))
          return;

        CompletePreviousSegment(false);
        _seg.Type = SegmentType.TariffManualSelection;
        if(tariffId != null)
        {
          _seg.TariffId = tariffId;
          _seg.TariffName = Tariff?.Name;
          _seg.RuleName = Tariff?.Rule;
          _seg.TariffAutoSwitchable = Tariff?.Parameters?.AutoSwitchable ?? false;
          _seg.AutoSelectTariffDisabled = true;
        }
        else
          _seg.AutoSelectTariffDisabled = false;
        CompletePreviousSegment();
      }

      OnTariffSelectionEvent();
      OnDataChangeEvent();
    }

    public void ProvisionAddition(OrderTypes provision)
    {
      if(!_started || _interrupting)
        return;

      lock(_lock)
      {
        if(!_started || _interrupting)
          return;

        // The current segment is completed first, so its cost uses the old provisions; the marker
        // segment then carries the addition. A deleted entry of the same provision is reactivated
        // rather than duplicated.
        CompletePreviousSegment(false);
        _seg.Type = SegmentType.ProvisionAddition;
        if(_seg.Provisions == null)
          _seg.Provisions = new List<OrderTaximeterProvision>();
        OrderTaximeterProvision op = _seg.Provisions.FirstOrDefault(x => x.Provision == provision && x.Deleted);
        if(op != null)
          op.Deleted = false;
        else
          _seg.Provisions.Add(new OrderTaximeterProvision { Provision = provision });
        _seg.ChangedProvision = provision;
        CompletePreviousSegment();
      }

      OnDataChangeEvent(true);
    }

    public void ProvisionDeletion(OrderTypes provision)
    {
      if(!_started || _interrupting)
        return;

      lock(_lock)
      {
        if(!_started || _interrupting)
          return;

        CompletePreviousSegment(false);
        // Nothing is recorded when the provision is not active, although the current segment has
        // already been completed.
        OrderTaximeterProvision op = _seg.Provisions?.LastOrDefault(x => x.Provision == provision && !x.Deleted);
        if(op != null)
        {
          op.Deleted = true;
          _seg.Type = SegmentType.ProvisionDeletion;
          _seg.ChangedProvision = provision;
          CompletePreviousSegment();
        }
      }

      OnDataChangeEvent(true);
    }

    #endregion
    #region Operation methods, private

    private void CompletePreviousSegment(bool bypassUndefined = true)
    {
      lock(_lock)
      {
        // Each pass closes the working segment at the current time and location, selects the
        // tariff and calculates the segment. With bypassUndefined true, an Undefined segment is
        // not stored: it stays open and is remeasured on the next pass, which is why the
        // calculation first rolls back its previous figures. The data event is raised after the
        // lock is released.
        SetSegmentFinish();
        AutoSelectTariff();
        CalculateSegment(bypassUndefined);

        // no completed, final duration is not known
        if(!bypassUndefined || _seg.Type != SegmentType.Undefined)
          CompleteSegment(false);
      }
      OnDataChangeEvent();
    }

    #endregion
    #region Calculation by method, private

    /// <summary>
    /// _lock guards the calculation state and is taken again in nested calls, which Monitor allows
    /// on the same thread. _lockInterrupting serialises setting _interrupting and each background
    /// pass.
    /// </summary>
    private readonly object _lock = new object();
    private readonly object _lockInterrupting = new object();
    /// <summary>
    /// The stored calculation: its segment list, with First and Last, holds completed segments and
    /// is what the store saves.
    /// </summary>
    private OrderTaximeterCalculations _calc;
    /// <summary>
    /// Set by the background thread when it exits; Stop and Interrupt wait for it.
    /// </summary>
    private volatile bool _finished;
    /// <summary>
    /// Information mode: the taximeter runs for an order that does not use the taximeter.
    /// </summary>
    private volatile bool _forInformation;
    /// <summary>
    /// Choices made before start; Start applies them, and Prepare clears them when the order
    /// changes.
    /// </summary>
    private List<OrderTypes> _initialProvisions;
    private TariffAndRule _initialTariffId;
    private volatile bool _interrupting;
    private DataOrder _order;
    private int _orderId;
    private OrderTaximeterRuleParameters _parameters;
    /// <summary>
    /// Prepared means settings were captured and stored data opened; started means a calculation
    /// and its thread are running.
    /// </summary>
    private volatile bool _prepared;
    private List<OrderPriceZone> _priceZones;
    /// <summary>
    /// The working segment, not yet in the list; it carries the running totals between passes.
    /// </summary>
    private OrderTaximeterCalcSegment _seg;
    private volatile bool _started;
    /// <summary>
    /// Set once a stop command is sent, so it goes out only once per start.
    /// </summary>
    private volatile bool _stopSent;

    private void AutomaticCalculation()
    {
      // lastCalcReason starts at MinValue, so the first pass sends the calculation; later passes
      // send it at most every 30 s.
      DateTime lastCalcReason = DateTime.MinValue;
      while(true)
      {
        // Waits about 10 s in 100 ms steps, leaving early when stopped or interrupted.
        for(int i = 0; _started && !_interrupting && i < 10000; i += 100)
          Thread.Sleep(100);

        if(!_started || _interrupting)
          break;

        lock(_lockInterrupting)
        {
          if(!_started || _interrupting)
            break;

          // A caller that already holds _lock may be waiting for _lockInterrupting, so the pass is
          // skipped rather than blocking on _lock.
          bool lockTaken = false;
          Monitor.TryEnter(_lock, 100, ref lockTaken);
          // A skipped pass waits another full interval before trying again.
          if(!lockTaken)
            continue;
          try
          {
            if(!_started || _interrupting)
              break;

            CompletePreviousSegment();

            if((DateTime.Now - lastCalcReason).TotalSeconds >= 30)
            {
              SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.SetTaximeterCalculations, _orderId, _calc, MessageClasses.Message);
              lastCalcReason = DateTime.Now;
            }
          }
          finally
          {
            Monitor.Exit(_lock);
          }
        }
      }

      // Reached only by break, after the flags ask the loop to end.
      _finished = true;
    }

    #endregion
  }
  //> ORDER TAXIMETER CALCULATIONS

  //< TARIFFS AND SERVICE PREPARATION AND VALIDATION
  public delegate void TaximeterDataChangeNotifier(bool orderChanged);

  public delegate void TaximeterTariffSelectionNotifier(bool manualSelect, TariffAndRule tariffId, string tariffNameAndRuleName);
  //> TARIFFS AND SERVICE PREPARATION AND VALIDATION
}
