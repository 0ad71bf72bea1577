// Stand-in for the Unity engine (UnityEngine): ScriptableObject, a data asset; CreateInstance calls its Awake and
// OnEnable as Unity does.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.SendCreated();
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        internal void SendCreated()
        {
            EngineLoop.Send(this, "Awake");
            EngineLoop.Send(this, "OnEnable");
        }
    }
}
