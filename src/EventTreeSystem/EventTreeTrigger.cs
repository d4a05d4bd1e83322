/*
 * Base for parts started by an outside event; it records the input that set the part off on the
 * tree.
 */
using UnityEngine;

namespace EventTreeSystem
{
    public class EventTreeTrigger : EventTreePart
    {
        public EventTreeTrigger() { }
        public virtual void Init() { }

        public virtual void Trigger(InputObject input) { eventTree.currentInput = input; }
    }
}
