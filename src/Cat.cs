/*
 * A gadget drawn as a cat whose pupils follow the cursor and whose mouth opens on a press. Start
 * staggers its child animators by a random pause. Update moves the pupils every frame when the
 * cursor is within 6 world units; otherwise it moves them toward a random point every one to four
 * seconds. A press on a selected cat shows the mouth, and each release hides it one second later.
 */
using System.Collections;
using UnityEngine;


public class Cat : Gadget
{
    public GameObject pupils;
    public GameObject mouth;

    private Vector3 initialPupilsLocalPos;
    private float watchRndDirectionTimer;
    private float watchRndDirectionTime;
    
    protected override void Start()
    {
        base.Start();
        initialPupilsLocalPos = pupils.transform.localPosition;
        // The int overload excludes 5, so the first glance comes after 1 to 4 seconds.
        watchRndDirectionTime = Random.Range(1, 5);

        Animator[] animators = GetComponentsInChildren<Animator>();
        StartCoroutine(PauseAnimators(animators));

        mouth.SetActive(false);
    }

    void Update()
    {
        Pupils();
    }

    protected override void OnMouseLeftDown()
    {      
        // atver muti
        if (Selected)
            OpenMouth();
    }
    protected override void OnMouseLeftUp()
    {
        base.OnMouseLeftUp();

        CloseMouthAfterTime(1);
    }
    private IEnumerator PauseAnimators(Animator[] animators)
    {
        float[] originalSpeeds = new float[animators.Length];
        for (int i = 0; i < animators.Length; i++)
        {
            originalSpeeds[i] = animators[i].speed;
            animators[i].speed = 0f;
        }

        // Every animator waits the same random time, so cats spawned together do not animate in
        // step.
        yield return new WaitForSeconds(Random.Range(0f, 2f));

        for (int i = 0; i < animators.Length; i++)
        {
            animators[i].speed = originalSpeeds[i];
        }
    }
    private void OpenMouth()
    {
        // Cancelling a close scheduled by an earlier release keeps the mouth open for the whole
        // new press.
        CancelInvoke("CloseMouth");
        mouth.SetActive(true);
    }
    private void CloseMouthAfterTime(float timer)
    {
        // Unity's null check is also true for a destroyed component, so a destroyed cat schedules
        // nothing.
        if (this != null && gameObject != null)
        {
            Invoke("CloseMouth", timer);
        }
    }
    private void CloseMouth()
    {
        mouth.SetActive(false);
    }
    private void Pupils()
    {
        Vector3 target = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if ((target - transform.position).magnitude < 6)
        {            
            FollowTarget(pupils, target, 0.15f * gameObject.transform.localScale.x, 0.65f);
        }
        else
        {
            watchRndDirectionTimer += Time.deltaTime;
            if (watchRndDirectionTimer > watchRndDirectionTime)
            {
                watchRndDirectionTimer = 0;
                watchRndDirectionTime = Random.Range(1, 5);
                // Called once per interval, so the pupils take a single 65% step toward a point
                // with x in -9..8 and y in -5..4.
                FollowTarget(pupils, new Vector3(Random.Range(-9, 9), Random.Range(-5, 5), 0), 0.15f * gameObject.transform.localScale.x, 0.65f);
            }
        }
    }
    private void FollowTarget(GameObject obj, Vector3 targetPos, float maxOffset, float smoothSpeed)
    {
        targetPos.z = obj.transform.position.z;// Keep the target's Z position unchanged
        Vector3 parentPos = transform.position;
        Vector3 directionToTarget = targetPos - parentPos;// Vector padrā no parenta --> target
        // Example: a target 5 units away with maxOffset 0.15 is shortened to a 0.15 step in the
        // same direction.
        if (directionToTarget.magnitude > maxOffset)
        {
            directionToTarget = directionToTarget.normalized * maxOffset;// Esam klāt
        }
        
        // Initial pupils' local position (relative to the parent)
        Vector3 initialLocalPos = transform.TransformVector(initialPupilsLocalPos); // Saglabājam pupiļu local pos pēc visām rotācijām (lai turētos pareizajā vietā)
        Vector3 desiredPos = parentPos + initialLocalPos + directionToTarget;// Calculate the target position within the allowed range
        obj.transform.position = Vector3.Lerp(obj.transform.position, desiredPos, smoothSpeed);// Smoothly move the pupils towards the target position
    }
}
