// The engine's assets for the start and the tests: the prefabs the game loads by path or spawns, and
// the first scene's objects, built from the plain table Assets.txt (its head says how to read it).
// A prefab is registered under its path (Resources.Load) and waits under an inactive holder, so it
// never wakes; a scene object wakes once all of them hold their values, in the table's order. The
// xNode graphs they hold get their nodes' values and connections last, once the databases are read;
// so does a prop saved as XML by the map editor (IXml), which takes its "xml=" settings then.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using XNode;

public static class AssetTable
{
    /// <summary>Every object of the table by its path: a root's name, then "/child" per level.</summary>
    public static readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();

    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
    static readonly List<(Component component, string root, string field, string value)> values = new List<(Component, string, string, string)>();
    /// <summary>The xNode graphs of the table by path.</summary>
    static readonly Dictionary<string, NodeGraph> graphs = new Dictionary<string, NodeGraph>();
    static readonly List<(Node node, string graph, string field, string value)> nodeValues = new List<(Node, string, string, string)>();
    /// <summary>The data entries a value can name by id, which the databases hold once the loader woke.</summary>
    static readonly Dictionary<Type, Func<string, object>> entries = new Dictionary<Type, Func<string, object>>
    {
        [typeof(LoreEntity)] = id => LoreDatabase.FindById(id),
        [typeof(DestinyQuestEntity)] = id => QuestDatabase.FindDestinyQuestByID(int.Parse(id)),
        [typeof(ItemEntity)] = id => ItemDatabase.FindItemById(int.Parse(id)),
        [typeof(WeaponEntity)] = id => WeaponDatabase.FindWeaponById(int.Parse(id)),
        [typeof(SocialIDEntity)] = id => SocialIDDatabase.FindByName(id),
    };
    static readonly List<(IXml component, string xml)> imports = new List<(IXml, string)>();

    /// <summary>Builds the table's prefabs and scene objects; the scene's NetworkManager gets the player and the spawnable prefabs.</summary>
    public static void Build()
    {
        Objects.Clear();
        values.Clear();
        graphs.Clear();
        nodeValues.Clear();
        imports.Clear();
        // The editor made these objects: making them here (their fields' random starts) leaves the game's random numbers as they were.
        int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        // The project's layer settings: the layer that units' hitboxes are on, and the walls' (a closed arena gate).
        LayerMask.SetLayerName(8, "Topdown1F");
        LayerMask.SetLayerName(9, "Tile");
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        List<GameObject> sceneRoots = new List<GameObject>(), spawnable = new List<GameObject>();
        List<(string path, GameObject prefab)> prefabs = new List<(string, GameObject)>();
        GameObject player = null;
        List<(int indent, string path)> parents = new List<(int, string)>();
        string root = null;
        Animator animator = null;

        using StreamReader reader = new StreamReader(typeof(AssetTable).Assembly.GetManifestResourceStream("Assets.txt"));
        for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
        {
            string text = line.Trim();
            if (text.Length == 0 || text.StartsWith("#")) continue;
            int indent = line.Length - line.TrimStart().Length;
            List<string> tokens = Tokens(text);
            if (indent == 0)
            {
                // "prefab PATH [spawn] [player]" or "scene NAME [inactive]"
                root = tokens[1].Trim('"');
                if (tokens[0] == "graph")
                {
                    // "graph PATH TYPE": an xNode graph, its nodes below it
                    graphs[root] = (NodeGraph)ScriptableObject.CreateInstance(FindType(tokens[2]));
                    graphs[root].name = root.Substring(root.LastIndexOf('/') + 1);
                    continue;
                }
                GameObject go = new GameObject(root.Substring(root.LastIndexOf('/') + 1));
                if (tokens[0] == "prefab")
                {
                    go.transform.SetParent(holder.transform, false);
                    prefabs.Add((root, go));
                    if (tokens.Contains("spawn")) spawnable.Add(go);
                    if (tokens.Contains("player")) player = go;
                }
                else
                {
                    go.SetActive(false);
                    if (!tokens.Contains("inactive")) sceneRoots.Add(go);
                }
                Objects[root] = go;
                parents.Clear();
                parents.Add((0, root));
            }
            else if (tokens[0] == "node")
            {
                // "node NAME TYPE [field=value ...]": a node of the graph above
                Node node = graphs[root].AddNode(FindType(tokens[2]));
                node.name = tokens[1];
                foreach (string token in tokens.Skip(3))
                {
                    int eq = token.IndexOf('=');
                    nodeValues.Add((node, root, token.Substring(0, eq), token.Substring(eq + 1).Trim('"')));
                }
            }
            else if (tokens[0] == ">")
            {
                // "> NAME [x,y[,z]] [inactive] [layer=NAME]": a child of the object above this indent
                while (parents[^1].indent >= indent) parents.RemoveAt(parents.Count - 1);
                string name = tokens[1].Trim('"');
                string path = parents[^1].path + "/" + name;
                GameObject child = new GameObject(name);
                child.transform.SetParent(Objects[parents[^1].path].transform, false);
                if (tokens.Count > 2 && char.IsDigit(tokens[2].TrimStart('-')[0])) child.transform.localPosition = (Vector3)Parse(typeof(Vector3), tokens[2], root);
                if (tokens.Contains("inactive")) child.SetActive(false);
                string layer = tokens.FirstOrDefault(token => token.StartsWith("layer="));
                if (layer != null) child.layer = LayerMask.NameToLayer(layer.Substring(6));
                Objects[path] = child;
                parents.Add((indent, path));
            }
            else if (tokens[0] == "clip")
            {
                // "clip STATE LENGTH [layer=N] [from=STATE|any] [on=TRIGGER|if=[!]BOOL] [loop] [speed=PARAM] Method[(arg)]@time ...":
                // a state with its clip on the Animator above
                animator.states.Add(Clip(tokens));
            }
            else
            {
                // "Component [field=value ...]" on the object above this indent
                while (parents[^1].indent >= indent) parents.RemoveAt(parents.Count - 1);
                Component component = Objects[parents[^1].path].AddComponent(FindType(tokens[0]));
                if (component is Animator added) animator = added;
                foreach (string token in tokens.Skip(1))
                {
                    int eq = token.IndexOf('=');
                    if (token.StartsWith("xml=")) imports.Add(((IXml)component, token.Substring(eq + 1).Trim('"')));
                    else values.Add((component, root, token.Substring(0, eq), token.Substring(eq + 1).Trim('"')));
                }
            }
        }

        foreach ((Component component, string from, string field, string value) in values.Where(v => !IsEntry(v.component, v.field))) Set(component, field, value, from);
        foreach ((string path, GameObject prefab) in prefabs) Resources.Register(path, prefab);
        foreach ((string path, NodeGraph graph) in graphs) Resources.Register(path, graph);
        foreach (NetworkManager manager in sceneRoots.Select(go => go.GetComponent<NetworkManager>()).Where(m => m != null))
        {
            manager.playerPrefab = player;
            manager.spawnPrefabs.AddRange(spawnable);
        }
        UnityEngine.Random.InitState(seed);
        foreach (GameObject go in sceneRoots) go.SetActive(true);
        foreach ((Component component, string from, string field, string value) in values.Where(v => IsEntry(v.component, v.field))) Set(component, field, value, from);
        foreach ((IXml component, string xml) in imports) component.Import(XElement.Parse("<settings>" + xml + "</settings>"));
        foreach ((Node node, string graph, string field, string value) in nodeValues) SetNodeValue(node, field, value, graph);
    }

