// Helpers for the scene builders: objects, components, and the blank placeholders that stand for what a scene
// holds and the builder leaves empty (Unity's inspector would have them set).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Creates game objects, components, prefabs and labels for the scene builders, and fills every
/// empty serialized reference a builder left behind. FillPlaceholders goes through all
/// MonoBehaviours under the scene roots, filling each one once. Placeholder objects it creates can
/// carry new MonoBehaviours, so it makes more passes until one finds nothing new. For each empty
/// reference, Placeholder tries these in turn: a new GameObject or Transform, a singleton's
/// instance, the same component on the owner or one of its ancestors, or the one placed scene
/// instance of a game type. Only if all of these fail does it add a new child component. The
/// s_placeholders set is shared across all of this, so components made as placeholders are never
/// taken for placed instances.
/// </summary>
public static class SceneKit
{
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's local position, rotation and scale as they are
        // instead of keeping its world pose.
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    public static GameObject Obj(string name, Component parent, bool active = true) => Obj(name, parent.transform, active);

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component =>
        Obj(name, parent, active).AddComponent<T>();

    public static T Add<T>(string name, Component parent, bool active = true) where T : Component => Add<T>(name, parent.transform, active);

    /// A prefab: an asset outside the scene that Instantiate copies.
    public static GameObject Prefab(string name, params Type[] components)
    {
        var go = GameObject.CreateAsset(name);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    public static UILabel Label(string name, Component parent, string text = "") => Label(name, parent.transform, text);

    public static UILabel Label(string name, Transform parent, string text = "")
    {
        var l = Add<UILabel>(name, parent);
        l.text = text;
        return l;
    }

    /// Every serialized reference field of every component that the builder left empty gets a blank placeholder:
    /// a new child object (named after the field) with that component; singletons point at the scene's instance.
    public static void FillPlaceholders()
    {
        // Emptied on each run so placeholders from an earlier run can again count as placed
        // instances.
        s_placeholders.Clear();
        var done = new HashSet<Component>();
        // New placeholder components appear during a pass, so the list is rebuilt until a pass has
        // nothing left to fill; done keeps each component from being filled twice.
        while (true)
        {
            var todo = AllComponents().Where(c => c is MonoBehaviour && !done.Contains(c)).ToList();
            if (todo.Count == 0) break;
            foreach (var c in todo)
            {
                done.Add(c);
                // Owner and parent are the component itself, so its placeholders become children
                // of its own object.
                Fill(c, c, c.transform, 0);
            }
        }
    }

    static IEnumerable<Component> AllComponents()
    {
        var list = new List<Component>();
        foreach (var root in Roots())
            list.AddRange(root.GetComponentsInChildren<Component>(true));
        return list;
    }

    static IEnumerable<GameObject> Roots() => Engine.Objects.Where(g => g.transform.parent == null);

    static void Fill(object target, Component owner, Transform parent, int depth)
    {
        // Stops at MonoBehaviour so only fields declared by game types are visited; DeclaredOnly
        // keeps each base type's fields from being read again by its subclasses.
        for (var type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!UnityEngine.Object.IsSerialized(f)) continue;
                var ft = f.FieldType;
                var v = f.GetValue(target);
                // Unity's bool conversion is true only for an existing, undestroyed object, so
                // references that are set are left alone.
                if (v is UnityEngine.Object uo && uo) continue;
                // The order of cases matters: a null array becomes empty, and an array that
                // already exists has its empty reference slots filled, named like "m_clips_2" for
                // slot 2.
                if (IsReference(ft))
                    f.SetValue(target, Placeholder(ft, f.Name, owner, parent));
                else if (ft.IsArray && v == null)
                    f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsArray && IsReference(ft.GetElementType()))
                {
                    var a = (Array)v;
                    for (int i = 0; i < a.Length; i++)
                        if (!(a.GetValue(i) is UnityEngine.Object e && e)) a.SetValue(Placeholder(ft.GetElementType(), f.Name + "_" + i, owner, parent), i);
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && v == null)
                    f.SetValue(target, Activator.CreateInstance(ft));
                else if (ft.IsClass && ft != typeof(string) && ft.GetCustomAttribute<SerializableAttribute>() != null
                         && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && depth < 3)
                {
                    // Passing true to CreateInstance also allows a non-public parameterless
                    // constructor; recursion stops once depth reaches 3.
                    if (v == null) f.SetValue(target, v = Activator.CreateInstance(ft, true));
                    Fill(v, owner, parent, depth + 1);
                }
            }
    }

    static readonly HashSet<Component> s_placeholders = new HashSet<Component>();

    /// <summary>
    /// Abstract component types are excluded because AddComponent cannot create them.
    /// </summary>
    static bool IsReference(Type t) => (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) || t == typeof(GameObject);

    static object Placeholder(Type ft, string name, Component owner, Transform parent)
    {
        if (ft == typeof(GameObject)) return Obj(name, parent);
        if (ft == typeof(Transform)) return Obj(name, parent).transform;
        // The instance property is read from the MonoSingleton<T> base, not from the field's own
        // type.
        if (IsSingleton(ft)) return ft.BaseType.GetProperty("instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
        for (var t = owner.transform; t != null; t = t.parent)      // a reference up to its own owner
        {
            // The loop starts at the owner's own transform, so a component on the same object is
            // found first.
            var up = t.gameObject.GetComponent(ft);
            if (up) return up;
        }
        if (ft.Assembly == typeof(LobbyManager).Assembly)       // the game's part that the scene holds once
        {
            // Assets and earlier placeholders are left out; exactly one match is needed, and with
            // zero or several matches a new child is made instead.
            var placed = Engine.Objects.Where(g => !Engine.IsAsset(g)).Select(g => g.GetComponent(ft))
                               .Where(c => c != null && !s_placeholders.Contains(c)).ToList();
            if (placed.Count == 1) return placed[0];
        }
        var c = Obj(name, parent).AddComponent(ft);
        // Recorded so a later lookup does not treat this placeholder as the placed instance.
        s_placeholders.Add(c);
        return c;
    }

    static bool IsSingleton(Type t) =>
        t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(MonoSingleton<>);
}
