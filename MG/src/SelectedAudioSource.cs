/// <summary>
/// The AudioSystem channel ForcePlayAudio plays through.
/// </summary>
public enum SelectedAudioSource
{
    Effects,
    Environment,
    Music,
    Voice
}
