/*
 * Serializable enum with two connection kinds: Dialog (0) and Trigger (1).
 */
using System;
using UnityEngine;

namespace EventTreeSystem
{
    [Serializable]
    public enum ConnectionType
    {
        Dialog,
        Trigger
    }
}
