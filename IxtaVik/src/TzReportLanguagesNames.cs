namespace IxtaVik
{
  /// <summary>
  /// Name constants to identify report languages in the TZ_REPORT_LANGUAGE table.
  /// </summary>
  public static class TzReportLanguagesNames
  {
    /// <summary>Constant for the French report language name.</summary>
    public const string French = "Français Standard";
    /// <summary>Constant for the English report language name.</summary>
    public const string English = "English Standard";
  }
}
