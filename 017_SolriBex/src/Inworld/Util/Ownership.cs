namespace Inworld.Util
{
    public enum Ownership
    {
        /// <summary>
        /// Owned is 0, so an unset Ownership reads as Owned, not Default.
        /// </summary>
        Owned,
        Shared,
        Default
    }
}
