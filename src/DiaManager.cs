/*
 * Steps through a list of dialogue entries, showing each entry's text in that entry's color and
 * switching between two portrait objects based on its Lihui value. Start shows the first entry at
 * once. NextDia advances the index and types the next text one letter at a time in a coroutine,
 * playing a sound for each letter. Clicks are ignored while typing is in progress. Past the last
 * entry, the next button is hidden and the start button is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using TMPro;

public class DiaManager : MonoBehaviour
{
    public List<MiniDia> dia = new List<MiniDia>();
    public TextMeshProUGUI textUI;
    public int textNumber;
    public GameObject nextB;
    public GameObject StartB;
    public GameObject liHuiHei;
    public GameObject liHuiBai;
    AudioSource audioSource;
    public AudioClip pressClip;
    public AudioClip wordClip;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();

        nextB.SetActive(true);
        StartB.SetActive(false);
        textNumber = 0;
        // dia must hold at least one entry, because index 0 is read directly here.
        textUI.color = dia[textNumber].color;
        textUI.text = dia[textNumber].wenAn;
        if (dia[textNumber].liHui == Lihui.BaiMi)
        {
            liHuiBai.SetActive(true);
            liHuiHei.SetActive(false);
        }
        else
        {
            liHuiHei.SetActive(true);
            liHuiBai.SetActive(false);
        }
    }
    /// <summary>
    /// Set for as long as TypeSentence runs. This keeps a click from starting a second typing
    /// coroutine on the same text object.
    /// </summary>
    bool inTyping;
    public void NextDia()
    {
        if(inTyping)
        {
            return;
        }
        // With 3 entries the valid indices are 0 to 2. From index 2 the else branch runs, and the
        // index stays at 2.
        if (textNumber < dia.Count - 1)
        {
            textNumber++;
            ShowLiHui(textNumber);
            textUI.color = dia[textNumber].color;
            StartCoroutine(TypeSentence(dia[textNumber].wenAn));
        }
        else
        {
            nextB.SetActive(false);
            StartB.SetActive(true);
        }
        // Runs on both branches, so on the last entry the portrait for the unchanged index is
        // applied again.
        if (dia[textNumber].liHui == Lihui.BaiMi)
        {
            liHuiBai.SetActive(true);
            liHuiHei.SetActive(false);
        }
        else
        {
            liHuiHei.SetActive(true);
            liHuiBai.SetActive(false);
        }
    }

    IEnumerator ShowLiHui(int number)
    {
        for(int i = 0; i <dia.Count; i++)
        {
        }
        yield return null;
    }
    IEnumerator TypeSentence(string sentence, AudioClip aud = null)
    {
        inTyping = true;
        textUI.text = "";
        foreach (char letter in sentence.ToCharArray())
        {
            textUI.text += letter;
            audioSource.volume = 1;
            audioSource.PlayOneShot(wordClip);
            // At 0.05 s per character, a 20-character line takes about 1 s to type out.
            yield return new WaitForSeconds(0.05f);
        }
        inTyping = false;
    }
}

[System.Serializable]
public class MiniDia
{
    public Lihui liHui;
    public string wenAn;
    public Color color;
}
