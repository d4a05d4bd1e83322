using UnityEngine;

/// <summary>
/// PID controller: drives a measured value toward a target. The output is clamped to
/// -maxForce..maxForce, and the integral is held inside the same range so it cannot wind up while
/// the output is saturated. Time steps use Time.deltaTime, which is the fixed step inside
/// FixedUpdate.
/// </summary>
[System.Serializable]
public class PID
{
    public float p;
    public float i;
    public float d;
    public float maxForce;

    float integral;
    float lastError;
    bool hasLastError;

    public PID()
    {
    }

    public PID(float p, float i, float d, float maxForce)
    {
        this.p = p;
        this.i = i;
        this.d = d;
        this.maxForce = maxForce;
    }

    public float calcPID(float current, float target)
    {
        float dt = Time.deltaTime;
        float error = target - current;

        float derivative = 0;

        if (dt > 0)
        {
            integral += error * dt;

            // The integral term alone may never exceed maxForce.
            float maxIntegral = Mathf.Abs(maxForce / i);
            integral = Mathf.Clamp(integral, -maxIntegral, maxIntegral);

            // The first call has no previous error, so it gives no derivative kick.
            if (hasLastError)
            {
                derivative = (error - lastError) / dt;
            }
        }

        lastError = error;
        hasLastError = true;

        return Mathf.Clamp(p * error + i * integral + d * derivative, -maxForce, maxForce);
    }
}