    /// <summary>Whether the field names a data entry (set once the databases are loaded).</summary>
    static bool IsEntry(Component component, string name) =>
        entries.ContainsKey(component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.FieldType ?? typeof(void));

    /// <summary>An output port's value is the inputs it connects to ("NODE.port;..."), any other field's a value as elsewhere.</summary>
    static void SetNodeValue(Node node, string field, string value, string graph)
    {
        NodePort output = node.GetOutputPort(field);
        if (output == null)
        {
            Set(node, field, value, graph);
            return;
        }
        foreach (string input in value.Split(';'))
        {
            string[] parts = input.Split('.');
            output.Connect(graphs[graph].nodes.Find(n => n.name == parts[0]).GetPort(parts[1]));
        }
    }

    static AnimatorState Clip(List<string> tokens)
    {
        AnimatorState state = new AnimatorState { name = tokens[1], length = float.Parse(tokens[2], CultureInfo.InvariantCulture) };
        foreach (string token in tokens.Skip(3))
        {
            int at = token.LastIndexOf('@'), eq = token.IndexOf('=');
            if (at > 0)
            {
                int open = token.IndexOf('(');
                state.events.Add(new AnimationEvent
                {
                    functionName = open < 0 ? token.Substring(0, at) : token.Substring(0, open),
                    stringParameter = open < 0 ? null : token.Substring(open + 1, token.LastIndexOf(')') - open - 1),
                    time = float.Parse(token.Substring(at + 1), CultureInfo.InvariantCulture),
                });
            }
            else if (token == "loop") state.loop = true;
            else if (token.StartsWith("layer=")) state.layer = int.Parse(token.Substring(eq + 1));
            else if (token.StartsWith("from=")) state.from = token.Substring(eq + 1);
            else if (token.StartsWith("speed=")) state.speedParameter = token.Substring(eq + 1);
            else
            {
                state.condition = token.Substring(eq + 1);
                state.isTrigger = token.StartsWith("on=");
            }
        }
        return state;
    }

    static List<string> Tokens(string text)
    {
        List<string> tokens = new List<string>();
        bool quoted = false;
        int start = 0;
        for (int i = 0; i <= text.Length; i++)
        {
            if (i < text.Length && text[i] == '"') quoted = !quoted;
            if (i == text.Length || text[i] == ' ' && !quoted)
            {
                if (i > start) tokens.Add(text.Substring(start, i - start));
                start = i + 1;
            }
        }
        return tokens;
    }

