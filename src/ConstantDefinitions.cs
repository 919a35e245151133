/// <summary>
/// Shared definitions; the enums below sit beside it.
/// </summary>
public static class ConstantDefinitions
{
}

public enum AbilityType { Passive, Evading, AOE, Melee, Ranged, Leading, Custom }

/// <summary>
/// Easy, the default, brakes and coasts in corners; Standard and Aggressive drift.
/// </summary>
public enum DifficultyMode { Easy, Standard, Aggressive }

public enum Controls { Keyboard }
