// Stand-in for Rewired's controllers: a mouse whose position and buttons a test or the example sets.
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class Controller
    {
        private readonly bool[] buttons;

        public Controller(int buttonCount) { buttons = new bool[buttonCount]; }

        public void SetButton(int index, bool pressed) => buttons[index] = pressed;

        public bool GetAnyButton() => buttons.Any(b => b);
    }

    public class Mouse : Controller
    {
        public Mouse() : base(3) { }

        public Vector2 screenPosition { get; set; }
    }
}
