/// <summary>
/// How a blend shape key is handled: Locked keys keep the weight they were pinned at, Eyelid keys
/// give way to blinking and to emotions that drive the eyelids.
/// </summary>
public enum BlendshapeType
{
    Locked,
    Eyelid
}
