// Stand-in for the Unity engine: Application, Debug, the screen and the machine, as a Linux player sees them.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { LinuxPlayer = 13 }
	public enum ApplicationInstallMode { Unknown = 0 }
	public enum ThreadPriority { BelowNormal = 1, High = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		static bool logging;
		static string persistent;

		/// <summary>
		/// The company name is fixed here, unlike Unity, which takes it from the player settings;
		/// the product name comes from the entry assembly.
		/// </summary>
		const string companyName = "DefaultCompany";
		static string productName => Assembly.GetEntryAssembly()?.GetName().Name ?? "Game";

		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isMobilePlatform => false;
		public static bool genuine => true;
		public static bool genuineCheckAvailable => false;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static string unityVersion => "6000.0.0f1";
		public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(2) ?? "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/');
		public static string streamingAssetsPath => dataPath + "/StreamingAssets";
		// Logs go to standard error; there is no log file.
		public static string consoleLogPath => "";

		public static string persistentDataPath
		{
			get
			{
				if (persistent == null)
				{
					// The environment variable override exists only in this stub; without it the
					// path follows the Linux player's layout under .config/unity3d.
					string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
					persistent = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
					Directory.CreateDirectory(persistent);
				}
				return persistent;
			}
		}

		/// <summary>
		/// Quit only raises the flag that the host loop checks, where Unity shuts the player down.
		/// </summary>
		public static void Quit() => Player.Quit = true;
		/// <summary>
		/// The URL is logged, not opened as in Unity.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			System.Console.Error.WriteLine(stackTrace.Length > 0 ? condition + "\n" + stackTrace : condition);
			if (logging) return;
			logging = true;
			try { logMessageReceived?.Invoke(condition, stackTrace, type); }
			finally { logging = false; }
		}

		internal static void Clear()
		{
			logMessageReceived = null;
			persistent = null;
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Only LogError attaches a stack trace here; Unity by default gives Log and LogWarning one
		/// too.
		/// </summary>
		public static void Log(object message) => Application.Log(Text(message), "", LogType.Log);
		public static void LogWarning(object message) => Application.Log(Text(message), "", LogType.Warning);
		public static void LogError(object message) => Application.Log(Text(message), new System.Diagnostics.StackTrace(1, true).ToString(), LogType.Error);
		public static void LogException(Exception exception) => Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		static string Text(object message) => message?.ToString() ?? "Null";
	}

	public enum DeviceType { Desktop = 3 }
	public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

	// The machine's own values; there is no graphics device, as in a player run without graphics.
	public static class SystemInfo
	{
		static string id;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (id != null) return id;
				string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
				return id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
			}
		}
		public static string deviceModel => Read("/sys/class/dmi/id/product_name") ?? "PC";
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static OperatingSystemFamily operatingSystemFamily =>
			OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Other;
		public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
		public static int processorFrequency => double.TryParse(CpuInfo("cpu MHz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double mhz) ? (int)mhz : 0;
		public static int processorCount => Environment.ProcessorCount;
		public static int graphicsDeviceID => 0;
		public static int graphicsDeviceVendorID => 0;
		public static string graphicsDeviceName => "Null Device";
		public static string graphicsDeviceVendor => "Unity Technologies";
		public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
		public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
		public static int graphicsMemorySize => 0;
		public static bool graphicsMultiThreaded => false;
		public static int graphicsShaderLevel => 50;
		public static int maxTextureSize => 16384;

		static string Read(string file) => File.Exists(file) ? File.ReadAllText(file).Trim() : null;
		static string CpuInfo(string key)
		{
			string info = Read("/proc/cpuinfo");
			if (info == null) return null;
			foreach (string line in info.Split('\n'))
				if (line.StartsWith(key)) return line.Substring(line.IndexOf(':') + 1).Trim();
			return null;
		}
	}

	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	// A 1920x1080 display; what the game sets is kept.
	public static class Screen
	{
		static Resolution Mode(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static Resolution currentResolution => Mode(width, height);
		public static Resolution[] resolutions => new[] { Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080) };
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
		public static bool fullScreen
		{
			get => fullScreenMode != FullScreenMode.Windowed;
			set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
		}

		public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);
		/// <summary>
		/// The refresh rate is ignored and the size changes at once; Unity applies a new resolution
		/// at the end of the frame.
		/// </summary>
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = fullscreenMode;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public enum CursorMode { Auto = 0, ForceSoftware = 1 }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		internal static Texture2D texture;
		internal static Vector2 hotspot;
		/// <summary>
		/// The cursor mode is ignored and nothing is shown; Unity changes the visible cursor.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType { Null = 4 }
}
