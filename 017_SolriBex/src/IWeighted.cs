/// <summary>
/// An entry with a relative weight for ZalroVia.Utilities.TryGetRandomFromList.
/// </summary>
public interface IWeighted
{
    float Weight { get; set; }
}
