namespace BL.BusinessManager
{

  /// <summary>
  /// Remark kind; value 1 marks a stored reason for withdrawing vacancy approval.
  /// </summary>
  public enum RemarkTypeEnum
  {
    /// <summary>
    /// Причина отмены подтверждения вакансии
    /// </summary>
    ContractPosition_Reject_Reason = 1
  }
}
