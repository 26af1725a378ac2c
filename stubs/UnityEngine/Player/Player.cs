// Stand-in for the Unity player executable (stubs/UnityEngine): loads the game assembly and the scene table, runs frames and takes commands from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    static class Player
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
        static readonly char[] Blanks = { ' ', '\t' };
        static Assembly[] assemblies;

        sealed class CommandError : Exception
        {
            public CommandError(string message) : base(message) { }
        }

        /// <summary>
        /// The Unity player runs its scenes on its own loop; this one loads the game assembly named
        /// by the first argument (or Assembly-CSharp.dll beside it), builds scenes from Scenes.txt
        /// and then advances frames as the commands it reads line by line from standard input ask,
        /// until quit or end of input.
        /// </summary>
        static int Main(string[] args)
        {
            var folder = Path.GetDirectoryName(typeof(Player).Assembly.Location);
            var gamePath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(folder, "Assembly-CSharp.dll"));
            if (!File.Exists(gamePath))
            {
                Console.WriteLine("error: no game assembly at " + gamePath);
                return 1;
            }
            assemblies = new[] { Assembly.LoadFrom(gamePath), typeof(Player).Assembly, Load("Photon"), Load("Sdks") }.Where(a => a != null).ToArray();
            ReadScenes(Path.Combine(folder, "Scenes.txt"));
            Act(() => Engine.LoadFirstScene());
            for (string line; (line = Console.ReadLine()) != null;)
            {
                line = line.Trim();
                if (line == "quit") break;
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { Run(line); }
                catch (CommandError e) { Console.WriteLine("error: " + e.Message); }
                catch (Exception e) { Debug.LogException(Unwrap(e)); }
            }
            Application.Quit();
            return 0;
        }

        static Assembly Load(string name)
        {
            try { return Assembly.Load(name); }
            catch (IOException) { return null; }
        }

        /// <summary>
        /// Unity scenes hold serialized objects and values; here each "index name: roots" line
        /// gives a scene's root objects by component type, and "Type.member = value" lines are
        /// applied through Follow when a scene holding an object of that Type is wired.
        /// </summary>
        static void ReadScenes(string path)
        {
            var table = new Dictionary<int, KeyValuePair<string, Type[]>[]>();
            var names = new Dictionary<int, string>();
            var settings = new List<KeyValuePair<string, string>>();
            if (!File.Exists(path)) Console.WriteLine("error: no scene table at " + path);
            else
                foreach (var raw in File.ReadAllLines(path))
                {
                    var line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    var colon = line.IndexOf(':');
                    var sized = line.Split('=');
                    if (colon < 0 && sized.Length == 2 && sized[0].Split('.').Length == 2 && int.TryParse(sized[1].Trim(), out var size) && IsList(sized[0].Trim().Split('.')))
                    {
                        Engine.ArraySizes[sized[0].Trim()] = size;
                        continue;
                    }
                    if (sized.Length >= 2 && !sized[0].Contains(":") && sized[0].Split('.').Length >= 2)
                    {
                        settings.Add(new KeyValuePair<string, string>(sized[0].Trim(), line.Substring(line.IndexOf('=') + 1).Trim()));
                        continue;
                    }
                    var head = colon < 0 ? new string[0] : line.Substring(0, colon).Split(Blanks, StringSplitOptions.RemoveEmptyEntries);
                    if (head.Length != 2 || !int.TryParse(head[0], out var index) || index < 0)
                    {
                        Console.WriteLine("error: Scenes.txt: bad line: " + line);
                        continue;
                    }
                    names[index] = head[1];
                    table[index] = line.Substring(colon + 1).Split(Blanks, StringSplitOptions.RemoveEmptyEntries).Select(Root).ToArray();
                }
            Engine.SceneNames = Enumerable.Range(0, names.Count == 0 ? 0 : names.Keys.Max() + 1)
                .Select(i => names.TryGetValue(i, out var n) ? n : "Scene" + i).ToArray();
            Engine.SceneTable = i => table.TryGetValue(i, out var roots) ? roots : new KeyValuePair<string, Type[]>[0];
            Engine.Wire = i =>
            {
                foreach (var s in settings)
                    try
                    {
                        var type = FindType(s.Key.Split('.')[0]);
                        if (type != null && Runtime.FindObjects(type, true).OfType<Component>().Any(c => c.gameObject.sceneIndex == i)) Follow(s.Key, s.Value, true);
                    }
                    catch (CommandError e) { Console.WriteLine("error: Scenes.txt: " + s.Key + ": " + e.Message); }
            };
        }

        /// <summary>
        /// "Type.field = N" sizes the field when it is an array or list; any other field takes N as its value.
        /// </summary>
        static bool IsList(string[] key) => FindType(key[0]) is Type t && Member(t, key[1]) is FieldInfo f && typeof(IList).IsAssignableFrom(f.FieldType);

        /// <summary>
        /// A root object of the table: "[Name[#tag]=]Type+Type…", named after its first type unless named.
        /// </summary>
        static KeyValuePair<string, Type[]> Root(string entry)
        {
            var named = entry.Split('=');
            var types = named.Last().Split('+').Select(n =>
            {
                var t = FindType(n);
                if (t == null || !Runtime.CanAdd(t)) Console.WriteLine($"error: Scenes.txt: {n} is not a component type");
                return t != null && Runtime.CanAdd(t) ? t : null;
            }).Where(t => t != null).ToArray();
            return new KeyValuePair<string, Type[]>(named.Length > 1 ? named[0] : named.Last().Split('+')[0], types);
        }

        static void Run(string line)
        {
            var words = line.Split(Blanks, 3, StringSplitOptions.RemoveEmptyEntries);
            var arg = words.Length > 1 ? words[1] : null;
            var rest = words.Length > 2 ? words[2].Trim() : "";
            if (!new[] { "frames", "wait", "scene", "get", "set", "call", "click", "trigger", "key", "tap" }.Contains(words[0])) throw new CommandError("unknown command " + words[0]);
            if (arg == null && words[0] != "frames") throw new CommandError(words[0] + " needs " + (words[0] == "wait" ? "seconds" : words[0] == "scene" ? "an index" : "Type.member"));
            switch (words[0])
            {
                case "frames": Engine.RunFrames((int)Convert(arg ?? "1", typeof(int))); break;
                case "wait": Engine.RunFor((float)Convert(arg, typeof(float))); break;
                case "scene":
                    if (int.TryParse(arg, out var index)) SceneManager.LoadScene(index);
                    else SceneManager.LoadScene(arg);
                    Engine.RunFrames(1);
                    break;
                case "get": Console.WriteLine(arg + " = " + Format(Follow(arg, null, false), 0)); break;
                case "set": Follow(arg, rest == "" ? throw new CommandError("set needs a value (\"\" for an empty string)") : rest == "\"\"" ? "" : rest, true); break;
                case "call": Act(() => Call(arg, rest)); break;
                case "click": Act(() => Click(arg)); break;
                case "key":
                    Input.Press((KeyCode)Convert(arg, typeof(KeyCode)));
                    Engine.RunFrames(2);
                    break;
                case "tap":
                    var tapped = Follow(arg, null, false);
                    var collider = ((tapped as Component)?.gameObject ?? tapped as GameObject)?.GetComponent<Collider>() ?? throw new CommandError(arg + " has no collider");
                    // A scene's camera sees what is tapped; a blank one is put above it, looking down.
                    var camera = Camera.main;
                    if (camera.gameObject.placeholder)
                    {
                        camera.transform.position = collider.transform.position + Vector3.up;
                        camera.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
                    }
                    Input.Tap(camera.WorldToScreenPoint(collider.transform.position));
                    Engine.RunFrames(2);
                    break;
                case "trigger":
                    var target = Follow(arg, null, false) as Component ?? throw new CommandError(arg + " is not a component");
                    var parts = rest.Split(Blanks, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0) throw new CommandError("trigger needs the other object's tag or name");
                    var live = Runtime.Live().OrderBy(o => !o.activeInHierarchy).ToArray();
                    var other = live.FirstOrDefault(o => o.CompareTag(parts[0])) ?? live.FirstOrDefault(o => o.name == parts[0])
                        ?? new GameObject(parts[0]) { tag = parts[0] };
                    Act(() => Engine.RaiseTrigger(target, other, parts.Length > 1 && parts[1] == "exit"));
                    break;
            }
        }

        static void Act(Action action)
        {
            try { action(); }
            catch (Exception e) when (!(e is CommandError)) { Debug.LogException(Unwrap(e)); }
            Engine.RunFrames(1);
        }

        static Exception Unwrap(Exception e) => e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;

        static Type FindType(string name) => assemblies.Select(a => Types(a).FirstOrDefault(t => t.Name == name || t.FullName == name)).FirstOrDefault(t => t != null);

        static Type[] Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        static IEnumerable<Type> Hierarchy(Type type)
        {
            for (var t = type; t != null; t = t.BaseType) yield return t;
        }

        static MemberInfo Member(Type type, string name) =>
            Hierarchy(type).Select(t => (MemberInfo)t.GetField(name, Any) ?? t.GetProperty(name, Any)).FirstOrDefault(m => m != null);

        static bool IsStatic(MemberInfo m) => m is FieldInfo f ? f.IsStatic : m is PropertyInfo p ? (p.GetMethod ?? p.SetMethod).IsStatic : ((MethodInfo)m).IsStatic;

        // "Type.a.b": the scene's object of Type (inactive and DontDestroyOnLoad ones too) or Type's static member a, then each member in turn;
        // on a GameObject a step may also name one of its components (a placeholder hands it out). With set, the last member gets the value (activeSelf through SetActive) and changed structs are written back.
        // A number steps to that child of a Transform or item of a list.
        static object Follow(string spec, string text, bool set)
        {
            var path = spec.Split('.');
            var type = FindType(path[0]) ?? throw new CommandError("no type " + path[0]);
            var m = path.Length > 1 ? Member(type, path[1]) ?? throw new CommandError($"{type.Name} has no field or property {path[1]}") : null;
            var owner = m != null && IsStatic(m) ? null : typeof(Object).IsAssignableFrom(type) ? Runtime.FindObjects(type, true).FirstOrDefault() : null;
            if (owner == null && (m == null || !IsStatic(m))) throw new CommandError($"no {type.Name} in the loaded scenes");
            if (set && path.Length < 2) throw new CommandError("set needs Type.member value");
            return Follow(owner, type, path, 1, text, set);
        }

        static object Follow(object owner, Type type, string[] path, int i, string text, bool set)
        {
            if (i == path.Length) return owner;
            var m = Member(type, path[i]);
            if (m == null && owner is GameObject go)
            {
                var c = go.GetComponent(path[i]) ?? throw new CommandError($"{go.name} has no {path[i]}");
                return Follow(c, c.GetType(), path, i + 1, text, set);
            }
            if (m == null && int.TryParse(path[i], out var n) && (owner is Transform || owner is IList))
            {
                var item = owner is Transform parent ? parent.GetChild(n) : ((IList)owner)[n] ?? throw new CommandError(path[i] + " is null");
                return Follow(item, item.GetType(), path, i + 1, text, set);
            }
            if (m == null) throw new CommandError($"{type.Name} has no field or property {path[i]}");
            var f = m as FieldInfo;
            var p = m as PropertyInfo;
            var target = IsStatic(m) ? null : owner;
            if (set && i == path.Length - 1)
            {
                var value = Convert(text, f?.FieldType ?? p.PropertyType);
                if (f != null) f.SetValue(target, value);
                else if (p.CanWrite) p.SetValue(target, value);
                else if (target is GameObject g && p.Name == nameof(GameObject.activeSelf)) g.SetActive((bool)value);
                else throw new CommandError(path[i] + " is read-only");
                return null;
            }
            var next = f != null ? f.GetValue(target) : p.GetValue(target);
            if (i == path.Length - 1) return next;
            if (next == null || next is Object o && !o) throw new CommandError(path[i] + " is null");
            var result = Follow(next, next.GetType(), path, i + 1, text, set);
            if (set && next.GetType().IsValueType)
            {
                if (f != null) f.SetValue(target, next);
                else p.SetValue(target, next);
            }
            return result;
        }

        static object Convert(string text, Type type)
        {
            var under = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (type == typeof(string) || type == typeof(object)) return text;
                if (text == "null" && (!type.IsValueType || under != type)) return null;
                if (under.IsEnum) return Enum.Parse(under, text, true);
                if (under.IsArray)
                {
                    var words = text.Split(',');
                    var array = Array.CreateInstance(under.GetElementType(), words.Length);
                    for (int i = 0; i < words.Length; i++) array.SetValue(Convert(words[i], under.GetElementType()), i);
                    return array;
                }
                if (typeof(Object).IsAssignableFrom(under))
                {
                    var found = Follow(text, null, false);
                    if (found is Component c && under == typeof(GameObject)) found = c.gameObject;
                    if (under.IsInstanceOfType(found)) return found;
                }
                if (typeof(IConvertible).IsAssignableFrom(under)) return System.Convert.ChangeType(text, under, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
            throw new CommandError($"'{text}' is not a {under.Name}");
        }

        static void Call(string spec, string rest)
        {
            var dot = spec.LastIndexOf('.');
            if (dot < 0) throw new CommandError("call needs Type.Method");
            var name = spec.Substring(dot + 1);
            var owner = spec.IndexOf('.') == dot ? null : Follow(spec.Substring(0, dot), null, false) ?? throw new CommandError(spec.Substring(0, dot) + " is null");
            var type = owner?.GetType() ?? FindType(spec.Substring(0, dot)) ?? throw new CommandError("no type " + spec.Substring(0, dot));
            var methods = Hierarchy(type).SelectMany(t => t.GetMethods(Any)).Where(mi => mi.Name == name && !mi.IsGenericMethodDefinition).ToArray();
            if (methods.Length == 0) throw new CommandError($"{type.Name} has no method {name}");
            if (owner == null && methods.Any(mi => !mi.IsStatic) && typeof(Object).IsAssignableFrom(type)) owner = Runtime.FindObjects(type, true).FirstOrDefault();
            var words = rest.Split(Blanks, StringSplitOptions.RemoveEmptyEntries);
            foreach (var method in methods.Where(mi => mi.IsStatic || owner != null))
            {
                var ps = method.GetParameters();
                object[] values;
                if (words.Length <= ps.Length && ps.Skip(words.Length).All(pi => pi.IsOptional))
                    try { values = ps.Select((pi, i) => i < words.Length ? Convert(words[i], pi.ParameterType) : pi.DefaultValue).ToArray(); }
                    catch (CommandError) { continue; }
                else if (ps.Length == 1 && ps[0].ParameterType == typeof(string) && words.Length > 1) values = new object[] { rest };
                else continue;
                var result = method.Invoke(method.IsStatic ? null : owner, values);
                if (result is IEnumerator routine && owner is MonoBehaviour mb) mb.StartCoroutine(routine);
                else if (method.ReturnType != typeof(void)) Console.WriteLine(spec + " = " + Format(result, 0));
                return;
            }
            throw new CommandError(owner == null && methods.All(mi => !mi.IsStatic) ? $"no {type.Name} in the loaded scenes" : $"no {name} of {type.Name} takes ({rest})");
        }

        static void Click(string spec)
        {
            var value = Follow(spec, null, false);
            var button = value as Button ?? ((value as GameObject)?.components ?? (value as Component)?.gameObject.components)?.OfType<Button>().FirstOrDefault()
                ?? throw new CommandError(spec + " is not a Button");
            // Invokes onClick directly, unlike a real click, which Unity routes through pointer
            // events and which an inactive or non-interactable Button ignores.
            button.onClick.Invoke();
        }

        static string Format(object value, int depth)
        {
            switch (value)
            {
                case null: return "null";
                case Object o: return o ? o.name : "null";
                case string s: return s;
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                case IDictionary d:
                    return d.Count + " items: " + string.Join(", ", d.Keys.Cast<object>().Select(k => Format(k, depth + 1) + ": " + Format(d[k], depth + 1)));
                case IEnumerable e:
                    var items = e.Cast<object>().Select(x => Format(x, depth + 1)).ToArray();
                    return items.Length + " items: " + string.Join(", ", items);
            }
            var type = value.GetType();
            var own = type.GetMethod("ToString", Type.EmptyTypes).DeclaringType;
            if (depth > 1 || own != typeof(object) && own != typeof(ValueType)) return value.ToString();
            return "{" + string.Join(", ", type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + "=" + Format(f.GetValue(value), depth + 1))) + "}";
        }
    }
}
