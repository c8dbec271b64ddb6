/*
 * Bills each document type named on the command line against one shared list of three counters
 * from two tariffs. For each type it prints whether the type is billable, whether billing
 * succeeded and which counter types were reported. It then prints every counter's consumed amount
 * and limit. Because the same list is reused for each argument, earlier arguments use up units
 * that later ones could have taken.
 */
using System;
using System.Collections.Generic;
using Jalmevo.TTC.Container.Entities;
using Jalmevo.TTC.CRM.Billing.BE;

namespace Jalmevo.TTC.CRM.Billing.Example
{
    /// <summary>
    /// Пример: списывает документы, перечисленные в командной строке, по счетчикам двух тарифов
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The window runs from one month back to one month ahead, so every counter is current
            // today.
            var start = DateTime.Today.AddMonths(-1);
            var end = DateTime.Today.AddMonths(1);
            var counters = new List<IBillingCounter>
            {
                new Counter { TariffType = "Standard", CounterType = TariffCounterType.Bonus_NF, Limit = 0, StartDate = start, EndDate = end },
                new Counter { TariffType = "Standard", CounterType = TariffCounterType.Debit, Limit = 100, StartDate = start, EndDate = end },
                new Counter { TariffType = "Starter", CounterType = TariffCounterType.OutboxFree, Limit = 1, StartDate = start, EndDate = end }
            };

            foreach (var arg in args)
            {
                DefinitionTypeName documentType;
                // Enum.TryParse also accepts numeric strings, so a number naming no member still
                // parses and ends up in the catch below.
                if (!Enum.TryParse(arg, out documentType))
                {
                    Console.WriteLine(arg + ": not a DefinitionTypeName");
                    continue;
                }
                try
                {
                    bool billable = BillingLogic.IsBillable(documentType);
                    IList<TariffCounterType> counterTypes;
                    bool billed = BillingLogic.Bill(documentType, counters, out counterTypes);
                    Console.WriteLine("{0}: billable {1}, billed {2}, counter types [{3}]", documentType, billable, billed, string.Join(", ", counterTypes));
                }
                catch (NotSupportedException e)
                {
                    Console.WriteLine(arg + ": " + e.Message);
                }
            }

            foreach (var counter in counters)
            {
                Console.WriteLine("{0} {1}: consumed {2}, limit {3}", counter.TariffType, counter.CounterType, counter.Consumed, counter.Limit);
            }
        }
    }
}
