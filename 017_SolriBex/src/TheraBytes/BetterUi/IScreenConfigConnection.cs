namespace TheraBytes.BetterUi
{
    public interface IScreenConfigConnection
    {
        string ScreenConfigName { get; set; }
    }
}
