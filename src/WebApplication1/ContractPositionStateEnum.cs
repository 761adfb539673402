namespace WebApplication1
{
    /// <summary>
    /// Статус записи "Вакансия под направление"
    /// </summary>
    public enum ContractPositionStateEnum
    {
        /// <summary>
        /// Не согласовано
        /// </summary>
        notApproved = 0,

        /// <summary>
        /// Согласовано
        /// </summary>
        Approved = 1,

        /// <summary>
        /// Отказано
        /// </summary>
        Rejected = 9
    }
}
