/*
 * Names boss stages: no boss, BBL and HMYJ.
 */
using UnityEngine;

internal enum GameStage
{
    NoBoss,
    BBL,
    HMYJ
};
