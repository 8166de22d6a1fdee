using UniRx;
using UnityEngine;

/// <summary>
/// Frames per second over the last whole second: the average, and the lowest and highest single
/// frame in it. Counting starts on first use.
/// </summary>
public static class FrameRateCounter
{
    public const float SAMPLE_SECONDS = 1f;

    public static float AvgFps { get; private set; }
    public static float LowFps { get; private set; }
    public static float HighFps { get; private set; }

    private static float elapsed;
    private static int frames;
    private static float low = float.MaxValue;
    private static float high;

    static FrameRateCounter()
    {
        Observable.EveryUpdate().Subscribe(_ => CountFrame(Time.unscaledDeltaTime));
    }

    private static void CountFrame(float deltaTime)
    {
        if (deltaTime <= 0f)
        {
            return;
        }

        float fps = 1f / deltaTime;
        elapsed += deltaTime;
        frames++;
        low = Mathf.Min(low, fps);
        high = Mathf.Max(high, fps);

        if (elapsed >= SAMPLE_SECONDS)
        {
            AvgFps = frames / elapsed;
            LowFps = low;
            HighFps = high;
            elapsed = 0f;
            frames = 0;
            low = float.MaxValue;
            high = 0f;
        }
    }
}
