/*
 * Moves a projectile left at speed and destroys it when targetTime runs out, but only after
 * enableUpdate is set. If SetControlPoints has been called, x still moves linearly while y is read
 * from a cubic Bezier curve, and the projectile turns to follow its path. On its first trigger
 * contact it either reports a hit to the player's CollisionTriggerController and spawns a burst,
 * or interrupts the combo.
 */
using UnityEngine;

public class CannonMovement : MonoBehaviour
{
    public float speed;
    public float targetTime = 5f;
    public GameObject burstTemplate;
    public float frame;

    public bool enableUpdate = false;


    private bool useCurve = false;
    private Vector3 lastPos;
    private Transform control1;
    private Transform control2;
    private Transform control3;
    private Transform control4;
    private double totalLength;
    private bool isAlreadyTrigger = false;

    private void Update()
    {

        
        if (!enableUpdate) return;

        if (!useCurve)
        {
            transform.position -= new Vector3(speed * Time.deltaTime, 0, 0);
        }
        else
        {
            float destPosX = transform.position.x - speed * Time.deltaTime;
            // t is the share of the horizontal span already covered: with control1 at x 10,
            // control4 at x 0 and destPosX 7, t is 1 - 7/10 = 0.3.
            float t = 1f - (float)(Mathf.Abs(destPosX - control4.position.x) / totalLength);
            if (destPosX > control4.position.x)
            {
                Vector3 pos = getCannonBezier(t);
                transform.position = new Vector3(transform.position.x - speed * Time.deltaTime, pos.y, 0);
                // Points the local right axis back toward the previous frame's position.
                transform.right = lastPos - transform.position;
            }
            else
            {
                // Once past control4's x the curve no longer applies, and the projectile keeps
                // moving left at a fixed height.
                transform.position = new Vector3(transform.position.x - speed * Time.deltaTime, transform.position.y, 0);
            }
            lastPos = transform.position;
        }

        
        targetTime -= Time.deltaTime;

        if (targetTime <= 0.0f)
        {
            Destroy(this.gameObject);

        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {

        if (isAlreadyTrigger) return;


        // The flag is set before the tag check, so a first contact with anything other than the
        // player also blocks every later trigger.
        isAlreadyTrigger = true;
        if (collision.gameObject.tag.Equals("Player"))
        {
            CollisionTriggerController ctc = collision.gameObject.GetComponent<CollisionTriggerController>();
            ctc.SpawnPerfectEffect(transform);
            ctc.IncreaseComboCounter();
            GameObject burst = Instantiate(burstTemplate, transform.position -= new Vector3(0.5f, 0, 0.5f), transform.rotation);

            burst.SetActive(true);
            burst.GetComponent<ParticleSystem>().Play();

            Destroy(this.gameObject);

        }
        else
        {
            KianaMoveInEditor.instance.InterruptCombo();
        }
    }

    public void SetControlPoints(Transform trans1, Transform trans2, Transform trans3, Transform trans4)
    {
        this.control1 = trans1;
        this.control2 = trans2;
        this.control3 = trans3;
        this.control4 = trans4;
        // Only the x distance between the end points is kept, since it is the divisor that turns x
        // into t.
        totalLength = Mathf.Abs(trans1.position.x - trans4.position.x);
        lastPos = transform.position;
        useCurve = true;
    }


    private Vector3 getCannonBezier(float t)
    {
        return CalculateCubicBezierPoint(t, control1.position, control2.position, control3.position, control4.position);
    }

    private Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;
        // This is the cubic Bernstein form: t = 0 returns p0 and t = 1 returns p3.
        return uuu * p0 + 3 * uu * t * p1 + 3 * u * tt * p2 + ttt * p3;
    }
    
}
