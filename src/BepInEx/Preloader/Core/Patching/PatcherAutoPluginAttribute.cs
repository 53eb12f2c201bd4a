/*
 * Marks a patcher class with an optional id, name and version. The constructor discards them, and
 * Conditional keeps uses only when CodeGeneration is defined.
 */
using System;

namespace BepInEx.Preloader.Core.Patching
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    [System.Diagnostics.Conditional("CodeGeneration")]
    internal sealed class PatcherAutoPluginAttribute : Attribute
    {
        public PatcherAutoPluginAttribute(string id = null, string name = null, string version = null) { }
    }
}
