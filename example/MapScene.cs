// Part of the start (example/): the LevelMap scene as the host builds it. The scene is not
// shipped, so it makes the objects the map's code expects: the UI root with the shop panel and
// the boss level's confirm popup, and the LevelMapManager object.
using UnityEngine;

public static class MapScene
{
    public static LevelMapManager Build()
    {
        GameObject root = new GameObject("UI Root");
        root.AddComponent<UIRoot>();

        GameObject shop = Child(root, "ShopPanel");
        shop.AddComponent<UIPanel>();
        ShopPanel panel = shop.AddComponent<ShopPanel>();
        panel.ShopUI = Child(shop, "ShopUI");

        GameObject popup = Child(root, "EnterBossBattlePopup");
        BossConfirmPopup confirm = popup.AddComponent<BossConfirmPopup>();
        confirm.m_lblTitle = Child(popup, "lblTitle").AddComponent<UILabel>();
        confirm.m_lblText = Child(popup, "lblText").AddComponent<UILabel>();
        confirm.m_pnlPopup = Child(popup, "pnlPopup").AddComponent<UIPanel>();
        confirm.m_pnlPopup.gameObject.SetActive(false);

        shop.SetActive(true);
        popup.SetActive(true);
        return new GameObject("LevelMapManager").AddComponent<LevelMapManager>();
    }

    /// <summary>A child that starts inactive, so its inspector fields are set before its Awake.</summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.SetActive(false);
        child.transform.parent = parent.transform;
        return child;
    }
}
