/*
 * Shows the end-of-level evaluation: it counts up four pillar rewards, fills a success bar line by
 * line, awards up to three stars and rank multipliers, and then flies the final rewards out. Init
 * fills the dialog from a ResourceBundle and must run after Awake, because it writes into the
 * counter list Awake builds. When the appear animation ends, a chain of timed coroutines drops the
 * pillars, then the score lines, then the success or failure sign and the buttons. Each score line
 * grows the bar, and the slider listener turns crossed thresholds into stars. Tapping before the
 * chain ends stops the queued coroutines and jumps to the final state. The Done button applies the
 * multipliers and throws the icons, and Update closes the dialog once the disappear animation has
 * finished and every icon has landed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Facebook.Unity;

public class EvalDialog : AbstractDialog
{

    /// <summary>
    /// Carries the score bundle and, optionally, viewport-space destinations for the pillars. The
    /// destinations start as null and must be set to a four-element array before Done is clicked,
    /// because DoneButtonOnClick indexes entries 0 to 3 for every pillar with a positive score.
    /// </summary>
    public class EvalDialogDescriptor
    {
        public EvalDialogDescriptor(ResourceBundle score)
        {
            this.score = score;
            this.pillarViewportFlyDestinations = null;
        }

        public ResourceBundle score { get; set; }
        /// <summary>
        /// Viewport coordinates; ThrowIcon replaces their z with the canvas-to-camera distance
        /// before turning them into world points.
        /// </summary>
        public Vector3[] pillarViewportFlyDestinations { get; set; }

    }

    private EvalDialogDescriptor descriptor;
    public UnityEngine.UI.Text titleText;
    public GameObject didYouKnowRibbon;
    public GameObject planetRewardElementText;
    public GameObject manpowerRewardElementText;
    public GameObject assetsRewardElementText;
    public GameObject superPowerRewardElementText;
    public GameObject successSign;
    public GameObject failureSign;
    public GameObject flyingIconPrefab;
    public GameObject scoreTextPrefab;
    public GameObject flyingMultiplierPrefab;


    /// <summary>
    /// Filled in Awake in planet, manpower, assets, superpower order. An index i is used both as a
    /// position in this list and in rewardElements and as (WRResource.Type)i, so all three orders
    /// must match the enum's numeric values.
    /// </summary>
    List<CounterText> counterTexts = new List<CounterText>();
    
    public GameObject[] rewardElements;
    public GameObject backgroundPanel;
    public GameObject successBar;
    public GameObject doneButton;
    public GameObject shareButton;
    public GameObject tryAgainButton;
    public GameObject tryAgainLabel;
    public Text debugScoreText;
    
    /// <summary>
    /// Update closes the dialog only when disappearDone is true and flyingIconsArrived has caught
    /// up with waitForIconCount. When no icon was thrown, both counters are 0.
    /// </summary>
    bool disappearDone = false;
    bool scoringAnimationDone = false;
    int flyingIconsArrived = 0;
    int waitForIconCount = 0;

    public GameObject[] littleStars;

    public GameObject[] littleGoldStars;
    public GameObject[] littleGreyStars;

    public GameObject particleSystemPrefab;

    /// <summary>
    /// The final pillar score is (int)(base * multiplier), for example 120 * 1.5 = 180. The bases
    /// never change after Init.
    /// </summary>
    Dictionary<WRResource.Type, int> pillarBaseScores = new Dictionary<WRResource.Type, int>();
    Dictionary<WRResource.Type, float> pillarMultipliers = new Dictionary<WRResource.Type, float>();

    /// <summary>
    /// Number of stars earned so far, from 0 to ranks.Length. rankCount - 1 is the index of the
    /// highest gold star, used by the multiplier animations.
    /// </summary>
    int rankCount;

    delegate void OnEndAnimationDelegate();
    OnEndAnimationDelegate onEndAnimationDelegates;

#region Delegates(subscribe to listen delegates defined in ``public`` field)

    /// <summary>
    /// Called once from Update with the final rankCount and then cleared. A subscriber must be set
    /// before the dialog closes, since Update calls it directly.
    /// </summary>
    public delegate void OnFinishDelegate(int rank);
    public OnFinishDelegate onFinishDelegates;

#endregion

    /// <summary>
    /// isLast marks that the most recent growSlider call came from the final score line. sent makes
    /// lastGrow schedule the multiplier bonus only once.
    /// </summary>
    int score;
    bool isLast;
    bool sent;

    /// <summary>
    /// Every coroutine of the timed scoring chain is recorded here so that OnTapped can stop all of
    /// them.
    /// </summary>
    List<Coroutine> CRS = new List<Coroutine>();

    #region DidYouKnow

    /// <summary>
    /// Set only by setDidYouKnowTerm with a non-null term. dropButtons shows the ribbon only when
    /// this is set and at least one star was earned.
    /// </summary>
    bool DYKEnabled;

    #endregion

    /// <summary>
    /// Sets the title, the bar range, the counter ranges, the pillar bases and the star positions.
    /// It also drops non-positive entries from the bundle's score list, so the bundle is changed in
    /// place.
    /// </summary>
    public void Init(EvalDialogDescriptor descriptor)
    {
        this.descriptor = descriptor;

        //number from minigame scene
        bool levelNumberSet =  false;
        // The title comes from the minigame's Levelnum text when it parses as an integer after a
        // trailing period is removed. For example "12." becomes 12 and gives "Level 12 Result";
        // any other case falls back to "Mission Result".
        if(GameEngine.minigame_generator)
        {
            Transform levelNum = GameEngine.minigame_generator.gameObject.transform.FindDeepChild("Levelnum");
            if(levelNum)
            {
                string text = levelNum.GetComponent<UnityEngine.UI.Text>().text;

				if(text[text.Length-1] == '.')
				{
					text=text.Substring(0, text.Length-1);
				}
					
                Int32 number;
                if(Int32.TryParse(text, out number))
                {
                    titleText.text = string.Format("Level {0} Result", number);
                    levelNumberSet = true;
                }
            }
        }

        if(!levelNumberSet)
        {
            titleText.text = "Mission Result";
        }


        // The bar starts three times the top rank's headroom below the first rank, clamped at 0.
        // For example, ranks {100,150,200} and maxScore 220 give 100 - 20*3 = 40, so the bar spans
        // 40 to 220. With a single rank the bar starts at 0.
        int ranksMin = 0;
        if(this.descriptor.score.ranks.Length > 1)
        {
            ranksMin = Mathf.Max(this.descriptor.score.ranks[0] - (this.descriptor.score.maxScore - this.descriptor.score.ranks[2]) * 3, 0);
        }
        int ranksMax = this.descriptor.score.maxScore;

        EvalSuccessBar esb = successBar.GetComponent<EvalSuccessBar>();
        esb.setMinMaxValue(ranksMin, ranksMax);
        
        // Each counter runs from 0 up to its pillar's base score. dropLittleStarRewardMultiplier
        // later moves this range to start at the old maximum and end at the multiplied score.
        counterTexts[0].setMinMaxValue(0, this.descriptor.score.pillarScores[WRResource.Type.Planet]);
        counterTexts[1].setMinMaxValue(0, this.descriptor.score.pillarScores[WRResource.Type.Manpower]);
        counterTexts[2].setMinMaxValue(0, this.descriptor.score.pillarScores[WRResource.Type.Assets]);
        counterTexts[3].setMinMaxValue(0, this.descriptor.score.pillarScores[WRResource.Type.SuperPower]);

        pillarBaseScores[WRResource.Type.Planet] = this.descriptor.score.pillarScores[WRResource.Type.Planet];
        pillarBaseScores[WRResource.Type.Manpower] = this.descriptor.score.pillarScores[WRResource.Type.Manpower];
        pillarBaseScores[WRResource.Type.Assets] = this.descriptor.score.pillarScores[WRResource.Type.Assets];
        pillarBaseScores[WRResource.Type.SuperPower] = this.descriptor.score.pillarScores[WRResource.Type.SuperPower];

        // Multipliers start at 1 and are only ever raised, through Mathf.Max in
        // dropLittleStarRewardMultiplier.
        pillarMultipliers[WRResource.Type.Planet] = 1f;
        pillarMultipliers[WRResource.Type.Manpower] = 1f;
        pillarMultipliers[WRResource.Type.Assets] = 1f;
        pillarMultipliers[WRResource.Type.SuperPower] = 1f;

        // Resets the per-run counters so a reused dialog starts clean.
        waitForIconCount = 0;
        flyingIconsArrived = 0;
        scoringAnimationDone = false;

        successSign.SetActive(false);
        failureSign.SetActive(false);

        float[] littleStarsPositions = null;
        // Each star sits at its threshold's fraction of the bar. With the example above,
        // (100-40)/180 ≈ 0.333, (150-40)/180 ≈ 0.611 and (200-40)/180 ≈ 0.889. With a single rank,
        // only star 0 is placed and stars 1 and 2 are destroyed.
        if(this.descriptor.score.ranks.Length > 1)
        {
            littleStarsPositions = new float[]{
                (this.descriptor.score.ranks[0]-ranksMin) / (float)(ranksMax-ranksMin),
                (this.descriptor.score.ranks[1]-ranksMin) / (float)(ranksMax-ranksMin),
                (this.descriptor.score.ranks[2]-ranksMin) / (float)(ranksMax-ranksMin)
            };
        }
        else
        {
            littleStarsPositions = new float[]{
                (this.descriptor.score.ranks[0]-ranksMin) / (float)(ranksMax-ranksMin)
            };
            GameObject.Destroy(littleStars[1]);
            GameObject.Destroy(littleStars[2]);
        }

        // Setting anchorMin.x and anchorMax.x to the same fraction and zeroing the x offsets pins
        // each star exactly at its threshold, whatever offset it had in the prefab.
        for(int s = 0; s < littleStarsPositions.Length; s++)
        {
            RectTransform littleStarRT = (RectTransform)littleStars[s].transform;
            Vector2 anchor = littleStarRT.anchorMin;
            anchor.x = littleStarsPositions[s];
            littleStarRT.anchorMin = anchor;
            anchor = littleStarRT.anchorMax;
            anchor.x = littleStarsPositions[s];
            littleStarRT.anchorMax = anchor;
            Vector3 pos = littleStarRT.localPosition;
            pos.x = 0f;
            littleStarRT.localPosition = pos;
            Vector2 ap = littleStarRT.anchoredPosition;
            ap.x = 0f;
            littleStarRT.anchoredPosition = ap;
        }

        // Keeps only the entries with a positive value, in their original order. For example
        // [("A",50),("B",0),("C",30)] becomes [("A",50),("C",30)], so no empty line is shown or
        // added to the bar.
        List<KeyValuePair<string, int>> scoreTexts = new List<KeyValuePair<string, int>>();
        while(this.descriptor.score.scoreList.Count > 0)
        {
            if(this.descriptor.score.scoreList[0].Value > 0)
            {
                scoreTexts.Add(this.descriptor.score.scoreList[0]);
            }
            this.descriptor.score.scoreList.RemoveAt(0);
        }
        this.descriptor.score.scoreList = scoreTexts;
    }

    /// <summary>
    /// Runs on instantiation, before Init. It hides and locks every button and shrinks the reward
    /// elements to zero; dropButtons later brings the buttons back. Counter t starts at 0 so the
    /// counters show their minimum until dropRewHelp animates them.
    /// </summary>
    protected new void Awake()
    {
        base.Awake();
        counterTexts.Add(planetRewardElementText.GetComponentInChildren<CounterText>());
        counterTexts.Add(manpowerRewardElementText.GetComponentInChildren<CounterText>());
        counterTexts.Add(assetsRewardElementText.GetComponentInChildren<CounterText>());
        counterTexts.Add(superPowerRewardElementText.GetComponentInChildren<CounterText>());

        doneButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
        shareButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
        tryAgainButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
        doneButton.SetActive(false);
        shareButton.SetActive(false);
        tryAgainButton.SetActive(false);
        tryAgainLabel.SetActive(false);

        foreach(GameObject rewardElement in rewardElements)
        {
            rewardElement.transform.localScale = Vector3.zero;
        }
        foreach(CounterText counterText in counterTexts)
        {
            counterText.t = 0f;
        }
    }

    /// <summary>
    /// Any left click is passed to OnTapped, which does something only while the scoring chain is
    /// still running.
    /// </summary>
    void Update()
    {
        if(disappearDone && flyingIconsArrived == waitForIconCount)
        {
            onFinishDelegates(rankCount);
            onFinishDelegates = null;
            Destroy(gameObject);
        }

        if(Input.GetMouseButtonDown(0))
            OnTapped(null, null);
    }


    /// <summary>
    /// Schedules the whole scoring chain on one timeline. Pillars with a positive base drop 0.35 s
    /// apart, score lines follow 1.9 s apart, and the sign comes 2 s after the last slot. With
    /// three pillars and two lines: pillars at 0, 0.35 and 0.7 s, lines at 1.05 and 2.95 s, and the
    /// sign at 6.85 s. The guard stops a skipped run from restarting.
    /// </summary>
    protected override void appearAnimationDone()
    {
        if(scoringAnimationDone)
            return;
        // Stars are awarded from the slider's value changes, not from the score lines directly, so
        // they appear when the bar visibly passes each threshold.
        successBar.GetComponentInChildren<UnityEngine.UI.Slider>().onValueChanged.AddListener(successOnBarValueChanged);
        float waitTime = 0f;
        float rewardDelay = 0.35f;
        for(int i=0; i<rewardElements.Length; i++)
        {
            // Pillars with a zero base are hidden rather than dropped, and they add nothing to the
            // timeline.
            if(pillarBaseScores[(WRResource.Type)i] > 0)
            {
                CRS.Add(StartCoroutine(dropReward(rewardElements[i], waitTime)));
                waitTime += rewardDelay;
            }
            else
            {
                rewardElements[i].SetActive(false);
            }
        }

        float scoreTextsDelay = 1.9f;
        for(int i=0; i<descriptor.score.scoreList.Count; i++)
        {
            KeyValuePair<string, int> scoreText = descriptor.score.scoreList[i];
            CRS.Add(StartCoroutine(dropScoreText(scoreText, waitTime, i == descriptor.score.scoreList.Count -1)));
            waitTime += scoreTextsDelay;
        }
		
		waitTime += 2.0f;
        CRS.Add(StartCoroutine(dropSuccess(waitTime)));
    }
        
    /// <summary>
    /// The fall sound plays 0.2 s after the pillar starts popping in, which lines it up with the
    /// elastic scale-up.
    /// </summary>
    IEnumerator dropReward(GameObject rewardElement, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        dropRewHelp(rewardElement, 1f);
        yield return new WaitForSeconds(0.2f);
        MasterAudio.PlaySoundAndForget("GUI/PillarFall");
    }

    /// <summary>
    /// Pops a "Key: Value" label in from double size and shrinks it away after a further half
    /// second. 0.7 s after it appears, its value is appended to the bar, and the last line is
    /// flagged for the multiplier bonus.
    /// </summary>
    IEnumerator dropScoreText(KeyValuePair<string, int> scoreText, float waitTime, bool last)
    {
        yield return new WaitForSeconds(waitTime);

        string str = scoreText.Key+": "+scoreText.Value;

        GameObject scoreTextGO = Instantiate(scoreTextPrefab);
        scoreTextGO.GetComponentInChildren<UnityEngine.UI.Text>().text = str;
        scoreTextGO.transform.SetParent(m_Window, false);
        scoreTextGO.transform.localScale = Vector3.one;
        
        this.animateT(0.5f, delegate(float t) {
            scoreTextGO.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutElastic, Vector3.one * 2f, Vector3.one, t);
        },
        delegate() {
            this.animateTDelayed(0.5f, 0.5f, delegate(float t) {
                scoreTextGO.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInBack, Vector3.one, Vector3.zero, t);
            }, null);
        });

        // The debug text collects every line shown, in order.
        if(debugScoreText.gameObject.activeSelf)
            debugScoreText.text += "("+str+") ";

        yield return new WaitForSeconds(0.2f);
        MasterAudio.PlaySoundAndForget("GUI/TextFall");

        yield return new WaitForSeconds(0.5f);
        CRS.Add(StartCoroutine(growSlider(scoreText.Value, last)));
    }

    /// <summary>
    /// Appends the value to the bar and records whether it was the last line. lastGrow reads isLast
    /// on later bar value changes.
    /// </summary>
    IEnumerator growSlider(int score, bool last)
    {
        EvalSuccessBar esb = successBar.GetComponent<EvalSuccessBar>();
        esb.append(score);

        this.score = score;
        this.isLast = last;

        yield return null;
    }

    /// <summary>
    /// Once the last line has been appended and at least one star is earned, it schedules, one
    /// second later and only once, the multiplier for the highest rank reached.
    /// </summary>
    void lastGrow()
    {
        if(!isLast || rankCount <= 0 || sent)
            return;
        
        this.delay(1f, delegate() {
           dropLittleStarRewardMultiplier(rankCount - 1);
        });

        sent = true;
    }

    /// <summary>
    /// Walks the thresholds in order and awards the next star for each one reached, which assumes
    /// ascending ranks. For example, ranks {100,150,200} and a value of 160 award stars 0 and 1,
    /// leaving rankCount at 2.
    /// </summary>
    void successOnBarValueChanged(float v)
    {
        int vi = (int)v;
        for(int i=0; i<descriptor.score.ranks.Length; i++)
        {
            if(vi >= descriptor.score.ranks[i])
            {
                if(rankCount < i+1)
                {
                    dropLittleStar(rankCount++);
                }
            }
        }

        lastGrow();
    }

    /// <summary>
    /// Swaps the grey star for the gold one and pops it in from double size. A particle system is
    /// spawned at local (0,0,-16) under the gold star, because SetParent is called with
    /// worldPositionStays false.
    /// </summary>
    void dropLittleStar(int id)
    {
        littleGoldStars[id].SetActive(true);
        littleGreyStars[id].SetActive(false);

        this.animateT(0.5f, delegate(float t) {
            littleGoldStars[id].transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutElastic, Vector3.one*2f, Vector3.one, t);
        }, delegate() {
            
        });


        GameObject go = Instantiate(particleSystemPrefab);
        go.transform.position = new Vector3(0f, 0f, -16f);
        go.transform.localScale = Vector3.one;
        go.transform.SetParent(littleGoldStars[id].transform, false);


		MasterAudio.PlaySoundAndForget("GUI/LittleStars");
    }
    

    /// <summary>
    /// Id 0, 1 or 2 selects the rank 1, 2 or 3 multiplier, and an exact 1 means no bonus, so the
    /// method returns. Each pillar's multiplier is raised to at least the rank's. Pillars whose
    /// counter maximum is 0 get no label. Ids above 2 leave the multipliers unchanged but still
    /// show labels.
    /// </summary>
    void dropLittleStarRewardMultiplier(int id)
    {
        switch(id)
        {
            case 0: if(GameEngine.instance.evalRank1Multiplier == 1f) return; break;
            case 1: if(GameEngine.instance.evalRank2Multiplier == 1f) return; break;
            case 2: if(GameEngine.instance.evalRank3Multiplier == 1f) return; break;
            default: break;
        }
        Canvas parent = GetComponentInChildren<Canvas>();
        if(parent == null)
        {
            Debug.LogError("Eval dialog canvas is null!");
        }
        for(int i = 0; i < rewardElements.Length; i++)
        {
            switch(id)
            {
                case 0: pillarMultipliers[(WRResource.Type)i] = Mathf.Max(GameEngine.instance.evalRank1Multiplier, pillarMultipliers[(WRResource.Type)i]); break;
                case 1: pillarMultipliers[(WRResource.Type)i] = Mathf.Max(GameEngine.instance.evalRank2Multiplier, pillarMultipliers[(WRResource.Type)i]); break;
                case 2: pillarMultipliers[(WRResource.Type)i] = Mathf.Max(GameEngine.instance.evalRank3Multiplier, pillarMultipliers[(WRResource.Type)i]); break;
                default: break;
            }
            if(counterTexts[i].getMaxValue() == 0)
            {
                continue;
            }

            // The label is reparented keeping its world position, starts at zero scale, and is
            // moved onto the pillar icon. throwMultiplier reads this position as its flight
            // target.
            GameObject go = GameObject.Instantiate(flyingMultiplierPrefab, this.transform.position, this.transform.rotation);
            go.GetComponentInChildren<UnityEngine.UI.Text>().text = "x" + pillarMultipliers[(WRResource.Type)i];
            go.transform.SetParent(parent.transform, true);
            go.transform.localScale = Vector3.zero;
            Vector3 pillarGoldLocalStarTextPos = rewardElements[i].transform.FindChild("Icon").position;
            go.transform.position = pillarGoldLocalStarTextPos;

            // Pillars are staggered 0.2 s apart. The index is passed in rather than captured,
            // because a for-loop variable is shared by all iterations and a closure would see its
            // final value.
            StartCoroutine(throwMultiplier(i * 0.2f, go, i, delegate(int capturedI) {
                CounterText ct = counterTexts[capturedI];
                ct.enableAutoAnim();

                // For example, base 120 and multiplier 1.5 give 180. The counter then animates
                // from its previous maximum of 120 to 180, and the bundle's pillar score becomes
                // 180.
                int newScore = (int)(pillarBaseScores[(WRResource.Type)capturedI] * pillarMultipliers[(WRResource.Type)capturedI]);

                ct.setMinMaxValue(ct.getMaxValue(), newScore);
                descriptor.score.pillarScores[(WRResource.Type)capturedI] = newScore;
            }));

            // Pulses the highest gold star between 0.9x and 1.1x to mark the rank whose bonus is
            // being paid.
            this.animateTLoopPingPong(1f, delegate(float t, bool forth) {
                littleGoldStars[rankCount-1].transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInOutSine, Vector3.one*0.9f, Vector3.one*1.1f, t);
            });
        }

        MasterAudio.PlaySoundAndForget("GUI/LittleStars");
    }

    /// <summary>
    /// Maps t through a shifted sine so that 0 gives 0, 0.5 gives 1 and 1 gives 0. The label
    /// therefore grows from 0.25x to full size mid-flight and shrinks back by arrival.
    /// </summary>
    float serp(float t)
    {
        return Mathf.Sin(t * Mathf.PI * 2f - Mathf.PI/2f) * 0.5f + 0.5f;
    }

    /// <summary>
    /// Takes the star text's colour, fades in over 0.25 s, and flies over 0.75 s from the star's
    /// first child to the pillar icon. It then makes two 0.35 s arc legs while fading out and
    /// finally reports the pillar index through done.
    /// </summary>
    IEnumerator throwMultiplier(float delay, GameObject go, int capturedI, Action<int> done)
    {
        yield return new WaitForSeconds(delay);
        go.GetComponentInChildren<UnityEngine.UI.Text>().color = littleGoldStars[rankCount-1].transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().color;

        Vector3 fromPos = littleGoldStars[rankCount-1].transform.GetChild(0).position;
        Vector3 toPos = go.transform.position;

            this.animateT(0.25f, delegate(float t) {
                Color c = go.GetComponentInChildren<UnityEngine.UI.Text>().color;
                c.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 0f, 1f, t);
                go.GetComponentInChildren<UnityEngine.UI.Text>().color = c;
            }, null);

        this.animateT(0.75f, delegate(float t) {
            go.transform.position = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInCubic, fromPos, toPos, t);
            go.transform.localScale = Vector3.Lerp(Vector3.one*0.25f, Vector3.one, serp(t));
        }, delegate() {

            // The offset is 16 units along the flight direction with y mirrored. For a
            // straight-down flight, the offset (0,16) makes the label bounce 16 up and then fall
            // to 16 below the icon.
            Vector3 offset = Vector3.Normalize(toPos - fromPos) * 16f;
            offset = new Vector3(offset.x, -offset.y, 0f);

            Vector3 toCirclePos0 = toPos + offset;

            this.animateT(0.35f, delegate(float t) {
                Vector3 pos = go.transform.position;
                pos.y = EasingFunction.EaseFloat(EasingFunction.Ease.EaseOutCirc, toPos.y, toCirclePos0.y, t);
                pos.x = Mathf.Lerp(toPos.x, toCirclePos0.x, t);
                go.transform.position = pos;
            }, delegate() {

                Vector3 toCirclePos1 = toCirclePos0 + new Vector3(offset.x, -offset.y * 2f, 0f);

                this.animateT(0.35f, delegate(float t) {
                    Vector3 pos = go.transform.position;
                    pos.y = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInCirc, toCirclePos0.y, toCirclePos1.y, t);
                    pos.x = Mathf.Lerp(toCirclePos0.x, toCirclePos1.x, t);
                    go.transform.position = pos;

                    Color c = go.GetComponentInChildren<UnityEngine.UI.Text>().color;
                    c.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 1f, 0f, t);
                    go.GetComponentInChildren<UnityEngine.UI.Text>().color = c;
                }, delegate() {
                    done(capturedI);
                });

            });
        });
    }

    /// <summary>
    /// scoringAnimationDone is set before the sign drops, so taps from here on no longer skip
    /// anything. The buttons follow 0.9 s later.
    /// </summary>
    IEnumerator dropSuccess(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        scoringAnimationDone = true;
        dropSuccessHelp();
        yield return new WaitForSeconds(0.9f);
        StartCoroutine(dropButtons());
    }

    /// <summary>
    /// Any star counts as success and labels the button "Claim"; zero stars shows the failure sign
    /// and "Ok". Three stars plays the second success sound. The sign fades in over 0.25 s while
    /// scaling from six times its base scale down to it.
    /// </summary>
    void dropSuccessHelp()
    {
        //success / failure
        GameObject go = null;
        if(rankCount > 0)
        {
            go = successSign;
            doneButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "Claim";
        }
        else
        {
            go = failureSign;
            doneButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "Ok";
        }

        Vector3 baseScale = go.transform.localScale;
        go.SetActive(true);

        this.animateT(0.25f, delegate(float t) {
            Color c = go.GetComponentInChildren<UnityEngine.UI.Image>().color;
            c.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 0f, 1f, t);
            go.GetComponentInChildren<UnityEngine.UI.Image>().color = c;
        }, null);

        this.animateT(0.5f, delegate(float t) {
            go.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInQuint, baseScale*6f, baseScale, t);
        }, null);

        if(rankCount > 0)
        {
            if(rankCount == 3)
                MasterAudio.PlaySoundAndForget("GUI/Evaluation success 2");
            else
                MasterAudio.PlaySoundAndForget("GUI/Evaluation success 1");
        }
        else
        {
            MasterAudio.PlaySoundAndForget("GUI/LevelFailed");
        }
    }

    /// <summary>
    /// With zero stars, the try-again label fades in, shrinks from 2x and turns into place, and the
    /// buttons wait 0.6 s. Otherwise the did-you-know ribbon may appear. The Done button then pops
    /// in and keeps pulsing between 1.0x and 1.1x every 2 s.
    /// </summary>
    IEnumerator dropButtons()
    {   
        float dropTime = 0.2f;
        float gap = 0.1f;

        //Done
        doneButton.transform.localScale = Vector3.zero;
        shareButton.transform.localScale = Vector3.zero;
        doneButton.SetActive(true);
        bool tryAgain = rankCount == 0;
        if(tryAgain)
        {
            tryAgainButton.transform.localScale = Vector3.zero;
            tryAgainLabel.SetActive(true);
            Text tryAgainLabelText = tryAgainLabel.GetComponent<Text>();
            Color col = tryAgainLabelText.color;
            col.a = 0f;
            tryAgainLabelText.color = col;
            //rotation is somehow not lerping well (endles rotations so this is the workaround)
            float toRot = tryAgainLabel.transform.eulerAngles.z;
            // The z angle is eased as a plain float from 25 degrees below its resting angle, so
            // the angle never wraps around.
            float fromRot = toRot - 25f;
            this.animateT(0.5f, delegate(float t) {
                Color c = tryAgainLabelText.color;
                c.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInCubic, 0f, 1f, t);
                tryAgainLabelText.color = c;

                tryAgainLabel.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInCubic, Vector3.one*2f, Vector3.one, t);
                Vector3 rot = tryAgainLabel.transform.eulerAngles;
                rot.z = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInCirc, fromRot, toRot, t);
                tryAgainLabel.transform.eulerAngles = rot;
            }, null);
            yield return new WaitForSeconds(0.6f);
        }
        else if(DYKEnabled)
        {
            bornDYK();
        }

        this.animateT(dropTime, delegate(float t) {
            doneButton.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutBack, Vector3.zero, Vector3.one, t);
        }, delegate() {
            this.animateTLoop(2f, delegate(float t) {
                doneButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one*1.1f, (float)Math.Sin(t * Mathf.PI * 2f) * 0.5f + 0.5f);
            });
        });
        yield return new WaitForSeconds(gap);

        //Share
        bool canShare = rankCount == 3 && FB.IsInitialized && FB.IsLoggedIn;
        shareButton.SetActive(canShare);
        if(canShare)
        {
            this.animateT(dropTime, delegate(float t) {
                shareButton.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutBack, Vector3.zero, Vector3.one, t);
            }, delegate() {
                this.animateTLoop(2f, delegate(float t) {
                    shareButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one*1.1f, (float)Math.Sin(t * Mathf.PI * 2f) * 0.5f + 0.5f);
                });
            });
        }
        yield return new WaitForSeconds(dropTime);

        // Clicks are enabled only after the pop-in, so Done cannot fire mid-animation.
        doneButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
        shareButton.GetComponent<UnityEngine.UI.Button>().interactable = canShare;
        tryAgainButton.GetComponent<UnityEngine.UI.Button>().interactable = true;

        
        // With at least one star, the minigame generator's eval_dialog_prefab is instantiated, if
        // it is set.
        if(rankCount > 0 && GameEngine.minigame_generator && GameEngine.minigame_generator.eval_dialog_prefab)
        {
            GameObject.Instantiate(GameEngine.minigame_generator.eval_dialog_prefab);
        }
    }
    
    /// <summary>
    /// Stops every recorded coroutine, including growSlider runs added by dropScoreText, and lets
    /// dropAll show the final state at once.
    /// </summary>
    void OnTapped(object sender, EventArgs e)
    {
        if(!scoringAnimationDone)
        {
            foreach(Coroutine cr in CRS)
            {
                StopCoroutine(cr);
            }
            StartCoroutine(dropAll());
            scoringAnimationDone = true;
        }
    }

    /// <summary>
    /// The first half of the duration pops the element in with an elastic ease. The second half
    /// runs the counter's t from 0 to 1. After that, tick with 6 s starts a 0.2 s ping-pong pulse
    /// up to 1.15x.
    /// </summary>
    void dropRewHelp(GameObject rewardElement, float duration=0.5f)
    {
        this.animateT(duration/2f, delegate(float t) {
            rewardElement.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutElastic, Vector3.zero, Vector3.one, t);
        }, delegate() {
            this.animateT(duration/2f, delegate(float t) {
                rewardElement.GetComponentInChildren<CounterText>().t = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 0f, 1f, t);
            }, delegate() {
                this.tick(6f, delegate() {
                    this.animateTPingPong(0.2f, delegate(float t, bool forth) {
                        rewardElement.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInOutSine, Vector3.one, Vector3.one*1.15f, t);
                    });
                });
            });
        });
    }

    /// <summary>
    /// Sets the bar straight to the sum of the filtered score lines and awards every star not yet
    /// earned.
    /// </summary>
    IEnumerator dropAll()
    {
        for(int i = 0; i < rewardElements.Length; i++)
        {
            if(pillarBaseScores[(WRResource.Type)i] > 0)
            {
                dropRewHelp(rewardElements[i], 0.5f);
            }
            else
            {
                rewardElements[i].SetActive(false);
            }
        }

        int score = 0;
        foreach(KeyValuePair<string, int> scoreText in descriptor.score.scoreList)
        {
            score+= scoreText.Value;
        }
        EvalSuccessBar esb = successBar.GetComponent<EvalSuccessBar>();
        esb.setValue(score);

        for(int i=0; i<descriptor.score.ranks.Length; i++)
        {
            if(score >= descriptor.score.ranks[i])
            {
                if(rankCount < i+1)
                {
                    dropLittleStar(rankCount++);
                    int id = i;
                    // The inner loop finds the highest rank that ScoreSum reaches, so only that
                    // rank's multiplier is shown. For example, ranks {100,150,200} and ScoreSum
                    // 160: at i=0 the id becomes 1, so it is skipped, and at i=1 the rank 2
                    // multiplier is applied.
                    for(int j=i; j<descriptor.score.ranks.Length; j++)
                    {
                        if(descriptor.score.ScoreSum  >= descriptor.score.ranks[j])
                        {
                            id = j;
                        }
                    }
                    if(id == i)
                    {
                        dropLittleStarRewardMultiplier(id);
                    }
                }
            }
        }

        dropSuccessHelp();
        StartCoroutine(dropButtons());
        yield break;
    }

    /// <summary>
    /// Only marks the disappear animation as done. Update finishes closing once all thrown icons
    /// have arrived.
    /// </summary>
    protected override void disappearAnimationDone()
    {
        disappearDone = true;
    }
    
    /// <summary>
    /// Disables the button against repeat clicks. For every pillar with a positive score it
    /// recomputes base * multiplier, writes the result back to the bundle and throws an icon
    /// showing that value to its destination. It then hides the ribbon and calls die.
    /// </summary>
    public void DoneButtonOnClick()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");


       UnityEngine.UI.Button butt = doneButton.GetComponent<UnityEngine.UI.Button>();
        if(butt != null)
            butt.enabled = false;

        if(descriptor.pillarViewportFlyDestinations == null || descriptor.pillarViewportFlyDestinations.Length != 4)
        {
            Debug.LogError("Eval dialog pillar flying destinations are incorrect!");
        }
        for(int i = 0; i < 4; i++)
        {
            if(descriptor.score.pillarScores[(WRResource.Type)i] > 0)
            {
                int newPillarScore = (int)(pillarBaseScores[(WRResource.Type)i] * pillarMultipliers[(WRResource.Type)i]);
                descriptor.score.pillarScores[(WRResource.Type)i] = newPillarScore;
                ThrowIcon(rewardElements[i], newPillarScore,descriptor.pillarViewportFlyDestinations[i]);
            }
        }

        dieDYK();
        die();
    }

    /// <summary>
    /// Fills {score} in the title with ScoreSum and {chapter} in the description with the
    /// minigame's chapter name. Without a minigame generator, the literal "Africa" is used.
    /// </summary>
    public void ShareButtonClick()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");

        FacebookManager.ShareData sd = new FacebookManager.ShareData(GameEngine.instance.shareFromEvalData.title, GameEngine.instance.shareFromEvalData.description);

        sd.title = sd.title.Replace("{score}", descriptor.score.ScoreSum.ToString());
        if(GameEngine.minigame_generator)
            sd.description = sd.description.Replace("{chapter}", GameEngine.minigame_generator.chapter.ChapterName);
        else
            sd.description = sd.description.Replace("{chapter}", "Africa");

		FacebookManager.instance.share(sd, delegate(bool succes) {
		
		});
    }
    /// <summary>
    /// Only plays the click sound.
    /// </summary>
    public void TryAgainButtonClick()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
    }

    /// <summary>
    /// Raises waitForIconCount before spawning, so Update cannot close while the icon is in flight.
    /// Both the start and the destination take z as the canvas-to-camera distance, and the viewport
    /// destination is then converted to a world point. The icon copies the pillar's sprite and
    /// flies from the pillar icon. Its arrival callback raises flyingIconsArrived.
    /// </summary>
    void ThrowIcon(GameObject rewardElement, int value, Vector3 destination)
    {
        waitForIconCount++;
        Canvas parent = GetComponentInChildren<Canvas>();
        if(parent == null)
        {
            Debug.LogError("Eval dialog canvas is null!");
        }
        Vector3 destRebasedIntoOffscreenSpace = rewardElement.transform.FindChild("Icon").position;
        GameObject go;
        {
            //cam space
            float offscreenZ = Mathf.Abs(parent.transform.position.z - parent.worldCamera.transform.position.z); 

            destination.z = destRebasedIntoOffscreenSpace.z = offscreenZ;
            destination = parent.worldCamera.ViewportToWorldPoint(destination);
        }
        go = GameObject.Instantiate(flyingIconPrefab, this.transform.position, this.transform.rotation);
        go.transform.FindChild("Icon").GetComponent<UnityEngine.UI.Image>().sprite = rewardElement.transform.FindChild("Icon").GetComponent<UnityEngine.UI.Image>().sprite;
        go.transform.FindChild("Text").GetComponent<UnityEngine.UI.Text>().text = value.ToString();
        go.transform.SetParent(parent.transform, true);
        go.transform.localScale = new Vector3(1f, 1f, 1f);
        go.GetComponent<FlyingIcon>().Fly(0.5f, 1f, destRebasedIntoOffscreenSpace, destination);
        go.GetComponent<FlyingIcon>().onFinishDelegates += delegate()
        {
            flyingIconsArrived++;
        };
    }

	
    #region DidYouKnow
    #region interface
    /// <summary>
    /// Hides the ribbon; bornDYK shows it later. The pack lookup is used unless it returns the term
    /// unchanged, in which case get_did_you_know supplies the text. A null term leaves the feature
    /// off.
    /// </summary>
    public void setDidYouKnowTerm(string term)
    {
        didYouKnowRibbon.SetActive(false);
        if(term != null)
        {
            SlowTyper st = didYouKnowRibbon.GetComponentInChildren<SlowTyper>();

            string tmpRes = DidYouKnowManager.instance.get_did_you_know_from_pack(term);
            if(tmpRes == term)
            {
                st.setText(DidYouKnowManager.instance.get_did_you_know(term), true);
            }
            else
            {
                st.setText(tmpRes, true);
            }



            DYKEnabled = true;
        }
    }
    #endregion
    /// <summary>
    /// Slides the ribbon down from 100 units above its place while widening it from 20% to full
    /// width over 0.4 s.
    /// </summary>
    private void bornDYK()
    {
        didYouKnowRibbon.SetActive(true);

        RectTransform rt = (RectTransform)didYouKnowRibbon.transform;

        float width = rt.rect.width;

        Vector3 fromPos = didYouKnowRibbon.transform.localPosition + new Vector3(0f, 100f, 0f);
        Vector3 toPos = didYouKnowRibbon.transform.localPosition;

        this.animateT(0.4f, delegate(float t) {
            didYouKnowRibbon.transform.localPosition = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutBack, fromPos, toPos, t);

            Vector2 newSD = rt.sizeDelta;
            newSD.x = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, width * 0.2f, width, t);
            rt.sizeDelta = newSD;
        }, null);
    }

    /// <summary>
    /// Shrinks the ribbon to zero over 0.3 s and then deactivates it. This also runs when the
    /// ribbon was never shown.
    /// </summary>
    private void dieDYK()
    {
        Vector3 fromScale = didYouKnowRibbon.transform.localScale;

        this.animateT(0.3f, delegate(float t) {
            didYouKnowRibbon.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseInOutSine, fromScale, Vector3.zero, t);
        }, delegate() {
            didYouKnowRibbon.SetActive(false);
        });
    }
    #endregion

}
