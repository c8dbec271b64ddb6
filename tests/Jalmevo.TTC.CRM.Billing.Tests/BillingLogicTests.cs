/*
 * Tests BillingLogic against Counter objects built by NewCounter, whose validity window ends a
 * given number of days from today. After each call the tests read Consumed and Limit on those same
 * objects to see what was charged or granted. AssertBill wraps Bill, checking its boolean result
 * and returning the reported counter types. Together the tests pin down four rules: counters are
 * tried in type order rather than argument order, the earliest expiry wins within a type,
 * exhausted or expired counters are skipped, and a paid invoice grants a bonus.
 */
using System;
using System.Collections.Generic;
using Jalmevo.TTC.Container.Entities;
using Jalmevo.TTC.CRM.Billing.BE;
using Jalmevo.TTC.CRM.Billing.Example;
using Xunit;

namespace Jalmevo.TTC.CRM.Billing.Tests
{
    public class BillingLogicTests
    {
        /// <summary>
        /// The window is always 60 days long and ends endInDays from today: the default 30 gives
        /// today-30 to today+30, while endInDays -1 gives a window that closed yesterday.
        /// </summary>
        static Counter NewCounter(TariffCounterType type, int limit, int consumed = 0, string tariff = "A", int endInDays = 30)
        {
            return new Counter
            {
                TariffType = tariff,
                CounterType = type,
                Limit = limit,
                Consumed = consumed,
                StartDate = DateTime.Today.AddDays(endInDays - 60),
                EndDate = DateTime.Today.AddDays(endInDays)
            };
        }

        /// <summary>
        /// Returns the out list so tests can assert on the reported counter types after the result
        /// check.
        /// </summary>
        static IList<TariffCounterType> AssertBill(DefinitionTypeName documentType, bool expected, params Counter[] counters)
        {
            IList<TariffCounterType> counterTypes;
            Assert.Equal(expected, BillingLogic.Bill(documentType, counters, out counterTypes));
            return counterTypes;
        }

        [Fact]
        public void IsBillable_TellsChargedFromServiceTypesAndRejectsUndefined()
        {
            Assert.True(BillingLogic.IsBillable(DefinitionTypeName.UPD));
            Assert.False(BillingLogic.IsBillable(DefinitionTypeName.AnswerTicket));
            Assert.Throws<NotSupportedException>(() => BillingLogic.IsBillable((DefinitionTypeName)999));
        }

        [Fact]
        public void Bill_DebitsOneUnitFromFirstCounterInTypeOrder()
        {
            var debit = NewCounter(TariffCounterType.Debit, 10);
            var unlim = NewCounter(TariffCounterType.Unlim, 10);
            var outboxFree = NewCounter(TariffCounterType.OutboxFree, 10);

            // The counters are passed with Debit first, yet only OutboxFree is expected to be
            // charged, so argument order does not decide which counter pays.
            AssertBill(DefinitionTypeName.Contract, true, debit, unlim, outboxFree);

            Assert.Equal(new[] { 0, 0, 1 }, new[] { debit.Consumed, unlim.Consumed, outboxFree.Consumed });
        }

        [Fact]
        public void Bill_InvoiceChargedFromDebitRaisesBonusCounterOfTariff()
        {
            var bonus = NewCounter(TariffCounterType.Bonus_NF, 0);
            var debit = NewCounter(TariffCounterType.Debit, 10);

            // Bonus_NF is listed first but cannot pay for UPD, so Debit pays and the bonus limit
            // is expected to rise from 0 to 2.
            AssertBill(DefinitionTypeName.UPD, true, bonus, debit);

            Assert.Equal(1, debit.Consumed);
            Assert.Equal(2, bonus.Limit);
        }

        [Fact]
        public void Bill_ReportsCounterTypesThatCanServeDocument()
        {
            var counterTypes = AssertBill(DefinitionTypeName.UPD, true,
                NewCounter(TariffCounterType.Debit, 10), NewCounter(TariffCounterType.Bonus_NF, 10), NewCounter(TariffCounterType.Unlim, 10));

            // Bonus_NF is left out because it cannot serve UPD, and the list follows type order,
            // not input order.
            Assert.Equal(new[] { TariffCounterType.Unlim, TariffCounterType.Debit }, counterTypes);
        }

        [Fact]
        public void Bill_PrefersCounterThatExpiresFirstWithinOneType()
        {
            var later = NewCounter(TariffCounterType.Debit, 10, endInDays: 20);
            var earlier = NewCounter(TariffCounterType.Debit, 10, endInDays: 10);

            // Both counters are Debit; the one ending in 10 days is expected to be charged ahead
            // of the one ending in 20.
            AssertBill(DefinitionTypeName.Contract, true, later, earlier);

            Assert.Equal(1, earlier.Consumed);
            Assert.Equal(0, later.Consumed);
        }

