/*
 * Drives a boss sprite: it fires missiles along one of two curved paths, flashes and shakes when
 * hit, and, while in rapid-fire mode, throttles bullet spawns. Missiles and bullets get their
 * frame and update flag set on CannonMovement, and star effects get their frame set on
 * CartlingStar. The shake in Update and the reset after a hit both use startPos as the resting
 * point. SetEnableCartling moves the boss between two anchors and refreshes that resting point.
 */
using UnityEngine;

public class BBLMovement : MonoBehaviour
{
    public GameObject[] cannonTemplates;
    public Transform spawnPos;
    public Transform controlPoint1;
    public Transform controlPoint2;
    public Transform controlPoint3;
    public Transform controlPoint4;

    public Transform controlPoint5;
    public Transform controlPoint6;
    public Transform controlPoint7;

    public GameObject cartlingBulletTemplate;
    public GameObject cartlingStarTemplate;
    public Transform cartlingSpawnPos;
    public float shakeAmount = 0.05f;

    private Animator animator;
    private SpriteRenderer spriteRenderer;
    private Material characterMaterial;
    private bool isShaking = false;
    private bool isFlashing = false;
    private Vector2 startPos;
    private int lastCartingFrame;

    public bool inCartling = false;
    public Transform downPos;
    public Transform upPos;

    // Start is called before the first frame update
    public void Start()
    {
        var child = this.gameObject;
        animator = child.GetComponent<Animator>();
        spriteRenderer = child.GetComponent<SpriteRenderer>();
        // Walks down the first-child chain until a SpriteRenderer is found; if a transform with no
        // children is reached first, GetChild(0) fails.
        while (spriteRenderer == null)
        {
            child = child.transform.GetChild(0).gameObject;
            spriteRenderer = child.GetComponent<SpriteRenderer>();
        }
        // Uses the shared material, so changing _FlashAmount affects every renderer that uses this
        // material.
        characterMaterial = spriteRenderer.sharedMaterial;
        // Shaking offsets from this local position; SetEnableCartling takes it again when it moves
        // the boss.
        startPos = transform.localPosition;

        characterMaterial.SetFloat("_FlashAmount", 0f); // Reset the shader effect to no flashing 
    }

    public void Update()
    {
        if (isShaking)
        {
            // Each frame picks a fresh random offset within shakeAmount of startPos, so with 0.05
            // the boss stays within 0.05 units of its resting point.
            transform.localPosition = startPos + UnityEngine.Random.insideUnitCircle * shakeAmount;
        }
    }

    public void FireMissile(float frame, int type = 0)
    {
        animator.Play("BBL_Attack");
        int index = 0;
        // Type 0 selects template 0 and the path controlPoint1-2-3-4; any other value selects
        // template 1 and the path controlPoint1-5-6-7, so both paths start at controlPoint1.
        if (type == 0)
        {
            index = 0;
        }
        else
        {
            index = 1;
        }
        var newMissile = Instantiate(cannonTemplates[index], spawnPos.position, spawnPos.rotation);
        var move = newMissile.GetComponent<CannonMovement>();
        move.frame = frame;
        // Randomizes the missile's animation speed to somewhere from 0.5 to 1.5.
        newMissile.GetComponent<Animator>().speed = 1.0f + UnityEngine.Random.Range(-0.5f, 0.5f);

        if (type == 0)
        {
            move.SetControlPoints(controlPoint1, controlPoint2, controlPoint3, controlPoint4);
        }
        else
        {
            move.SetControlPoints(controlPoint1, controlPoint5, controlPoint6, controlPoint7);
        }

        move.enableUpdate = true;
        newMissile.SetActive(true);
    }

    public void FlashAndShakeSprite()
    {
        if (!isFlashing)
        {
            characterMaterial.SetFloat("_FlashAmount", 1f); // Activate the flashing white effect
        }
        else
        {
            characterMaterial.SetFloat("_FlashAmount", 1f);
        }

        isFlashing = !isFlashing;

        // Shake effect
        isShaking = true;

        if (animator != null)
        {
            animator.Play("BeAttacked"); // Play the hit animation
        }

        // Stop shaking and flashing after a short duration (0.3 seconds)
        Invoke("StopFlashAndShakeSprite", .3f);
    }

    public void StopFlashAndShakeSprite()
    {
        isShaking = false;
        isFlashing = false;
        // Snaps back to the resting point so the last random shake offset is not left in place.
        transform.localPosition = startPos;
        characterMaterial.SetFloat("_FlashAmount", 0f); // Reset the shader effect to no flashing
    }

    public void SpawnCarlingBullet(int frame)
    {
        // Fires only in rapid mode and at least 5 frames after the last shot; with the last shot
        // at 10, frame 14 is skipped and frame 15 fires. Because lastCartingFrame starts at 0,
        // frames 0 to 4 never fire.
        if (inCartling == false || frame - lastCartingFrame < 5)
        {
            return;
        }
        lastCartingFrame = frame;
        // Jitters the spawn point by up to 0.1 units.
        var offset = UnityEngine.Random.insideUnitCircle * 0.1f;
        var pos = cartlingSpawnPos.position + new Vector3(offset.x, offset.y, 0);
        var newBullet = Instantiate(cartlingBulletTemplate, pos, cartlingSpawnPos.rotation);
        var move = newBullet.GetComponent<CannonMovement>();
        move.frame = frame;
        move.enableUpdate = true;
        newBullet.GetComponent<Animator>().speed = 1.0f + UnityEngine.Random.Range(-0.5f, 0.5f);
    }

    public void SpawnStarBullet(int frame)
    {
        // Places the star 0.12 units left of the spawn point, with no rotation.
        var newStar = Instantiate(cartlingStarTemplate, cartlingSpawnPos.position + new Vector3(-.12f, 0f, 0f)
        , Quaternion.Euler(0, 0, 0));
        var move = newStar.GetComponent<CartlingStar>();
        move.frame = frame;
        newStar.SetActive(true);
    }

    public void SetEnableCartling(bool isAble)
    {
        inCartling = isAble;
        if (inCartling)
        {
            // When entering the mode, the boss moves up before the star spawns; when leaving, the
            // star spawns before the move down. Either way the star appears at the upper spawn
            // point.
            this.transform.position = upPos.position;
            SpawnStarBullet(0);
        }
        else
        {
            SpawnStarBullet(0);
            this.transform.position = downPos.position;
        }
        // Retakes the resting point so later shakes centre on the new position.
        startPos = transform.localPosition;
        animator.SetBool("inGatling", inCartling);
    }
}
