// Stand-in for Unity's Screen, Resolution, SleepTimeout, Cursor and CursorLockMode: a 1920x1080 display at 160 dpi.
namespace UnityEngine
{
    /// <summary>
    /// The display is fixed at 1920x1080, 60 Hz and 160 dpi. SetResolution only changes width and
    /// height and ignores fullscreen and refresh rate, unlike Unity, which switches the display
    /// mode.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        // The last SetResolution call shows in width and height; currentResolution stays the native display.
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; } }
        public static float dpi { get { return 160f; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
