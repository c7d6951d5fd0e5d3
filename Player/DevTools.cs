// The start's inspector for developer components: `add TYPE [PATH] [FIELD=VALUE ...]` drops a component on a new object or on the
// live object at PATH with its serialized values set before Awake (null strings/arrays/lists empty, as Unity serializes them; Engine.Build),
// then runs a frame; `set TYPE.MEMBER[.MEMBER...] VALUE` sets a field or property reached from the first live TYPE; `get TYPE.MEMBER[.MEMBER...]` prints
// one. Values: plain, enum, "x,y[,z]", ';'-separated arrays, a scene path, a type name or TYPE.MEMBER[.MEMBER...] (as `get` takes) for
// objects, a Resources path for a TextAsset.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class DevTools
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static void Run(string[] words, string rest)
    {
        switch (words[0])
        {
            case "add":
                Type type = Program.FindType(words[1]);
                bool onPath = words.Length > 2 && words[2].IndexOf('=') < 0;
                GameObject go = onPath ? Find(words[2]) : null;
                if (onPath && go == null) { Console.WriteLine("add: nothing at " + words[2]); break; }
                Engine.Build(() =>
                {
                    Component c = (go ?? new GameObject(words[1])).AddComponent(type);
                    foreach (string kv in words.Skip(onPath ? 3 : 2))
                        Assign(c, kv.Substring(0, kv.IndexOf('=')), kv.Substring(kv.IndexOf('=') + 1));
                });
                Engine.RunFrames(1);
                break;
            case "get":
                object value;
                if (Walk(words[1], true, out value)) Console.WriteLine("  " + words[1] + " = " + Show(value));
                break;
            case "set":
                object target;
                if (!Walk(words[1], false, out target)) break;
                Assign(target, words[1].Substring(words[1].LastIndexOf('.') + 1), rest.Substring(words[1].Length).Trim());
                break;
        }
    }

    static void Assign(object target, string name, string text)
    {
        MemberInfo m = Member(target.GetType(), name);
        if (m is FieldInfo) ((FieldInfo)m).SetValue(target, Convert(text, ((FieldInfo)m).FieldType));
        else if (m != null) ((PropertyInfo)m).SetValue(target, Convert(text, ((PropertyInfo)m).PropertyType), null);
    }

    // The value at TYPE.MEMBER... (all members, or all but the last one).
    static bool Walk(string path, bool all, out object value)
    {
        string[] names = path.Split('.');
        value = UnityEngine.Object.FindObjectOfType(Program.FindType(names[0]));
        if (value == null) { Console.WriteLine("no live " + names[0]); return false; }
        for (int i = 1; i < names.Length - (all ? 0 : 1); i++)
        {
            Type component = value is Component || value is GameObject ? TypeNamed(names[i]) : null;
            if (component != null) { value = (value is GameObject ? (GameObject)value : ((Component)value).gameObject).GetComponent(component); continue; }
            MemberInfo m = value == null ? null : Member(value.GetType(), names[i]);
            if (m == null) return false;
            value = m is FieldInfo ? ((FieldInfo)m).GetValue(value) : ((PropertyInfo)m).GetValue(value, null);
        }
        return true;
    }

    static Type TypeNamed(string name)
    {
        try { return Program.FindType(name); } catch (ArgumentException) { return null; }
    }

    static MemberInfo Member(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            MemberInfo m = (MemberInfo)t.GetField(name, Members | BindingFlags.DeclaredOnly) ?? t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
            if (m != null) return m;
        }
        Console.WriteLine(type.Name + " has no member " + name);
        return null;
    }

    // "x,y[,z]" for vectors; items split by ';' for arrays; a scene path (inactive objects too) for a GameObject or component,
    // a type name for the first live object of that type, or TYPE.MEMBER... for the object reached from it (a prefab, a clip); a Resources
    // path for a TextAsset.
    public static object Convert(string value, Type type)
    {
        if (type.IsArray)
        {
            string[] items = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            Array array = Array.CreateInstance(type.GetElementType(), items.Length);
            for (int i = 0; i < items.Length; i++) array.SetValue(Convert(items[i].Trim(), type.GetElementType()), i);
            return array;
        }
        if (type == typeof(Vector3) || type == typeof(Vector2))
        {
            float[] f = value.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            Vector3 v = new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0f);
            return type == typeof(Vector3) ? (object)v : (Vector2)v;
        }
        if (type == typeof(TextAsset)) return Resources.Load(value, typeof(TextAsset));
        if (type == typeof(LayerMask)) { LayerMask mask = int.Parse(value); return mask; }
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            GameObject go = Find(value);
            if (go == null)
            {
                Type named = TypeNamed(value);
                object live = named != null ? UnityEngine.Object.FindObjectOfType(named) : null;
                if (named == null && value.IndexOf('.') > 0 && !Walk(value, true, out live)) live = null;
                if (!(live is Component) && !(live is GameObject)) return type.IsInstanceOfType(live) ? live : null;
                go = live is Component ? ((Component)live).gameObject : (GameObject)live;
            }
            return type == typeof(GameObject) ? (object)go : go.GetComponent(type);
        }
        if (type.IsEnum) return Enum.Parse(type, value, true);
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    static GameObject Find(string path)
    {
        string[] parts = path.Split(new[] { '/' }, 2);
        GameObject root = GameObject.Find("/" + parts[0]);
        if (root == null || parts.Length == 1) return root;
        Transform child = root.transform.Find(parts[1]);
        return child != null ? child.gameObject : null;
    }

    static string Show(object value)
    {
        if (value == null) return "null";
        if (value is Vector3) { Vector3 v = (Vector3)value; return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z); }
        if (value is System.Collections.IEnumerable && !(value is string))
            return "[" + string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>().Select(Show)) + "]";
        return System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
