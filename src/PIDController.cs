/*
 * Returns a steering value as the gain-weighted sum of the error, a smoothed running error sum and
 * the error's change per fixed step; it keeps state, so call it once per fixed step.
 */
using UnityEngine;

public class PIDController : MonoBehaviour {
	private float CTE_old = 0f;
    private float CTE_sum = 0f;
    public float tau_P, tau_I, tau_D;
    public float GetSteerFactorFromPIDController(float CTE) {
      float P_part = tau_P * CTE;
      CTE_sum += Time.fixedDeltaTime * CTE;
      float windowSize = 1000/50; //1000 ms window, PID rate of 50. 
      CTE_sum += (CTE - CTE_sum) / windowSize;
      float I_part = P_part + tau_I * CTE_sum;
      float CTE_diff = (CTE - CTE_old) / Time.fixedDeltaTime;
      float Total = I_part + tau_D * CTE_diff;
      CTE_old = CTE;
      return Total;
    }

}
