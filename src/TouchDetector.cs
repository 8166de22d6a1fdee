/// <summary>
/// Touch detection service of the main scene. It is bound as a single instance and injected into
/// GameAudioEvents, which reads nothing from it.
/// </summary>
public class TouchDetector
{
}
