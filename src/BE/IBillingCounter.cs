using System;

namespace Jalmevo.TTC.CRM.Billing.BE
{
    /// <summary>
    /// Направление, к которому привязывается счетчик
    /// </summary>
    public enum TariffCounterDirection : byte
    {
        /// <summary>
        /// Исходящее направление
        /// </summary>
        Outgoing,
        /// <summary>
        /// Входящее направление
        /// </summary>
        Ingoing
    }

    /// <summary>
    /// Типы счетчиков в тарифах
    /// </summary>
    public enum TariffCounterType
    {
        /// <summary>
        /// Тип счетчика неизвестен
        /// </summary>
        Unknown,
        /// <summary>
        /// Исходящие бесплатный
        /// </summary>
        OutboxFree,
        /// <summary>
        /// Безлимитный тариф
        /// </summary>
        Unlim,
        /// <summary>
        /// Бонусный (нефинансовый)
        /// </summary>
        Bonus_NF,
        /// <summary>
        /// Дебет (добавляются бонусы)
        /// </summary>
        Debit,
        /// <summary>
        /// Кредит (добавляются бонусы)
        /// </summary>
        Credit
    }

    /// <summary>
    /// Информация по биллингу
    /// </summary>
    public interface IBillingCounter
    {
        /// <summary>
        /// Начало временной действенности счетчика
        /// </summary>
        DateTime StartDate { get; }

        /// <summary>
        /// Конец временной действенности счетчика
        /// </summary>
        DateTime EndDate { get; }

        /// <summary>
        /// Тип полей содержащихся в данном интерфейсе
        /// </summary>
        TariffCounterType CounterType { get; }

        /// <summary>
        /// Тип тарифа
        /// </summary>
        string TariffType { get; }

        /// <summary>
        /// Лимит
        /// </summary>
        int Limit { get; }

        /// <summary>
        /// Использовано
        /// </summary>
        int Consumed { get; }

        /// <summary>
        /// Увеличивает счетчик "Использовано" на заданное количество
        /// </summary>
        bool ChangeConsumed(int consumedDelta);

        /// <summary>
        /// Увеличивает счетчик "Лимит" на заданное количество
        /// </summary>
        bool ChangeLimit(int limitDelta);
    }
}
