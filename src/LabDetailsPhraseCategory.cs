/*
 * Fills one emotion's section of a driver's phrase list, creating a LabDetailPhrase for each of
 * the driver's phrases with that emotion that also exists in Laboratory.labPhrases.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabDetailsPhraseCategory : MonoBehaviour
{

    public LabDetailPhrase phrasePrefab;
    public Localization title;
    public ToggleGroup toggleGroup;
    public Transform grid;

    public void Init(Driver driver, Driver.Emotion emotion)
    {
        title.SetPhrase(emotion.ToString());
        bool opened = false;
        bool buttonSelected = false;

        LabDetailPhrase firstSelectedPhrase = null;
        foreach (var ph in driver.driverPhrases)
        {
            if (ph.emotion == emotion && Laboratory.labPhrases.ContainsKey(ph.key))
            {
                LabDetailPhrase phraseItem = CWUtils.Instantiate(phrasePrefab, grid, true);
                phraseItem.Init(ph, this);

                opened = true;

                if (phraseItem.toggle.isOn)
                {
                    buttonSelected = true;
                }

                if (!firstSelectedPhrase)
                {
                    firstSelectedPhrase = phraseItem;
                }
            }
        }

        // A category with no usable phrase destroys itself. Otherwise, if no created toggle came
        // up on, the first one is switched on so the section has a selection.
        if (!opened)
        {
            Destroy(gameObject);
        }
        else
        {
            if (!buttonSelected && firstSelectedPhrase)
            {
                firstSelectedPhrase.toggle.isOn = true;
            }
        }
    }
}
