/*
 * Marks who drives input: the player, the AI, or None (2).
 */
using UnityEngine;

public enum InputControleType
{
    InputPlayer,
    InputAI,
    None
}
