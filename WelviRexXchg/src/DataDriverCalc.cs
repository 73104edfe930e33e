/*
 * One balance or bonus operation, as listed in DataDriverCalcsAcquisitionResult.Operations, with
 * long amounts, the balances after it, an optional breakdown in Indices and a nullable time.
 * Neither class here derives from DataTag or sets a tag.
 */
namespace WelviRex.Xchg
{
    using System;
    using App.Enums;

    public class DataDriverCalc
    {
        public long BalanceAddition;

        public long BalanceAdditionAmount;

        public long BalanceAdditionFee;

        public long BalanceAfter;

        public long BonusesAddition;

        public long BonusesAfter;

        public string Description;

        public int DriverShiftId;

        public DataDriverCalcIndice[] Indices;

        public DateTime? OperDateTime;

        public DriverCalculationSource OperSource;

        public DriverCalculationOperation OperType;

        public int OrderId;

        public string PenaltyName;
    }

    public class DataDriverCalcIndice
    {
        public int Id;

        public string Name;

        public string Note;

        public long PaySum;
    }
}
