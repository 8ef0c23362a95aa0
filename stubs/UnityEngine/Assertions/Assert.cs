// Stand-in for UnityEngine.Assertions (headless): the scripts only import the namespace.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
    }
}
