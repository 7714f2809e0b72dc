/*
 * Forwards calls to the KianaMoveInEditor on its parent, found in Start, so they can be triggered
 * from this child object.
 */
using UnityEngine;

public class KianaChildHelper : MonoBehaviour
{
    public KianaMoveInEditor kmi;
    private void Start()
    {
        kmi = transform.parent.GetComponent<KianaMoveInEditor>();
    }
    public void ResumeAttackType()
    {
        kmi.ResumeAttackType();
    }

    public void SetUpBoxActive(int isActive)
    {
        kmi.SetUpBoxActive(isActive);
    }
    public void SetDownBoxActive(int isActive)
    {
        kmi.SetDownBoxActive(isActive);
    }
}
