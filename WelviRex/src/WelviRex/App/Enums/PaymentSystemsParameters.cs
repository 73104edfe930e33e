using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WelviRex.App.Enums
{
    public static class PaymentSystemsParameters
    {
        /// <summary>
        /// Every listed system supports only BankCard. The dictionary is read-only but the lists
        /// inside it are shared and mutable, so callers must not change a returned list.
        /// </summary>
        public static readonly ReadOnlyDictionary<PaymentSystems, List<PaymentAccountTypes>> AccountTypes
            = new ReadOnlyDictionary<PaymentSystems, List<PaymentAccountTypes>>(
                new Dictionary<PaymentSystems, List<PaymentAccountTypes>>
                {

                    {
                        PaymentSystems.WayForPay, new List<PaymentAccountTypes>
                        {
                            PaymentAccountTypes.BankCard
                        }
                    },

                    {
                        PaymentSystems.EposAz, new List<PaymentAccountTypes>
                        {
                            PaymentAccountTypes.BankCard
                        }
                    },

                    {
                        PaymentSystems.AssetPayments, new List<PaymentAccountTypes>
                        {
                            PaymentAccountTypes.BankCard
                        }
                    }
                }
            );

        /// <summary>
        /// Returns null, not an empty list, for a null system or one missing from AccountTypes.
        /// </summary>
        public static List<PaymentAccountTypes> AccountTypesSupported(PaymentSystems? paymentSystem)
        {
            if (!paymentSystem.HasValue)
            {
                return null;
            }

            List<PaymentAccountTypes> result;

            AccountTypes.TryGetValue(paymentSystem.Value, out result);

            return result;
        }

        /// <summary>
        /// False when the system is null, missing from AccountTypes, or mapped to a null list.
        /// </summary>
        public static bool AccountTypeSupported(this PaymentSystems? paymentSystem, PaymentAccountTypes accountType)
        {
            if (!paymentSystem.HasValue)
            {
                return false;
            }

            List<PaymentAccountTypes> types;

            if (!AccountTypes.TryGetValue(paymentSystem.Value, out types))
            {
                return false;
            }

            return types != null && types.Any(x => x == accountType);
        }
    }
}
