// VehicleWatcher.cs
//
// Opens the controller layout once per session when the player starts
// driving, if the config allows it.

using Lc.Common;
using LethalControls.UI;
using UnityEngine;

namespace LethalControls
{
    internal sealed class VehicleWatcher : MonoBehaviour
    {
        private float _next;
        private bool _wasDriving;
        private bool _pending;
        private bool _shownThisSession;

        private void Update()
        {
            // Poll twice a second.
            if (Time.unscaledTime < _next)
            {
                return;
            }
            _next = Time.unscaledTime + 0.5f;
            if (Plugin.Cfg == null || !Plugin.Cfg.AutoOpenInVehicle.Value)
            {
                return;
            }

            ReflectionGuard.Run("Controls.VehicleWatcher", () =>
            {
                // Leaving a game resets all state, so the next game can auto-open the layout once
                // again.
                if (OverlayHost.LocalPlayer() == null)
                {
                    // Out of a game: start over next session.
                    _wasDriving = false;
                    _pending = false;
                    _shownThisSession = false;
                    return;
                }
                if (_shownThisSession)
                {
                    return;
                }

                VehicleController vehicle = ContextDetector.DrivenVehicle();
                bool driving = vehicle != null;
                // Only the transition into driving arms the open; continuing to drive does not
                // re-arm it.
                if (driving && !_wasDriving)
                {
                    _pending = true;
                }
                if (!driving)
                {
                    // Getting out before shifting gear cancels the pending open.
                    _pending = false;
                }
                _wasDriving = driving;

                // Wait until the vehicle is out of park and reverse.
                if (_pending
                    && vehicle != null
                    && vehicle.gear != CarGearShift.Park
                    && vehicle.gear != CarGearShift.Reverse
                    && !OverlayHost.IsOpen)
                {
                    _pending = false;
                    // Set before opening, so the layout is shown at most once per session even if
                    // the open toggle fails.
                    _shownThisSession = true;
                    OverlayHost.ToggleFromHotkey(OverlayKind.Layout);
                }
            });
        }
    }
}
