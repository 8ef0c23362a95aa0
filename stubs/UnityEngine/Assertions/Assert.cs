// Stand-in for UnityEngine.Assertions (headless): the scripts only import the namespace; a failed assertion is logged
// as an error, as Unity does by default (raiseExceptions = false), or thrown when raiseExceptions is set.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = false;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogError("Assertion failed: " + message + (userMessage == null ? "" : "\n" + userMessage));
        }

        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null)
        {
            if (value is Object o ? o != null : value != null) Fail("Value was not Null", message);
        }
        public static void IsNotNull(object value, string message = null)
        {
            if (value is Object o ? o == null : value == null) Fail("Value was Null", message);
        }
    }
}
