/*
 * Marks a plugin class with an optional id, name and version. The constructor discards them, and
 * Conditional keeps uses only when CodeGeneration is defined.
 */
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    [System.Diagnostics.Conditional("CodeGeneration")]
    internal sealed class BepInAutoPluginAttribute : Attribute
    {
        public BepInAutoPluginAttribute(string id = null, string name = null, string version = null) { }
    }
}
