/*
 * Serializable record of throttle, steering, boost and drift, plus position, rotation and speed as
 * float arrays.
 */
using UnityEngine;

namespace VehicleBehaviour{
  [System.Serializable]
  public class GhostData{
    public float throttle, steering;
    public bool boost;
    public bool drift;
    public float[] position = new float[3];
    public float[] rotation = new float[4];
    public float[] speed = new float[3];
  }
}
