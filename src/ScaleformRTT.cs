/*
 * Subclasses SFRTT without adding members, exposing it under this name.
 */
using Scaleform;

public class ScaleformRTT : SFRTT
{
}
