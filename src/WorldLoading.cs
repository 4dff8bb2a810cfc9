using UnityEngine;

public class WorldLoading : MonoBehaviour
{
	public GameObject WorldControllerGameObject;
	
	// Use this for initialization
	void Start () {
		if (WorldController.MapGraphics == null)
		{
			GameObject loadedLevel = new GameObject("LoadLevel");
			
			LoadLevel instance = loadedLevel.AddComponent<LoadLevel>();
			instance.LoadAtStart = true;
			instance.ShowLoadingScreen = true;
			instance.LevelIsAdditive = true;
			
			using (AndroidJavaClass gl = new AndroidJavaClass("android.opengl.GLES20"))
			{
				int maxTextureSize = 4096;
				using (AndroidJavaClass intBuffer = new AndroidJavaClass("java.nio.IntBuffer"))
				{
					AndroidJavaObject buffer = intBuffer.CallStatic<AndroidJavaObject>("allocate", new object[] { 1 });  // room for one int
					int GL_MAX_TEXTURE_SIZE = gl.GetStatic<int>("GL_MAX_TEXTURE_SIZE");
					gl.CallStatic("glGetIntegerv", GL_MAX_TEXTURE_SIZE, buffer);
					
					maxTextureSize = buffer.Call<int>("get", 0);
					buffer.Dispose();
				}
				
				// This is a decent indicator of a weakly powered Android device.
				// Users with these devices will likely see smoother performance with a lower resolution
				// environment visual set.
				// This is a real kludge, though.
				if (maxTextureSize <= 2048)
				{
					instance.LevelName = "WorldVisuals_low_quality";
				}
				else
				{
					instance.LevelName = "WorldVisuals";
				}
				
				// This is really ugly -- the callback passed into EventDelegate.Set requires()
				// the object to stay 'alive' until it is triggered.  Use an anonymous delegate
				// to define it locally, with a capture of the loaded level object so that
				// we can destroy it at the end.
				EventDelegate.Set(instance.OnFinishLoading,
					() => {
							WorldControllerGameObject.SetActive(true);
							// pass in the loaded level so that it gets terminated appropriately.
							GameObject.Destroy(loadedLevel);
						}
					);
			}
		}
		else
		{
			WorldControllerGameObject.SetActive(true);
		}
	}
}
