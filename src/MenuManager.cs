/*
 * Character-select menu that cycles through entries, showing one image with its text, and loads a
 * named scene.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class ChaInfo
{
    public string chaInfo;
    public GameObject chaImage;
}

public class MenuManager : MonoBehaviour
{
    public ChaInfo[] cha;
    public int chaNumber = 0;
    public TextMeshProUGUI text;
    public string sceneName;

    public void ChaNumberAdd()
    {
        // Wraps back to entry 0 after the last entry.
        if (chaNumber < cha.Length - 1)
        {
            chaNumber++;
        }
        else
        {
            chaNumber = 0;
        }
        StartCoroutine(ChangeC(chaNumber));
        text.text = cha[chaNumber].chaInfo;
    }

    public void GoNextScene()
    {
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Hides every image and then shows only entry n; all of this runs before the first yield.
    /// </summary>
    IEnumerator ChangeC(int n)
    {
        for (int i = 0; i < cha.Length; i++)
        {
            cha[i].chaImage.SetActive(false);
        }

        cha[n].chaImage.SetActive(true);
        yield return null;
    }
}
