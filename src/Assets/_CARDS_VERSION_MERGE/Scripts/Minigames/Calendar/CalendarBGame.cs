/*
 * Runs a calendar-planning minigame. On Start it loads a situation by situationID and builds a
 * day-by-slot grid of drop slots on the paper panel. It also draws matching grid lines into a copy
 * of the paper texture, fills the filofax pages with task cards and their allowed counts, and
 * places the situation's preset tasks. During play, the public methods recount the placed tasks
 * into three pillar bars (Planet, Manpower, Assets) and the remaining count on each card. The
 * finish button checks that every slot is filled and that each bar meets its need, plays a dialog,
 * and after a delay reports scores and pillar rewards to the game engine. Aborting reports zero
 * rewards.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CalendarBGame : Minigame {
    /// <summary>
    /// Resources folder prefix for task card prefabs; a task's _prefabName is appended to it when
    /// loading, both in the tray and for preset slots.
    /// </summary>
    private const string _prefabPath = "Minigames/CalendarB/Prefabs/";

    public GameObject                    info_prefab;
    /// <summary>
    /// Holds at most one live info panel. Because Unity treats a destroyed object as false,
    /// pressing the button again after the panel is closed creates a new one.
    /// </summary>
    private GameObject                   info_instance;
    /// <summary>
    /// Found by name in Awake; generateCalendar parents tray arrows to it and updateElementNumbers
    /// searches its children for cards, so it must exist before Start.
    /// </summary>
    private GameObject                   filofax;
    public Font                          headFont;
    public GameObject                    leftCharacterPanel;
    public GameObject                    rightCharacterPanel;
    public Camera                        mainCamera;
    public Canvas                        WSGUICanvas;
    public Canvas                        overlayGUICanvas;
    public Transform                     rightCharacterSpeechPoint;
    public Transform                     leftCharacterSpeechPoint;
    public void info_button_pressed() {
        if (!info_instance && info_prefab) {
            info_instance = GameObject.Instantiate(info_prefab);
        }
    }
    [HideInInspector]
    public MinigameCharacter actorCharacter;

    /// <summary>
    /// Indexed as [day, slot], that is [column, row]; it is created in generateCalendar and read by
    /// every counting loop, so those loops need Start to have run with a valid situation.
    /// </summary>
    private CalendarBSlot[,] _slots;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is only non-null while this minigame object is
    /// alive.
    /// </summary>
    public static CalendarBGame instance = null;

    [Header("Holders")]
    public GameObject       _paperPanel;
    public Transform        _dragParent;
    public Transform[]      _cardHolderPages;

    [Header("Prefabs")]
    [Tooltip("Fallback")]
    public GameObject       _elementPrefab;
    public GameObject       _trayArrowPrefab;
    public GameObject       _slotPrefab;

    [Header("Parameters")]
    [Range(0, 1)]
    public float            _lockedSaturation;

    [Header("GUI elements")]
    public Image            _actorImage;              // The character icon in the task panel.
    public Text             _descriptionText;         // The short description of this filofax.

    [Header("Reward Elements")]
    public GameObject      planetRewardElement;          // The task placeholder for the planet pillar.
    public GameObject       manpowerRewardElement;           // The task placeholder for the manpower pillar.
    public GameObject       assetsRewardElement;            // The task placeholder for the assets pillar.

    [Header("Sliders")]
    public AnimatedSlider       planetBar;
    public AnimatedSlider       manpowerBar;
    public AnimatedSlider       assetsBar;

    [Header("Task info panel")]
    public Slider                  _taskHealthBar;
    public Slider                  _taskSocialBar;
    public Slider                  _taskDevelopmentBar;
    public Text                      _taskHealthText;
    public Text                      _taskSocialText;
    public Text                      _taskDevelopmentText;

    private CalendarBSituation _situation;

    /// <summary>
    /// Thickness in texture pixels of each grid line drawn on the paper texture.
    /// </summary>
    private int gridLineWidth = 2;

    /// <summary>
    /// Per task, the count given by the situation's available tasks. A value of -1 is never counted
    /// down and acts as an unlimited supply in updateElementNumbers and spawnElementToSlot.
    /// </summary>
    private Dictionary<CalendarBTask, int> _taskMaxAmount = new Dictionary<CalendarBTask, int>();
    /// <summary>
    /// Remaining count per task, rebuilt by updateElementNumbers as the maximum minus the placed
    /// and grabbed cards. canDeployTask refuses only when it is exactly 0.
    /// </summary>
    private Dictionary<CalendarBTask, int> _taskCurrentAmount = new Dictionary<CalendarBTask, int>();

    [Range(0, 6)]
    public int              _trayArrowDistance = 5;
    [HideInInspector]
    public float            _elementSizeInTray = 1f;
    /// <summary>
    /// Overwritten in generateCalendar from the cell size, so the inspector value only matters
    /// until Start runs.
    /// </summary>
    public float            _elementSizeInSlot = 0.7f;
    [Header("Element Sizes")]
    public float            _elementMaxSizeInSlot = 1.5f;
    public float            _elementMinSizeInSlot = 0.5f;

    public override Canvas canvas {
        get {
            return overlayGUICanvas;
        }
    }

    public override void Awake() {
        base.Awake();

        // Assigned before Start runs, so other objects can reach this minigame through the static
        // field from their own Start.
        instance = this;

        _playlistName = "Calendar playlist";
        
        filofax = GameObject.Find("Filofax");
    }

    public override void OnDestroy() {
        base.OnDestroy();

        instance = null;
    }

    /// <summary>
    /// Collects the localized tooltip terms of one task and hands them out round-robin.
    /// </summary>
    private class TaskInfoTerms {
        private int _counter;
        private List<string> _terms = new List<string>();

        public TaskInfoTerms(string productId) {
            // Keeps only terms under the "Calendar/<id>/Tooltip" prefix that have a non-empty
            // translation. Sorting makes the cycle order follow the term keys.
            _terms = LocalizationManager.GetTermsList().FindAll(
                x => x.StartsWith(string.Format("Calendar/{0}/Tooltip", productId)) &&
                     !string.IsNullOrEmpty(LocalizationManager.GetTermTranslation(x))
            );
            _terms.Sort();
        }

        public string getNextLocalizedTerm() {
            if (_terms.Count == 0) {
                return string.Empty;
            }
            string ret = LocalizationManager.GetTranslationOrTerm(_terms[_counter]);
            // Advances and wraps the index; with 3 terms, successive calls return terms 0, 1, 2,
            // 0, and so on.
            _counter = (_counter += 1) % _terms.Count;
            return ret;
        }
    }
    private Dictionary<string, TaskInfoTerms> _taskTerms = new Dictionary<string, TaskInfoTerms>();

    /// <summary>
    /// Builds the whole board from _situation: slot grid, column heads, element scale, texture grid
    /// lines, tray cards with counts and tooltip cyclers, then the tray arrows. The scene objects
    /// named "Paper Panel", "Head Panel", "Calendar Paper" and "Filofax" must exist.
    /// </summary>
    private void generateCalendar() {
        if (_descriptionText) {
            // Display the short description.
            _descriptionText.text = LocalizationManager.GetTranslationOrTerm(_situation._short_description);
        }

        int days = _situation._daysPerWeek;
        int slots = _situation._slotsPerDay;

        _slots = new CalendarBSlot[days, slots];

        // Grab the paper elements.
        GameObject paperElement = GameObject.Find("Paper Panel");
        GridLayoutGroup grid = paperElement.GetComponent<GridLayoutGroup>();

        // Instantiate the necessary number of slots.
        grid.constraintCount = days;
        Vector2 size = paperElement.transform.GetComponent<RectTransform>().rect.size;
        // Splits the panel evenly; for example, an 800×300 panel with 5 days and 4 slots gives
        // 160×75 cells.
        grid.cellSize = new Vector2(size.x / days, size.y / slots);
        for (int y = 0; y < slots; y++) {
            for (int x = 0; x < days; x++) {
                GameObject slot = GameObject.Instantiate(_slotPrefab);
                slot.name = string.Format("CalendarSlot d{0},s{1}", x, y);
                slot.transform.SetParent(paperElement.transform, false);
                _slots[x, y] = slot.GetComponent<CalendarBSlot>();
                
                // Only the first column gets a row title. Rows beyond the end of _rowTitles get an
                // empty label instead of an index error.
                string name = x == 0 && _situation._rowTitles.Count >= y + 1 ? _situation._rowTitles[y] : string.Empty;
                _slots[x, y].create(name);
            }
        }

        // Setup the head
        GameObject head = GameObject.Find("Head Panel");
        for (int d = 0; d < days; d++) {
            // Reads one column title per day, so _columnTitles needs at least _daysPerWeek
            // entries.
            string headText = _situation._columnTitles[d];

            GameObject textObject = new GameObject("Calendar Head " + headText);
            textObject.transform.SetParent(head.transform);
            textObject.transform.localScale    = new Vector3(1, 1, 1);
            textObject.transform.rotation    = head.transform.rotation;
            textObject.transform.position    = head.transform.position;
            Text text = textObject.AddComponent<Text>();
            text.alignment = TextAnchor.MiddleCenter;
            text.font = headFont;
            text.fontSize = 34;
            text.text = headText;
        }

        // Scale the tasks to the slot sizes.
        float[] sizeRatios = new float[3] { grid.cellSize.x / 140f, grid.cellSize.y / 60f, _elementMaxSizeInSlot };
        _elementSizeInSlot = Mathf.Max(Mathf.Min(sizeRatios), _elementMinSizeInSlot);

        // Grab the paper material.
        GameObject paper = GameObject.Find("Calendar Paper");
        MeshRenderer paperMesh = paper.GetComponent<MeshRenderer>();
        Material paperMaterial = paperMesh.material;
        // The cast assumes the material's main texture is a Texture2D; GetPixels also needs that
        // texture to be readable.
        Texture2D paperTexture = (Texture2D)paperMaterial.mainTexture;

        // Set new pixels to the paper texture.
        Color[] colors = paperTexture.GetPixels();
        // Lines are drawn on a new texture copied from the original pixels, so the source texture
        // asset itself is left unchanged.
        paperTexture = new Texture2D(paperTexture.width, paperTexture.height);
        paperTexture.SetPixels(colors);
        paperTexture.wrapMode = TextureWrapMode.Clamp;

        // Calculate square size.
        Vector2 segmentSize = new Vector2(paperTexture.width / days, paperTexture.height / slots);

        // Write the vertical lines.
        Color[] testColors = new Color[gridLineWidth * paperTexture.height];
        for (int i = 0; i < testColors.Length; i++) {
            testColors[i] = Color.black;
        }
        // Starting at 1 skips the outer edge, so 5 days draw 4 interior vertical lines.
        for (int x = 1; x < days; x++) {
            Vector2 start = new Vector2(segmentSize.x * x, 0);
            paperTexture.SetPixels((int)start.x, (int)start.y, gridLineWidth, paperTexture.height, testColors);
        }

        // Write the horizontal lines.
        testColors = new Color[gridLineWidth * paperTexture.width];
        for (int i = 0; i < testColors.Length; i++) {
            testColors[i] = Color.black;
        }
        for (int y = 1; y < slots; y++) {
            Vector2 start = new Vector2(0, segmentSize.y * y);
            paperTexture.SetPixels((int)start.x, (int)start.y, paperTexture.width, gridLineWidth, testColors);
        }

        // Apply pixels
        paperTexture.Apply();
        paperMaterial.mainTexture = paperTexture;

        // Generate elements in the tray and assign it an amount for all of them.
        int[] pages = new int[_cardHolderPages.Length];
        for (int p = 0; p < _cardHolderPages.Length; p++) {
            pages[p] = 0;
        }

        // Filling starts at page index 3 and moves down one page each time the current page has 6
        // entries, so at least four pages are needed. Once the index drops below 0, later tasks
        // are logged and skipped.
        int currentPage = 3;
        Transform tray = filofax.transform;
        foreach (KeyValuePair<CalendarBTask, int> availableTask in _situation._availableTasks) {
            // Tasks with a count of 0 get no card and no dictionary entries, so spawnElementToSlot
            // will later ignore presets of those tasks.
            if (availableTask.Value == 0) {
                continue;
            } else if (currentPage < 0) {
                Debug.LogErrorFormat("Calendar Element '{0}' does not fit in the filofax!", _prefabPath + availableTask.Key._prefabName);
                continue;
            }

            GameObject prefab = null;
            if (string.IsNullOrEmpty(availableTask.Key._prefabName)) {
                prefab = _elementPrefab;
            } else {
                prefab = Resources.Load<GameObject>(_prefabPath + availableTask.Key._prefabName);
            }
            if (prefab == null) {
                Debug.LogErrorFormat("Calendar Element Prefab '{0}' not found!", _prefabPath + availableTask.Key._prefabName);
                continue;
            }

            GameObject element = GameObject.Instantiate(prefab);
            element.name = string.Format("CalendarElement {0}", availableTask.Key._name);

            // The element is already instantiated at this point, so it is destroyed before
            // skipping; no page entry is consumed.
            if (availableTask.Key._type == CalendarBTask.TaskType.INVALID) {
                Debug.LogErrorFormat("Invalid Calendar Element Type With '{0}'!", _prefabPath + availableTask.Key._prefabName);
                GameObject.Destroy(element);
                continue;
            }

            // Takes the next free child of the current page as this card's anchor and advances
            // that page's counter.
            Transform trayEntry = _cardHolderPages[currentPage].GetChild(pages[currentPage]++);

            element.transform.SetParent(trayEntry, false);
            element.transform.localPosition = new Vector3(4.2f, 0, 16);

            CalendarBElement calendarElement = element.GetComponent<CalendarBElement>();
            if (calendarElement) {
                calendarElement.create(availableTask.Key, true);
            }

            _taskMaxAmount[availableTask.Key] = availableTask.Value;
            _taskCurrentAmount[availableTask.Key] = availableTask.Value;

            // Keyed by task id; two tasks that share an id overwrite each other's tooltip cycler.
            _taskTerms[availableTask.Key._id] = new TaskInfoTerms(availableTask.Key._id);

            if (pages[currentPage] == 6) {
                currentPage--;
            }
        }

        GameObject.Find("Filofax").GetComponent<Filofax>().updateUnused();

        // Generate the little arrows in the tray.
        if (_trayArrowDistance > 1) {
            for (int i = 0; i < tray.childCount; i++) {
                // childCount is read on every pass, so inserted arrows are counted too. With
                // distance 5, arrows go in at indices 4, 9, 14 and so on among the mixed children.
                if (i % _trayArrowDistance == _trayArrowDistance-1) {
                    GameObject arrow = GameObject.Instantiate(_trayArrowPrefab);
                    arrow.transform.SetParent(tray, false);
                    arrow.transform.SetSiblingIndex(i);
                }
            }
        }

    }

    /// <summary>
    /// A missing situation leaves the board unbuilt; the counting methods then have no slots to
    /// use.
    /// </summary>
    public override void Start() {
        base.Start();

        _situation = CalendarBHolder.instance.getCalendarSituation(situationID);
        if (_situation == null) {
            return;
        }

        // Set up the slots.
        generateCalendar();

        // Generate all default elements.
        for (int slot = 0; slot < _situation._slotsPerDay; slot++) {
            for (int day = 0; day < _situation._daysPerWeek; day++) {
                CalendarBSituation.DayPreset preset = _situation._baseDaysMatrix[day,slot];
                if (preset != null) {
                    // Presets go through the same counting path as tray cards, so they use up the
                    // task's remaining amount unless it is unlimited.
                    spawnElementToSlot(day, slot, preset._task, preset._locked);
                }

            }
        }

        // Setup the sliders.
        assetsBar.MinValue = 0;
        planetBar.MinValue = 0;
        manpowerBar.MinValue = 0;

        // All three bars share one scale of 1.5 times the largest need; needs of 10, 20 and 8 give
        // a maximum of 30 on every bar.
        float max = Mathf.Max(new int[] { _situation._needAssets, _situation._needPlanet, _situation._needManpower }) * 1.5f;
        assetsBar.MaxValue = max;
        planetBar.MaxValue = max;
        manpowerBar.MaxValue = max;

        assetsBar.TargetValue  = _situation._needAssets;
        planetBar.TargetValue   = _situation._needPlanet;
        manpowerBar.TargetValue  = _situation._needManpower;

        // Shared by the three bar callbacks through the closure, and tracks how many bars are
        // currently above target.
        int aboveCount = 0;

        Action<bool> onSliderAboveSound = (above) => {
            Debug.Log("above: " + above);
            // Each bar rising adds 1 and each falling subtracts 1. The unlock sound plays when all
            // three are above; any other rise plays the warning.
            aboveCount += above ? 1 : -1;
            if (aboveCount == 3) {
                MasterAudio.PlaySoundAndForget("GUI/Location unlocked");
            } else  if (above) {
                MasterAudio.PlaySoundAndForget("GUI/Warning");
            }
        };

        assetsBar.m_OnAboveDelegates += (above) => onSliderAboveSound(above);
        planetBar.m_OnAboveDelegates += (above) => onSliderAboveSound(above);
        manpowerBar.m_OnAboveDelegates += (above) => onSliderAboveSound(above);

        // Each task info bar shows a single task's effect on a fixed range of -10 to 10.
        if (_taskDevelopmentBar) {
            _taskDevelopmentBar.minValue = -10;
            _taskDevelopmentBar.maxValue = 10;
        }
        if (_taskHealthBar) {
            _taskHealthBar.minValue = -10;
            _taskHealthBar.maxValue = 10;
        }
        if (_taskSocialBar) {
            _taskSocialBar.minValue = -10;
            _taskSocialBar.maxValue = 10;
        }

        // Passing false sets the initial bar values without showing an addendum preview.
        updateSliders(false);

        updateElementNumbers();

        // Render 'texture' characters.

        setupRenderToTextureCharacter(ActorName, new Vector3(0f, 0f, 0f), GameObject.Find("Player Character Camera"));
        setupRenderToTextureCharacter("professor", new Vector3(5f, 0f, 0f), GameObject.Find("Prof Character Camera"));

        // Setup the cutscene if one is wanted.
        if (_start_cutscene_dialog) {
            // An index of -1 in either field means no start cutscene, so the dialog's parent
            // object is removed at once.
            if (_situation.start_cutscene_chapter_index == -1 || _situation.start_cutscene_dialog_index == -1) {
                DestroyImmediate(_start_cutscene_dialog.transform.parent.gameObject);
            } else {
                _start_cutscene_dialog.chapter_index = _situation.start_cutscene_chapter_index;
                _start_cutscene_dialog.dialog_index = _situation.start_cutscene_dialog_index;
                List<Vector3> positions = new List<Vector3>();
                // The order matters to setPositions: the right speech point comes first, then the
                // left.
                positions.Add(rightCharacterSpeechPoint.transform.position);
                positions.Add(leftCharacterSpeechPoint.transform.position);
                ((MinigameDialogCutsceneComponent)_start_cutscene_dialog).setPositions(positions);
            }
        }

        {
            GameObject actorGO = GameObject.Find("MINIGAME/" + ActorName);

            if (actorGO) {
                actorCharacter = actorGO.GetComponent<MinigameCharacter>();
            }
        }

        // The sprite swap sequence starts 3 seconds after the start cutscene ends.
        if (start_cutscene) start_cutscene.GetComponent<Cutscene>().onFinishDelegates += delegate () {
            StartCoroutine(swapSwappables(3f, 0.1f));
        };
    }

    /// <summary>
    /// Waits delay seconds, then swaps every SpriteSwapper under this object one after another, gap
    /// seconds apart.
    /// </summary>
    IEnumerator swapSwappables(float delay, float gap) {
        yield return new WaitForSeconds(delay);

        SpriteSwapper[] swappers = GetComponentsInChildren<SpriteSwapper>();

        foreach (SpriteSwapper swapper in swappers) {
            swapper.swap();
            yield return new WaitForSeconds(gap);
        }
    }

    /// <summary>
    /// Sets up a render-to-texture camera for one generated character. The camera object is
    /// switched off and moved to the dedicated layer even when no character can be generated.
    /// </summary>
    private void setupRenderToTextureCharacter(string actorName, Vector3 pos, GameObject characterCamera) {
        GameObject minigameCharacter = CharacterGenerator.instance != null ? CharacterGenerator.instance.generate_character(actorName) : null;

        int renderingLayer = LayerMask.NameToLayer("CharacterRenderToTexture");

        characterCamera.SetActive(false);
        characterCamera.layer = renderingLayer;

        Camera camera = characterCamera.GetComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 0.8f;

        if (minigameCharacter) {
            minigameCharacter.SetActive(true);
            minigameCharacter.transform.SetParent(transform);
            minigameCharacter.transform.localScale = Vector3.one;
            // Turns the character 180° about Y so it faces the camera, which is placed 10 units
            // toward negative Z.
            minigameCharacter.transform.eulerAngles = new Vector3(0f, 180f, 0f);
            minigameCharacter.transform.position = pos;

            MinigameCharacter mgCharacter = minigameCharacter.GetComponent<MinigameCharacter>();
            mgCharacter.start_anim(character_anim.idle1, 0, character_anim.num, true);

            // The layer is applied to all children, so only the render camera on that layer picks
            // up the whole model.
            WRUtil.applyLayerRecursively(minigameCharacter.transform, renderingLayer);

            float scalar = 4;
            // Children are framed lower, at 2.5 units along the head's up direction instead of 4.
            if (mgCharacter.age == character_age.child) {// If the character is a child...
                scalar = 2.5f;
            }

            Vector3 focusPoint = pos + mgCharacter.head.transform.up * scalar;
            characterCamera.transform.position = focusPoint - new Vector3(0, 0, 10);
        }
    }

    public override void Update() {
        base.Update();

        if (actorCharacter != null) {
            // Look towards mouse.
            Vector3 mousePos = mainCamera.ScreenToViewportPoint(Input.mousePosition);
            Vector3 headPos = mainCamera.ScreenToViewportPoint(rightCharacterPanel.transform.position);

            // A mouse depth of -1 against a head depth of 0 gives the look vector a constant -1 Z
            // component.
            mousePos.z = -1;
            headPos.z = 0;

            actorCharacter.lookDirection = mousePos - headPos;
        }

        // The left panel is shown only while a speech bubble exists or the start cutscene is
        // running.
        leftCharacterPanel.SetActive(SpeechBubble_v2.bubbleCount > 0 || start_cutscene_running);
    }

    private void clearTextAlpha(Text text) {
        if (text == null) {
            return;
        }
        Color color = text.color;
        color.a = 0;
        text.color = color;
    }

    /// <summary>
    /// Sums every placed task's values into the three bars and updates the reward tint. It also
    /// rescales each placed element to the current slot size.
    /// </summary>
    public void updateSliders(bool showAddendum) {
        if (assetsBar == null || planetBar == null || manpowerBar == null) {
            return;
        }

        // Update the pilar status bars.
        // First count every task in every slot on the paper mat.
        Dictionary<WRResource.Type, int> scoressSum = new Dictionary<WRResource.Type, int>() { { WRResource.Type.Planet, 0 }, { WRResource.Type.Manpower, 0 }, { WRResource.Type.Assets, 0 } };
        {
            CalendarBSlot slot;
            CalendarBSlot[,] slots = _slots;
            for (int d = 0, dmax = slots.GetLength(0); d < dmax; d++)
                for (int s = 0, smax = slots.GetLength(1); s < smax; s++) {
                    slot = slots[d, s];
                    CalendarBTask elementTask = null;
                    if (slot._elementOnMe != null && (elementTask = slot._elementOnMe._task) != null) {
                        slot._elementOnMe.transform.localScale = new Vector3(_elementSizeInSlot, _elementSizeInSlot, _elementSizeInSlot);
                        // Task values map onto pillars as development to Assets, health to Planet
                        // and social to Manpower.
                        scoressSum[WRResource.Type.Assets] += elementTask._development;
                        scoressSum[WRResource.Type.Planet] += elementTask._health;
                        scoressSum[WRResource.Type.Manpower] += elementTask._social;
                    }
                }
        }

        assetsBar.setValue(scoressSum[WRResource.Type.Assets], showAddendum);
        planetBar.setValue(scoressSum[WRResource.Type.Planet], showAddendum);
        manpowerBar.setValue(scoressSum[WRResource.Type.Manpower], showAddendum);

        Dictionary<WRResource.Type, TintUIElements> pilarRewards = new Dictionary<WRResource.Type, TintUIElements>();
        pilarRewards[WRResource.Type.Planet] = planetRewardElement.GetComponent<TintUIElements>();
        pilarRewards[WRResource.Type.Manpower] = manpowerRewardElement.GetComponent<TintUIElements>();
        pilarRewards[WRResource.Type.Assets] = assetsRewardElement.GetComponent<TintUIElements>();

        Dictionary<WRResource.Type, int> needs = new Dictionary<WRResource.Type, int>();
        needs[WRResource.Type.Planet] = _situation._needPlanet;
        needs[WRResource.Type.Manpower] = _situation._needManpower;
        needs[WRResource.Type.Assets] = _situation._needAssets;

        // Color the reward elements, if the bar is successfully charged.
        float restoreTimeInSeconds = 4;
        float gracePeriodToRestoreInSeconds = 2;

        foreach (KeyValuePair<WRResource.Type, TintUIElements> pilarReward in pilarRewards) {
            WRResource.Type pilarType = pilarReward.Key;
            // A pillar is tinted back to its original color only when it is at least 2 below its
            // need. With a need of 10, a sum of 8 restores the color while 9 stops the restore.
            if (scoressSum[pilarType] < needs[pilarType] - 1) {
                pilarRewards[pilarType].setSpeed(restoreTimeInSeconds);
                // Negative sums restore the color with no grace period; otherwise there is a
                // 2-second grace period.
                if (scoressSum[pilarType] < 0) {
                    pilarRewards[pilarType].setOriginalColorTime(0);
                } else {
                    pilarRewards[pilarType].setOriginalColorTime(gracePeriodToRestoreInSeconds);
                }
            } else {
                pilarRewards[pilarType].setSpeed(0);
            }
        }
    }

    /// <summary>
    /// Recomputes each task's remaining count and writes it onto its tray card.
    /// </summary>
    public void updateElementNumbers() {
        // First update the elements dictionary counting the currently deployed items.
        foreach (KeyValuePair<CalendarBTask, int> element in _taskMaxAmount) {
            int taskCounter = element.Value;

            // Unlimited tasks (-1) are copied through unchanged. For the others, each card in a
            // slot and the card being dragged are subtracted: a maximum of 3 with 2 placed and 1
            // held gives 0.
            if (taskCounter != -1) {
                CalendarBSlot slot;
                CalendarBSlot[,] slots = _slots;

                // Search the slots for this element.
                for (int d = 0, dmax = slots.GetLength(0); d < dmax; d++)
                    for (int s = 0, smax = slots.GetLength(1); s < smax; s++) {
                        slot = slots[d, s];

                        if (slot._elementOnMe != null && slot._elementOnMe._task == element.Key) {
                            taskCounter--;
                        }
                    }
                if (CalendarBElement._grabbedElement != null && CalendarBElement._grabbedElement._task == element.Key) {
                    taskCounter--;
                }
            }

            _taskCurrentAmount[element.Key] = taskCounter;
        }

        // Finally, display the correct numbers.
        foreach (KeyValuePair<CalendarBTask, int> element in _taskCurrentAmount) {
            // Only the first filofax card that matches a task is updated and rescaled to the tray
            // size.
            foreach (CalendarBElement task in filofax.GetComponentsInChildren<CalendarBElement>()) {
                if (task._task == element.Key) {
                    task.setRemainingText(element.Value);
                    task.transform.localScale = new Vector3(_elementSizeInTray, _elementSizeInTray, _elementSizeInTray);
                    break;
                }
            }
        }
    }

    public bool finished;
    /// <summary>
    /// Shows a 4-second speech bubble at the left or the right speech point on the overlay canvas.
    /// </summary>
    private void saySomething(string text, bool left) {
        SpeechBubble_v2.create(new SpeechBubble_v2.Descriptor() {
            followWorldSpaceOffset = left ? leftCharacterSpeechPoint.position : rightCharacterSpeechPoint.position,
            timeout = 4f,
            fade_out_time = 1.5f,
            autoAngle = true
        }, text, overlayGUICanvas.gameObject, true);
    }

    /** 
     * Removes all unlocked elements from the slots.
     */
    public void onResetButtonClicked() {
        CalendarBSlot slot;
        CalendarBSlot[,] slots = _slots;
        for (int d = 0, dmax = slots.GetLength(0); d < dmax; d++)
            for (int s = 0, smax = slots.GetLength(1); s < smax; s++) {
                slot = slots[d, s];
                // Locked presets stay in place. DestroyImmediate makes the slot reference compare
                // equal to null at once, so the recounts below already leave these elements out.
                if (slot._elementOnMe && !slot._elementOnMe._locked) {
                    DestroyImmediate(slot._elementOnMe.gameObject);
                }
            }

        updateElementNumbers();
        updateSliders(true);
        showTaskAddendum(null);
    }

    /**
     * Evaluates the filofax and finishes the minigame if it is complete.
     */
    public void onFinishButtonClicked() {
        Debug.LogFormat("Evaluating");

        // A second press skips the remaining coroutines and delay and goes straight to reporting
        // the result.
        if (finished) {
            // Cancel some animations, silly.
            StopAllCoroutines();
            OnFinalStoryDialogFinished();
            return;
        }

        bool slotEmpty = false;
        CalendarBSlot slot;
        CalendarBSlot[,] slots = _slots;
        // The outer condition together with the inner break stops the scan at the first empty
        // slot.
        for (int d = 0, dmax = slots.GetLength(0); d < dmax && !slotEmpty; d++)
            for (int s = 0, smax = slots.GetLength(1); s < smax; s++) {
                slot = slots[d, s];
                if (slot._elementOnMe == null) {
                    slotEmpty = true;
                    break;
                }
            }

        // An incomplete board only shows a prompt dialog; finished stays false, so the player can
        // keep editing.
        if (slotEmpty) {
            SpeechBubble_v2.Descriptor fillAll = new SpeechBubble_v2.Descriptor();
            fillAll.followWorldSpaceOffset = leftCharacterSpeechPoint.position;
            fillAll.timeout = 4f;
            fillAll.fade_out_time = 1.5f;
            Story.instance.start_dialog("Calendar/Fill all cells", new List<SpeechBubble_v2.Descriptor>() { fillAll }, overlayGUICanvas);
            return;
        } else {

            if (assetsBar == null || planetBar == null || manpowerBar == null) {
                return;
            }

            // Recounts first, so the comparisons below use the current bar values.
            updateSliders(true);

            if (assetsBar.Value < _situation._needAssets ||
                planetBar.Value < _situation._needPlanet ||
                manpowerBar.Value < _situation._needManpower) {

                // Print missing pilar status bars.
                string missingreferences = string.Empty;

                if (assetsBar.Value < _situation._needAssets) {
                    // _rewardNames is read as Planet at 0, Manpower at 1 and Assets at 2, and the
                    // missing names are joined with commas.
                    missingreferences += _situation._rewardNames[2];
                }
                if (planetBar.Value < _situation._needPlanet) {
                    if (!string.IsNullOrEmpty(missingreferences)) {
                        missingreferences += ", ";
                    }
                    missingreferences += _situation._rewardNames[0];
                }
                if (manpowerBar.Value < _situation._needManpower) {
                    if (!string.IsNullOrEmpty(missingreferences)) {
                        missingreferences += ", ";
                    }
                    missingreferences += _situation._rewardNames[1];
                }

                string message = string.Format("Hmm, you have not filled up the required pillar levels. Next time work more on your\n{0} pillars!", missingreferences);

                saySomething(message, true);
            } else {
                // Successfully finished.
                // Start Story.
                SpeechBubble_v2.Descriptor professorStory = new SpeechBubble_v2.Descriptor();
                professorStory.followWorldSpaceOffset = rightCharacterSpeechPoint.position;
                professorStory.timeout = 4f;
                professorStory.fade_out_time = 1.5f;
                professorStory.autoAngle = true;

                SpeechBubble_v2.Descriptor playerStory = new SpeechBubble_v2.Descriptor();
                playerStory.followWorldSpaceOffset = leftCharacterSpeechPoint.position;
                playerStory.timeout = 4f;
                playerStory.fade_out_time = 1.5f;
                playerStory.autoAngle = true;

                Story.instance.start_dialog(string.Format("Calendar/{0}/Thank you", situationID), new List<SpeechBubble_v2.Descriptor>() { professorStory }, overlayGUICanvas);
            }

            // Assure that character animation starts only after story actually has finished...
            finished = true;
            StartCoroutine(swapSwappables(1f, 0.1f));

            // Important: Start Minigame End Animation After N Seconds.
            AnimationExtensions.delay(this, 5.5f, () => OnFinalStoryDialogFinished());
        }

        Debug.LogFormat("Calendar Game Situation '{0}' has ended!", _situation._name);
    }

    /*
     * Gets called after the story has ended.
     */
    private void OnFinalStoryDialogFinished() {
        List<KeyValuePair<string, int>> scorings = new List<KeyValuePair<string, int>>();
        Dictionary<WRResource.Type, int> rewards = new Dictionary<WRResource.Type, int>();

        // Rewards and a score are given only if every bar meets its need; otherwise the bundle has
        // no score entries and all three pillars are 0.
        if (planetBar.Value - _situation._needPlanet >= 0 &&
            manpowerBar.Value - _situation._needManpower >= 0 &&
            assetsBar.Value - _situation._needAssets >= 0) {

            int planetSurplus = (int)planetBar.Value - _situation._needPlanet;
            int manpowerSurplus = (int)manpowerBar.Value - _situation._needManpower;
            int assetsSurplus = (int)assetsBar.Value - _situation._needAssets;
            scorings.Add(new KeyValuePair<string, int>("Base Score", _situation._baseScore));
            // Bonus equals the multiplier times the total surplus; with needs of 10 each, values
            // of 12, 10 and 11, and a multiplier of 5, the bonus is 15.
            scorings.Add(new KeyValuePair<string, int>("Bonus", _situation._scoreMultiplier * (planetSurplus + manpowerSurplus + assetsSurplus)));

            // Each pillar reward is the bar value cut to an int, times _rewardMultiplier, so it
            // counts the full value and not just the surplus.
            rewards[WRResource.Type.Planet] = (int)planetBar.Value * _situation._rewardMultiplier;
            rewards[WRResource.Type.Manpower] = (int)manpowerBar.Value * _situation._rewardMultiplier;
            rewards[WRResource.Type.Assets] = (int)assetsBar.Value * _situation._rewardMultiplier;
        } else {
            rewards[WRResource.Type.Planet] = 0;
            rewards[WRResource.Type.Manpower] = 0;
            rewards[WRResource.Type.Assets] = 0;
        }

        ResourceBundle bundle = new ResourceBundle(scorings);
        bundle.maxScore = _situation._maxScore;
        bundle.ranks = new int[3] { _situation._rank1, _situation._rank2, _situation._rank3 };
        bundle.pillarScores = rewards;

        GameEngine.instance.missionFinished(bundle);
    }

    /// <summary>
    /// Places a new element of a task into the given slot. Tasks without a tray entry or with no
    /// remaining count are ignored.
    /// </summary>
    public void spawnElementToSlot(int day, int slot, CalendarBTask task, bool locked) {
        if (task == null || !_taskCurrentAmount.ContainsKey(task)) {
            return;
        }

        int available = _taskCurrentAmount[task];
        if (available == 0) {
            return;
        }

        // Only finite counts are decremented; -1 stays unlimited.
        if (_taskMaxAmount[task] > 0) {
            _taskCurrentAmount[task]--;
        }

        GameObject prefab = null;
        if (string.IsNullOrEmpty(task._prefabName)) {
            prefab = _elementPrefab;
        } else {
            prefab = Resources.Load<GameObject>(_prefabPath + task._prefabName);
        }
        if (prefab == null) {
            Debug.LogErrorFormat("Calendar Element Prefab '{0}' not found!", _prefabPath + task._prefabName);
            return;
        }

        prefab = GameObject.Instantiate(prefab);
        prefab.transform.localScale = new Vector2(_elementSizeInSlot, _elementSizeInSlot);
        prefab.name = string.Format("CalendarElement {2} preset on d{0},s{1}", day, slot, task._name);
        CalendarBElement calendarElement = prefab.GetComponent<CalendarBElement>();
        if (calendarElement) {
            calendarElement.create(task, false, locked);
            // A placed element shows -1, which marks it as no longer a tray card.
            calendarElement.setRemainingText(-1);
            calendarElement.dropToSlot(_slots[day, slot], false);
        }
    }
    public bool canDeployTask(CalendarBTask task) {
        // The task must have been registered by generateCalendar, or the lookup throws; -1
        // (unlimited) always returns true.
        return _taskCurrentAmount[task] != 0;
    }

    public void showTaskInfo(CalendarBElement element) {
        if (element != null && element._task != null) {
            int health = element._task._health;
            int social = element._task._social;
            int development = element._task._development;
            // Previews the task's effect on each bar using the same pillar mapping as
            // updateSliders.
            planetBar.showAddendum(health);
            manpowerBar.showAddendum(social);
            assetsBar.showAddendum(development);
        }
    }

    public void hideTaskInfo() {
    }

    public void showTaskAddendum(CalendarBElement element, CalendarBElement prevElement = null) {
    }

    /// <summary>
    /// Reports an empty score list and zero for every pillar. The report is sent only while a
    /// GameEngine instance exists.
    /// </summary>
    public override void AbortGame() {
        List<KeyValuePair<string, int>> scorings = new List<KeyValuePair<string, int>>();
        ResourceBundle aborted = new ResourceBundle(scorings);
        aborted.maxScore = _situation._maxScore;
        aborted.ranks = new int[3] { _situation._rank1, _situation._rank2, _situation._rank3 };
        aborted.pillarScores[WRResource.Type.Planet] = 0;
        aborted.pillarScores[WRResource.Type.Manpower] = 0;
        aborted.pillarScores[WRResource.Type.Assets] = 0;

        if (GameEngine.instance) {
            GameEngine.instance.missionFinished(aborted);
        }
    }
}
