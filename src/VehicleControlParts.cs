using UnityEngine;

/// <summary>
/// One wheel of a VehicleControl car: its collider, the tire model that follows it, and whether it
/// is driven, steers, brakes and takes the handbrake.
/// </summary>
[System.Serializable]
public class CarWheel
{
    public WheelCollider collider;
    public Transform tireObj;
    public bool motor;
    public bool steerable;
    public bool brake;
    public bool Ebrake;
}

/// <summary>
/// A wheel with the friction it started with, which the driving assists restore.
/// </summary>
[System.Serializable]
public class WheelData
{
    public CarWheel wheel;
    public WheelFrictionCurve forwardSlip;
    public WheelFrictionCurve sidewaySlip;
}

[System.Serializable]
public class Engine
{
    public AudioClip EngineClip;
    public AudioClip gearShiftClip;
    public AudioClip turboWhistle;
    public float GearShiftClipVolume = 1f;
    public float turboWhistleVolume = 0.5f;
    public float minEngineVolume = 0.2f;
    public float maxEngineVolume = 1f;
    public float IdlePitch = 0.6f;
    public float MaxPitch = 2f;
    public float IdleRPM = 800f;
    public float MaxRPM = 7000f;
    public ParticleSystem[] exhaustFlames;
    public Material brakeMat;
    public Light[] BrakeLights;
    public bool setupWheelParameters = true;
}

[System.Serializable]
public class CollisionFX
{
    public bool useCollisionEffects = true;
    public GameObject collisionParticles;
    public AudioClip[] crashSounds;
    public float minCrashVolume = 0.2f;
    public float maxCrashVolume = 1f;
}

[System.Serializable]
public class Nitro
{
    public AudioClip boostClip;
    public float boostClipVolume = 1f;
    public ParticleSystem[] boostFlames;
}
