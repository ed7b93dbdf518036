using UnityEngine;

public class SmartCamera : MonoBehaviour
{
    public static SmartCamera instance;
    public Vector3 target;
    public float distance = 200;
    // Degrees turned each frame, scaled by autoSpeed.
    public float xAutoSpeed = -0.02f;
    public float autoSpeed = 1;
    public float angle;
    public float heightRatio = 0.5f;
    public float dragSpeed = 5;

    Vector3 targetGoal;
    float distanceGoal, autoSpeedGoal;
    float targetSpeed, distanceSpeed, autoSpeedSpeed;

    void Awake()
    {
        instance = this;
        targetGoal = target;
        distanceGoal = distance;
        autoSpeedGoal = autoSpeed;
    }

    // Each Change* brings its value to the new one over time seconds; a later call replaces the
    // goal.
    public void ChangeAutoSpeed(float speed, float time)
    {
        autoSpeedGoal = speed;
        autoSpeedSpeed = Mathf.Abs(speed - autoSpeed) / time;
    }

    public void ChangeDistance(float distance, float time)
    {
        distanceGoal = distance;
        distanceSpeed = Mathf.Abs(distance - this.distance) / time;
    }

    public void ChangeTarget(Vector3 target, float time)
    {
        targetGoal = target;
        targetSpeed = (target - this.target).magnitude / time;
    }

    void Update()
    {
        autoSpeed = Mathf.MoveTowards(autoSpeed, autoSpeedGoal, autoSpeedSpeed * Time.deltaTime);
        distance = Mathf.MoveTowards(distance, distanceGoal, distanceSpeed * Time.deltaTime);
        target = Vector3.MoveTowards(target, targetGoal, targetSpeed * Time.deltaTime);

        angle += xAutoSpeed * autoSpeed;
        if (GameController.freeCam && Input.GetMouseButton(0))
        {
            angle += Input.GetAxis("Mouse X") * dragSpeed;
        }

        // Orbits the target at its distance, raised by heightRatio of it.
        transform.position = target + new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), heightRatio, -Mathf.Cos(angle * Mathf.Deg2Rad)) * distance;
    }
}
