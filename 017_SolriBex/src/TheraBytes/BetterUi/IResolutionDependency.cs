namespace TheraBytes.BetterUi
{
    public interface IResolutionDependency
    {
        /// <summary>
        /// Takes no arguments; implementers read the new resolution themselves.
        /// </summary>
        void OnResolutionChanged();
    }
}
