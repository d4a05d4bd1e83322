// Stand-in for Rewired's actions and controller maps: a small plain default map of the actions the game names.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum InputActionType { Axis, Button }

    public enum Pole { Positive, Negative }

    public class InputAction
    {
        public InputActionType type;
        public string descriptiveName;
        public string positiveDescriptiveName;
        public string negativeDescriptiveName;
    }

    public class ActionElementMap
    {
        public int actionId;
        public Pole axisContribution;
        public string elementIdentifierName;

        // Keyboard elements are named after their key; other elements have no key.
        public KeyCode keyCode => Enum.TryParse(elementIdentifierName, out KeyCode key) ? key : default;
    }

    public class ControllerMap
    {
        public ControllerType controllerType;
        public List<ActionElementMap> AllMaps = new List<ActionElementMap>();
    }

    public class MappingHelper
    {
        public InputAction GetAction(int actionId) =>
            actionId >= 0 && actionId < DefaultMaps.actions.Count ? DefaultMaps.actions[actionId] : null;
    }

    // The default bindings: each action with its element on the keyboard or the mouse (an axis on
    // the keyboard has a key for each pole).
    internal static class DefaultMaps
    {
        internal static readonly List<InputAction> actions = new List<InputAction>();
        private static readonly List<(ControllerType type, int actionId, Pole pole, string element)> elements =
            new List<(ControllerType, int, Pole, string)>();

        static DefaultMaps()
        {
            Axis("Horizontal", ControllerType.Keyboard, "D", "A");
            Axis("Vertical", ControllerType.Keyboard, "W", "S");
            Axis("Throttle", ControllerType.Keyboard, "W", "S");
            Axis("Stearing", ControllerType.Keyboard, "D", "A");
            Axis("Strafe", ControllerType.Keyboard, "E", "Q");
            Axis("CamHor", ControllerType.Keyboard, "RightArrow", "LeftArrow");
            Axis("CamVert", ControllerType.Keyboard, "UpArrow", "DownArrow");
            Axis("CamY", ControllerType.Keyboard, "PageUp", "PageDown");
            Axis("Mouse X", ControllerType.Mouse, "Mouse Horizontal", null);
            Axis("Mouse Y", ControllerType.Mouse, "Mouse Vertical", null);
            Axis("Scroll", ControllerType.Mouse, "Mouse Wheel", null);
            foreach (string name in new[] { "Fire", "Mouse0", "ShipFireAll" })
                Button(name, ControllerType.Mouse, "Left Mouse Button");
            foreach (string name in new[] { "AltFire", "ShipFireSide" })
                Button(name, ControllerType.Mouse, "Right Mouse Button");
            Button("MouseAim", ControllerType.Mouse, "Middle Mouse Button");
            string[] keys =
            {
                "Use=E", "Escape=Escape", "Sprint=LeftShift", "Turbo=LeftShift", "Crouch=LeftControl",
                "Dash=Space", "KillEngine=X", "MaxSpeed=C", "InertiaDampeners=V", "CruiseMode=R",
                "CombatMode=F", "DockingMode=G", "AutoPilot=Z", "ShieldBoost=T", "FlashLight=L",
                "Hands=H", "Tool 1=Alpha1", "Tool 2=Alpha2", "Switch Tools Left=Q", "Switch Tools Right=E",
                "ToggleMouseLook=Y", "ZoomMinMAx=N", "OpenInventory=I", "OpenDesign=B", "OpenMap=M",
                "OpenJournal=J",
            };
            foreach (string key in keys)
                Button(key.Split('=')[0], ControllerType.Keyboard, key.Split('=')[1]);
            for (int i = 1; i <= 9; i++)
                Button("WeaponGroup" + i, ControllerType.Keyboard, "Alpha" + i);
            for (int i = 1; i <= 5; i++)
                Button("Dialog" + i, ControllerType.Keyboard, "Alpha" + i);
        }

        private static int Add(string name, InputActionType type)
        {
            actions.Add(new InputAction
            {
                type = type, descriptiveName = name,
                positiveDescriptiveName = type == InputActionType.Axis ? name + " +" : null,
                negativeDescriptiveName = type == InputActionType.Axis ? name + " -" : null,
            });
            // Action ids here are list positions in the order the actions were added, so
            // "Horizontal" is 0, rather than the ids that Rewired's editor assigns.
            return actions.Count - 1;
        }

        private static void Axis(string name, ControllerType type, string positive, string negative)
        {
            int id = Add(name, InputActionType.Axis);
            elements.Add((type, id, Pole.Positive, positive));
            if (negative != null)
                elements.Add((type, id, Pole.Negative, negative));
        }

        private static void Button(string name, ControllerType type, string element) =>
            elements.Add((type, Add(name, InputActionType.Button), Pole.Positive, element));

        internal static IEnumerable<ControllerMap> For(ControllerType type)
        {
            var map = new ControllerMap { controllerType = type };
            map.AllMaps.AddRange(elements.Where(e => e.type == type).Select(e =>
                new ActionElementMap { actionId = e.actionId, axisContribution = e.pole, elementIdentifierName = e.element }));
            return map.AllMaps.Count > 0 ? new[] { map } : new ControllerMap[0];
        }
    }
}
