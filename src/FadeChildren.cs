/*
 * Each frame, copies the UILabel's color onto every material of this object's child renderers.
 * setup must run first: it gathers those materials and switches them to the game's transparent
 * shader, so that alpha fades apply.
 */
using UnityEngine;

using System.Collections.Generic;



public class FadeChildren : MonoBehaviour

{
	
	UILabel	label	= null;
	
	/// <summary>
	/// Filled only by setup; until then Update has nothing to tint.
	/// </summary>
	List<Material>	materials = new List<Material>();
	
	// Use this for initialization
	void Start ()
	{
		label = gameObject.GetComponent<UILabel>();
	}
	
	
	// Update is called once per frame
	void Update ()
	{
		if(materials != null) {
		
			for(int i = 0; i < materials.Count; i++) {
			materials[i].color = label.color;
			}
		}
	}
	
	/// <summary>
	/// Calling this twice adds the same renderers' materials to the list a second time.
	/// </summary>
	public void setup() {
		Renderer[] rc = gameObject.GetComponentsInChildren<Renderer>();
		for(int j = 0; j < rc.Length; j++){
			materials.AddRange(rc[j].materials);
		}
		
		for(int i = 0; i < materials.Count; i++) {
			materials[i].shader	= Game.m_TransparentShader;
		}
	}
}
