/*
 * In-memory billing counter whose consumed amount and limit change by signed deltas, but only
 * while today falls within its start-to-end period, inclusive at both ends.
 */
using System;
using Jalmevo.TTC.CRM.Billing.BE;

namespace Jalmevo.TTC.CRM.Billing.Example
{
    /// <summary>
    /// Счетчик в памяти, как его передает в биллинг вызывающий код
    /// </summary>
    public class Counter : IBillingCounter
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public TariffCounterType CounterType { get; set; }

        public string TariffType { get; set; }

        public int Limit { get; set; }

        public int Consumed { get; set; }

        /// <summary>
        /// Returns false and leaves Consumed untouched outside the period; a negative delta lowers
        /// Consumed.
        /// </summary>
        public bool ChangeConsumed(int consumedDelta)
        {
            if (!IsValidToday())
            {
                return false;
            }
            Consumed += consumedDelta;
            return true;
        }

        public bool ChangeLimit(int limitDelta)
        {
            if (!IsValidToday())
            {
                return false;
            }
            Limit += limitDelta;
            return true;
        }

        /// <summary>
        /// Today is midnight, so a StartDate of 09:00 keeps the counter locked for that whole first
        /// day.
        /// </summary>
        bool IsValidToday()
        {
            // A counter changes only within its period of validity.
            return StartDate <= DateTime.Today && DateTime.Today <= EndDate;
        }
    }
}
