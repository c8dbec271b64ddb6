using System.Collections.Generic;
using System.Linq;
using Jalmevo.TTC.Container.Entities;
using Jalmevo.TTC.CRM.Billing.BE;

namespace Jalmevo.TTC.CRM.Billing
{
    /// <summary>
    /// Класс для учета счетчиков в тарифах
    /// </summary>
    public static class BillingLogic
    {
        /// <summary>
        /// Вычисляет, подлежит ли документ биллингу (учету в счетчиках)
        /// </summary>
        public static bool IsBillable(DefinitionTypeName documentType)
        {
            switch (documentType)
            {
                case DefinitionTypeName.AnswerDirect:
                case DefinitionTypeName.AnswerExchange:
                case DefinitionTypeName.AnswerPackageConfirm:
                case DefinitionTypeName.AnswerPackageError:
                case DefinitionTypeName.AnswerPackageProcessingConfirm:
                case DefinitionTypeName.AnswerPackageVersion:
                case DefinitionTypeName.AnswerRequest:
                case DefinitionTypeName.AnswerResult:
                case DefinitionTypeName.AnswerSelDirectResult:
                case DefinitionTypeName.AnswerTicket:
                case DefinitionTypeName.AnswerWithdrawal:
                case DefinitionTypeName.InboxPackageRecievingConfirmation:
                case DefinitionTypeName.InboxPackageResult:
                case DefinitionTypeName.OutboxPackageRecievingConfirmation:
                case DefinitionTypeName.OutboxPackageResult:
                    // Service answers and package receipts are never charged.
                    return false;
                case DefinitionTypeName.AnswerInformation:
                case DefinitionTypeName.AnswerPackageTIFXMLError:
                case DefinitionTypeName.AnswerPackageTIFXMLVersion:
                case DefinitionTypeName.AnswerPackageXMLConfirm:
                case DefinitionTypeName.AnswerPackageXMLError:
                case DefinitionTypeName.AnswerPackageXMLVersion:
                case DefinitionTypeName.AnswerSelectedRequest:
                case DefinitionTypeName.AnswerSelectedTicket:
                case DefinitionTypeName.AnswerSelTicketResult:
                case DefinitionTypeName.Attachment:
                case DefinitionTypeName.Blocked:
                case DefinitionTypeName.BlockedTIF:
                case DefinitionTypeName.Contract:
                case DefinitionTypeName.Delivered:
                case DefinitionTypeName.DownloadInvoice:
                case DefinitionTypeName.EmptyClass:
                case DefinitionTypeName.Established:
                case DefinitionTypeName.InboxInvoice:
                case DefinitionTypeName.InboxPackageConfirm:
                case DefinitionTypeName.InboxPackageError:
                case DefinitionTypeName.InboxPackageProcessingConfirmation:
                case DefinitionTypeName.InboxPackageVersion:
                case DefinitionTypeName.Operator_2005:
                case DefinitionTypeName.Operator_2005_1:
                case DefinitionTypeName.Operator_2005_2:
                case DefinitionTypeName.Operator_2005_3:
                case DefinitionTypeName.Operator_2005_5:
                case DefinitionTypeName.Operator_2005_6:
                case DefinitionTypeName.Operator_2005_9:
                case DefinitionTypeName.Operator_2005_10:
                case DefinitionTypeName.Operator_2005_11:
                case DefinitionTypeName.Operator_2005_12:
                case DefinitionTypeName.OutboxInvoice:
                case DefinitionTypeName.Return:
                case DefinitionTypeName.SPPrim:
                case DefinitionTypeName.TIF:
                case DefinitionTypeName.UPD:
                    return true;
                default:
                    // Every document type must be listed in one of the two groups; an unlisted
                    // type throws instead of defaulting, so adding a new type requires deciding
                    // here whether it is charged.
                    throw new System.NotSupportedException("Unknown document type: " + documentType.ToString());
            }
        }

        /// <summary>
        /// Определяет, преимешество тарифа в очередности потребления
        /// </summary>
        private class BillingCounterPriorityComparer : IComparer<IBillingCounter>
        {
            /// <summary>
            /// Возвращает синглтон
            /// </summary>
            public static BillingCounterPriorityComparer Instance { get; private set; }

            static BillingCounterPriorityComparer()
            {
                // A single stateless instance serves every sort.
                Instance = new BillingCounterPriorityComparer();
            }

