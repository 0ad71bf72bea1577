// Stand-in for the Unity engine (UnityEngine.Assertions): Assert, throwing AssertionException on failure as Unity does
// in development builds.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (!IsNullValue(value)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value, string message = null) { if (IsNullValue(value)) Fail("Value was Null", message); }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }

        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }

        static bool IsNullValue(object value) { return value is Object o ? o == null : value == null; }

        static void Fail(string what, string message) { throw new AssertionException("Assertion failure. " + what, message); }
    }

    public class AssertionException : Exception
    {
        readonly string m_UserMessage;
        public AssertionException(string message, string userMessage) : base(message) { m_UserMessage = userMessage; }
        public override string Message { get { return m_UserMessage == null ? base.Message : base.Message + "\n" + m_UserMessage; } }
    }
}
