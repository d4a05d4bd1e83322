// Stand-in for Rewired's ReInput and Player: input is a state that a test or the example sets through SetAxis/SetButton.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();

        public class PlayerHelper
        {
            private readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                if (!byId.TryGetValue(playerId, out Player player))
                    byId[playerId] = player = new Player();
                return player;
            }
        }

        public class ControllerHelper
        {
            // One mouse shared by every player, as on a single machine.
            public readonly Mouse Mouse = new Mouse();
        }
    }

    public class Player
    {
        private struct ButtonState { public bool pressed; public int changedFrame; }

        private readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private readonly Dictionary<string, ButtonState> buttons = new Dictionary<string, ButtonState>();

        public readonly ControllerHelper controllers = new ControllerHelper();

        private int lastReset;

        // Input set before the last Host.Reset is dropped.
        private void Sync()
        {
            if (Time.resets != lastReset)
            {
                axes.Clear();
                buttons.Clear();
            }
            lastReset = Time.resets;
        }

        public void SetAxis(string actionName, float value)
        {
            Sync();
            axes[actionName] = value;
        }

        // A press or release becomes GetButtonDown/GetButtonUp in the frame after the change.
        public void SetButton(string actionName, bool pressed)
        {
            Sync();
            if (buttons.TryGetValue(actionName, out ButtonState state) && state.pressed == pressed)
                return;
            buttons[actionName] = new ButtonState { pressed = pressed, changedFrame = Time.frameCount };
        }

        public float GetAxis(string actionName)
        {
            Sync();
            return axes.TryGetValue(actionName, out float value) ? value : 0f;
        }

        /// <summary>
        /// Gives the same value as GetAxis in this stub, whereas Rewired's raw value skips the
        /// action's sensitivity and smoothing.
        /// </summary>
        public float GetAxisRaw(string actionName) => GetAxis(actionName);

        public bool GetButton(string actionName) => Button(actionName, out ButtonState state) && state.pressed;

        public bool GetButtonDown(string actionName) =>
            Button(actionName, out ButtonState state) && state.pressed && Time.frameCount == state.changedFrame + 1;

        public bool GetButtonUp(string actionName) =>
            Button(actionName, out ButtonState state) && !state.pressed && Time.frameCount == state.changedFrame + 1;

        private bool Button(string actionName, out ButtonState state)
        {
            Sync();
            return buttons.TryGetValue(actionName, out state);
        }

        public class ControllerHelper
        {
            public Mouse Mouse => ReInput.controllers.Mouse;
            public readonly MapHelper maps = new MapHelper();
        }

        public class MapHelper
        {
            /// <summary>
            /// controllerId is ignored, and the defaults are rebuilt on each call; Rewired gives
            /// the maps that this player has assigned for that controller.
            /// </summary>
            public IEnumerable<ControllerMap> GetMaps(ControllerType controllerType, int controllerId) =>
                DefaultMaps.For(controllerType);
        }
    }
}
