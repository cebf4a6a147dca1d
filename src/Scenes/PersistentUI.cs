// The persistent UI prefab (tag "PersinstantUI"), the panels over the main menu and the levels, made once by
// PersistentUILoader and kept across loads until the login screen. Each area adds its panels through its hook.
using UnityEngine;
using UnityEngine.StandIn;

public static partial class SceneParts
{
    public const string PersistentUIPath = "Prefabs/PersistentUI";

    [PrefabBuilder(PersistentUIPath)]
    public static GameObject PersistentUI()
    {
        var canvas = Canvas("PersistentUI");
        // The tag is kept as spelled; anything finding this UI by tag must use the same string.
        canvas.tag = "PersinstantUI";
        canvas.gameObject.AddComponent<DontDestroy>();
        AddAccountPanels(canvas.transform);
        // Lab panels come before paint panels because the pause hub looks up the top bar they
        // create.
        AddLabPanels(canvas.transform);
        AddPaintPanels(canvas.transform);
        return canvas.gameObject;
    }

    // The loader each scene with the persistent UI holds.
    public static PersistentUILoader PersistentUILoader(Transform parent = null)
    {
        var loader = Go("PersistentUILoader", parent).AddComponent<PersistentUILoader>();
        // This is the same path the [PrefabBuilder] above writes to.
        loader.persistentUIObject = Resources.Load<GameObject>(PersistentUIPath);
        return loader;
    }

    // Settings (account); top bar, mixer, recipes, products, bestiary, info (lab); pause hub, drawing, closet, credits (paint and UI).
    static partial void AddAccountPanels(Transform canvas);
    /// <summary>
    /// A partial method with no implementing part is removed along with its calls, so an area
    /// without panels needs no code.
    /// </summary>
    static partial void AddLabPanels(Transform canvas);
    static partial void AddPaintPanels(Transform canvas);
}
