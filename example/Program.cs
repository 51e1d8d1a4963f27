using UnityEngine;
using UnityStandIn;

// Builds the scene of the Unity editor, then runs the stand-in player on the input lines of standard input.
public static class Program {
	public static void BuildScene () {
		GameObject environment = new GameObject("Environment");
		environment.tag = "Environment";
		environment.AddComponent<Config>();
		environment.AddComponent<User>();
		environment.AddComponent<global::Environment>();
		
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<UserCamera>();
		camera.AddComponent<GUICamera>();
		
		GameObject canvas = new GameObject("GUI Canvas");
		canvas.tag = "GUI_Canvas";
		canvas.AddComponent<GUIBase>();
		GameObject panel = new GameObject("Panel");
		panel.transform.parent = canvas.transform;
		panel.AddComponent<RectTransform>();
		panel.AddComponent<GUIPanel>();
	}
	
	public static void Main () {
		BuildScene();
		Player.Run(System.Console.In);
	}
}
