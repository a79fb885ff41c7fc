/// <summary>
/// Common face controller of a character, whether it drives 3D blend shapes or Live2D parameters:
/// lip-sync on/off, an emotion's face and a fixed phoneme pose.
/// </summary>
public interface IcharacterController
{
    void SetLipsyncState(bool state);
    void SetBlendshape(NewEmotion newEmotion);
    void StartPose(NewEmotion emotion, string phoneme, float value);
}