            private BillingCounterPriorityComparer() { }

            public int Compare(IBillingCounter x, IBillingCounter y)
            {
                // The CounterType enum order defines which counter is spent first, so reordering
                // the enum changes billing priority.
                int res = x.CounterType.CompareTo(y.CounterType);
                if (res == 0)
                {
                    // Within one type, the counter that expires first is used first.
                    res = x.EndDate.CompareTo(y.EndDate);
                }
                return res;
            }

        }

        #region Методы для обработки счетчиков

        /// <summary>
        /// Проверяет, можно ли использовать данный счетчик для документа данного типа
        /// </summary>
        static bool CanUse(IBillingCounter counter, DefinitionTypeName documentType, bool checkLimit = true)
        {
            // A counter is exhausted once Consumed reaches Limit; for example Limit 10 and
            // Consumed 10 is no longer usable, while Consumed 9 allows one more debit.
            if (checkLimit && counter.Consumed >= counter.Limit)
            {
                // перерасход - Billing Exceed
                return false;
            }

            switch (counter.CounterType)
            {
                case TariffCounterType.OutboxFree:
                case TariffCounterType.Unlim:
                case TariffCounterType.Debit:
                case TariffCounterType.Credit:
                    return true;
                // Bonus counters cannot pay for invoice-type documents, so such documents always
                // fall through to a Debit or Credit counter, which in turn grants the bonus;
                // DownloadInvoice is not excluded here, though it does earn a bonus.
                case TariffCounterType.Bonus_NF:
                    switch (documentType)
                    {
                        case DefinitionTypeName.OutboxInvoice:
                        case DefinitionTypeName.AnswerInformation:
                        case DefinitionTypeName.InboxInvoice:
                        case DefinitionTypeName.UPD:
                            return false;
                        default:
                            return true;
                    }
                default:
                    // Unknown counters throw rather than being silently skipped, so a new counter
                    // type must be added here before it can take part in billing.
                    throw new System.NotSupportedException("Unknown BillingCounter type: " + counter.CounterType.ToString());
            }
        }

        /// <summary>
        /// Вычисляет бонусы для текущего тарифа (или текущих тарифов)
        /// </summary>
        /// <remarks>
        /// Вычисление бонусов зависит от того, какой счетчик был использован
        /// </remarks>
        static void CalculateBonuses(DefinitionTypeName documentType, IBillingCounter usedCounter, IEnumerable<IBillingCounter> tariffCounters)
        {
            // Only paid counters earn bonuses; spending from OutboxFree, Unlim or Bonus_NF grants
            // nothing.
            switch (usedCounter.CounterType)
            {
                case TariffCounterType.Debit:
                case TariffCounterType.Credit:
                    CalculateBonusForDebitCreditCounter(documentType, tariffCounters);
                    break;
            }
        }

