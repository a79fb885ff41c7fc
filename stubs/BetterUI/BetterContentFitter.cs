// Stand-in for Better UI's (TheraBytes) content fitter: a ContentSizeFitter, holding its fit modes like the engine's one.
using UnityEngine.UI;

namespace TheraBytes.BetterUi
{
    public class BetterContentFitter : ContentSizeFitter
    {
    }
}
