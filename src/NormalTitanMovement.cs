/*
 * Moves a spawned titan leftward at speed each frame once enableUpdate is set. With no control
 * points it travels in a straight line. After SetControlPoints, its height follows a cubic Bézier
 * curve, driven by how far along x it has moved, and past the last control point it climbs
 * diagonally. It destroys itself when targetTime runs out. On touching a Player-tagged collider,
 * it reports to that object's CollisionTriggerController, spawns two particle effects and destroys
 * itself.
 */
using UnityEngine;

public class NormalTitanMovement : MonoBehaviour
{
    public float speed;
    public GameObject burstTemplate;
    public GameObject starTemplate;
    /// <summary>
    /// Lifetime in seconds, counted down in Update whether or not the curve is in use.
    /// </summary>
    public float targetTime = 5;

    public float frame = 0;
    public bool enableUpdate = false;

    private bool useCurve = false;
    private Vector3 lastPos;

    private Transform control1;
    private Transform control2;
    private Transform control3;
    private Transform control4;

    private double totalLength;

    // Update is called once per frame
    void Update()
    {
        if (!enableUpdate)
        {
            return;
        }

        if (!useCurve)
        {
            transform.position -= new Vector3(speed * Time.deltaTime, 0, 0);
        }
        else
        {
            float xNextPos = transform.position.x - speed * Time.deltaTime;
            // t is x progress along the curve. With totalLength 10 and the next x 4 units short of
            // control4, t = 1 − 0.4 = 0.6. Only the y of the Bézier point is used, while x keeps
            // the constant speed.
            float t = 1 - (float)(Mathf.Abs(xNextPos - control4.position.x) / totalLength);
            
            if(xNextPos > control4.position.x)
            {
                Vector3 targetPos = getCannonBezier(t);
                transform.position = new Vector3(transform.position.x - speed * Time.deltaTime, targetPos.y, 0);
                // Points the right axis back toward the previous position, so the sprite tilts
                // with the slope of its path.
                transform.right = lastPos - transform.position;
            }
            else
            {
                // Past control4's x, it rises as fast as it moves left, on a 45-degree line.
                transform.position = new Vector3(transform.position.x - speed * Time.deltaTime, transform.position.y + speed * Time.deltaTime, 0);
            }

            lastPos = transform.position;
        }

        targetTime -= Time.deltaTime;
        if (targetTime <= 0)
        {
            GameObject.Destroy(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag.Equals("Player"))
        {
            CollisionTriggerController CTC= collision.gameObject.GetComponent<CollisionTriggerController>();
            CTC.SpawnPerfectEffect(transform);
            CTC.IncreaseComboCounter();

            // Each -= in these calls also moves the titan 0.5 left before spawning. The burst
            // therefore appears 0.5 left of the hit point and the star 1.0 left of it.
            GameObject particleBurst = Instantiate(burstTemplate, transform.position -= new Vector3(0.5f, 0, 0), transform.rotation);
            particleBurst.SetActive(true);
            particleBurst.GetComponent<ParticleSystem>().Play();
            GameObject particleStar = Instantiate(starTemplate, transform.position -= new Vector3(0.5f,0,0), transform.rotation);
            particleStar.SetActive(true);
            particleStar.GetComponent<ParticleSystem>().Play();
            GameObject.Destroy(gameObject);
        }
    }

    public void SetControlPoints(Transform trans1,Transform trans2,Transform trans3,Transform trans4)
    {
        control1 = trans1;
        control2 = trans2;
        control3 = trans3;
        control4 = trans4;

        // Only the x span is stored, and Update divides by it, so control1 and control4 need
        // different x values.
        totalLength = Mathf.Abs(trans1.position.x - trans4.position.x);

        // Seeds lastPos so the first curved frame has a previous point to face.
        lastPos = transform.position;
        useCurve = true;
    }

    //设计一个函数获得三次贝塞尔曲线的点
    private Vector3 getCannonBezier(float t)
    {
        return CalculateCubicBezierPoint(t, control1.position, control2.position, control3.position, control4.position);
    }

    /// <summary>
    /// 计算三次贝塞尔曲线上的点
    /// </summary>
    /// <param name="t">当前时间t 0-1</param>
    /// <param name="p0">起点</param>
    /// <param name="p1">控制点1</param>
    /// <param name="p2">控制点2</param>
    /// <param name="p3">终点</param>
    /// <returns></returns>
    private Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // Bernstein form: t = 0 gives p0 and t = 1 gives p3. At t = 0.5 the weights are 1/8, 3/8,
        // 3/8 and 1/8.
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0;
        p += 3 * uu * t * p1;
        p += 3 * u * tt * p2;
        p += ttt * p3;

        return p;
    }
}
