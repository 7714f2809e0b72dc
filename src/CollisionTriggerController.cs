/*
 * Sits on the player: projectiles call it on a hit to spawn the normal or fever perfect effect at
 * their transform and to pass a combo step to the linked CounterController.
 */
using UnityEngine;

public class CollisionTriggerController : MonoBehaviour
{
    private bool inFever;
    public GameObject perfectNormal;
    public GameObject perfectFever;
    public void SetInFever(bool newState)
    {
        inFever = newState;
    }

    public void SpawnPerfectEffect(Transform trans)
    {
        if (inFever) Instantiate(perfectFever,trans.position,trans.rotation).SetActive(true);
        else Instantiate(perfectNormal,trans.position,trans.rotation).SetActive(true);
    }

    public CounterController cc;
    public void IncreaseComboCounter()
    {
        cc.IncreaseCombo();
    }
}
