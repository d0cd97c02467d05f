/*
 * Keeps one Galaxy SDK session for the scene: Awake publishes the instance, Start initialises and
 * signs in only on GOG builds, Update processes SDK data each frame once initialised, and quitting
 * shuts it down. Every query answers false until Init has succeeded, and RepeatCheckLogin retries
 * initialisation or sign-in on demand.
 */
using Galaxy.Api;
using UnityEngine;

/// <summary>
/// The GOG Galaxy session of GOG builds: initialised with the build's client identifiers, signed
/// in through the Galaxy client, and asked for DLC ownership. Other builds never initialise it.
/// </summary>
public class GalaxyManager : MonoBehaviour
{
	public static GalaxyManager Instance;

	private bool initialized;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		if (Game.build != null && Game.build.IsGog()) Init();
	}

	private void Init()
	{
		string clientID = "", clientSecret = "";
		GeneralSettings.GetGogClientIdentifiers(Game.build.GetBuildPlatform(), ref clientID, ref clientSecret);
		try
		{
			GalaxyInstance.Init(new InitParams(clientID, clientSecret));
			// Set before signing in, so a sign-in exception still leaves ProcessData and Shutdown
			// running for the initialised SDK.
			initialized = true;
			GalaxyInstance.User().SignInGalaxy();
		}
		catch (GalaxyInstance.Error e)
		{
			Debug.LogWarning("Galaxy: " + e.Message);
		}
	}

	public void RepeatCheckLogin()
	{
		if (!Game.build.IsGog()) return;
		if (!initialized) Init();
		else if (!IsSignedIn(true)) GalaxyInstance.User().SignInGalaxy();
	}

	public bool IsSignedIn(bool silent = false)
	{
		// The initialized test comes first, so the SDK is never asked before Init.
		bool signedIn = initialized && GalaxyInstance.User().SignedIn();
		if (!signedIn && !silent) Debug.Log("Galaxy: not signed in");
		return signedIn;
	}

	public bool IsLoggedOn(bool silent = false)
	{
		bool loggedOn = initialized && GalaxyInstance.User().IsLoggedOn();
		if (!loggedOn && !silent) Debug.Log("Galaxy: not logged on");
		return loggedOn;
	}

	public bool IsDlcInstalled(ulong appid)
	{
		return initialized && GalaxyInstance.Apps().IsDlcInstalled(appid);
	}

	private void Update()
	{
		if (initialized) GalaxyInstance.ProcessData();
	}

	private void OnApplicationQuit()
	{
		if (initialized) GalaxyInstance.Shutdown(true);
		initialized = false;
	}
}
