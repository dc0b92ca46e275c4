/*
 * Exposes the user's choice about sending exception reports as a static property backed by an enum
 * setting in the "Exceptions" namespace, with AlwaysSend as the default. It also declares a UserId
 * string setting whose default comes from GuidExtensions.Identifier().
 */
using Lornetec.Utilities.NetStandard;


namespace Lornetec.ExceptionHandling
{
  using Settings;


  public static class SendExceptionSetting
  {
    public enum SendExceptionBehaviour
    {
      AlwaysSend,
      NeverSend,
      AskEveryTime
    }

    private static readonly SettingsNamespace Settings = new SettingsNamespace("Exceptions");

    private static readonly EnumSetting<SendExceptionBehaviour> EnumSetting =
      Settings.Enum<SendExceptionBehaviour>("sendExceptionReports", SendExceptionBehaviour.AlwaysSend,
        TierScope.Standard);

    public static readonly StringSetting UserId = Settings.LoadString("UserId", GuidExtensions.Identifier(), persistOnInit: true);

    /// <summary>
    /// Reads and writes go straight to the enum setting; nothing is cached here.
    /// </summary>
    public static SendExceptionBehaviour Value
    {
      get => EnumSetting.Value;
      set => EnumSetting.Value = value;
    }

    public static bool IsReadOnly => EnumSetting.IsReadOnly;
    
  }
}
