// Stand-in for Unity's Application, RuntimePlatform and SystemInfo: a Linux player on this machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; } = -1;
        // Set by Quit; the host reads it (and may clear it).
        public static bool quitRequested { get; set; }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitRequested = true;
        }
    }

    public static class SystemInfo
    {
        static string id;

        // Stable for this machine: a hash of its name.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id == null)
                    using (var sha = SHA1.Create())
                    {
                        var sb = new StringBuilder();
                        foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))) sb.Append(b.ToString("x2"));
                        id = sb.ToString();
                    }
                return id;
            }
        }
    }
}
