/*
 * Flip-book animation: scales the material's main texture to one cell of a columns-by-rows sheet.
 * A coroutine then steps the offset through the cells framesPerSecond times a second, forever.
 */
using UnityEngine;
using System.Collections;

class AnimateTiledTexture : MonoBehaviour {

	public int columns = 2;
	public int rows = 2;
	public float framesPerSecond = 10f;
	
	// Position of the current frame
	private int index = 0;
	private Renderer renderer_;

	// Use this for initialization
	void Start () {
		renderer_ = GetComponent<Renderer>();

		StartCoroutine(updateTiling());
		// set tiling values //
		Vector2 size = new Vector2(1f/columns, 1f/rows);
		// sharedMaterial is changed, so every renderer using this material animates together.
		renderer_.sharedMaterial.SetTextureScale ("_MainTex", size);
	}

	private IEnumerator updateTiling()
	{
		while(true)
		{
			// move to next index //
			index++;
			
			// if index reaches end, reset index to 0 //
			if(index >= rows*columns)
			{
				index = 0;
			}
			
			// split into horizontal and vertical parts for offsetting //
			Vector2 offset = new Vector2((float)index/columns - (index/columns), (float)(index/columns)/rows);
			
			// set tiling values //
			renderer_.sharedMaterial.SetTextureOffset ("_MainTex", offset);
			yield return new WaitForSeconds(1f/framesPerSecond);
		}
	}
}