        /// <summary>
        /// Вычисляет бонусы для дебетных или кредитных счетчиков
        /// </summary>
        /// <param name="sortedTariffCounters">Счетчики для текущего тарифа, уже отсортированные по приоритету (чтобы первым встречался самый важный счетчик)</param>
        static void CalculateBonusForDebitCreditCounter(DefinitionTypeName documentType, IEnumerable<IBillingCounter> sortedTariffCounters)
        {
            switch (documentType)
            {
                case DefinitionTypeName.OutboxInvoice:
                case DefinitionTypeName.AnswerInformation:
                case DefinitionTypeName.InboxInvoice:
                case DefinitionTypeName.DownloadInvoice:
                case DefinitionTypeName.UPD:
                    {
                        // A bonus of 2 is added to the limit of the first Bonus_NF counter in
                        // priority order that accepts ChangeLimit(2); the lookup stops there, so
                        // at most one bonus counter is raised per document, and nothing happens if
                        // the tariff has none.
                        sortedTariffCounters.Where(t => t.CounterType == TariffCounterType.Bonus_NF).FirstOrDefault(t => t.ChangeLimit(2));
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Производит списание по используемым тарифам, за счет использования биллинга и учета счетчиков
        /// для данного документа.
        /// </summary>
        /// <param name="documentType">Тип документа. Если для данного типа документа невозможно
        /// произвести списание, то будет возвращено true (нечего списывать)</param>
        /// <param name="counters">Счетчики в использованных тарифах, которые можно использовать</param>
        /// <remarks>
        /// Работает с кешем счетчиков, не делая непосредственно сохранений в БД!
        /// </remarks>
        /// <returns>true - если производить списание не нужно, или оно произведено успешно.
        /// false - если списание невозможно по имеющимся счетчикам, и вы должны сохранить документ с подозрением.</returns>
        public static bool Bill(DefinitionTypeName documentType, IEnumerable<IBillingCounter> counters)
        {
            IList<TariffCounterType> counterTypes;
            // Callers that do not need the list of usable counter types use this overload.
            return Bill(documentType, counters, out counterTypes);
        }

        /// <summary>
        /// Производит списание по используемым тарифам, за счет использования биллинга и учета счетчиков
        /// для данного документа.
        /// </summary>
        /// <param name="documentType">Тип документа. Если для данного типа документа невозможно
        /// произвести списание, то будет возвращено true (нечего списывать)</param>
        /// <param name="counters">Счетчики в использованных тарифах, которые можно использовать</param>
        /// <param name="counterTypes">Счетчики с которыми осуществляется работа</param>
        /// <remarks>
        /// Работает с кешем счетчиков, не делая непосредственно сохранений в БД!
        /// </remarks>
        /// <returns>true - если производить списание не нужно, или оно произведено успешно.
        /// false - если списание невозможно по имеющимся счетчикам, и вы должны сохранить документ с подозрением.</returns>
        public static bool Bill(DefinitionTypeName documentType, IEnumerable<IBillingCounter> counters, out IList<TariffCounterType> counterTypes)
        {
            counterTypes = new List<TariffCounterType>();

            // Non-billable documents return true with an empty counterTypes list and touch no
            // counter.
            if (!IsBillable(documentType))
            {
                return true;
            }

            // The ordering is deferred, so every later enumeration of counters (the type list,
            // Consume and GetTariffCounters) re-sorts the source; counters compare by CounterType
            // enum order first, then by earlier EndDate, so OutboxFree is tried before Unlim,
            // Bonus_NF, Debit and Credit.
            counters = counters.OrderBy(c => c, BillingLogic.BillingCounterPriorityComparer.Instance);

            // The limit check is skipped here, so counterTypes lists every counter type usable for
            // this document even when its limit is already reached; with several counters of one
            // type, the type appears once per counter.
            foreach (var counter in counters.Where(c => CanUse(c, documentType, false)))
            {
                counterTypes.Add(counter.CounterType);
            }

            var counterUsed = Consume(documentType, counters);

            // No usable counter accepted the debit; the caller should store the document as
            // suspect.
            if (counterUsed == null)
            {
                return false;
            }

            // Bonuses are looked up only among counters sharing the used counter's TariffType, so
            // a Debit charge in one tariff never raises a Bonus_NF counter of another tariff.
            CalculateBonuses(documentType, counterUsed, GetTariffCounters(counterUsed, counters));

            return true;
        }

        /// <summary>
        /// Возвращает список всех счетчиков в одном тарифе
        /// </summary>
        /// <param name="counter">Один из счетчиков в данном тарифе</param>
        /// <param name="counters">Все наборы счетчиков в разных тарифах</param>
        static IEnumerable<IBillingCounter> GetTariffCounters(IBillingCounter counter, IEnumerable<IBillingCounter> counters)
        {
            return counters.Where(t => t.TariffType == counter.TariffType);
        }

        /// <summary>
        /// Регистрирует софт-выбор по документу и изменяет все счетчики, в которых увеличивается использование
        /// </summary>
        /// <param name="documentType">Тип документа, информация по которому регистрируется в одном из счетчиков</param>
        /// <param name="sortedCounters">Все счетчики (хоть и их часть может быть отфильтровано)</param>
        /// <returns>Счетчик, который начал использоваться. Null - если не удалось.</returns>
        static IBillingCounter Consume(DefinitionTypeName documentType, IEnumerable<IBillingCounter> sortedCounters)
        {
            // Фильтруем список счетчиков, чтобы искать только те, по которыми можно списывать
            var counters = sortedCounters.Where(counter => CanUse(counter, documentType));

            // FirstOrDefault stops at the first counter whose ChangeConsumed(1) returns true, so
            // at most one counter is debited; a counter that refuses the change is skipped and the
            // next one in priority order is tried, and null means none accepted.
            return
                counters.
                    FirstOrDefault(counter => counter.ChangeConsumed(1));
        }
    }
}