        [Fact]
        public void Bill_PassesOverExhaustedAndRefusingCounters()
        {
            var exhausted = NewCounter(TariffCounterType.OutboxFree, 1, consumed: 1);
            var expired = NewCounter(TariffCounterType.Unlim, 10, endInDays: -1);
            var debit = NewCounter(TariffCounterType.Debit, 10);

            AssertBill(DefinitionTypeName.Contract, true, exhausted, expired, debit);

            // OutboxFree at its limit of 1 and Unlim, whose window ended yesterday, are passed
            // over, leaving Debit to pay.
            Assert.Equal(new[] { 1, 0, 1 }, new[] { exhausted.Consumed, expired.Consumed, debit.Consumed });
        }

        [Fact]
        public void Bill_WithoutPayingCounterReturnsFalseAndChangesNothing()
        {
            // Bonus_NF never pays for these four invoice types.
            foreach (var documentType in new[] { DefinitionTypeName.OutboxInvoice, DefinitionTypeName.AnswerInformation, DefinitionTypeName.InboxInvoice, DefinitionTypeName.UPD })
            {
                var bonus = NewCounter(TariffCounterType.Bonus_NF, 10);
                var exhausted = NewCounter(TariffCounterType.Debit, 5, consumed: 5);

                AssertBill(documentType, false, bonus, exhausted);

                Assert.Equal(new[] { 0, 10, 5, 5 }, new[] { bonus.Consumed, bonus.Limit, exhausted.Consumed, exhausted.Limit });
            }
        }

        [Fact]
        public void Bill_NonChargedTypeReturnsTrueAndTouchesNothing()
        {
            var debit = NewCounter(TariffCounterType.Debit, 10);

            Assert.Empty(AssertBill(DefinitionTypeName.AnswerTicket, true, debit));
            Assert.Equal(0, debit.Consumed);
        }

        [Fact]
        public void Bonus_GoesToFirstBonusCounterOfUsedTariffOnlyAfterPaidInvoiceCharge()
        {
            var first = NewCounter(TariffCounterType.Bonus_NF, 0, endInDays: 10);
            var second = NewCounter(TariffCounterType.Bonus_NF, 0, endInDays: 20);
            var credit = NewCounter(TariffCounterType.Credit, 10);
            var otherTariff = NewCounter(TariffCounterType.Bonus_NF, 0, tariff: "B", endInDays: 5);

            // Credit pays for the invoice and grants the bonus within its own tariff.
            AssertBill(DefinitionTypeName.InboxInvoice, true, first, second, credit, otherTariff);
            // Only the tariff A bonus counter that expires first gains 2; tariff B's counter stays
            // at 0 even though it expires sooner.
            Assert.Equal(new[] { 2, 0, 0 }, new[] { first.Limit, second.Limit, otherTariff.Limit });

            // A Bonus_NF charge grants nothing.
            AssertBill(DefinitionTypeName.DownloadInvoice, true, first, second, credit, otherTariff);
            // The DownloadInvoice charge lands on first, whose limit stays at 2.
            Assert.Equal(new[] { 1, 2 }, new[] { first.Consumed, first.Limit });

            // A Credit charge of a non-invoice document grants nothing.
            var contractBonus = NewCounter(TariffCounterType.Bonus_NF, 0);
            AssertBill(DefinitionTypeName.Contract, true, contractBonus, credit);
            // credit.Consumed reads 2 because the InboxInvoice charge above already took one unit;
            // contractBonus, with limit 0, gets no bonus.
            Assert.Equal(new[] { 0, 2 }, new[] { contractBonus.Limit, credit.Consumed });
        }

        [Fact]
        public void CounterTypes_IgnoreLimitAndRepeatPerCounter()
        {
            var counterTypes = AssertBill(DefinitionTypeName.Contract, true,
                NewCounter(TariffCounterType.Debit, 1, consumed: 1), NewCounter(TariffCounterType.Debit, 10));

            // The exhausted Debit counter is still listed, once per counter.
            Assert.Equal(new[] { TariffCounterType.Debit, TariffCounterType.Debit }, counterTypes);
        }

        [Fact]
        public void Bill_UnknownCounterTypeThrows()
        {
            Assert.Throws<NotSupportedException>(() => AssertBill(DefinitionTypeName.Contract, true, NewCounter(TariffCounterType.Unknown, 10)));
        }
    }
}
