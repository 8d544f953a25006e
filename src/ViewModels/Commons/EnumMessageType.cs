namespace ScanUtilityLauncher.ViewModels.Commons
{
    /// <summary>
    /// Kinds of message that the message window shows.
    /// </summary>
    public enum EnumMessageType
    {
        Error,
        Information,
    }
}