    static Type FindType(string name)
    {
        if (types.Count == 0)
        {
            foreach (Assembly assembly in new[] { typeof(GameDataLoader).Assembly, typeof(GameObject).Assembly })
            {
                foreach (Type type in assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t)))
                {
                    types.TryAdd(type.Name, type);
                }
            }
        }
        return types.TryGetValue(name, out Type found) ? found : throw new ArgumentException("Assets.txt: no type " + name);
    }

    static void Set(UnityEngine.Object component, string name, string value, string root)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (Type type = component.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, flags | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                object current = field.GetValue(component);
                if (current?.GetType().GetField("persistentCalls") != null)
                {
                    AddCalls(component, current, value, root);
                }
                else
                {
                    field.SetValue(component, Parse(field.FieldType, value, root));
                }
                return;
            }
            PropertyInfo property = type.GetProperty(name, flags | BindingFlags.DeclaredOnly);
            if (property != null && property.SetMethod != null)
            {
                property.SetValue(component, Parse(property.PropertyType, value, root));
                return;
            }
        }
        throw new ArgumentException($"Assets.txt: {component.GetType().Name} has no field {name}");
    }

    /// <summary>"[path:]Type.Method[(argument)];...": persistent calls to components of the same object or of the one at path, as the inspector stores them.</summary>
    static void AddCalls(UnityEngine.Object component, object unityEvent, string value, string root)
    {
        List<PersistentCall> calls = (List<PersistentCall>)unityEvent.GetType().GetField("persistentCalls").GetValue(unityEvent);
        foreach (string call in value.Split(';'))
        {
            int colon = call.IndexOf(':');
            GameObject target = colon < 0 ? ((Component)component).gameObject : (GameObject)Parse(typeof(GameObject), call.Substring(0, colon), root);
            string[] parts = call.Substring(colon + 1).TrimEnd(')').Split('.', '(');
            object argument = parts.Length < 3 ? null : bool.TryParse(parts[2], out bool b) ? b : int.TryParse(parts[2], out int i) ? i
                : float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? (object)f : parts[2];
            calls.Add(new PersistentCall { target = target.GetComponent(FindType(parts[0])), methodName = parts[1], argument = argument });
        }
    }

    /// <summary>The parts of value between the separators outside parentheses, so plain data can nest.</summary>
    static List<string> Split(string value, char separator)
    {
        List<string> parts = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i <= value.Length; i++)
        {
            if (i == value.Length || value[i] == separator && depth == 0)
            {
                parts.Add(value.Substring(start, i - start));
                start = i + 1;
            }
            else if (value[i] == '(') depth++;
            else if (value[i] == ')') depth--;
        }
        return parts;
    }

    /// <summary>
    /// A value of the field's type: numbers, booleans, text, enum names, "x,y[,z]" vectors and colours,
    /// a LocalizedString's key, a blank sprite by its name, a data entry (lore, destiny quest, item,
    /// weapon) by its id, lists and arrays as "a;b" (empty: none), plain data as "(field=value,...)" (nesting,
    /// vectors inside it as "(x=..,y=..)"), graphs and
    /// objects by their table path ("." and "./child" within the entry's own root).
    /// </summary>
    static object Parse(Type type, string value, string root)
    {
        if (type == typeof(string)) return value;
        if (type.IsEnum) return Enum.Parse(type, value);
        if (type.IsPrimitive) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        if (type == typeof(LocalizedString)) return new LocalizedString(value);
        if (type == typeof(Sprite)) return new Sprite { name = value };
        if (entries.TryGetValue(type, out Func<string, object> entry)) return entry(value) ?? throw new ArgumentException($"Assets.txt: no {type.Name} {value}");
        if ((type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color)) && !value.StartsWith("("))
        {
            float[] n = value.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
            Vector3 v = new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
            return type == typeof(Vector2) ? (object)(Vector2)v : v;
        }
        if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            object[] items = Split(value, ';').Where(item => item.Length > 0).Select(item => Parse(element, item, root)).ToArray();
            IList list = type.IsArray ? Array.CreateInstance(element, items.Length) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Length; i++)
            {
                if (type.IsArray) list[i] = items[i];
                else list.Add(items[i]);
            }
            return list;
        }
        if (value.StartsWith("("))
        {
            // a [Serializable] class or struct, or a ScriptableObject asset: (field=value,...)
            object data = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type);
            foreach (string pair in Split(value.Substring(1, value.Length - 2), ','))
            {
                FieldInfo field = type.GetField(pair.Substring(0, pair.IndexOf('=')));
                field.SetValue(data, Parse(field.FieldType, pair.Substring(pair.IndexOf('=') + 1), root));
            }
            return data;
        }
        if (graphs.TryGetValue(value, out NodeGraph graph)) return graph;
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            string path = value == "." ? root : value.StartsWith("./") ? root + value.Substring(1) : value;
            GameObject go = Objects.TryGetValue(path, out GameObject found) ? found : throw new ArgumentException("Assets.txt: no object " + path);
            if (type == typeof(GameObject) || type == typeof(UnityEngine.Object)) return go;
            return go.GetComponent(type);
        }
        throw new ArgumentException("Assets.txt: cannot read a " + type.Name);
    }
}
