/*
 * Moves a star left at a constant speed while spinning it, and removes it after targetTime
 * seconds. Touching the player spawns a perfect effect, adds a combo step and plays a particle
 * burst before the star is destroyed.
 */
using UnityEngine;

public class CartlingStar : MonoBehaviour
{
    public float targetTime = 5f;
    private SpriteRenderer sr;
    public float speed;
    public GameObject burstTemplate;
    public int frame;

    private void Start()
    {
        sr = GetComponent<SpriteRenderer>();
    }


    void Update()
    {
        transform.position -= new Vector3(speed * Time.deltaTime, 0, 0);
        // The 6 degrees are added each frame, not each second, so the spin rate follows the frame
        // rate.
        transform.rotation *= Quaternion.Euler(0f, 0f, 6f);

        targetTime -= Time.deltaTime;

        if (targetTime <= 0.0f)
        {
            Destroy(this.gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Contacts with non-player objects are ignored, and the star keeps flying.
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
    }
}
