// Part of the start (example/): the Game scene as the host builds it. The prefab and scene are
// not shipped, so it makes GameController with the children the game's own code walks to by hand,
// wires the prefab's buttons to the game's handlers, and plays the physics engine's part.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GameScene
{
    static Game s_game;
    static readonly HashSet<Collider> s_touched = new HashSet<Collider>();

    /// <summary>The Game scene: GameController with the children the game's code walks to by hand.</summary>
    public static Game Build(int level)
    {
        GameObject mount = new GameObject("cameraMountGame");
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.parent = mount.transform;

        BuildRoots();

        // The pre-game flythrough: its controller, then the points its curve passes.
        Transform flythrough = GameObject.Find("BezierStart/FlythroughController").transform;
        flythrough.position = new Vector3(0.0f, 30.0f, -40.0f);
        foreach (Vector3 point in new Vector3[] { new Vector3(20.0f, 20.0f, 0.0f), new Vector3(0.0f, 14.0f, 40.0f) })
        {
            GameObject control = new GameObject("Point");
            control.transform.parent = flythrough.parent;
            control.transform.position = point;
        }

        // The end piece holds the portal the game looks for when the fairy reaches it, and the
        // objects on the course hold a trigger collider on their prefab root.
        foreach (SectionTemplate template in Common.SectionTemplatesManager.m_sectionTemplates)
        {
            GameObject piece = template.GameObjectMaster;
            if (template.Section_Type == SectionTemplate.SectionType.EndGame && piece.transform.childCount == 0)
            {
                GameObject portal = new GameObject("Portal_InGame");
                portal.transform.parent = piece.transform;
                portal.transform.localPosition = new Vector3(0.0f, 10.935f, 20.0f);
            }
        }
        foreach (IOTemplate template in Common.IOTemplatesManager.IOTemplates)
        {
            if (template.GameObjectMaster.GetComponent<BoxCollider>() == null)
            {
                template.GameObjectMaster.AddComponent<BoxCollider>().isTrigger = true;
            }
        }

        GameObject controller = new GameObject("GameController");
        controller.SetActive(false);
        // NGUI's UIRoot scales the UI so that the screen is 2 units high.
        GameObject uiRoot = new GameObject("UI Root");
        uiRoot.transform.parent = controller.transform;
        uiRoot.transform.localScale = Vector3.one * (2.0f / Screen.height);
        for (int i = 1; i <= 3; i++)
        {
            new GameObject("highlightSpell" + i).transform.parent = controller.transform;
        }
        GameObject character = GameObject.Find("GameController/CharacterPlane/CharacterRoot");
        character.AddComponent<Rigidbody>();
        character.AddComponent<BoxCollider>();
        character.AddComponent<CollisionObject>();
        s_touched.Clear();
        s_game = controller.AddComponent<Game>();
        s_game.m_levelNo = level;
        controller.SetActive(true);

        // The tutorial popup the game's code looks for under its tutorial manager.
        GameObject popup = new GameObject("TutorialPopup");
        popup.transform.parent = UI("TutorialManager").transform;
        popup.SetActive(false);

        // The prefab's buttons call the game's handlers.
        Wire("Pause Menu/imgRewardPanel/btnPlay", "btnPlayPressed");
        Wire("Pause Menu/imgRewardPanel/btnBack", "btnBackPressed");
        Wire("Pause Menu/imgRewardPanel/btnRestart", "btnRestartPressed");
        Wire("Pause Menu/imgRewardPanel/btnMainMenu", "btnMainMenuPressed");
        Wire("Pause Menu/imgRewardPanel/btnContinueMap", "btnBackPressed");
        Wire("Pause Menu/imgRewardPanel/btnMainMenuLeft", "btnMainMenuPressed");
        Wire("HUD/imgGemsBack/btnPause", "btnPausePressed");
        return s_game;
    }

    /// <summary>The scene's roots that the game looks up by name, and the bones of the fairies' prefabs.</summary>
    public static void BuildRoots()
    {
        foreach (string root in new string[] { "BezierStart", "cameraMountEnd", "audioListener", "Seabed" })
        {
            new GameObject(root);
        }
        new GameObject("Portal_EntryParticles").AddComponent<ParticleSystem>();
        foreach (FairyTemplate fairy in Common.FairyTemplateManager.m_fairyTemplates)
        {
            if (fairy.Prefab.transform.childCount > 0)
            {
                continue;
            }
            foreach (string bone in new string[] { "hand", "head" })
            {
                new GameObject(fairy.getBoneName(bone)).transform.parent = fairy.Prefab.transform;
            }
        }
    }

    /// <summary>
    /// The physics engine's part: the fairy gets a trigger message for each collider it comes
    /// within reach of, once until it has left it again.
    /// </summary>
    public static void Touch()
    {
        GameObject character = GameObject.Find("GameController/CharacterPlane/CharacterRoot");
        HashSet<Collider> inReach = new HashSet<Collider>();
        foreach (Collider other in GameObject.Find("GameController/track").GetComponentsInChildren<Collider>())
        {
            if (other.enabled && (other.transform.position - character.transform.position).magnitude < 1.5f)
            {
                inReach.Add(other);
                if (!s_touched.Contains(other))
                {
                    character.SendMessage("OnTriggerEnter", other);
                }
            }
        }
        s_touched.Clear();
        s_touched.UnionWith(inReach);
    }

    public static GameObject UI(string path)
    {
        return GameObject.Find("GameController/UI Root/" + path);
    }

    public static void Wire(string path, string handler)
    {
        UI(path).GetComponent<UIButton>().onClick.Add(new EventDelegate(s_game, handler));
    }

    public static void Click(string path)
    {
        UI(path).SendMessage("OnClick");
    }

    public static string Label(string path)
    {
        return UI(path).GetComponent<UILabel>().text;
    }

    public static int Lives()
    {
        return Enumerable.Range(0, 3).Count(i => UI("HUD/imgLifeBack/imgLife" + i).GetComponent<UISprite>().enabled);
    }
}
