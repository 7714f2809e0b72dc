/*
 * Tracks the combo count and its display. Each IncreaseCombo updates the text and restarts the
 * timeout. From the second hit on, it also shows the word root plus the normal or fever root, and
 * plays the matching animation.
 */
using UnityEngine;

public class CounterController : MonoBehaviour
{
    public GameObject wordRoot;
    public GameObject normalRoot;
    public GameObject feverRoot;
    public TMPro.TextMeshProUGUI conterText;

    private bool inFever = false;
    private Animator animator = null;
    private int comboCount = 0;

    public float curTime;
    public float targetTime = 5f;

    private void Start()
    {
        animator = GetComponent<Animator>();
        curTime = targetTime;
        InterruptCombo();
    }

    private void Update()
    {
        // The timeout only runs from two hits up, so a single hit never expires by time.
        if(comboCount>1) curTime -= Time.deltaTime;
        // InterruptCombo leaves curTime as it is, so after a timeout it runs again every frame
        // until the next IncreaseCombo restores curTime.
        if(curTime<=0f)InterruptCombo();
    }

    public void SetInFever(bool newState)
    {
        inFever = newState;
    }

    public void IncreaseCombo()
    {
        comboCount++;
        conterText.text = "" + comboCount;

        curTime = targetTime;
        if (comboCount > 1) 
        {
            wordRoot.SetActive(true);
            if (inFever)
            {
                normalRoot.SetActive(false);
                feverRoot.SetActive(true);
                animator.Play("FeverCounterBoom");
            }
            else
            {
                normalRoot.SetActive(true);
                feverRoot.SetActive(false);
                animator.Play("NormalCounterBoom");
            }
           
        }
    }

    public void InterruptCombo()
    {
        comboCount = 0;
        normalRoot.SetActive(false);
        wordRoot.SetActive(false);
        feverRoot.SetActive(false);
    }
    
}
