/*
 * Runs step-by-step tutorials. Each TutorialObject holds a step count and one optional GameObject
 * per step, and ContinueTutor shows the message "tutor_<tutorial>_<step>" along with that step's
 * object. Progress lives in static fields shared by every panel and is saved to PlayerPrefs as
 * last_tutor and last_tutor_step while the tutorial is new. OK advances one step; running out of
 * steps moves on to the next tutorial, and past the last one the panel hides. In battle scenes
 * only tutorial 2 is shown.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class TutorialPanel : MonoBehaviour
{
    public GameObject charPanel;
    public GameObject list;
    public Localization message;
    public Toggle weaponsToggle;

    [Serializable]
    public class TutorialObject
    {
        public int steps = 0;
        public List<GameObject> objects = new List<GameObject>();

        public void Hide()
        {
            foreach (GameObject go in objects)
                if (go)
                    go.SetActive(false);
        }
    }

    public List<TutorialObject> tutorObjects = new List<TutorialObject>();

    /// <summary>
    /// Static, so the position carries over between scenes and panel instances.
    /// </summary>
    private static int currentTutor = 0;
    private static int currentTutorStep = 0;

    public bool isNew
    {
        get
        {
            // True when the saved tutorial is not beyond the current one; replays of earlier
            // tutorials are not saved and stop after their own steps.
            return PlayerPrefs.GetInt("last_tutor", 0) <= currentTutor;
        }
    }

    public bool tutorInBattleViewed
    {
        get
        {
            return PlayerPrefs.GetInt("tutor_battle", 0) == 1;
        }
    }

    void Start()
    {
        if(MatchController.isBattleScene)
        {
            // In battle, only an unviewed tutorial 2 in a car test starts, at step 1; the viewed
            // flag is saved at once, so it appears only once.
            if(!tutorInBattleViewed && MatchController.carTest)
            {
                currentTutor = 2;
                currentTutorStep = 1;
                PlayerPrefs.SetInt("tutor_battle", 1);
                PlayerPrefs.Save();
            }
            else
            {
                return;
            }
        }
        else
        {
            // Outside battle, the saved tutorial and step resume.
            currentTutor = PlayerPrefs.GetInt("last_tutor", 0);
            currentTutorStep = PlayerPrefs.GetInt("last_tutor_step", 0);
        }
        ContinueTutor();
    }

    public void ToggleList()
    {
        charPanel.SetActive(false);
        HideAllObjects();
        list.SetActive(!list.activeSelf);
    }

    public void ShowList()
    {
        charPanel.SetActive(false);
        HideAllObjects();
        list.SetActive(true);
    }

    public void HideAllObjects()
    {
        foreach(var tutorObject in tutorObjects)
        {
            tutorObject.Hide();
        }
    }

    public void StartTutor(int id)
    {
        // Out-of-range ids are ignored; restarting tutorial 2 clears the battle flag so it shows
        // again in the next car test.
        if(tutorObjects.Count > id)
        {
            currentTutor = id;
            currentTutorStep = 0;
            if (id == 2)
            {
                PlayerPrefs.SetInt("tutor_battle", 0);
                PlayerPrefs.Save();
            }
            ContinueTutor();
        }
    }

    public void ContinueTutor()
    {
        if (list)
            list.SetActive(false);

        HideAllObjects();

        // Past the last tutorial, the index is saved as finished and the panel hides.
        if (tutorObjects.Count <= currentTutor)
        {
            PlayerPrefs.SetInt("last_tutor", currentTutor);
            PlayerPrefs.Save();
            charPanel.SetActive(false);
            return;
        }
        // Example: with steps 3, reaching step 3 moves to the next tutorial at step 0, but only if
        // it is new; a replay stops here.
        if (tutorObjects[currentTutor].steps <= currentTutorStep)
        {
            currentTutor++;
            if (isNew)
            {
                currentTutorStep = 0;
                ContinueTutor();
            }
            else
            {
                charPanel.SetActive(false);
            }
            return;
        }
        if (!MatchController.isBattleScene)
        {
            if (currentTutor == 1)
            {
                // Tutorial 1 turns the weapons tab on and notifies its group so the other toggles
                // in it switch off.
                weaponsToggle.isOn = true;
                weaponsToggle.group.NotifyToggleOn(weaponsToggle);
            }
            else if (currentTutor == 2 && currentTutorStep > 0)
            {
                currentTutor++;
                if (isNew)
                {
                    currentTutorStep = 0;
                    ContinueTutor();
                }
                else
                {
                    charPanel.SetActive(false);
                }
                return;
            }
        }
        else
        {
            // In battle, only tutorial 2 is shown.
            if(currentTutor != 2)
            {
                charPanel.SetActive(false);
                return;
            }
        }
        if (isNew)
        {
            PlayerPrefs.SetInt("last_tutor", currentTutor);
            PlayerPrefs.SetInt("last_tutor_step", currentTutorStep);
            PlayerPrefs.Save();
        }
        charPanel.SetActive(true);
        message.SetPhrase("tutor_" + currentTutor + "_" + currentTutorStep);
        // A step with no object, or with a null entry, shows only the message.
        if(tutorObjects[currentTutor].objects.Count > currentTutorStep && tutorObjects[currentTutor].objects[currentTutorStep])
            tutorObjects[currentTutor].objects[currentTutorStep].SetActive(true);
    }

    public void OK()
    {
        currentTutorStep++;
        ContinueTutor();
    }
}
