// Stand-in for Unity's Input System: an action bound to control paths, performed in the frame in which
// one of them is pressed (Host.Press, then Host.RunFrame).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Button }

    public class InputAction : IDisposable
    {
        internal static readonly HashSet<string> Pressed = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _bindings = new();
        private bool _enabled;

        public InputAction(InputActionType type) { }

        public void AddBinding(string path) => _bindings.Add(path);
        public void Enable() => _enabled = true;
        public void Dispose() => _enabled = false;
        public bool WasPerformedThisFrame() => _enabled && _bindings.Any(Pressed.Contains);
    }
}
