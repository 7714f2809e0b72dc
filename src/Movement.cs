/*
 * Names input and action start/end events for player movement.
 */
using UnityEngine;
using UnityEngine.UI;

enum Movement
{
    HPressed,
    JPressed,
    JumpStart,
    JumpEnd,
    RollStart,
    RollEnd,
    ShieldStart,
    ShieldEnd
}
