using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Rigidbody))]
public class CleanerBot : RandomMovementAI {
    public float maxSpeed;
    public float maxRotationSpeed;
    public Rigidbody rb;
    bool rotate;
    float time;
    public float randomizeTimer = 10f;
    float rotationDirection = 1;

    private void Start() {
        StartCoroutine(randomizer());
        rb = GetComponent<Rigidbody>();
    }

    IEnumerator randomizer() {
        while (true) {
            yield return new WaitForSeconds(randomizeTimer); 
            // Values 6 to 9 out of 1 to 9 start five seconds of turning.
            int randomNum = Random.Range(1, 10);
            if (randomNum > 5) {
                rotate = true;
                yield return new WaitForSeconds(5);
                rotate = false;
            } 
        }
    }


    public void Update() {
        if (Application.isPlaying) {
            // when the cleaner bot wants to move forward but is either in the dead zone or its not out of bounds
            if (canGo() && !rotate) {
                rb.velocity = transform.forward * maxSpeed * Time.deltaTime;
                transform.Rotate(Vector3.up * 0);
                time = 0;
            }
            // when the cleaner bot wants to go forward but is either out of bounds or in the dead zone
            else {
                // checks if there's an out of bounce or a dead zone on the right
                if (!notOutOfBounds(right) || !notInDeadZone(right)) {
                    rotationDirection = 1;
                }

                // checks if there's an out of bounce or a dead one on the left
                if (!notOutOfBounds(left) || !notInDeadZone(left)) {
                    rotationDirection = -1;
                }

                time += Time.deltaTime;

                // after 10 seconds it just resets to rotation to 0 
                if (time > 10) {
                    reset();
                }

                // makes the robot rotate right/left depending on the conditions above
                rb.velocity = transform.forward * 0 * Time.deltaTime;
                transform.Rotate(Vector3.up * maxRotationSpeed * rotationDirection * Time.deltaTime);
            }
        }
    }
}
