/*
 * Holds per-vehicle tuning for the AI driver in three groups (cautious driving, coasting, braking
 * and drifting thresholds, and ability and sensor settings) as public fields with no behavior of
 * its own.
 */
using UnityEngine;
using static ConstantDefinitions;

public class VehicleAIAttributes : MonoBehaviour
{
    public AIAbilityBehavior customBehavior;
    #region Cautious Behavior
    /// <summary>
    /// Range only limits inspector edits, here the speed factor to 0..1 and the angle to 0..180.
    /// </summary>
    [Range(0, 1)]
    public float m_CautiousSpeedFactor = 0.05f;
    [Range(0, 180)]
    public float m_CautiousMaxAngle = 50f;
    public float m_CautiousAngularVelocityFactor = 30f;
    #endregion
    #region vehicle brains
    public float speedCautionFactor = 20f; // a factor of 10 kmh. might change by testing
    public float coastThreshold = 50f;
    public float brakeThreshold = 30f;
    public float coastDistanceThreshold = 60f;
    public float driftDistanceThreshold = 60f;
    public float coastCornerThreshold = 50f;
    public float driftNextTwoThreshold = 25f;
    public float spinningAngleThreshold = 80f;
    public float maximumTightCorner = 90f;
    #endregion
    #region abilities
    public AbilityType abilityType = AbilityType.Passive;
    public Vector3 frontSensorPosition = new Vector3(0f, 1.04f, 2.9f);
    public float frontSideSensorPosition = 1.28f; // should be half of width minus 20//
    /// <summary>
    /// Each min and max pair bounds a span that may include negative values, here -20 to 20.
    /// </summary>
    public float minAbilityRange = -20f;
    public float maxAbilityRange = 20f;
    // line of sight for weapons
    public float minTargetingRange = -20f;
    public float maxTargetingRange = 50f;
    public float sensorLength = 5f;
    #endregion
}
