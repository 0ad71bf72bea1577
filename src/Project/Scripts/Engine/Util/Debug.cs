/*
 * Cat.Debug forwards logging and line drawing to UnityEngine.Debug under the same names. Code
 * inside namespace Cat that writes Debug, such as CSVReader, resolves to this class rather than
 * Unity's. LogIf logs only when its condition is true, and Assert does nothing.
 */
using UnityEngine;

namespace Cat
{
    //Wraps debug functionality in traditional Cat interface
    public class Debug
    {
        /// <summary>
        /// Object resolves to UnityEngine.Object here. The context lets the Unity console highlight
        /// that object when the entry is selected.
        /// </summary>
        public static void Log(object message, Object context)
        {
            UnityEngine.Debug.Log(message, context);
        }
        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }
        /// <summary>
        /// The message is built by the caller even when the condition is false; only the logging is
        /// skipped.
        /// </summary>
        public static void LogIf(bool condition, object message)
        {
            if (condition)
                UnityEngine.Debug.Log(message);
        }

        public static void LogError(object message, Object context)
        {
            UnityEngine.Debug.LogError(message, context);
        }
        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }

        public static void LogWarning(object message, Object context)
        {
            UnityEngine.Debug.LogWarning(message, context);
        }
        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        /// <summary>
        /// With the default duration of 0, the line shows for a single frame.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0.0f)
        {
            UnityEngine.Debug.DrawLine(start, end, color, duration);
        }

        //Unimplemented.  Should be used as replacement for csharp Debug.Assert
        public static void Assert(bool check, string s)
        {

        }
    }
}
