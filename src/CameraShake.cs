/*
 * Shakes a transform around a rest position while shakeDuration is positive, counting it down by
 * elapsed time times decreaseFactor, then returns it to that rest position.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public Transform camTransform;
    public float shakeDuration;
    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1.0f;
    Vector3 originalPos;

    void Awake()
    {
        if(camTransform == null)
        {
            camTransform = GetComponent(typeof(Transform)) as Transform;
        }
    }
    
    void OnEnable()
    {
        // The rest position is captured again on every enable, so each shake is centred on
        // wherever the transform was at that moment.
        originalPos = camTransform.localPosition;
    }

   
    void Update()
    {
        if (shakeDuration > 0)
        {
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
            shakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            shakeDuration = 0f;
            camTransform.localPosition = originalPos;
        }
        
        
    }
}
