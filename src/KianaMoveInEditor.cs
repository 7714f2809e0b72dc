/*
 * Drives the player character through a scene timed by a PlayableDirector, whose time in seconds
 * is turned into frames at 60 per second. Three seconds after Start, a per-scene event script is
 * loaded into a queue of (frame, EnermyType) pairs and the director starts playing. FixedUpdate
 * compares the queue head against the current frame and reacts: it spawns cannons, fires boss
 * missiles, changes the boss stage, plays timelines or swaps the character's look. Touches on the
 * right or left quarter of the screen call LowMovement or HighMovement, which move the character
 * and briefly enable a hit box. During boss phases those calls strike the current boss and add to
 * the combo instead. A simulated gravity pulls the character back to lowPos between taps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using UnityEngine.Networking;

public class KianaMoveInEditor : MonoBehaviour
{
    private Animator animator;
    private int lastframe = -1;
    public PlayableDirector pd;

    public GameObject cannonLowSpawnPos;
    public GameObject cannonHighSpawnPos;
    public GameObject cannonGroundSpawnPos;
    public GameObject[] cannonTemplates;

    public Transform lowPos;
    public Transform highPos;

    public BoxCollider2D upBox;
    public BoxCollider2D downBox;

    //芭芭拉
    public BBLMovement flyBBLMovement;
    public BBLMovement flyHMYJMovement;
    public GameObject titanTemplate;

    [Header("芭芭拉动画")]
    [Header("芭芭拉进场动画")]
    public PlayableDirector flyBBLEnter;
    [Header("芭芭拉挨打进场")]
    public PlayableDirector KOFlyBBLStart;
    [Header("芭芭拉挨打退场")]
    public PlayableDirector KOFlyBBLEnd;
    public CameraShake cameraShake;

    //黑米哥
    [Header("黑米游姬动画")]
    [Header("黑米游姬进场动画")]
    public PlayableDirector flyHMYJEnter;
    [Header("黑米游姬挨打进场")]
    public PlayableDirector KOFlyHMYJStart;
    [Header("黑米游姬挨打退场")]
    public PlayableDirector KOFlyHMYJEnd;

    //完美！粒子特效
    public GameObject perfectNormal;
    public GameObject perfectFever;

    public Animator kianaWithHat;
    public GameObject kianaWithHatSpriteMesh;
    public Animator kianaNoHat;
    public GameObject kianaNoHatSpriteMesh;
    public Animator kianaNacl;
    public GameObject kianaNaclSpriteMesh;

    public FlyTitanMovement energyPointMovement;
    public PlayableDirector finalSceneChange;
    public PlayableDirector finalBossFightPlay;
    public PlayableDirector finishPlay;

    //Combo计数器
    public CounterController comboCounter;

    //CollisionTriggerScript
    public CollisionTriggerController ctc1;
    public CollisionTriggerController ctc2;

    //HenSin
    public GameObject kianaHenShin;

    //读指令使用
    Dictionary<float, int> executeDict;
    /// <summary>
    /// Created in Start, filled by ReadFileToControlDict and saved by WriteControlDictToFile. Those
    /// methods therefore need Start to have run first.
    /// </summary>
    private Queue<(float, Movement)> controlList;

    //读指令使用
    private Queue<(float, EnermyType)> enermyList;

    private bool enableGravity = true;

    /// <summary>
    /// Although named as a distance, this is a y coordinate: lowPos.y plus half the gap to highPos.
    /// For example, a low y of -2 and a high y of 4 give -2 + 3 = 1.
    /// </summary>
    private double halfDistance;

    private GameStage gameStage;
    private bool inAttackingBoss;
    private bool inFever;
    private bool inShield;

    /// <summary>
    /// Seconds a hit box stays enabled after each activation.
    /// </summary>
    private float boxAliveTime = 0.2f;

    /// <summary>
    /// Time.time when gravity last switched from off to on. The fall distance grows with the time
    /// elapsed since then.
    /// </summary>
    private double gravityStartCalcTime;

    //控制指令是否可以执行
    private bool isReadTriggered = false;
    public BBLMovement currentBoss;
    public bool enableGamePlay;
    private Coroutine UpBoxCoroutine;
    private Coroutine DownBoxCoroutine;

    /// <summary>
    /// Set in Awake, so whichever instance woke last is the one stored.
    /// </summary>
    public static KianaMoveInEditor instance;

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        executeDict = new Dictionary<float, int>();
        halfDistance = lowPos.position.y + (Math.Abs(highPos.position.y - lowPos.position.y)) / 2f;
        SetEnableGravity(true);

        // Replaced later by the WithHatToNoHat event, PlayerChangedToNacl or SetNewAnimator.
        animator = kianaWithHat;

        currentBoss = flyBBLMovement;

        controlList = new Queue<(float, Movement)>();
        enermyList = new Queue<(float, EnermyType)>();

        // When enableGamePlay is false, the timeline never starts and the event queue stays empty.
        if (enableGamePlay)
        {
            StartCoroutine(StartGamePlay());
        }
    }

    IEnumerator StartGamePlay()
    {
        yield return new WaitForSeconds(3f);
        ReadFileToEnermyDict();
        isReadTriggered = true;
        pd.Play();
    }

    // Update is called once per frame
    void Update()
    {
        foreach(Touch touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Began)
            {
                // Only new touches count. Screen.width / 4 is integer division, so a width of 1080
                // gives 270 and 810. A touch beyond x 810 goes low, one below 270 goes high, and
                // the middle half is ignored.
                if (touch.position.x > (Screen.width / 4) * 3)
                {
                    LowMovement();
                }else if (touch.position.x < Screen.width / 4)
                {
                    HighMovement();
                }
            }
        }
    }

    void FixedUpdate()
    {
        // Converts timeline seconds to frames, so 27.5 s becomes frame 1650. The boss gets the
        // truncated integer frame every fixed step.
        float frame = (float)pd.time * 60f;
        currentBoss.SpawnCarlingBullet((int)frame);

        //读取generated指令
        if (isReadTriggered)
        {
            if(enermyList != null && enermyList.Count > 0)
            {
                (float, EnermyType) peek = enermyList.Peek();
                float distance = frame - peek.Item1;
                // An event fires from 0.3 frames before its frame up to 3 frames after it. An
                // event at 1667 fires while the frame is between 1666.7 and 1670. Between 3 and 4
                // frames late it just waits, and past 4 it is dropped unrun. At most one event is
                // handled per step.
                if (distance > -0.3f && distance < 3f)
                {
                    EnermyType enermyType = peek.Item2;
                    switch (enermyType)
                    {
                        case EnermyType.LowCannon:
                            // Low and high cannon events spawn real cannons only when no boss is
                            // present. In a boss stage they become missiles from the current boss,
                            // and index 1 marks the high variant.
                            switch (gameStage)
                            {
                                case GameStage.NoBoss:
                                    SpawnCannon(cannonLowSpawnPos.transform, frame);
                                    break;
                                case GameStage.BBL:
                                    currentBoss.FireMissile(frame);
                                    break;
                                case GameStage.HMYJ:
                                    currentBoss.FireMissile(frame);
                                    break;
                            }
                            break;
                        case EnermyType.HighCannon:
                            switch (gameStage)
                            {
                                case GameStage.NoBoss:
                                    SpawnCannon(cannonHighSpawnPos.transform, frame, 1);
                                    break;
                                case GameStage.BBL:
                                    currentBoss.FireMissile(frame, 1);
                                    break;
                                case GameStage.HMYJ:
                                    currentBoss.FireMissile(frame, 1);
                                    break;
                            }
                            break;
                        case EnermyType.GroundCannon:
                            // Ground cannons ignore the stage and always spawn.
                            SpawnCannon(cannonGroundSpawnPos.transform, frame);
                            break;
                        case EnermyType.FlyBBLEnter:
                            currentBoss = flyBBLMovement;
                            flyBBLEnter.Play();
                            gameStage = GameStage.BBL;
                            break;
                        case EnermyType.KOFlyBBLEnter:
                            // Gravity off plus inAttackingBoss turns taps into boss hits until
                            // ResumeFromAttackingBoss clears the flag.
                            SetEnableGravity(false);
                            KOFlyBBLStart.Play();
                            inAttackingBoss = true;
                            break;
                        case EnermyType.KOFlyBBLExit:
                            KOFlyBBLEnd.Play();
                            break;
                        case EnermyType.CartlingStart:
                            currentBoss.SetEnableCartling(true);
                            break;
                        case EnermyType.CartlingEnd:
                            currentBoss.SetEnableCartling(false);
                            break;
                        case EnermyType.WithHatToNoHat:
                            //从有帽子变到没帽子
                            kianaHenShin.SetActive(true);
                            kianaHenShin.GetComponent<ParticleSystem>().Play();
                            kianaWithHatSpriteMesh.SetActive(false);
                            kianaNoHatSpriteMesh.SetActive(true);
                            animator = kianaNoHat;
                            break;
                        case EnermyType.NoHatToNacl:
                            //一直起跳，停留在空中
                            animator.speed = 0.3f;
                            animator.SetBool("isJumping", true);
                            finalSceneChange.Play();
                            //从没帽子变到帽子和包
                            break;
                        case EnermyType.FinalEnergyFight:
                            finalBossFightPlay.Play();
                            inAttackingBoss = true;
                            break;
                        case EnermyType.FinalEnergyExit:
                            finishPlay.Play();
                            break;
                        case EnermyType.FlyHMYJEnter:
                            currentBoss = flyHMYJMovement;
                            // The null checks let this event run even when these directors are
                            // unassigned.
                            if(flyHMYJEnter != null)
                            {
                                flyHMYJEnter.Play();
                            }
                            if(KOFlyBBLEnd != null)
                            {
                                KOFlyBBLEnd.Play();
                            }                            
                            gameStage = GameStage.HMYJ;
                            break;
                        case EnermyType.KOFlyHMYJEnter:
                            SetEnableGravity(false);
                            KOFlyHMYJStart.Play();
                            inAttackingBoss = true;
                            break;
                        case EnermyType.KOFlyHMYJExit:
                            animator.Play("KianaAirAttackUp");
                            currentBoss.FlashAndShakeSprite();
                            KOFlyHMYJEnd.Play();
                            break;
                    }
                    // Dequeued only after its case has run, so each event executes once.
                    enermyList.Dequeue();
                }
                else if (distance > 4)
                {
                    //丢弃
                    enermyList.Dequeue();
                }
            }
        }

        // While attacking a boss, no gravity is applied, so the character keeps whatever height it
        // has.
        if (!inAttackingBoss)
        {
            //模拟重力
            if (enableGravity && transform.position.y > lowPos.position.y)
            {
                // Per-step drop is 7.2·((t+dt)² − t²), so total fall after t seconds is 7.2·t².
                // After 0.5 s that is 1.8 units. It applies only while above lowPos, and the last step
                // stops on it.
                double timediff = Time.time - gravityStartCalcTime;
                double calc = 2.0f * Time.deltaTime * timediff + Time.deltaTime * Time.deltaTime;
                // Mathf.Min caps the step at the remaining height above lowPos, so the character
                // lands on it rather than sinking below.
                transform.position -= new Vector3(0, Mathf.Min((float)(7.2f * calc), transform.position.y - lowPos.position.y), 0);
            }
        }
    }

    private void HighMovement()
    {
        // Compares against a quarter of the midpoint y. With a midpoint of 1, any y above 0.25
        // counts as high.
        bool isInHigh = transform.position.y > (halfDistance / 4);
        if (!inAttackingBoss)
        {
            if (isInHigh)
            {
                animator.Play("KianaGroundOrAirAttack2");
            }
            else
            {
                animator.Play("KianaAirAttackUp");
            }
            // Teleports up and stops gravity. The fall resumes only after SetEnableGravity(true),
            // for example through ResumeAttackType or ResumeFromAttackingBoss.
            transform.position = highPos.position;
            SetEnableGravity(false);

            // Jumping up from low also enables the lower box, since the move passes through the
            // lower lane. Starting from high disables it.
            SetUpBoxActive();
            if (!isInHigh)
            {
                SetDownBoxActive();
            }
            else
            {
                SetDownBoxInActive();
            }
        }
        else
        {
            // Range(0, 10) on ints yields 0 to 9, so each attack animation is picked half the
            // time.
            if (UnityEngine.Random.Range(0, 10) < 5)
            {
                animator.Play("KianaGroundOrAirAttack2");
            }
            else
            {
                animator.Play("KianaAirAttackUp");
            }
            //攻击BOSS，增加攻击表现
            currentBoss.FlashAndShakeSprite();
            comboCounter.IncreaseCombo();
            SpawnPerfectEffect(currentBoss.transform);
        }
        cameraShake.shakeDuration = 0.3f;
    }

    private void LowMovement()
    {
        // She counts as already low when y is below half of halfDistance.
        bool isInLow = transform.position.y < (halfDistance / 2);
        if (!inAttackingBoss)
        {
            if (isInLow)
            {
                if (UnityEngine.Random.Range(0, 10) < 5)
                {
                    animator.Play("KianaGroundAttack1");
                }
                else
                {
                    animator.Play("KianaGroundOrAirAttack1");
                }
                // When already low, the character is placed 0.1 above lowPos; coming down from the
                // air, it lands exactly on lowPos.
                transform.position = new Vector3(lowPos.position.x, lowPos.position.y + 0.1f, 0);
            }
            else
            {
                animator.Play("KianaAirAttackDown");
                transform.position = new Vector3(lowPos.position.x, lowPos.position.y + 0f, 0);
            }
            SetEnableGravity(false);

            // Mirrors HighMovement: coming down from the air sweeps both boxes, while a tap from
            // the ground enables only the lower one.
            SetDownBoxActive();
            if (!isInLow)
            {
                SetUpBoxActive();
            }
            else
            {
                SetUpBoxInActive();
            }
            cameraShake.shakeDuration = 0.3f;
        }
        else
        {
            // Range(0, 9) yields 0 to 8, so the three animations each get three of the nine
            // values.
            int randomNumber = UnityEngine.Random.Range(0, 9);
            if (randomNumber < 3)
            {
                animator.Play("KianaGroundAttack1");
            }else if (randomNumber < 6)
            {
                animator.Play("KianaAirAttackUp");
            }
            else
            {
                animator.Play("KianaGroundOrAirAttack1");
            }
            //攻击BOSS，增加攻击表现
            currentBoss.FlashAndShakeSprite();
            cameraShake.shakeDuration = 0.3f;
            SpawnPerfectEffect(currentBoss.transform);
            comboCounter.IncreaseCombo();
        }
    }

    public void JumpMovement()
    {
    }

    public void SetNewAnimator(Animator newAnimator)
    {
        animator = newAnimator;
    }

    public void SetEnableGravity(bool isAble)
    {
        // The timer resets only on an off-to-on change. Calling this with true while gravity is
        // already on keeps the old start time, so the fall keeps accelerating.
        if (!enableGravity && isAble)
        {
            gravityStartCalcTime = Time.time;
        }
        enableGravity = isAble;
    }

    public void ResumeFromAttackingBoss()
    {
        SetEnableGravity(true);
        inAttackingBoss = false;
    }

    public void PlayerChangedToNacl()
    {
        kianaNoHatSpriteMesh.SetActive(false);
        kianaNaclSpriteMesh.SetActive(true);

        animator = kianaNacl;
        inFever = true;
        //设置COMBO指示器踢上天的效果
        comboCounter.SetInFever(true);
        ctc1.SetInFever(true);
        ctc2.SetInFever(true);
    }

    public void SetUpBoxActive(int isActive)
    {
        // Takes an int flag for callers that pass an int; any nonzero value enables the box.
        if (isActive != 0) SetUpBoxActive(); else SetUpBoxInActive();
    }

    public void SetDownBoxActive(int isActive)
    {
        if (isActive != 0) SetDownBoxActive(); else SetDownBoxInActive();
    }

    public void ResumeAttackType()
    {
        if (inShield)
        {
            // Sets the field directly, so gravity stays off without touching the fall timer while
            // the shield is up.
            enableGravity = false;
        }
        else
        {
            SetEnableGravity(true);
        }
    }

    public void SetIsJumping(bool isJump)
    {
        animator.SetBool("isJumping", isJump);
    }

    public void SetIsRolling(bool isRoll)
    {
        animator.SetBool("isRolling", isRoll);
    }

    public void SetIsShield(bool isShield)
    {
        inShield = isShield;
        animator.SetBool("isShield", isShield);
    }

    public void SpawnCannon(Transform trans, float frame, int index = 0)
    {
        // cannonTemplates index 0 serves both low and ground cannons, and index 1 serves high
        // cannons.
        GameObject obj = Instantiate(cannonTemplates[index], trans.position, trans.rotation);
        obj.GetComponent<CannonMovement>().frame = frame;
        //在0.5 1.5间随机
        obj.GetComponent<Animator>().speed = 1 + UnityEngine.Random.Range(-0.5f,0.5f);
        obj.GetComponent<CannonMovement>().enableUpdate = true;
        obj.SetActive(true);
    }

    public void SpawnTitan(Transform trans, float frame)
    {
        GameObject obj = Instantiate(titanTemplate, trans.position, trans.rotation);
        obj.GetComponent<NormalTitanMovement>().frame = frame;
        //在0.5 1.5间随机
        obj.GetComponent<Animator>().speed = 1 + UnityEngine.Random.Range(-0.5f, 0.5f);
        obj.GetComponent<NormalTitanMovement>().enableUpdate = true;
        obj.SetActive(true);
    }

    public void SpawnPerfectEffect(Transform trans)
    {
        if (inFever)
        {
            // Fever mode, set by PlayerChangedToNacl, swaps in the fever version of the effect.
            GameObject obj = Instantiate(perfectFever, trans.position, trans.rotation);
            obj.SetActive(true);
        }
        else
        {
            GameObject obj = Instantiate(perfectNormal, trans.position, trans.rotation);
            obj.SetActive(true);
        }
    }

    public void SetUpBoxActive()
    {
        // Stopping the pending coroutine means a second tap within 0.2 s starts a fresh full
        // window. Without it, the earlier coroutine would disable the box early.
        if (UpBoxCoroutine != null)
        {
            StopCoroutine(UpBoxCoroutine);
        }
        UpBoxCoroutine = StartCoroutine(SetUpBoxThenResume());
    }

    public void SetUpBoxInActive()
    {
        // Cancels any pending timed disable before switching the box off at once.
        if (UpBoxCoroutine != null)
        {
            StopCoroutine(UpBoxCoroutine);
        }
        upBox.enabled = false;
    }

    private IEnumerator SetUpBoxThenResume()
    {
        upBox.enabled = true;
        yield return new WaitForSeconds(boxAliveTime);
        upBox.enabled = false;
    }

    public void SetDownBoxActive()
    {
        if (DownBoxCoroutine != null)
        {
            StopCoroutine(DownBoxCoroutine);
        }
        DownBoxCoroutine = StartCoroutine(SetDownBoxThenResume());
    }

    public void SetDownBoxInActive()
    {
        if (DownBoxCoroutine != null)
        {
            StopCoroutine(DownBoxCoroutine);
        }
        downBox.enabled = false;
    }

    private IEnumerator SetDownBoxThenResume()
    {
        downBox.enabled = true;
        yield return new WaitForSeconds(boxAliveTime);
        downBox.enabled = false;
    }

    //用于读取编辑文件
    public void ReadFileToControlDict()
    {
        // Reads StreamingAssets/MusicDash/<scene name>.txt. The first line holds a count, and each
        // following line holds "frame:movement".
        string path = string.Format(Application.streamingAssetsPath + "/MusicDash/{0}.txt", SceneManager.GetActiveScene().name);
        if (!File.Exists(path))
        {
            Debug.LogError("No Asset");
            return;
        }

        using StreamReader sr = new StreamReader(path);

        int length = int.Parse(sr.ReadLine());
        for (int i = 0; i < length; i++)
        {
            string[] newLine = sr.ReadLine().Split(":"[0]);
            float frame = float.Parse(newLine[0]);
            // Enum.Parse accepts either a member name or its numeric value. The numbers written by
            // WriteControlDictToFile therefore read back.
            Movement movement = (Movement)(Enum.Parse(typeof(Movement), newLine[1]));
            controlList.Enqueue((frame, movement));
        }
        sr.Close();
    }

    public void WriteControlDictToFile()
    {
        string path = string.Format(Application.streamingAssetsPath + "/MusicDash/{0}.txt", SceneManager.GetActiveScene().name);
        if (!File.Exists(path))
        {
            // Creating or emptying the file first means the append-mode writer below always starts
            // from an empty file.
            File.Create(path).Dispose();
        }
        else
        {
            File.WriteAllText(path, "");
        }

        StreamWriter sw = new StreamWriter(path, true);
        sw.WriteLine(controlList.Count);
        foreach((float, Movement) tuple in controlList)
        {
            sw.WriteLine(tuple.Item1 + ":" + ((int)tuple.Item2).ToString());
        }
        sw.Close();
    }

    //用于读取头文件
    //头文件格式：控制段;1667:LowCannon,1760:HighCannon.......
    public void ReadFileToEnermyDict()
    {
        //StreamingAsset下的地址只支持使用www读取
        UnityWebRequest request = UnityWebRequest.Get(string.Format(Application.streamingAssetsPath + "/MusicDash/{0}Enermy.txt", SceneManager.GetActiveScene().name));
        request.SendWebRequest();

        // The loop spins until the request finishes, so the method returns only after the text has
        // arrived.
        while (!request.isDone) { }

        string re = request.downloadHandler.text;
        request.Dispose();

        Debug.Log(re);
        string[] splitRe = re.Split(","[0]);
        
        // Element 0 is skipped because it holds the count written before the first comma. For
        // "3,1667:LowCannon,1760:HighCannon", parsing starts at "1667:LowCannon".
        for(int i = 1; i < splitRe.Length; i++)
        {
            string[] newLine = splitRe[i].Split(":"[0]);
            float frame = float.Parse(newLine[0]);
            EnermyType enermyType = (EnermyType)(Enum.Parse(typeof(EnermyType), newLine[1]));
            enermyList.Enqueue((frame, enermyType));
        }
    }

    public void WriteEnermyDictToFile()
    {
        string path = string.Format(Application.streamingAssetsPath + "/MusicDash/{0}Enermy.txt", SceneManager.GetActiveScene().name);
        if (!File.Exists(path))
        {
            File.Create(path).Dispose();
        }
        else
        {
            File.WriteAllText(path, "");
        }

        // Writes the count, then ",frame:number" per queued entry, as ReadFileToEnermyDict reads it.
        StreamWriter sw = new StreamWriter(path, true);
        sw.Write(enermyList.Count);
        foreach((float, EnermyType) tuple in enermyList)
        {
            sw.Write("," + tuple.Item1 + ":" + ((int)tuple.Item2).ToString());
        }
        sw.Close();
    }

    public void IncreaseComboCount()
    {
        comboCounter.IncreaseCombo();
    }

    public void InterruptCombo()
    {
        comboCounter.InterruptCombo();
    }
}
