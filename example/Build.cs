// Small helpers the scene and prefab builders share: objects parented before their components
// are added, buttons, texts with their translation key.
using UnityEngine;
using UnityEngine.UI;
using Zentabex;

public static class Build
{
    public static GameObject Obj(string name, Transform parent = null, string tag = null)
    {
        var go = new GameObject(name);
        // The false argument keeps the new object's local position, rotation and scale as they
        // are, rather than its world ones, once it sits under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>
    /// The object is made with Obj, and the component is added to it only after it is parented and
    /// tagged.
    /// </summary>
    public static T Add<T>(string name, Transform parent = null, string tag = null) where T : Component
        => Obj(name, parent, tag).AddComponent<T>();

    public static GameObject Prefab(string name) => Engine.MakePrefab(new GameObject(name));

    public static Button Button(string name, Transform parent)
    {
        GameObject go = Obj(name, parent);
        // The button's object also carries an Image.
        go.AddComponent<Image>();
        return go.AddComponent<Button>();
    }

    /// <summary>A text; with a key it is translated by a LanguageComponent.</summary>
    public static Text Text(string name, Transform parent, string key = null)
    {
        Text text = Add<Text>(name, parent);
        if (key != null)
        {
            // With a key, a LanguageComponent on the same object is aimed at this text.
            LanguageComponent language = text.gameObject.AddComponent<LanguageComponent>();
            language.target = text;
            language.key = key;
        }
        return text;
    }

    public static Animator Animator(GameObject go, params (string trigger, float time, string function)[] events)
    {
        // An Animator already on the object is reused rather than replaced.
        Animator animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
        // Each tuple is appended as one AnimationEvent and nothing is cleared first, so repeated
        // calls add to the same list.
        foreach (var e in events) animator.events.Add(new AnimationEvent { trigger = e.trigger, time = e.time, functionName = e.function });
        return animator;
    }
}
