/*
 * Shows a scrollable list of levels read from a text resource, and when one is chosen it spawns
 * the GameController prefab set to that level. The list is drawn only while no game is running.
 * The spawned back button calls backPressed, which destroys the controller and clears the
 * references so the list appears again.
 */
using UnityEngine;

using System.IO;
using System.Collections.Generic;



public class Controller : MonoBehaviour {

    private     GameObject          m_objGameController;
    private     Game                m_Game;            
    private     GameObject          m_BackButton;
    private     GameObject          m_ButtonRoot;

    private     Vector2             m_ScrollPos;
    
    private     List<int>       m_levelIDS = new List<int>();
    private     List<string>    m_levelDes = new List<string>();

    // Use this for initialization
	void Start () {
        
        TextAsset templatesText = Resources.Load<TextAsset>("levels/level_names");
        
        StringReader sr = new StringReader(templatesText.text);
        
        while (true)
        {
            string line = sr.ReadLine();
            // Reading ends at the first empty line. Each line before it needs an integer ID and a
            // description; anything after a second comma is dropped, because only items[0] and
            // items[1] are kept.
            if (line == null || line.Length == 0)
            {
                break;
            }
            else
            {
                // adjacent separators are collapsed into one
                string[] items = line.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
                
                int id = int.Parse(items[0]);
                string desc = items[1];
                    
                // Both lists are filled together, so index i in one matches index i in the other.
                m_levelIDS.Add(id);
                m_levelDes.Add(desc);
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void backPressed()
    {
        GameObject.Destroy(m_objGameController);    // use Destroy in Update, don't use DestroyImmediate
        m_objGameController = null;
        m_Game = null;
    }


    void OnGUI()
    {
        // Scales all GUI drawing against a 1024-pixel-wide layout. On a 2048-pixel screen the
        // factor is 2, so the 270-pixel scroll view draws 540 pixels wide.
        float counterScale = Screen.width / 1024.0f;
        GUI.matrix = Matrix4x4.Scale(counterScale * Vector3.one);

        
        
        m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos, GUILayout.Width(270));	
        
        // Unity's Object boolean test is false for null or for a destroyed object.
        if(!m_Game)
	    {
            for (int i=0; i<m_levelDes.Count; i++)
            {
                if (GUILayout.Button(m_levelDes[i], GUILayout.Width(250), GUILayout.Height(40))) 
                {

                    m_objGameController = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Prefabs/GameController"));

                    m_Game = m_objGameController.GetComponent<Game>();
                    // The level number is assigned before Start is called on the new Game here.
                    m_Game.m_levelNo = m_levelIDS[i];
                    
                    m_Game.Start();
                    
                    // Finds the back button by its full hierarchy path, so renaming any object on
                    // that path makes Find return null.
                    UIButton backBtn = GameObject.Find("GameController/UI Root/btnBack").GetComponent<UIButton>();
                    backBtn.onClick.Add(new EventDelegate(backPressed));        // EventDelegate for basic onclick calls
                }
                GUILayout.Space(10);
            }
            
        }
	    
	    GUILayout.EndScrollView();	
    }
    
}
