/*
 * Frame rate caps whose values equal the frames-per-second count, with -1 for unlimited.
 */
namespace _Project.Develop.Runtime.Utilities.Settings
{
    public enum FrameRateLimit
    {
        FPS30 = 30,
        FPS60 = 60,
        FPS120 = 120,
        FPS144 = 144,
        FPS240 = 240,
        Unlimited = -1
    }
}
