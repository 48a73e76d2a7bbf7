/*
 * Offers each touch to every UI toolkit instance, from the last in the list to the first, and
 * reports whether any handled it. The |= means every instance still gets the touch after one
 * handles it. ToolkitTapHandled fires only when at least one did.
 */
using UnityEngine;

[System.Serializable]
public class UIToolkitFilter : IInputFilter
{
    private bool _Enabled = false;

    public event OnToolkitTapHandled ToolkitTapHandled;

    public bool Enabled {
        get {
            return _Enabled;
        }
        set {
            _Enabled = value;
            if (value) {
                Reset();
            }
        }
    }

    public void Reset()
    {
        // NOP
    }

    public bool Update(GenericTouch touch, float deltaTime)
    {
        if (!_Enabled) {
            return false;
        }

        bool toolkitHandledInput = false;

        // With no UI instance, the result is false and the touch passes on to later filters.
        UI ui = UI.Instance;
        if (ui != null) {
            for (int i = ui.toolkitInstances.Count - 1; i >= 0; i--) {
                toolkitHandledInput |= ui.toolkitInstances[i].UpdateInput(touch);
            }
        }

        if (toolkitHandledInput && ToolkitTapHandled != null) {
            ToolkitTapHandled();
        }
        return toolkitHandledInput;
    }
}
