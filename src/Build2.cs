using System;
using UnityEngine;

/// <summary>
/// The build flavour: which game (prologue or vanilla), which store platform and which testing
/// audience the build is made for, and the start-up steps it shows. Read from the shipped setting
/// Resources/Build.
/// </summary>
[Serializable]
public class Build2
{
	public BuildType type = BuildType.Vanilla;

	public BuildPlatform platform = BuildPlatform.Default;

	public BuildAccess BuildAccess = BuildAccess.Public;

	public bool debug;

	public bool tutorial;

	public bool discordReportsDisabled;

	public bool Disclaimer = true;

	public bool IntroVideo = true;

	public bool MainMenu = true;

	public static Build2 Load()
	{
		Build2 build = new Build2();
		TextAsset asset = Resources.Load<TextAsset>("Build");
		if (asset != null) JsonUtility.FromJsonOverwrite(asset.text, build);
		return build;
	}

	public static string GetBuildString()
	{
		Build2 build = Game.build ?? Load();
		return "v" + Application.version + " " + build.type + " " + build.platform + " " + build.BuildAccess + (build.debug ? " debug" : "");
	}

	public bool IsDebug() => debug;

	public bool IsTutorial() => tutorial;

	public bool IsDiscordReportsDisabled() => discordReportsDisabled;

	public bool IsPrologue() => type == BuildType.Prologue;

	public bool IsVanilla() => type == BuildType.Vanilla || type == BuildType.VanPro;

	public BuildPlatform GetBuildPlatform() => platform;

	public bool IsSteam()
	{
		switch (platform)
		{
			case BuildPlatform.SteamMainAPP:
			case BuildPlatform.SteamMainAPPDemo:
			case BuildPlatform.SteamPrologueLive:
			case BuildPlatform.Steam:
			case BuildPlatform.SteamVa:
			case BuildPlatform.SteamEa:
			case BuildPlatform.SteamAlpha:
			case BuildPlatform.SteamDemo:
				return true;
		}
		return false;
	}

	public bool IsGog()
	{
		switch (platform)
		{
			case BuildPlatform.GogMainAPP:
			case BuildPlatform.GogPrologue:
			case BuildPlatform.Gog:
			case BuildPlatform.GogEa:
			case BuildPlatform.GogAlpha:
				return true;
		}
		return false;
	}

	public bool IsDemo() => platform == BuildPlatform.SteamMainAPPDemo || platform == BuildPlatform.SteamDemo;

	public bool IsOfficeRats() => BuildAccess == BuildAccess.OfficeRats;

	public bool IsTrustedTest() => BuildAccess == BuildAccess.TrustedTesters;

	public bool IsPublicTest() => BuildAccess == BuildAccess.PublicTest;

	public bool IsPublic() => BuildAccess == BuildAccess.Public;

	/// <summary>
	/// Test tools (the console, the developer settings) exist in every build that is not public;
	/// a public test build opens the console only with the cheat.
	/// </summary>
	public bool IsTestEnabled() => BuildAccess != BuildAccess.Public;

	/// <summary>
	/// Content marked for an audience is in every build made for that audience or a narrower one
	/// (OfficeRats is the narrowest).
	/// </summary>
	public bool TestAccess(BuildAccess access) => BuildAccess <= access;
}
