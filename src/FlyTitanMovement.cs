/*
 * Drives the flying boss. It fires curved missiles and rapid bullets as CannonMovement instances,
 * spawns spinning stars, and flashes and shakes its sprite on a hit. It also switches between a
 * lower position and an upper gatling position. Start must run first, because it caches the
 * animator, the sprite material and the shake centre that Update and the other methods use.
 */
using UnityEngine;

public class FlyTitanMovement : MonoBehaviour
{
    public GameObject cannonTemplate;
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
    Animator animator;
    SpriteRenderer spriteRenderer;
    Material characterMaterial;
    bool isShaking = false;
    bool isFlashing = false;
    Vector2 startPos;

    public float shakeAmount = 3.0f;

    private int lastCartingFrame = 0;

    public bool inCartling;
    public Transform downPos;
    public Transform upPos;
    
    public void Start()
    {
        GameObject cur = gameObject;
        animator = cur.GetComponent<Animator>();
        spriteRenderer = cur.GetComponent<SpriteRenderer>();
        // Descends through first children until one holds a SpriteRenderer.
        while (spriteRenderer == null)
        {
            cur = cur.transform.GetChild(0).gameObject;
            spriteRenderer = cur.GetComponent<SpriteRenderer>();
        }
        // Because sharedMaterial is used, the flash setting reaches every renderer that uses this
        // material.
        characterMaterial = spriteRenderer.sharedMaterial;
        // Shake offsets are taken from this position captured at start, and again when
        // SetEnableCartling moves the boss.
        startPos = transform.localPosition;
        characterMaterial.SetFloat("_FlashAmount", 0);

    }

    public void Update()
    {
        if(isShaking)transform.localPosition = startPos+Random.insideUnitCircle*shakeAmount;
    }



    public void FireMissile(float frame,int type)
    {

        animator.Play("TitanFireMissile");
        

        GameObject newCannon = Instantiate(cannonTemplate, spawnPos.position, spawnPos.rotation);

        CannonMovement cm = newCannon.GetComponent<CannonMovement>();
        cm.frame = frame;
        // Each missile's Animator speed is drawn between 0.5 and 1.5.
        newCannon.GetComponent<Animator>().speed = 1f+Random.Range(-0.5f, 0.5f);
        // Type 0 follows control points 1-2-3-4; any other type starts at point 1 but bends
        // through 5, 6 and 7.
        if (type == 0)
        {
            cm.SetControlPoints(controlPoint1, controlPoint2, controlPoint3, controlPoint4);
        }
        else
        {
            cm.SetControlPoints(controlPoint1, controlPoint5, controlPoint6, controlPoint7);
        }

        // Movement starts only now, after the control points and frame are set.
        cm.enableUpdate = true;



        newCannon.SetActive(true);

    }

    public void FlashAndShakeSprite()
    {
        if(!isFlashing)characterMaterial.SetFloat("_FlashAmount", 1);
        else characterMaterial.SetFloat("_FlashAmount", 1);
        isFlashing = !isFlashing;
        
        isShaking = true;
        // After 0.3 seconds, StopFlashAndShakeSprite ends the shake, restores startPos and zeroes
        // the flash.
        Invoke("StopFlashAndShakeSprite", 0.3f);
    }

    public void StopFlashAndShakeSprite()
    {
        isShaking = false;
        isFlashing = false;
        transform.localPosition = startPos;
        characterMaterial.SetFloat("_FlashAmount", 0);
    }

    public void SpawnCarlingBullet(int frame)
    {
        // Nothing spawns outside gatling mode, and shots must be at least 5 frames apart: after a
        // shot at frame 10, frame 13 is skipped and frame 15 fires.
        if (!inCartling || (frame-lastCartingFrame)<5) return;
        lastCartingFrame = frame;
        // Adds up to 0.1 units of random jitter around the spawn point.
        Vector2 circleOffset = Random.insideUnitCircle * 0.1f;
        Vector3 spawnPos = cartlingSpawnPos.position+new Vector3(circleOffset.x,circleOffset.y,0);
        GameObject newCannon = Instantiate(cartlingBulletTemplate, spawnPos, cartlingSpawnPos.rotation);

        CannonMovement cm = newCannon.GetComponent<CannonMovement>();
        cm.frame = frame;
        cm.enableUpdate = true;

        newCannon.GetComponent<Animator>().speed = 1f+Random.Range(-0.5f, 0.5f);
    }

    public void SpawnStarBullet(int frame)
    {
        GameObject star = Instantiate(cartlingStarTemplate, cartlingSpawnPos.position + new Vector3(-0.12f,0,0), Quaternion.Euler(0, 0, 0));
        CartlingStar cs = star.GetComponent<CartlingStar>();
        cs.frame = frame;
        star.SetActive(true);
    }

    public void SetEnableCartling(bool isAble)
    {
        inCartling = isAble;
        if (inCartling)
        {
            transform.position = upPos.position;
            SpawnStarBullet(0);
        }
        else
        {
            SpawnStarBullet(0);
            transform.position = downPos.position;
        }
        // The shake centre is taken after the move, so later shakes and StopFlashAndShakeSprite
        // use the new spot.
        startPos = transform.localPosition;
        animator.SetBool("inGatling", inCartling);
    }

}
