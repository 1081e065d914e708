// The start: plays the Unity editor's part. It builds the scene named on the command line
// (game, fps or samples) and reads commands from standard input, one a line; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FishNet.Object.Synchronizing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string scene = args.Length > 0 ? args[0] : "game";
        switch (scene)
        {
            case "game": Scenes.Game(); break;
            case "fps": Scenes.Fps(); break;
            case "samples": Scenes.Samples(); break;
            default: Console.WriteLine("Unknown scene: " + scene + " (game, fps or samples)"); return;
        }
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            int hash = line.IndexOf('#');
            string[] words = (hash >= 0 ? line.Substring(0, hash) : line).Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try { Run(words); }
            catch (Exception e) { Console.WriteLine("Error: " + e.Message); }
        }
    }

    static string Arg(string[] words, int i) => words.Length > i ? words[i] : throw new ArgumentException(words[0] + ": missing argument");

    static void Run(string[] w)
    {
        switch (w[0])
        {
            case "frames":
                for (int i = int.Parse(Arg(w, 1)); i > 0; i--) FrameLoop.RunFrame();
                break;
            case "press": Input.Press(Key(Arg(w, 1))); break;
            case "hold": Input.Hold(Key(Arg(w, 1))); break;
            case "release": Input.Release(Key(Arg(w, 1))); break;
            case "mouse": Input.MoveMouse(float.Parse(Arg(w, 1)), float.Parse(Arg(w, 2))); break;
            case "click": With<Button>(Arg(w, 1), b => b.onClick.Invoke()); break;
            case "type": With<TMP_InputField>(Arg(w, 1), f => f.text = w.Length > 2 ? w[2] : ""); break;
            case "select": With<TMP_Dropdown>(Arg(w, 1), d => d.value = int.Parse(Arg(w, 2))); break;
            case "slide":
                With<Slider>(Arg(w, 1), s => { s.value = float.Parse(Arg(w, 2)); s.onValueChanged.Invoke(); });
                break;
            case "call": Call(Arg(w, 1), Arg(w, 2)); break;
            case "show": Show(); break;
            case "inspect": Inspect(Arg(w, 1)); break;
            case "remote-join": Scenes.RemoteJoin(Arg(w, 1)); break;
            case "remote-leave": Scenes.RemoteLeave(Arg(w, 1)); break;
            default: Console.WriteLine("Unknown command: " + w[0]); break;
        }
    }

    static KeyCode Key(string name) =>
        Enum.TryParse(name, true, out KeyCode key) ? key : throw new ArgumentException("Unknown key: " + name);

    static IEnumerable<GameObject> Named(string name) => GameObject.all.Where(g => g.name == name);

    /// <summary>The component T on an active object of that name, as the user would reach it.</summary>
    static void With<T>(string name, Action<T> action) where T : Component
    {
        T target = Named(name).Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        if (target == null) Console.WriteLine("No active " + typeof(T).Name + " named " + name);
        else action(target);
    }

    static void Call(string name, string method)
    {
        foreach (Component c in Named(name).SelectMany(g => g.components))
        {
            MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == 0 && (m.IsPublic || m.IsDefined(typeof(ContextMenu))));
            if (m == null) continue;
            object result;
            try { result = m.Invoke(c, null); }
            catch (TargetInvocationException e) { Console.WriteLine("Error: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message); return; }
            if (m.ReturnType != typeof(void)) Console.WriteLine(Format(result));
            return;
        }
        Console.WriteLine("No object " + name + " with a method " + method);
    }

    static string Escape(string s) => s.Replace("\n", "\\n");

    static void Show()
    {
        Console.WriteLine("cursor: " + Cursor.lockState + (Cursor.visible ? "" : " (hidden)"));
        foreach (Camera c in UnityEngine.Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).Where(c => c.enabled))
            Console.WriteLine("camera: " + (c.transform.parent != null ? c.transform.parent.name + "/" : "") + c.name);
        foreach (Component c in Component.all.Where(c => c != null && c.gameObject.activeInHierarchy))
        {
            string shown = c switch
            {
                TextMeshProUGUI t => "text " + t.name + ": " + Escape(t.text),
                TMP_InputField f => "field " + f.name + ": " + Escape(f.text),
                TMP_Dropdown d => "dropdown " + d.name + ": " + d.value,
                Slider s => "slider " + s.name + ": " + Format(s.value),
                Image i => "image " + i.name + ": " + i.color,
                _ => null
            };
            if (shown != null) Console.WriteLine(shown);
        }
    }

    static void Inspect(string name)
    {
        GameObject[] found = Named(name).ToArray();
        if (found.Length == 0) Console.WriteLine("No object named " + name);
        foreach (GameObject g in found)
        {
            Console.WriteLine(g.name + (g.activeInHierarchy ? " (active)" : " (inactive)") + " position " + g.transform.position
                + " rotation " + g.transform.eulerAngles + " scale " + g.transform.localScale + (g.transform.parent != null ? " parent " + g.transform.parent.name : ""));
            foreach (Component c in g.components)
            {
                Console.WriteLine("  " + c.GetType().Name);
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && !f.Name.Contains('<'))
                            Console.WriteLine("    " + f.Name + " = " + Format(f.GetValue(c)));
            }
        }
    }

    static string Format(object value)
    {
        switch (value)
        {
            case null: return "null";
            case UnityEngine.Object o: return o == null ? "null (destroyed)" : o.name;
            case string s: return "\"" + Escape(s) + "\"";
            case float f: return f.ToString("0.####");
            case IDictionary d:
                return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => Format(k) + ": " + Format(d[k]))) + "}";
            case IList l:
                return l.Count > 16 ? "[" + l.Count + " items]" : "[" + string.Join(", ", l.Cast<object>().Select(Format)) + "]";
        }
        Type t = value.GetType();
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SyncVar<>))
            return Format(t.GetProperty("Value").GetValue(value));
        if (t.IsClass && t.IsSerializable && t.Assembly != typeof(object).Assembly)
            return "{" + string.Join(", ", t.GetFields().Select(f => f.Name + "=" + Format(f.GetValue(value)))) + "}";
        if (t == typeof(LayerMask)) return ((LayerMask)value).value.ToString();
        return value.ToString();
    }
}
