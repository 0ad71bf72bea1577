// The player's one wiring rule: it fills what a Unity scene or prefab file would hold in the serialized fields that
// nothing set. A field of a component whose class has one instance (a static field or Ref of its own type, or a
// MonoSingleton) gets that instance, made once where it is first needed; another component, GameObject or Transform
// field gets a new child object named after the field, wired the same way (to a depth limit); a "...Prefab" field
// (what the code instantiates) gets such an object made a prefab, out of the scene. Art is a blank placeholder;
// strings, arrays, lists and [Serializable] classes are never null, as Unity's serializer leaves them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TribeCodePlayer
{
    public static class Wiring
    {
        /// <summary>How many levels of new child objects one wiring makes at the most.</summary>
        public const int MaxDepth = 6;

        static readonly Dictionary<Type, FieldInfo[]> fieldsByType = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> singletonTypes = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, Component> singletons = new Dictionary<Type, Component>();

        /// <summary>A new object as the player makes them (UI and world objects alike take a RectTransform).</summary>
        public static GameObject NewObject(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>Wires every component of an object and its children (a prefab just read, or a scene root).</summary>
        public static void WireHierarchy(GameObject root, int depth = 0)
        {
            foreach (var c in root.GetComponentsInChildren<Component>(true)) Wire(c, depth);
        }

        /// <summary>Fills the unset serialized fields of a component, after giving its object the components that
        /// its class gets from its own object (GetComponent on itself): the scene files have them there.</summary>
        public static void Wire(Component c, int depth = 0)
        {
            if (c == null || c is Transform) return;
            AddGotten(c.gameObject, "", GottenComponents(c.GetType()), depth);
            FillFields(c, c.gameObject, depth, 0);
            if (c is ScrollRect scroll && scroll.content == null)
            {
                scroll.viewport = NewObject("Viewport", c.transform).GetComponent<RectTransform>();
                scroll.content = NewObject("Content", scroll.viewport).GetComponent<RectTransform>();
            }
            // a control shows its state on its own image (Button.image), as Unity sets it when the control is added
            if (c is Selectable control && control.targetGraphic == null)
                control.targetGraphic = c.GetComponent<Image>() ?? c.gameObject.AddComponent<Image>();
            // a list of UIs (GenericListUI) clones the first one placed under it: the scene files place one there
            for (Type t = c.GetType(); t != null && depth < MaxDepth; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(GenericListUI<,>) && c.GetComponentInChildren(t.GetGenericArguments()[0], true) == null)
                    Wire(NewObject("item", c.transform).AddComponent(t.GetGenericArguments()[0]), depth + 1);
            if (c is MoveFloatHandler floating && floating.pivots.Length == 0)
            {
                floating.pivots = new[] { NewObject("pivot0", c.transform).transform, NewObject("pivot1", c.transform).transform };
                NewObject("moveFloat", c.transform).AddComponent<MoveFloat>();
            }
        }

        /// <summary>The method that a call or callvirt at that place in a method's IL names (null if none).</summary>
        static MethodBase Called(Type t, byte[] il, int at)
        {
            if (at < 0 || at + 4 >= il.Length || (il[at] != 0x28 && il[at] != 0x6F)) return null;
            try { return t.Module.ResolveMethod(BitConverter.ToInt32(il, at + 1), t.IsGenericType ? t.GetGenericArguments() : null, null); }
            catch (ArgumentException) { return null; }
        }

        /// <summary>The fields that the game's code sets (stfld anywhere in its methods): the scene leaves those to the code.</summary>
        static HashSet<FieldInfo> assignedInCode;

        /// <summary>Reads the game's code once, for what it does with fields: the fields it sets (assignedInCode), the
        /// components it gets from a field's object (gottenFromField) and the fields it casts to a subclass (castInCode).</summary>
        static void ReadGameCode()
        {
            if (assignedInCode != null) return;
            assignedInCode = new HashSet<FieldInfo>();
            foreach (Type t in typeof(Game).Assembly.GetTypes())
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    byte[] il;
                    try { il = m.GetMethodBody()?.GetILAsByteArray(); }
                    catch (Exception) { continue; }
                    for (int i = 0; il != null && i + 4 < il.Length; i++)
                    {
                        if (il[i] == 0x7D && FieldAt(t, il, i + 1) is FieldInfo f && !f.IsStatic && !LazyFallback(t, il, i, f))
                            assignedInCode.Add(f.DeclaringType.IsGenericType ? f.DeclaringType.GetGenericTypeDefinition().GetField(f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? f : f);
                        // this.copy = x.field: what the code gets from the copy's object, it gets from the field's
                        if (il[i] == 0x7D && i >= 5 && il[i - 5] == 0x7B && FieldAt(t, il, i - 4) is FieldInfo source && !source.IsStatic && FieldAt(t, il, i + 1) is FieldInfo copy
                            && copy.FieldType == source.FieldType && typeof(Component).IsAssignableFrom(source.FieldType) && source.FieldType != typeof(Transform))
                            copies.Add((copy, source));
                        // x.field.GetComponent<T>() in any class: the field's object has T (or a child with it)
                        if (il[i] == 0x7B && FieldAt(t, il, i + 1) is FieldInfo from && !from.IsStatic)
                        {
                            int call = il[i + 5] == 0x16 || il[i + 5] == 0x17 ? i + 6 : i + 5;
                            if (Called(t, il, call) is MethodInfo get && get.IsGenericMethod && (get.Name == "GetComponent" || get.Name == "GetComponentInChildren"))
                            {
                                Type needed = ComponentNeeded(get);
                                string key = get.Name == "GetComponent" ? "" : "/";
                                if (needed != null && !needed.IsGenericParameter) AddGottenFromField(from, key, needed);
                            }
                        }
                        // this.field as Sub / (Sub)this.field
                        if (il[i] == 0x7B && i + 9 < il.Length && (il[i + 5] == 0x74 || il[i + 5] == 0x75) && FieldAt(t, il, i + 1) is FieldInfo read
                            && TypeAt(t, il, i + 6) is Type sub && sub != read.FieldType && read.FieldType.IsAssignableFrom(sub) && !sub.IsAbstract && typeof(Component).IsAssignableFrom(sub))
                            castInCode[read] = sub;
                        // (Sub)this.list.GetItem(i): a UIList's items are clones of its prefab, of the class the code casts them to
                        if (il[i] == 0x7B && FieldAt(t, il, i + 1) is FieldInfo uiList && uiList.FieldType == typeof(UIList))
                            for (int j = i + 5; j <= i + 8 && j + 9 < il.Length; j++)
                                if (Called(t, il, j)?.Name == nameof(UIList.GetItem) && (il[j + 5] == 0x74 || il[j + 5] == 0x75) && TypeAt(t, il, j + 6) is Type item)
                                {
                                    listItemInCode[uiList] = (item, listItemInCode.TryGetValue(uiList, out var known) ? known.gotten : new List<Type>());
                                    // kept in a local (stloc), whose GetComponent<T>() (ldloc; call) asks the item's object for T
                                    int local = il[j + 10] >= 0x0A && il[j + 10] <= 0x0D ? il[j + 10] - 0x0A : il[j + 10] == 0x13 ? il[j + 11] : -1;
                                    for (int k = j + 11; local >= 0 && k + 6 < il.Length; k++)
                                        if ((local < 4 ? il[k] == 0x06 + local : il[k] == 0x11 && il[k + 1] == local)
                                            && Called(t, il, k + (local < 4 ? 1 : 2)) is MethodInfo get && get.IsGenericMethod && get.Name == "GetComponent" && ComponentNeeded(get) is Type needed)
                                            listItemInCode[uiList].gotten.Add(needed);
                                }
                    }
                }
            foreach (var (copy, source) in copies)
                if (gottenFromField.TryGetValue(copy, out var byKey))
                    foreach (var (key, types) in byKey.ToList())
                        foreach (Type needed in types.ToList()) AddGottenFromField(source, key, needed);
        }
        static readonly List<(FieldInfo copy, FieldInfo source)> copies = new List<(FieldInfo, FieldInfo)>();

        /// <summary>Records that the code gets a component from a field's object (key "") or its children ("/").</summary>
        static void AddGottenFromField(FieldInfo field, string key, Type needed)
        {
            if (!gottenFromField.TryGetValue(field, out var byKey)) gottenFromField[field] = byKey = new Dictionary<string, List<Type>>();
            if (!byKey.TryGetValue(key, out var list)) byKey[key] = list = new List<Type>();
            if (!list.Contains(needed)) list.Add(needed);
        }

        /// <summary>Whether the store at that place is a fallback for a field the scene sets (if (x == null) x =
        /// GetComponent*&lt;X&gt;(): the field is read before, and set from a GetComponent-like call).</summary>
        static bool LazyFallback(Type t, byte[] il, int store, FieldInfo f)
        {
            if (!(Called(t, il, store - 5) is MethodInfo get && get.IsGenericMethod && get.Name == "GetComponentInChildren")) return false;
            for (int i = 0; i < store - 5; i++)
                if (il[i] == 0x7B && FieldAt(t, il, i + 1) == f) return true;
            return false;
        }

        /// <summary>The component that a GetComponent&lt;T&gt;-like call asks for, as the scene holds it (an abstract type's
        /// class in the scene); null if it is none the scene can hold (not a component, abstract, a Transform).</summary>
        static Type ComponentNeeded(MethodInfo get)
        {
            Type needed = get.GetGenericArguments()[0];
            if (concreteInScene.TryGetValue(needed, out Type concrete)) needed = concrete;
            return typeof(Component).IsAssignableFrom(needed) && !needed.IsAbstract && needed != typeof(Transform) ? needed : null;
        }

        /// <summary>The components that any class's code gets from a field's object (x.field.GetComponent<T>(): "";
        /// GetComponentInChildren: "/").</summary>
        static readonly Dictionary<FieldInfo, Dictionary<string, List<Type>>> gottenFromField = new Dictionary<FieldInfo, Dictionary<string, List<Type>>>();

        /// <summary>Fields that the code casts to a subclass of their type: the scene holds that subclass there.</summary>
        static readonly Dictionary<FieldInfo, Type> castInCode = new Dictionary<FieldInfo, Type>();

        /// <summary>UIList fields, the class of their items (their prefab's) as the code casts them, and the components
        /// it gets from an item.</summary>
        static readonly Dictionary<FieldInfo, (Type item, List<Type> gotten)> listItemInCode = new Dictionary<FieldInfo, (Type, List<Type>)>();

        /// <summary>Abstract field types and the class a scene holds there.</summary>
        static readonly Dictionary<Type, Type> concreteInScene = new Dictionary<Type, Type>
        {
            { typeof(InputFocusGroupNonGeneric), typeof(SelectableFocusGroup) },
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
        };

        /// <summary>Classes with subclasses that the scene files hold as themselves wherever the code gets one (a
        /// text is a TextUI; AnimatedTextUI is one kind of it).</summary>
        static readonly HashSet<Type> heldAsItself = new HashSet<Type> { typeof(TextUI) };

        static Type TypeAt(Type t, byte[] il, int at)
        {
            try { return t.Module.ResolveType(BitConverter.ToInt32(il, at), t.IsGenericType ? t.GetGenericArguments() : null, null); }
            catch (ArgumentException) { return null; }
        }

        static readonly Dictionary<Type, Dictionary<string, List<Type>>> gottenComponents = new Dictionary<Type, Dictionary<string, List<Type>>>();

        /// <summary>The concrete component types that a class's own methods get from its own object ("" key:
        /// this.GetComponent<T>(), this.gameObject.GetComponent<T>()) or from the object of one of its fields (the
        /// field's name: this.field.GetComponent<T>()), read from their IL; GetComponent(s)InChildren
        /// adds "/" to the key, GetComponentInParent "^".</summary>
        static Dictionary<string, List<Type>> GottenComponents(Type type)
        {
            if (gottenComponents.TryGetValue(type, out var found)) return found;
            found = new Dictionary<string, List<Type>>();
            var ownObject = new HashSet<string>();
            // the class's methods, and its coroutines' and lambdas' (compiler-made nested classes reaching it as <>4__this)
            var methods = new List<(Type, MethodInfo)>();
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (Type n in new[] { t }.Concat(t.GetNestedTypes(BindingFlags.NonPublic).Where(n => n.Name.StartsWith("<"))))
                    foreach (var m in n.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        methods.Add((n, m));
            foreach (var (t, m) in methods)
                {
                    byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                    for (int i = 1; il != null && i + 4 < il.Length; i++)
                    {
                        if (!(Called(t, il, i) is MethodInfo mi) || !mi.IsGenericMethod) continue;
                        bool inChildren = mi.Name == "GetComponentInChildren" || mi.Name == "GetComponentsInChildren";
                        if (mi.Name != "GetComponent" && mi.Name != "GetComponentInParent" && !inChildren) continue;
                        Type needed = ComponentNeeded(mi);
                        if (needed == null) continue;
                        // a presence test (GetComponent<T>() != null) asks whether the object has T, not for T
                        if (i + 10 < il.Length && il[i + 5] == 0x14 && Called(t, il, i + 6) is MethodInfo test && (test.Name == "op_Inequality" || test.Name == "op_Equality")) continue;
                        string key = null;
                        int p = il[i - 1] == 0x16 || il[i - 1] == 0x17 ? i - 1 : i; // an includeInactive argument
                        // "this" is ldarg.0 in the class, ldarg.0; ldfld <>4__this in a nested one
                        int self = t == type || !t.Name.StartsWith("<") ? 1 : 6;
                        bool IsThis(int end) => self == 1 ? end >= 1 && il[end - 1] == 0x02
                            : end >= 6 && il[end - 6] == 0x02 && il[end - 5] == 0x7B && FieldAt(t, il, end - 4)?.Name == "<>4__this";
                        if (IsThis(p)) key = "";
                        else if (p >= 5 && IsThis(p - 5) && Called(t, il, p - 5)?.Name == "get_gameObject") key = "";
                        else if (p >= 5 && IsThis(p - 5) && il[p - 5] == 0x7B) key = FieldAt(t, il, p - 4)?.Name;
                        else key = ClonedField(t, type, il, p)?.Name;
                        if (key == null || (key == "" && needed == type && !inChildren)) continue;
                        // from its own object: a class that has subclasses only when it keeps it in a field (stfld, or a Ref's
                        // Set); else the code may be after a subclass that it adds itself
                        if (key == "" && HasSubclasses(needed) && !heldAsItself.Contains(needed) && (i + 9 >= il.Length || !(il[i + 5] == 0x7D || Called(t, il, i + 5)?.Name == "Set" || SetOnResult(t, il, i + 5, needed)))) continue;
                        // field = GetComponent<T>(): that field's object is the class's own
                        if (key == "" && !inChildren && i + 9 < il.Length && il[i + 5] == 0x7D && FieldAt(t, il, i + 6) is FieldInfo own) ownObject.Add(own.Name);
                        if (inChildren) key = key + "/";
                        else if (mi.Name == "GetComponentInParent") key = key + "^";
                        if (!found.TryGetValue(key, out var list)) found[key] = list = new List<Type>();
                        if (!list.Contains(needed)) list.Add(needed);
                    }
                }
            foreach (string field in ownObject)
                foreach (string below in new[] { "", "/", "^" })
                    if (found.TryGetValue(field + below, out var gotten))
                    {
                        if (!found.TryGetValue(below, out var list)) found[below] = list = new List<Type>();
                        list.AddRange(gotten.Except(list).ToList());
                    }
            return gottenComponents[type] = found;
        }

        /// <summary>The field of the class whose object a local holds a clone of, where the local is loaded just before
        /// that place (GameObject go = this.field.Clone() / Instantiate(this.field, ...); ... go.GetComponent<T>()), or
        /// whose clone is made right there; in a coroutine the local is a field of its state machine.</summary>
        static FieldInfo ClonedField(Type t, Type owner, byte[] il, int at)
        {
            int local = at >= 1 && il[at - 1] >= 0x06 && il[at - 1] <= 0x09 ? il[at - 1] - 0x06 : at >= 2 && il[at - 2] == 0x11 ? il[at - 1] : -1;
            FieldInfo hoisted = local < 0 && at >= 6 && il[at - 6] == 0x02 && il[at - 5] == 0x7B ? FieldAt(t, il, at - 4) : null;
            if (hoisted != null && !hoisted.Name.Contains(">5__")) return null;
            if (local < 0 && hoisted == null) return IsCloning(t, il, at - 5) ? FieldBefore(t, owner, il, at - 5) : null;
            for (int i = at - 2; i >= 5; i--)
            {
                bool store = hoisted != null ? il[i] == 0x7D && FieldAt(t, il, i + 1) == hoisted
                    : local < 4 ? il[i] == 0x0A + local : il[i - 1] == 0x13 && il[i] == local;
                int call = hoisted != null || local < 4 ? i - 5 : i - 6;
                if (store && IsCloning(t, il, call)) return FieldBefore(t, owner, il, call);
                // else another store, or a token's byte
            }
            return null;
        }

        /// <summary>Whether the code sets a field or a property of the component it just got (GetComponent<T>().field = ...),
        /// within the few instructions that make the value: then it counts on finding one.</summary>
        static bool SetOnResult(Type t, byte[] il, int from, Type component)
        {
            for (int j = from; j < Math.Min(il.Length - 4, from + 40); j++)
                if (il[j] == 0x7D && FieldAt(t, il, j + 1) is FieldInfo f && f.DeclaringType.IsAssignableFrom(component)
                    || Called(t, il, j) is MethodInfo m && m.Name.StartsWith("set_") && m.DeclaringType.IsAssignableFrom(component)) return true;
            return false;
        }

        static bool IsCloning(Type t, byte[] il, int at)
        {
            string name = Called(t, il, at)?.Name ?? "";
            return name.Contains("Clone") || name == "Instantiate";
        }

        /// <summary>The field of the class loaded (ldfld) shortly before that place.</summary>
        static FieldInfo FieldBefore(Type t, Type owner, byte[] il, int at)
        {
            for (int j = at - 5; j >= Math.Max(0, at - 20); j--)
                if (il[j] == 0x7B && FieldAt(t, il, j + 1) is FieldInfo f && f.DeclaringType.IsAssignableFrom(owner)) return f;
            return null;
        }

        static HashSet<Type> baseTypes;

        static bool HasSubclasses(Type type)
        {
            if (baseTypes == null)
                baseTypes = new HashSet<Type>(new[] { typeof(Game).Assembly, typeof(Object).Assembly }.SelectMany(a => a.GetTypes())
                    .Where(t => t.BaseType != null).Select(t => t.BaseType.IsGenericType ? t.BaseType.GetGenericTypeDefinition() : t.BaseType));
            return baseTypes.Contains(type);
        }

        static FieldInfo FieldAt(Type t, byte[] il, int at)
        {
            try { return t.Module.ResolveField(BitConverter.ToInt32(il, at), t.IsGenericType ? t.GetGenericArguments() : null, null); }
            catch (ArgumentException) { return null; }
        }

        /// <summary>Gives an object the components that the code gets from it, or from its children (a child each).</summary>
        static void AddGotten(GameObject go, string key, Dictionary<string, List<Type>> gotten, int depth)
        {
            if (gotten.TryGetValue(key, out var own))
                foreach (Type needed in own)
                    if (go.GetComponent(needed) == null) Wire(go.AddComponent(needed), Math.Min(depth, MaxDepth - 1));
            // got from its parents: added on its own object (an object is its own parent) when none of them has it
            if (gotten.TryGetValue(key + "^", out var up))
                foreach (Type needed in up)
                    if (go.GetComponentsInParent<Component>(true).All(c => !needed.IsInstanceOfType(c))) Wire(go.AddComponent(needed), Math.Min(depth, MaxDepth - 1));
            if (gotten.TryGetValue(key + "/", out var below) && depth < MaxDepth + 2)
                foreach (Type needed in below)
                    if (go.GetComponentInChildren(needed, true) == null) Wire(NewObject(needed.Name, go.transform).AddComponent(needed), depth + 1);
        }

        /// <summary>Fields whose component sits on the same object in the scene files (the class finds it there).</summary>
        static readonly (Type owner, string field)[] sameObject =
        {
            (typeof(TextUI), "textUI"),
            (typeof(TerrainFeedbackUI), "followUI"),
            (typeof(SquashPP), "iconImage"),
        };

        /// <summary>Arrays that the scene files fill with so many objects, as the code indexes them up to a count it
        /// holds elsewhere (a food bar's sections: GConfig.foodTurns); for a Transform, the children the code walks.</summary>
        static readonly (Type owner, string field, int length)[] sceneArrays =
        {
            (typeof(StateBarUI), "barSectionImages", 3),
            (typeof(StateBarUI), "barSectionFillImages", 3),
            (typeof(UICounter), "containerTr", 7), // a mark each difficulty up to the chosen one (DifficultyChoice below TUTORIAL)
            (typeof(ProductionArrowUI), "barSectionImages", 3), // a building's production arrow, as the food bar
            (typeof(ProductionArrowUI), "barSectionFillImages", 3),
            (typeof(ProductionArrowUI), "barSectionFillPreviousImages", 3),
            (typeof(BuildingWipStructure), "signs", 6), // a construction's sign for each number of stages left, none to five
            // a map cell's selection frames, the first shown at once
            (typeof(TerrainSelection), "goodSprites", 1),
            (typeof(TerrainSelection), "neutralSprites", 1),
            (typeof(TerrainSelection), "badSprites", 1),
            (typeof(TerrainSelection), "whiteSprites", 1),
            (typeof(RoadController), "RoadSprites", 1), // a road's look by its cell's TerrainDefinition.RoadIndex (0 in the data)
            (typeof(BuildingProductionUI), "inPopUpsDummyTr", 2), // a building's inputs and outputs, two each at most
            (typeof(BuildingProductionUI), "outPopUpsDummyTr", 2),
            (typeof(UnlocksRecapMenu), "Tables", 2), // the unlocks' recap's rows in two tables
        };

        /// <summary>Fills a data asset read from a file: its strings, arrays, lists and [Serializable] classes, and
        /// art placeholders; its references to objects stay as the file has them.</summary>
        public static void FillAsset(ScriptableObject asset) { FillFields(asset, null, MaxDepth, 0); }

        static void FillFields(object target, GameObject owner, int depth, int nesting)
        {
            ReadGameCode();
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target), filled;
                int count = owner == null ? 0 : sceneArrays.FirstOrDefault(a => a.owner == f.DeclaringType && a.field == f.Name).length;
                if (value == null && owner != null && sameObject.Contains((f.DeclaringType, f.Name)))
                    filled = owner.GetComponent(f.FieldType) ?? owner.AddComponent(f.FieldType);
                else if (count > 0 && f.FieldType.IsArray && ((value as Array)?.Length ?? 0) == 0)
                {
                    Array array = Array.CreateInstance(f.FieldType.GetElementType(), count);
                    for (int i = 0; i < count; i++) array.SetValue(Reference(f.FieldType.GetElementType(), f.Name + i, owner, depth), i);
                    filled = array;
                }
                else
                {
                    Type type = castInCode.TryGetValue(f, out Type sub) ? sub : concreteInScene.TryGetValue(f.FieldType, out Type concrete) ? concrete : f.FieldType;
                    filled = Fill(type, f.Name, value, owner, depth, nesting);
                }
                if (!ReferenceEquals(filled, value)) f.SetValue(target, filled);
                // a UIList clones the item placed under it (wired apart: the list is not the container its parts look for)
                if (value == null && filled is UIList items && listItemInCode.TryGetValue(f, out var listed) && depth < MaxDepth)
                {
                    GameObject item = NewObject("item", null, false);
                    items.prefab = (MonoBehaviour)item.AddComponent(listed.item);
                    foreach (Type needed in listed.gotten) item.AddComponent(needed);
                    WireHierarchy(item, depth + 1);
                    item.transform.SetParent(items.transform, false);
                    item.SetActive(true);
                }
                if (value == null && filled is Transform holder)
                    for (int i = holder.childCount; i < count; i++)
                    {
                        // each child that the code walks carries what the code gets from the holder's children
                        GameObject child = NewObject(f.Name + i, holder);
                        if (GottenComponents(target.GetType()).TryGetValue(f.Name + "/", out var each))
                            foreach (Type needed in each) Wire(child.AddComponent(needed), depth + 1);
                    }
                GameObject go = filled as GameObject ?? (filled as Component)?.gameObject;
                if (value == null && nesting == 0 && go != null)
                {
                    AddGotten(go, f.Name, GottenComponents(target.GetType()), depth + 1);
                    if (gottenFromField.TryGetValue(f, out var byOthers)) AddGotten(go, "", byOthers, depth + 1);
                }
            }
        }

        static object Fill(Type type, string name, object value, GameObject owner, int depth, int nesting)
        {
            if (type == typeof(string)) return value ?? "";
            if (type.IsArray) return value ?? Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return value ?? Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value is Object o && o) return value;
                return Reference(type, name, owner, depth);
            }
            if (!type.IsClass || type.IsAbstract || !type.IsDefined(typeof(SerializableAttribute), false) || typeof(Delegate).IsAssignableFrom(type)) return value;
            if (nesting >= 4) return value;
            if (value == null)
            {
                if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                value = Activator.CreateInstance(type, true);
            }
            FillFields(value, owner, depth, nesting + 1);
            return value;
        }

        /// <summary>What an unset reference field gets: null for data assets (ScriptableObjects: the player sets those
        /// it needs from Data/Resources), else a placeholder, a singleton or a new child object.</summary>
        static object Reference(Type type, string name, GameObject owner, int depth)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object)) return null;
            if (owner == null) return typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) ? null : Placeholder(type, name);
            if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform))
            {
                if (depth >= MaxDepth) return null;
                GameObject child = NewObject(name, owner.transform);
                if (IsPrefab(name)) MakePrefab(child);
                return type == typeof(GameObject) ? (object)child : child.transform;
            }
            if (!typeof(Component).IsAssignableFrom(type)) return Placeholder(type, name);
            if (type.IsAbstract) return null;
            if (IsSingleton(type)) return owner.GetComponent(type) != null ? null : Singleton(type, owner); // not itself (TConfig.testConfigScenario)
            // a part's field of its container's type refers to the container it sits in (an image is no container)
            for (Transform up = owner.transform.parent; up != null && !typeof(Graphic).IsAssignableFrom(type); up = up.parent)
                if (up.GetComponent(type) is Component container) return container;
            if (depth >= MaxDepth) return null;
            GameObject go = NewObject(name, owner.transform);
            Component added = go.GetComponent(type) ?? go.AddComponent(type);
            WireHierarchy(go, depth + 1);
            if (IsPrefab(name)) MakePrefab(go);
            return added;
        }

        /// <summary>The prefabs made so far, in order.</summary>
        public static readonly List<GameObject> Prefabs = new List<GameObject>();

        static bool IsPrefab(string fieldName) { return fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0; }

        /// <summary>Makes an object a prefab: out of the scene, as the prefab asset that a "...Prefab" field names
        /// (the code clones it; its clones are active).</summary>
        public static void MakePrefab(GameObject go)
        {
            Prefabs.Add(go);
            bool active = go.activeSelf;
            go.SetActive(false);
            go.transform.SetParent(null, false);
            AssetRegistry.Register("(scene prefabs)/" + go.name, go);
            go.SetActive(active);
        }

        /// <summary>Art and the like (Sprite, Texture, Material, AudioClip, Font...): a blank object of that type.</summary>
        static object Placeholder(Type type, string name)
        {
            if (type.IsAbstract) return null;
            // a second of silence: a clip that plays, and ends, as a sound or a track does
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 1, 1, 1, false);
            ConstructorInfo ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null) return null;
            // The smallest form of each: a 1x1 texture, a material with no shader.
            object[] args = ctor.GetParameters().Select(p => p.ParameterType == typeof(int) ? 1 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            var art = (Object)ctor.Invoke(args);
            art.name = name;
            return art;
        }

        /// <summary>The one instance of a singleton class: the one in a scene, else a new one made here (at the scene's
        /// root when what needs it is a prefab, in no scene).</summary>
        public static Component Singleton(Type type, GameObject owner)
        {
            if (singletons.TryGetValue(type, out var found) && found) return found;
            found = Object.FindObjectsOfType(type, true).OfType<Component>().FirstOrDefault(c => c.gameObject.scene.IsValid());
            if (found == null)
            {
                bool inScene = owner != null && owner.scene.IsValid();
                GameObject go = NewObject(type.Name, inScene ? owner.transform : null);
                found = go.AddComponent(type);
                singletons[type] = found;
                WireHierarchy(go, inScene ? 1 : 0);
            }
            return singletons[type] = found;
        }

        /// <summary>A class with one instance: a static field (or Ref) of its own type, or a MonoSingleton.</summary>
        public static bool IsSingleton(Type type)
        {
            if (singletonTypes.TryGetValue(type, out bool yes)) return yes;
            for (Type t = type.BaseType; t != null && !yes; t = t.BaseType)
                yes = t.IsGenericType && t.GetGenericTypeDefinition().Name.StartsWith("MonoSingleton") && t.GetGenericArguments()[0] == type;
            yes |= type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Any(f => f.FieldType == type || f.FieldType == typeof(Ref<>).MakeGenericType(type));
            return singletonTypes[type] = yes;
        }

        /// <summary>A type Unity serializes: plain values, engine objects, [Serializable] classes and structs, and
        /// one-dimensional arrays and lists of those.</summary>
        static bool Serialized(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && Serialized(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Serialized(type.GetGenericArguments()[0]) && !type.GetGenericArguments()[0].IsArray && !type.GetGenericArguments()[0].IsGenericType;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return !type.IsGenericTypeDefinition;
            if (type.IsInterface || type.IsPointer || typeof(Delegate).IsAssignableFrom(type)) return false;
            return type.IsDefined(typeof(SerializableAttribute), false) || type.IsValueType;
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized];
        /// interfaces and delegates are not serialized.</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldsByType.TryGetValue(type, out var found)) return found;
            ReadGameCode();
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!Serialized(f.FieldType) || (typeof(Object).IsAssignableFrom(f.FieldType) && assignedInCode.Contains(t.IsGenericType ? t.GetGenericTypeDefinition().GetField(f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : f) && !sameObject.Contains((t, f.Name)))) continue;
                    // a reference hidden from the inspector is one nobody set in the scene
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.IsDefined(typeof(HideInInspector), true)) continue;
                    // a field typed by the class's type parameter (T DefaultBtn) is left to each use of the class
                    if (t.IsGenericType && t.GetGenericTypeDefinition().GetField(f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.FieldType.IsGenericParameter == true) continue;
                    list.Add(f);
                }
            return fieldsByType[type] = list.ToArray();
        }
    }
}
