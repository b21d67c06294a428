/*
 * Defines the driver character. It listens to the vehicle's move, stop and damage events to switch
 * between idle, forward, backward, damage and talking sprites. For the local player it picks the
 * phrases to offer, collects its laughs, and registers them with MatchController. Talk shows a
 * localized speech bubble, plays its audio and shows the talking sprite; timers then close the
 * bubble and restore the movement sprite. Remote players' sprites are driven from velocity in
 * Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class Driver : CharacterBase
{
    /// <summary>
    /// The horizontal speed above which a remote vehicle counts as moving.
    /// </summary>
    public float moveSimulationTreshhold = 1;
    public string prefix = string.Empty;

    // Спрайтовая анимация
    public SpriteRenderer sprite;
    public Sprite idle, fwd, bwd, dmg, say;
    [HideInInspector]
    // Список фраз
    public List<Phrase> driverPhrases = new List<Phrase>();

    // Реплики
    public Canvas canvas;
    private DriverSpeach speach;
    private List<Phrase> laughts = new List<Phrase>();

    // Аварии
    private bool talkingOrDamaged;
    /// <summary>
    /// Zero means idle; the sign together with the facing picks the forward or backward sprite.
    /// </summary>
    private float lastDir;

    // Настройка фраз
    [System.Serializable]
    public class Phrase
    {
        public Emotion emotion;
        public string key;
        public string audio;
        public Phrase(Emotion emotion)
        {
            this.emotion = emotion;
        }
    }

    // Эмоции со своими технями
    public enum Emotion
    {
        Greeting, Complacency, Laugh, Surprise, Threat
    }


    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        if (vehicle.vPlayer)
        {
            vehicle.vPlayer.OnMove += OnMove;
            vehicle.vPlayer.OnStop += OnStop;
            vehicle.vPlayer.driver = this;
            vehicle.vPlayer.OnDamage += OnDamaged;

            if (vehicle.vPlayer.player != null && vehicle.vPlayer.player.IsLocal)
            {
                List<Phrase> chosenPhrases =new List<Phrase>();
                string key = Laboratory.GetLabItemKey(slot.GetName());
                // Если установлены индивидуальные фразы
                if (Hangar.currentCar["settings"].ContainsKey("phrases") && Hangar.currentCar["settings"]["phrases"].ContainsKey(key))
                {
                    var phrases = Hangar.currentCar["settings"]["phrases"][key];
                    // Only phrases listed in the car settings that are known to the lab and
                    // present in driverPhrases are used, and laughs are excluded here.
                    for(int i = 0; i < phrases.Count; i++)
                    {
                        string phraseKey = phrases[i].ToString();
                        if (Laboratory.labPhrases.ContainsKey(phraseKey))
                        {
                            var phrase = GetPhrase(phraseKey);

                            if (phrase != null)
                            {
                                if (phrase.emotion != Emotion.Laugh)
                                {
                                    chosenPhrases.Add(phrase);
                                }
                            }
                        }
                    }

                    // The first laugh is then appended, so a custom list carries exactly one laugh
                    // when the driver has any.
                    foreach (Phrase p in driverPhrases)
                    {
                        if (p.emotion == Emotion.Laugh)
                        {
                            chosenPhrases.Add(p);
                            break;
                        }
                    }
                }
                else // иначе - одно на каждую эмоцию
                {
                    // Goes through emotions in enum order, taking the first owned phrase for each;
                    // an emotion with no owned phrase is skipped.
                    foreach (Emotion emotion in System.Enum.GetValues(typeof(Emotion)))
                    {
                        foreach (Phrase p in driverPhrases)
                        {
                            if (p.emotion == emotion && Hangar.IsOwnedPhrase(p.key))
                            {
                                chosenPhrases.Add(p);
                                break;
                            }
                        }
                    }
                }

                // Заполняю смешки для триггера
                laughts = new List<Phrase>();
                // All laughs are gathered, owned or not, for GetRandomLaught.
                foreach (Phrase p in driverPhrases)
                {
                    if (p.emotion == Emotion.Laugh)
                    {
                        laughts.Add(p);
                    }
                }

                // Регистрирую фразы драйвера в мач контроллер, чтобы была возможность говорить
                MatchController.RegisterPhrases(chosenPhrases, this);
            }

            // Player and admin vehicles lose the driver's colliders; other vehicles keep them.
            transform.RemoveComponents<Collider2D>();
        }
        else if (vehicle.vAdmin)
        {
            vehicle.vAdmin.OnMove += OnMove;
            vehicle.vAdmin.OnStop += OnStop;

            transform.RemoveComponents<Collider2D>();

        }

        // On a new driver lastDir is already 0, so this call changes nothing.
        OnStop();

        base.Construct(vehicle, slot);
    }

    public override void RemoveUnnecessaryComponents()
    {
        if (canvas)
        {
            Destroy(canvas.gameObject);
        }

        base.RemoveUnnecessaryComponents();
    }

    /// <summary>
    /// Left empty, so the driver's sorting orders stay as they are.
    /// </summary>
    public override void SetSortingOrders()
    {

    }

    public override SpriteRenderer[] GetRenderers()
    {
        // A destroyed driver returns an empty array, so the callers' loops do nothing.
        if (!this)
        {
            return new SpriteRenderer[0];
        }

        return base.GetRenderers();
    }

    // При движении...
    void OnMove(float dir)
    {
        // The sprite is updated only when the direction value actually changes.
        if (lastDir != dir)
        {
            lastDir = dir;
            SetMovingSprite();
        }
    }

    void OnStop()
    {
        if (lastDir != 0)
        {
            lastDir = 0;
            SetMovingSprite();
        }
    }

    void SetMovingSprite()
    {
        if (!this)
        {
            return;
        }

        if (!transform || !vehicle)
        {
            return;
        }

        if (!talkingOrDamaged)
        {
            foreach (SpriteRenderer sr in GetRenderers())
            {
                if (sr)
                {
                    // This is (facing Left) XOR (lastDir < 0). Facing Right with lastDir 1 gives
                    // bwd; facing Right with -1 gives fwd; facing Left with 1 gives fwd.
                    sr.sprite = lastDir == 0 ? idle : vehicle.direction == VehicleOrientation.Left ^ lastDir < 0 ? fwd : bwd;
                }
            }
        }
    }

    Phrase GetPhrase(string key)
    {
        foreach (Phrase phrase in driverPhrases)
        {
            if (phrase.key == key)
            {
                return phrase;
            }
        }

        return null;
    }

    public Phrase GetRandomLaught()
    {
        // Random.Range with ints excludes the upper bound. On an empty list the indexer throws,
        // which is the state for non-local drivers.
        return laughts[Random.Range(0,laughts.Count)];
    }

    protected override void Update()
    {
        base.Update();

        if (CanUpdate())
        {
            if (vehicle.vPlayer)
            {
                // For remote or player-less vehicles, x velocity is negated when not facing Right;
                // speeds at or below the threshold count as stopped.
                if (vehicle.vPlayer.player == null || vehicle.vPlayer.player.IsLocal == false)
                {
                    var velocity = vehicle.GetComponent<Rigidbody2D>().velocity.x;

                    if (Mathf.Abs(velocity) > moveSimulationTreshhold)
                    {
                        OnMove(vehicle.direction != VehicleOrientation.Right ? velocity * -1 : velocity);
                    }
                    else
                    {
                        OnStop();
                    }
                }
            }
        }
    }

    public virtual void Talk(string phrase)
    {
        if (canvas)
        {
            // Only one bubble exists at a time; the previous one is destroyed.
            if (speach)
            {
                Destroy(speach.gameObject);
            }

            speach = GameSettings.DriverSpeachPrefab.Instantiate<DriverSpeach>(canvas.transform, true, true, true);

            speach.text.text = Localization.Get(phrase);
            // The text is mirrored with an x scale of -1 whenever direction differs from
            // initialDirection.
            speach.text.transform.localScale = new Vector3((direction != initialDirection) ? -1 : 1, 1, 1);

            canvas.gameObject.SetActive(true);
            // Repeated talk restarts the timers instead of stacking them.
            CancelInvoke("ClosePhrase");
            Invoke("ClosePhrase", GameSettings.SpeechExpirationTime);

            Phrase p = GetPhrase(phrase);

            if (p != null && !string.IsNullOrEmpty(p.audio))
            {
                // The audio clip is loaded from Resources under "Speech/" plus the phrase's audio
                // name.
                SoundManager.Play(Resources.Load<AudioClip>("Speech/" + p.audio), 0.8f);
            }

            if (say)
            {
                talkingOrDamaged = true;

                foreach (SpriteRenderer sr in GetRenderers())
                {
                    sr.sprite = say;
                }

                CancelInvoke("SetTalkingOrDamagedFalse");
                Invoke("SetTalkingOrDamagedFalse", GameSettings.SpeechExpirationTime);
            }
        }
    }

    // Закрыть окно с репликой
    public virtual void ClosePhrase()
    {
        Resources.UnloadUnusedAssets();
        if (speach)
        {
            Destroy(speach.gameObject);
        }
        // Hides the canvas that Talk activated.
        canvas.gameObject.SetActive(false);
    }

    // Какая-то авария
    public virtual void OnDamaged(VehicleBase vehicle)
    {
        if (!this)
        {
            return;
        }

        if (dmg)
        {
            talkingOrDamaged = true;
            foreach (SpriteRenderer sr in GetRenderers())
            {
                if (sr)
                {
                    sr.sprite = dmg;
                }
            }
            // The timer is restarted, so repeated hits keep the damage sprite until 2 seconds
            // after the last one.
            CancelInvoke("SetTalkingOrDamagedFalse");
            Invoke("SetTalkingOrDamagedFalse", 2); // всю анимацию не проиграть, а костыль-флаг уже выставляется
        }
    }

    public virtual void SetTalkingOrDamagedFalse()
    {
        talkingOrDamaged = false;
        // Restores the movement sprite for the current lastDir.
        SetMovingSprite();
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        // A new empty dictionary is returned without calling the base, so the driver lists no
        // parameters.
        return new Dictionary<string, string>();
    }
}
