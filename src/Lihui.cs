/*
 * Defines the two values HeiMi and BaiMi.
 */
using UnityEngine;

public enum Lihui
{
    HeiMi,
    BaiMi
}
