// The levels of the game as the host builds them: only the root objects and components that the game's code
// looks up in each level. Data such as the world map, roads and spawn points come from prefabs in Resources.
using UnityEngine;

public static class Levels
{
	/// <summary>The level the game starts in (Unity's first scene).</summary>
	public const string First = "MainMenu";

	public static void Register()
	{
		Host.RegisterLevel(First, () =>
		{
			UIRoot();
			MainCamera();
			new GameObject("MainMenuInit").AddComponent<MainMenuInit>();
		});
		Host.RegisterLevel("Intro", () =>
		{
			UIRoot();
			MainCamera();
			LoadLevel intro = new GameObject("Intro").AddComponent<LoadLevel>();
			intro.LevelName = "Location";
			intro.LoadAtStart = true;
		});
		Host.RegisterLevel("World", () =>
		{
			UIRoot();
			GameObject controller = MainCamera();
			controller.SetActive(false);
			controller.transform.position = new Vector3(0, 0, -WorldController.DefaultCameraHeight);
			controller.AddComponent<WorldController>();
			controller.AddComponent<CameraScript>();
			controller.AddComponent<BGMPlayer>();
			new GameObject("WorldLoading").AddComponent<WorldLoading>().WorldControllerGameObject = controller;
			new GameObject("Minimap");
			Instance("prefabs/EnemySpawnPoints", "EnemySpawnPoints");
		});
		Host.RegisterLevel("WorldVisuals", () => Instance("prefabs/WorldMap", "WorldMap"));
		Host.RegisterLevel("WorldVisuals_low_quality", () => Instance("prefabs/WorldMap", "WorldMap"));
		Host.RegisterLevel("Location", () =>
		{
			UIRoot();
			GameObject camera = MainCamera();
			camera.transform.position = new Vector3(0, 0, -10);
			camera.AddComponent<AudioSource>();
			camera.AddComponent<LocationController>();
			camera.AddComponent<CameraScript>();
		});
		Host.RegisterLevel("GameCenter", () =>
		{
			MainCamera();
			GameObject gameCenter = new GameObject("GameCenter");
			gameCenter.AddComponent<GameCenterGUI>();
			gameCenter.AddComponent<GameCenterEvents>();
		});
		Host.RegisterLevel("WorldMapPoster", () =>
		{
			UIRoot();
			MainCamera().transform.position = new Vector3(0, 0, -WorldController.DefaultCameraHeight);
			Instance("prefabs/WorldMap", "WorldMap");
			NGUITools.AddChild(GameObject.Find("UI Root"), (GameObject)Resources.Load("GUI/WorldMapPoster"));
		});
	}

	/// <summary>"UI Root": NGUI's root with its orthographic UI camera.</summary>
	static void UIRoot()
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<global::UIRoot>();
		GameObject camera = new GameObject("Camera");
		camera.transform.parent = root.transform;
		camera.transform.localPosition = new Vector3(0, 0, -700);
		Camera uiCamera = camera.AddComponent<Camera>();
		uiCamera.orthographic = true;
		uiCamera.orthographicSize = 1;
		camera.AddComponent<UICamera>();
	}

	static GameObject MainCamera()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		return camera;
	}

	static GameObject Instance(string prefab, string name)
	{
		GameObject instance = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab));
		instance.name = name;
		return instance;
	}
}
