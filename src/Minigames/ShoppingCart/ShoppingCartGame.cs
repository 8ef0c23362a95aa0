/*
 * Runs a shopping minigame in which the situation picked by situationID supplies products, stock
 * counts, starting money and three pillar targets (luxury, energy and health). create builds a
 * tray of product elements on generated shelves, fills in the portraits and sets up two
 * render-to-texture character cameras. While the player moves elements into the cart,
 * updateCashDisplay recounts money and remaining stock from the cart's children and the grabbed
 * element, and updateSliders either shows the grabbed product's stats or sums the cart into the
 * three bars. onFinishButtonClicked checks the bars against the targets, and
 * OnFinalStoryDialogFinished then sends a ResourceBundle of scores to GameEngine. create has to
 * run before the update methods, because they dereference _situation.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShoppingCartGame : Minigame
{
	/// <summary>
	/// Resources folder prefix for product meshes and element prefabs, joined with a product's
	/// _object or _prefabName.
	/// </summary>
	const string _objectPath = "Minigames/ShoppingCart/Objects/";

	/// <summary>
	/// Text placed before the money figure in _moneyText by updateCashDisplay.
	/// </summary>
	public const string _currencyPrefix = "";
	/// <summary>
	/// Text placed after the money figure in _moneyText by updateCashDisplay.
	/// </summary>
	public const string _currencyPostfix = "";

	public GameObject info_prefab;
	GameObject info_instance;

	public override Canvas canvas
	{
		get { return speechBubbleCanvas; }
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it refers to the live game only between those two
	/// calls.
	/// </summary>
	public static ShoppingCartGame instance = null;

	/// <summary>
	/// Starting stock per product, copied from the situation in create. A value of -1 is never
	/// decremented by updateCashDisplay or spawnElement, so that product never reaches 0.
	/// </summary>
	Dictionary<CartProduct, int> _productMaxAmount = new Dictionary<CartProduct, int>();
	/// <summary>
	/// Stock still available per product. updateCashDisplay rebuilds it as the maximum minus the
	/// cart elements minus the grabbed element, and spawnElement and canDeployProduct read it.
	/// </summary>
	Dictionary<CartProduct, int> _productCurrentAmount = new Dictionary<CartProduct, int>();

	/// <summary>
	/// Z spacing between shelves. Divided by _slotsPerTable it also gives the spacing of tray
	/// elements, for example 36 / 4 = 9 units per element.
	/// </summary>
	public float _shelfDistance = 36f;
	public int _slotsPerTable = 4;
	public PhysicMaterial _productPhysicsMaterial;
	public float cartReccingSize = 0.02f;

	public Transform rightCharacterSpeechPoint, leftCharacterSpeechPoint;
	public GameObject leftCharacterPanel;

	public Canvas throwIconCanvas;
	public Canvas speechBubbleCanvas;

	public Button info_button;
	/// <summary>
	/// Creates the info panel only when none exists. A destroyed instance compares as false in
	/// Unity, so a closed panel can be opened again.
	/// </summary>
	public void info_button_pressed()
	{
		if (!info_instance && info_prefab)
		{
			info_instance = Instantiate(info_prefab);
		}
	}

	[Header("Transform holders")]
	public Transform _shelvesHolder;
	public Transform _productTray;
	public Transform _slotHolder;
	public Transform _dragParent;
	public ShoppingCartSlot _cart;

	[Header("Prefabs")]
	[Tooltip("Fallback")]
	public Transform _endBarrier;
	public GameObject _shelfPrefab;
	public GameObject _elementPrefab;
	public GameObject _trayArrowPrefab;
	public GameObject _slotPrefab;

	[Header("Other attributes")]
	[Range(0f, 6f)]
	public int _trayArrowDistance;

	public Transform _actorImageHolder;

	public Color _positiveColor = Color.green;
	public Color _negativeColor = Color.red;

	[Header("Element attributes")]
	[Range(0.25f, 2f)]
	public float _elementSizeInTray = 1f;
	[Range(0.25f, 2f)]
	public float _elementSizeInCart = 0.7f;

	[Header("Actor attributes")]
	[Range(20f, 64f)]
	public float _actorSpriteSizeAdult = 64f;
	[Range(20f, 64f)]
	public float _actorSpriteSizeTeen = 50f;
	[Range(20f, 64f)]
	public float _actorSpriteSizeChild = 40f;

	public Text _descriptionText;

	public Text _moneyText;
	private float _money;

	[Header("Buttons")]
	public Button _finishButton;
	public Button _resetButton;

	[Header("Smart bars")]
	public AnimatedSlider _luxuryBar;
	public AnimatedSlider _energyBar;
	public AnimatedSlider _healthBar;

	public GameObject _luxuryReward;
	public GameObject _energyReward;
	public GameObject _healthReward;

	/// <summary>
	/// Health target moved into the health bar's range of -50 to 0. It is set in updateSliders; for
	/// example a _needHealth of 30 gives 30 + (-50) = -20.
	/// </summary>
	int needHealth;

	[Header("Character cameras")]
	public GameObject _leftCharacterCamera;
	public GameObject _rightCharacterCamera;

	[Header("Product info panel")]
	public GameObject _productInfoPanel;
	public Text _productNameText;
	public Text _productInfoText;
	public Text _productPriceText;

	public Slider _productLuxuryBar;
	public Slider _productEnergyBar;
	public Slider _productHealthBar;
	public Slider _productEnvironmentBar;

	public Text _productLuxuryText;
	public Text _productEnergyText;
	public Text _productHealthText;
	public Text _productEnvironmentText;

	[Header("Text bubbles")]
	public GameObject _dietIncompatiblePanel;
	public Text _dietIncompatibleText;
	public GameObject _notEnoughMoneyPanel;

	public GameObject flyingIconPrefab;

	/// <summary>
	/// Loaded in create from ShoppingCartHolder by situationID. If it is null, create stops before
	/// building anything.
	/// </summary>
	private CartSituation _situation;

	/// <summary>
	/// Set at the end of the first finish click. A later click skips evaluation and goes straight
	/// to final scoring.
	/// </summary>
	public bool finished;
	public SpeechBubble_v2 speechBubble;

	// Use this for initialization
	public override void Awake()
	{
		base.Awake();
		instance = this;
		_playlistName = "ShoppingCart playlist";
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		instance = null;
	}

	/// <summary>
	/// Builds a bare object with a mesh, a renderer and a fixed-size box collider. The mesh and the
	/// material of the same name come from _objectPath. If the mesh is missing, both are taken from
	/// the placeholder assets instead. The method returns the new object in every case.
	/// </summary>
	GameObject instantiateProductObject(string _object)
	{
		GameObject productObject = new GameObject("Element " + _object);
		MeshFilter mf = productObject.AddComponent<MeshFilter>();
		MeshRenderer mr = productObject.AddComponent<MeshRenderer>();
		BoxCollider bc = productObject.AddComponent<BoxCollider>();
		Mesh mesh = Resources.Load<Mesh>(_objectPath + _object);
		Material mat = null;

		if (mesh == null)
		{
			mesh = Resources.Load<Mesh>("Minigames/ShoppingCart/Objects/placeholder");
			mat = Resources.Load<Material>("Minigames/ShoppingCart/Objects/Materials/Placeholder");
		}
		else
		{
			mat = Resources.Load<Material>("Minigames/ShoppingCart/Objects/Materials/" + _object);
		}

		mf.mesh = mesh;
		mr.material = mat;
		bc.size = new Vector3(4.3568f, 4.3568f, 4.3568f);
		bc.center = new Vector3(0.0f, 2.108248f, 0.0f);
		bc.material = _productPhysicsMaterial;

		return productObject;
	}

	public void create()
	{
		// Empties the three holders so that a repeated create does not stack on the old tray,
		// slots and shelves.
		clearChildren(_productTray);
		clearChildren(_slotHolder);
		clearChildren(_shelvesHolder);

		_situation = ShoppingCartHolder.instance.getCartSituation(situationID);
		if (_situation == null)
		{
			return;
		}

		if (_descriptionText)
		{
			_descriptionText.text = LocalizationManager.GetTranslationOrTerm(_situation._short_description);
		}

		// Spacing between tray elements along z, for example 36 / 4 = 9.
		float colliderThickness = _shelfDistance / _slotsPerTable;

		foreach (KeyValuePair<CartProduct, int> pair in _situation._availableProducts)
		{
			// Products with quantity 0 get no tray element and no dictionary entry, so
			// spawnElement rejects them later.
			if (pair.Value == 0)
				continue;

			// fill tray
			GameObject go = Instantiate(_elementPrefab);
			go.name = string.Format("ShoppingCartElement {0}", pair.Key._name);
			go.transform.SetParent(_productTray, false);
			// _productCurrentAmount.Count is the number of products placed so far, so each element
			// sits one spacing further along. The third product lands at 2 * 9 = 18.
			go.transform.Translate(0f, 0f, _productCurrentAmount.Count * Mathf.Abs(colliderThickness));

			ShoppingCartElement element = go.GetComponent<ShoppingCartElement>();
			if (element)
			{
				element.create(pair.Key);
				element.setPriceText(pair.Key._price);
			}

			GameObject model = instantiateProductObject(pair.Key._object);

			if (model != null)
			{
				model.transform.SetParent(go.transform, false);
				model.transform.localPosition = Vector3.zero;
				model.transform.localScale = Vector3.one;
				model.transform.rotation = Quaternion.identity;

				element.setModel(model);
			}
			else
			{
				Debug.LogWarningFormat("ShoppingCart Element Model '{0}' not found!", _objectPath + pair.Key._id);
			}

			// Both dictionaries start at the situation's quantity. updateCashDisplay later lowers
			// the current amount for items in the cart.
			_productMaxAmount[pair.Key] = pair.Value;
			_productCurrentAmount[pair.Key] = pair.Value;
		}

		// place arrows under tray
		if (_trayArrowDistance > 1)
		{
			// An arrow is inserted at each index i where i % d == d - 1. childCount is read again
			// on every pass, so inserted arrows count as positions: with d = 3 and six elements
			// the order becomes e e A e e A e e.
			for (int i = 0; i < _productTray.childCount; ++i)
			{
				if (i % _trayArrowDistance != _trayArrowDistance - 1)
					continue;

				GameObject go = Instantiate(_trayArrowPrefab);
				go.transform.SetParent(_productTray, false);
				go.transform.SetSiblingIndex(i);
			}
		}

		// create tables according to needed slot count
		int count = Mathf.CeilToInt((float)_productTray.childCount / (float)_slotsPerTable);
		// The shelf count is ceil(children / _slotsPerTable), and the children include the arrows;
		// for example 8 children with 4 slots gives 2 shelves. Each shelf is offset by i *
		// |_shelfDistance|. The end barrier is moved on every pass, so it ends up 1.5 shelf
		// distances beyond the last shelf.
		for (int i = 0; i < count; ++i)
		{
			GameObject go = Instantiate(_shelfPrefab);

			if (go == null)
				break;

			go.transform.SetParent(_shelvesHolder, false);
			go.transform.Translate(0f, 0f, i * Mathf.Abs(_shelfDistance));

			if (_endBarrier)
			{
				_endBarrier.position = go.transform.position;
				_endBarrier.Translate(0f, 0f, _shelfDistance * 1.5f);
			}
		}

		// fix up camera draggability
		ShoppingCartGroundScroller groundScroller = GetComponentInChildren<ShoppingCartGroundScroller>();
		if (groundScroller)
		{
			// Lowers the scroller's lower z clamp so the camera can reach every shelf. With 2
			// shelves of 36, the range becomes 36 units wide.
			groundScroller.m_clampToZ.x = groundScroller.m_clampToZ.y - (count - 1) * _shelfDistance;
		}

		// character rendering
		if (_actorImageHolder)
		{
			// Each portrait child matches one entry in _characterAge, and any extra children are
			// hidden. Gender and age indices are clamped with Min, so a shorter gender list reuses
			// its last entry. An age of "Teen" or "Child" picks a smaller sprite size, and any
			// other value gets the adult size.
			for (int i = 0; i < _actorImageHolder.childCount; ++i)
			{
				Transform child = _actorImageHolder.GetChild(i);
				Image image = child.GetComponent<Image>();
				if (child.gameObject == null)
					continue;

				if (i < _situation._characterAge.Count)
				{
					child.gameObject.SetActive(true);

					if (image)
					{
						string race = _situation._characterRace;
						string gender = _situation._characterGender[Mathf.Min(i, _situation._characterGender.Count - 1)];
						string age = _situation._characterAge[Mathf.Min(i, _situation._characterAge.Count - 1)];

						LayoutElement le = image.GetComponent<LayoutElement>();
						if (le)
						{
							float scale = le.preferredHeight;
							switch (age)
							{
								case "Teen": scale = _actorSpriteSizeTeen; break;
								case "Child": scale = _actorSpriteSizeChild; break;
								default: scale = _actorSpriteSizeAdult; break;
							}
							le.preferredHeight = le.preferredWidth = scale;
						}

						image.sprite = GameEngine.getActorSprite(race, gender, age, eActorSpriteSize.Small);
					}
				}
				else
				{
					child.gameObject.SetActive(false);
				}
			}
		}

		// Fills in money, bars and panels once the situation and stock dictionaries exist. The
		// bars are drawn without the addendum.
		updateCashDisplay();
		updateSliders(false);
		hideDietIncompatible();
		showNotEnoughMoneyPanel(false);

		// The left camera renders "professor" and the right one renders this minigame's actor. The
		// positions are 5 units apart, so the two models do not overlap.
		setupRenderToTextureCharacter("professor", new Vector3(0, -10, 0), _leftCharacterCamera);
		setupRenderToTextureCharacter(ActorName, new Vector3(5, -10, 0), _rightCharacterCamera);


		if (_start_cutscene_dialog)
		{
			// An index of -1 means the situation has no opening dialog, so the dialog's parent
			// object is destroyed at once. Otherwise the dialog gets the indices and two bubble
			// positions, the right speech point first and the left one second.
			if (_situation.start_cutscene_chapter_index == -1 || _situation.start_cutscene_dialog_index == -1)
			{
				DestroyImmediate(_start_cutscene_dialog.transform.parent.gameObject);
			}
			else
			{
				_start_cutscene_dialog.chapter_index = _situation.start_cutscene_chapter_index;
				_start_cutscene_dialog.dialog_index = _situation.start_cutscene_dialog_index;
				List<Vector3> list = new List<Vector3>();
				list.Add(rightCharacterSpeechPoint.position);
				list.Add(leftCharacterSpeechPoint.position);
				((MinigameDialogCutsceneComponent)_start_cutscene_dialog).setPositions(list);
			}
		}

		// When the opening cutscene ends, the sprite swappers run after 3 seconds, 0.1 s apart.
		if (start_cutscene)
		start_cutscene.GetComponent<Cutscene>().onFinishDelegates += ()=>{
			StartCoroutine(swapSwappables(3f, 0.1f));
		};

	}

	/// <summary>
	/// Waits delay seconds, then swaps each SpriteSwapper found under this object at that moment,
	/// waiting gap seconds after each swap.
	/// </summary>
	IEnumerator swapSwappables(float delay, float gap)
	{
		yield return new WaitForSeconds(delay);
		foreach (SpriteSwapper spriteSwapper in GetComponentsInChildren<SpriteSwapper>())
		{
			spriteSwapper.swap();
			yield return new WaitForSeconds(gap);
		}
	}

	/// <summary>
	/// The camera is switched off, moved to the CharacterRenderToTexture layer and made
	/// orthographic with size 0.9. A character is placed only when CharacterGenerator produced one.
	/// The model is parented to the minigame, turned 180 degrees, put at pos, started on the idle
	/// animation and moved to the same layer recursively.
	/// </summary>
	void setupRenderToTextureCharacter(string actorName, Vector3 pos, GameObject characterCamera)
	{
		GameObject characterObject = CharacterGenerator.instance != null ? CharacterGenerator.instance.generate_character(actorName) : null;

		int layer = LayerMask.NameToLayer("CharacterRenderToTexture");

		characterCamera.SetActive(false);
		characterCamera.layer = layer;
		Camera cam = characterCamera.GetComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = 0.9f;

		if (characterObject)
		{
			characterObject.SetActive(true);
			characterObject.transform.SetParent(transform, true);
			characterObject.transform.localScale = new Vector3(1, 1, 1);
			characterObject.transform.eulerAngles = new Vector3(0, 180, 0);
			characterObject.transform.position = pos;

			var mc = characterObject.GetComponent<MinigameCharacter>();
			mc.start_anim(character_anim.idle1, 0, character_anim.num, true);

			WRUtil.applyLayerRecursively(characterObject.transform, layer);

			// Head height above pos: 4 units, or 2.7 for a child.
			float headHeightOffset = 4f;
			if (mc.age == character_age.child)
				headHeightOffset = 2.7f;

			// The camera starts 10 units in front of the head along -z. The character and the
			// camera are then both rotated about the camera's position by the camera's x tilt, and
			// finally the camera is aimed at the head height again.
			Vector3 headPos = pos + mc.head.transform.up * headHeightOffset;
			characterCamera.transform.position = headPos - new Vector3(0, 0, 10);
			var lookAtPos = characterCamera.transform.position;
			var rotateAroundAmount = characterCamera.transform.eulerAngles.x;
			characterObject.transform.RotateAround(lookAtPos, Vector3.right, rotateAroundAmount);
			characterCamera.transform.RotateAround(lookAtPos, Vector3.right, rotateAroundAmount);
			characterCamera.transform.LookAt(characterObject.transform.position + mc.head.transform.up * headHeightOffset);
		}
	}

	// Use this for initialization
	public override void Start()
	{
		base.Start();
		// create runs from Start, after Awake has set instance and the base class has started.
		create();
		MasterAudio.PlaySoundAndForget("Hat_zaj");
	}

	public void updateSliders(bool showAddendum)
	{
		// Does nothing unless every bar, slider, text and the info panel are assigned.
		if (_energyBar == null ||
			_healthBar == null ||
			_luxuryBar == null ||
			_productEnergyBar == null ||
			_productHealthBar == null ||
			_productEnvironmentBar == null ||
			_productLuxuryBar == null ||
			_productInfoPanel == null ||
			_productEnergyText == null ||
			_productHealthText == null ||
			_productEnvironmentText == null ||
			_productLuxuryText == null)
		{
			return;
		}

		// Luxury and energy bars run from 0 to 50, and the health bars run from -50 to 0. The
		// ranges and targets are set again on every call.
		float valueScaling = 50f;

		_productLuxuryBar.minValue = _luxuryBar.MinValue = 0f;

		_productEnergyBar.minValue = _energyBar.MinValue = 0f;

		_productHealthBar.minValue = _healthBar.MinValue = -valueScaling;
		needHealth = _situation._needHealth + (int)_productHealthBar.minValue;

		_productLuxuryBar.maxValue = _luxuryBar.MaxValue = valueScaling;

		_productEnergyBar.maxValue = _energyBar.MaxValue = valueScaling;

		_productHealthBar.maxValue = _healthBar.MaxValue = 0f;

		_luxuryBar.TargetValue = _situation._needLuxury;
		_energyBar.TargetValue = _situation._needEnergy;
		_healthBar.TargetValue = needHealth;

		// Counts bars reported above their target. Each true callback adds one and each false
		// callback subtracts one. At 3, all pillars are met and the unlock sound plays; any other
		// rise plays a warning.
		int aboveCount = 0;
		Action<bool> onSliderAboveSound = (above)=>{
			Debug.Log("above: " + above);
			aboveCount += above ? +1 : -1;
			if (aboveCount == 3)
			{
				MasterAudio.PlaySoundAndForget("GUI/Location unlocked");
			}
			else
			{
				if (above)
					MasterAudio.PlaySoundAndForget("GUI/Warning");
			}
		};

		// Listeners are added only while the luxury bar has none. Later calls therefore keep the
		// first call's closure and its counter, and handlers are not doubled.
		if (_luxuryBar.m_OnAboveDelegates == null)
		{
		_luxuryBar.m_OnAboveDelegates += (above)=>{ onSliderAboveSound(above); };
		_energyBar.m_OnAboveDelegates += (above)=>{ onSliderAboveSound(above); };
		_healthBar.m_OnAboveDelegates += (above)=>{ onSliderAboveSound(above); };
		}

		// While an element is held, the info panel shows that product: its name, a random tooltip,
		// its price text and its four stat values.
		if (ShoppingCartElement._grabbedElement != null && ShoppingCartElement._grabbedElement._product != null)
		{
			{
				CartProduct product = ShoppingCartElement._grabbedElement._product;
				_productInfoPanel.SetActive(true);

				_productNameText.text = product.getName();

				if (product._tooltips.Count > 0)
				{
					_productInfoText.text = product._tooltips[UnityEngine.Random.Range(0, product._tooltips.Count)];
				}
				else
				{
					_productInfoText.text = "There is no tooltip!!";
				}

				if (ShoppingCartElement._grabbedElement._priceText != null)
					_productPriceText.text = ShoppingCartElement._grabbedElement._priceText.text;

				_productLuxuryBar.value = product._luxury;
				_productEnergyBar.value = product._energy;
				_productHealthBar.value = product._health;
				_productEnvironmentBar.value = product._environment;

				bool positive = true;

				// positive is assigned inside each expression, so every text's colour follows its
				// own sign. -3 shows "-3" in the negative colour, and 0 shows "+0" in the positive
				// colour.
				_productLuxuryText.text = string.Format("{0}{1}", (positive = product._luxury >= 0) ? "+" : string.Empty, product._luxury);
				_productLuxuryText.color = positive ? _positiveColor : _negativeColor;
				_productEnergyText.text = string.Format("{0}{1}", (positive = product._energy >= 0) ? "+" : string.Empty, product._energy);
				_productEnergyText.color = positive ? _positiveColor : _negativeColor;
				_productHealthText.text = string.Format("{0}{1}", (positive = product._health >= 0) ? "+" : string.Empty, product._health);
				_productHealthText.color = positive ? _positiveColor : _negativeColor;
				_productEnvironmentText.text = string.Format("{0}{1}", (positive = product._environment >= 0) ? "+" : string.Empty, product._environment);
				_productEnvironmentText.color = positive ? _positiveColor : _negativeColor;

				// For a product the diet forbids, positive stats are cut to 0 and only the losses
				// are shown; for example luxury 5 becomes "+0".
				if (!ShoppingCartElement._grabbedElement._product.isDietCompatible(_situation))
				{
					_productLuxuryBar.value = Mathf.Min(0, _productLuxuryBar.value);
					_productEnergyBar.value = Mathf.Min(0, _productEnergyBar.value);
					_productHealthBar.value = Mathf.Min(0, _productHealthBar.value);
					_productEnvironmentBar.value = Mathf.Min(0, _productEnvironmentBar.value);

					_productLuxuryText.text = string.Format("{0}{1}", _productLuxuryBar.value >= 0 ? "+" : string.Empty, _productLuxuryBar.value);
					_productEnergyText.text = string.Format("{0}{1}", _productEnergyBar.value >= 0 ? "+" : string.Empty, _productEnergyBar.value);
					_productHealthText.text = string.Format("{0}{1}", _productHealthBar.value >= 0 ? "+" : string.Empty, _productHealthBar.value);
					_productEnvironmentText.text = string.Format("{0}{1}", _productEnvironmentBar.value >= 0 ? "+" : string.Empty, _productEnvironmentBar.value);
				}
			}
		}
		else
		{
			// With nothing held, the bars show the sum of every product in the cart.
			int luxury = 0;
			int energy = 0;
			int health = 0;

			_productInfoPanel.SetActive(false);

			ShoppingCartElement[] cartElements = _cart.GetComponentsInChildren<ShoppingCartElement>();
			foreach (ShoppingCartElement element in cartElements)
			{
				if (element == null)
					continue;

				CartProduct product;
				if ((product = element._product) == null)
					continue;

				// Each cart element is set to the cart size on every refresh.
				element.transform.localScale = new Vector3(_elementSizeInCart, _elementSizeInCart, _elementSizeInCart);
				if (element._product.isDietCompatible(_situation))
				{
					luxury += product._luxury;
					energy += product._energy;
					health += product._health;
				}
				else
				{
					// Products the diet forbids add only their negative parts. Luxury 4, energy -2
					// and health 1 add 0, -2 and 0.
					luxury += Mathf.Min(0, product._luxury);
					energy += Mathf.Min(0, product._energy);
					health += Mathf.Min(0, product._health);
				}
			}

			_luxuryBar.setValue(luxury, showAddendum);
			_energyBar.setValue(energy, showAddendum);
			_healthBar.setValue(health, showAddendum);

			// Each bar's parent tint, keyed by resource type: Planet is health, Manpower is energy
			// and Assets is luxury.
			Dictionary<WRResource.Type, TintUIElements> tints = new Dictionary<WRResource.Type, TintUIElements>()
			{
				{WRResource.Type.Planet, _healthBar.GetComponentInParent<TintUIElements>()},
				{WRResource.Type.Manpower, _energyBar.GetComponentInParent<TintUIElements>()},
				{WRResource.Type.Assets, _luxuryBar.GetComponentInParent<TintUIElements>()},
			};
			Dictionary<WRResource.Type, int> needs = new Dictionary<WRResource.Type, int>()
			{
				{WRResource.Type.Planet, needHealth},
				{WRResource.Type.Manpower, _situation._needEnergy},
				{WRResource.Type.Assets, _situation._needLuxury},
			};
			Dictionary<WRResource.Type, int> values = new Dictionary<WRResource.Type, int>()
			{
				{WRResource.Type.Planet, health},
				{WRResource.Type.Manpower, energy},
				{WRResource.Type.Assets, luxury},
			};
			const float speedMax = 4f;
			const float waitTime = 2f;
			bool animatorEnabled = true;
			foreach (KeyValuePair<WRResource.Type, TintUIElements> kv in tints)
			{
				WRResource.Type type = kv.Key;
				// A pillar below its need flashes at speed 4, with an original-colour time of 0
				// when its value is negative and 2 otherwise. Any short pillar turns off the
				// finish button's animator and resets the button's scale to one.
				if (values[type] < needs[type])
				{
					tints[type].setSpeed(speedMax);
					if (values[type] < 0)
						tints[type].setOriginalColorTime(0f);
					else
						tints[type].setOriginalColorTime(waitTime);
					animatorEnabled = false;
				}
				else
				{
					tints[type].setSpeed(0f);
				}
			}
			_finishButton.GetComponent<Animator>().enabled = animatorEnabled;
			if (!animatorEnabled)
				_finishButton.transform.localScale = Vector3.one;
		}


		debugLogScoreValues();
	}

	/// <summary>
	/// Money is the available amount minus the prices of the products in the cart. For example, 20
	/// minus prices of 5 and 8 leaves 7. The held element is not charged.
	/// </summary>
	public void updateCashDisplay()
	{
		_money = _situation._availableMoney;

		ShoppingCartElement[] cartElements = _cart.GetComponentsInChildren<ShoppingCartElement>();
		foreach (ShoppingCartElement element in cartElements)
		{
			if (element._product != null)
			{
				_money -= element._product._price;
			}
		}

		if (_moneyText)
			_moneyText.text = string.Format("{0}{1}{2}", _currencyPrefix, _money, _currencyPostfix);

		// Remaining stock is the maximum minus the matching cart elements minus the held element,
		// if it matches. A maximum of 3 with two in the cart and one held gives 0. A maximum of -1
		// is copied unchanged.
		foreach (KeyValuePair<CartProduct, int> pair in _productMaxAmount)
		{
			int remaining = pair.Value;

			if (remaining != -1)
			{
				foreach (ShoppingCartElement element in cartElements)
				{
					if (element._product == pair.Key)
						--remaining;
				}

				if (ShoppingCartElement._grabbedElement != null && ShoppingCartElement._grabbedElement._product == pair.Key)
					--remaining;
			}

			_productCurrentAmount[pair.Key] = remaining;
		}

		// update text display
		foreach (KeyValuePair<CartProduct, int> pair in _productCurrentAmount)
		{
			ShoppingCartElement[] productElements = _productTray.GetComponentsInChildren<ShoppingCartElement>();
			foreach (ShoppingCartElement element in productElements)
			{
				if (element._product == pair.Key)
				{
					element.setRemainingText(pair.Value);
					element.transform.localScale = new Vector3(_elementSizeInTray, _elementSizeInTray, _elementSizeInTray);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Shows a 4 second bubble that fades over 1.5 s at the left or right speech point, angled -45
	/// for the left side and 135 for the right. Any existing bubble is destroyed first, so this
	/// path keeps one bubble at a time.
	/// </summary>
	private void saySomething(string text, bool left)
	{
		SpeechBubble_v2.Descriptor d = new SpeechBubble_v2.Descriptor();
		d.followWorldSpaceOffset = left ? leftCharacterSpeechPoint.position : rightCharacterSpeechPoint.position;
		d.timeout = 4.0f;
		d.fade_out_time = 1.5f;
		d.autoAngle = false;
		d.Angle = left ? -45 : (180-45);

		if (speechBubble)
		{
			Destroy(speechBubble.gameObject);
		}

		speechBubble = SpeechBubble_v2.create(d, text, speechBubbleCanvas.gameObject);
	}

	public void onFinishButtonClicked()
	{
		Debug.LogFormat("Evaluating");

		// Refreshes the bars and needHealth before they are compared.
		updateSliders(false);

		// A second click stops this component's coroutines and scores at once.
		if (finished)
		{
			StopAllCoroutines();
			OnFinalStoryDialogFinished();
			return;
		}

		// Returns before finished is set if a bar is missing.
		if (_energyBar == null || _healthBar == null || _luxuryBar == null)
			return;

		if (_energyBar.Value < _situation._needEnergy || _healthBar.Value < needHealth || _luxuryBar.Value < _situation._needLuxury)
		{
			string text = string.Empty;

			// Lists every short pillar: luxury uses _rewardNames[2], energy uses [1] and health
			// uses [0], joined by ", ". If luxury and health are short, the text is names[2] + ",
			// " + names[0].
			if (_luxuryBar.Value < _situation._needLuxury)
				text += _situation._rewardNames[2];

			if (_energyBar.Value < _situation._needEnergy)
			{
				if (!string.IsNullOrEmpty(text))
					text += ", ";
				text += _situation._rewardNames[1];
			}

			if (_healthBar.Value < needHealth)
			{
				if (!string.IsNullOrEmpty(text))
					text += ", ";
				text += _situation._rewardNames[0];
			}

			string say = string.Format("Hmm, you have not filled up the required pillar levels. Next time work more on your\n{0} pillars!", text);

			saySomething(say, true);
		}
		else
		{
			if (speechBubble)
				Destroy(speechBubble.gameObject);

			{
				// On success, the "Shopping Cart/<situationID>/Thank you" dialog is shown at the
				// right character's speech point.
				SpeechBubble_v2.Descriptor d = new SpeechBubble_v2.Descriptor();
				d.followWorldSpaceOffset = rightCharacterSpeechPoint.position;
				d.timeout = 4.0f;
				d.fade_out_time = 1.5f;

				Story.instance.start_dialog(string.Format("Shopping Cart/{0}/Thank you", situationID), new List<SpeechBubble_v2.Descriptor>() { d }, speechBubbleCanvas);
			}

		}

		// In both outcomes the sprites swap after 1 s and final scoring runs after 5.5 s.
		StartCoroutine(swapSwappables(1, 0.1f));
		this.delay(5.5f, OnFinalStoryDialogFinished);

		Debug.LogFormat("ShoppingCart Game Situation '{0}' has ended!", _situation._name);
		finished = true;
	}

	public void onResetButtonClicked()
	{
		// Each cart element is detached before Destroy, because Destroy only takes effect at the
		// end of the frame. Detaching means the updates that follow no longer count the element.
		ShoppingCartElement[] cartElements = _cart.GetComponentsInChildren<ShoppingCartElement>();
		foreach (ShoppingCartElement element in cartElements)
		{
			element.transform.SetParent(null);
			Destroy(element.gameObject);
		}

		updateCashDisplay();
		updateSliders(true);
		hideDietIncompatible();

		MasterAudio.PlaySoundAndForget("Shopping Cart/Reset");
	}

	/// <summary>
	/// Returns (need * 0.4 + (value - need)) * _rewardMultiplier, truncated toward zero. For need
	/// 20, value 30 and multiplier 2, that is (8 + 10) * 2 = 36.
	/// </summary>
	private int pillarScore(int need, int value, int maxValue)
	{
		return (int)((need * 0.4f + (value - need)) * _situation._rewardMultiplier);
	}

	private void OnFinalStoryDialogFinished()
	{
		List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();

		Dictionary<WRResource.Type, int> pillars = new Dictionary<WRResource.Type, int>();

		// Scores are given only when all three pillars meet their need. The list holds the base
		// score and a bonus of _scoreMultiplier times the sum of the excesses.
		if (_healthBar.Value - needHealth >= 0 && _luxuryBar.Value - _situation._needLuxury >= 0 && _energyBar.Value - _situation._needEnergy >= 0)
		{
			int overGrownHealth = (int)_healthBar.Value - needHealth;
			int overGrownEnergy = (int)_energyBar.Value - _situation._needEnergy;
			int overGrownLuxury = (int)_luxuryBar.Value - _situation._needLuxury;

			list.Add(new KeyValuePair<string, int>("Base Score", _situation._baseScore));
			list.Add(new KeyValuePair<string, int>("Bonus", _situation._scoreMultiplier * (overGrownHealth + overGrownEnergy + overGrownLuxury)));

			// Health is shifted by -MinValue (+50) into the 0 to 50 range before scoring. A
			// needHealth of -20 and a value of -10 become a need of 30 and a value of 40.
			pillars[WRResource.Type.Planet] = pillarScore(needHealth - (int)_healthBar.MinValue, (int)_healthBar.Value - (int)_healthBar.MinValue, (int)-_healthBar.MinValue);
			pillars[WRResource.Type.Manpower] = pillarScore(_situation._needEnergy, (int)_energyBar.Value, (int)_energyBar.MaxValue);
			pillars[WRResource.Type.Assets] = pillarScore(_situation._needLuxury, (int)_luxuryBar.Value, (int)_luxuryBar.MaxValue);
		}
		else
		{
			// If any pillar falls short, the list stays empty and every pillar scores 0.
			pillars[WRResource.Type.Planet] = 0;
			pillars[WRResource.Type.Manpower] = 0;
			pillars[WRResource.Type.Assets] = 0;
		}

		debugLogScoreValues();

		// The bundle carries maxScore, three rank thresholds and the pillar scores to GameEngine.
		ResourceBundle bundle = new ResourceBundle(list);
		bundle.maxScore = _situation._maxScore;
		bundle.ranks = new int[] { _situation._rank1, _situation._rank2, _situation._rank3 };
		bundle.pillarScores = pillars;

		GameEngine.instance.missionFinished(bundle);
	}

	/// <summary>
	/// Logs the same bonus terms that OnFinalStoryDialogFinished uses. The planet score here is
	/// computed from needHealth and the bar value without the +50 shift.
	/// </summary>
	private void debugLogScoreValues()
	{
		int overGrownHealth = (int)_healthBar.Value - needHealth;
		int overGrownLuxury = (int)_luxuryBar.Value - _situation._needLuxury;
		int overGrownEnergy = (int)_energyBar.Value - _situation._needEnergy;

		float planetScore = pillarScore(needHealth, (int)_healthBar.Value, (int)-_healthBar.MinValue);
		float manpowerScore = pillarScore(_situation._needEnergy, (int)_energyBar.Value, (int)_energyBar.MaxValue);
		float assetsScore = pillarScore(_situation._needLuxury, (int)_luxuryBar.Value, (int)_luxuryBar.MaxValue);

		Debug.LogFormat("Base Score: {0}, Bonus Score: {1}", _situation._baseScore,
			(_situation._scoreMultiplier * (overGrownHealth + overGrownEnergy + overGrownLuxury)));

		Debug.Log("Reward Multiplier: " + _situation._rewardMultiplier);

		Debug.LogFormat("Planet Need: {0}, Planet Value: {1}, Planet Score: {2}", needHealth, (int)_healthBar.Value, planetScore);
		Debug.LogFormat("Manpower Need: {0}, Manpower Value: {1}, Manpower Score: {2}", _situation._needEnergy, (int)_energyBar.Value, manpowerScore);
		Debug.LogFormat("Assets Need: {0}, Assets Value: {1}, Assets Score: {2}", _situation._needLuxury, (int)_luxuryBar.Value, assetsScore);
	}

	public GameObject spawnElement(CartProduct product, ShoppingCartSlot slot, bool locked)
	{
		// Returns null for a null product or slot, for a product not in the situation, or for a
		// product with no stock left.
		if (product == null || slot == null || !_productCurrentAmount.ContainsKey(product) || _productCurrentAmount[product] == 0)
		{
			return null;
		}

		// Stock is decremented only for a positive maximum, so a maximum of -1 is never
		// decremented.
		if (_productMaxAmount[product] > 0)
			_productCurrentAmount[product]--;

		GameObject go = null;

		// Uses the product's own prefab from _objectPath when it has one, and the default element
		// prefab otherwise.
		if (string.IsNullOrEmpty(product._prefabName))
		{
			go = _elementPrefab;
		}
		else
		{
			go = Resources.Load<GameObject>(_objectPath + product._prefabName);
		}

		if (go == null)
		{
			Debug.LogErrorFormat("ShoppingCart Element '{0}' not found!", _objectPath + product._prefabName);
			return null;
		}

		go = Instantiate(go);
		go.name = string.Format("ShoppingCartElement {0} preset in {1}", product._name, slot.name);

		ShoppingCartElement element = go.GetComponent<ShoppingCartElement>();
		if (element)
		{
			// The new element gets the locked flag and its price, hides its remaining count with
			// -1 and is dropped into slot.
			element.create(product, locked);
			element.setPriceText(product._price);
			element.setRemainingText(-1);
			element.dropToSlot(slot);
		}

		return go;
	}

	public bool canDeployProduct(CartProduct product)
	{
		// Shows the money panel when the price exceeds the money left; for example money 10 and
		// price 12 gives false. The stock lookup runs only after the money check passes, and
		// product must be one of the situation's products.
		bool can = product != null && _money - product._price >= 0;

		showNotEnoughMoneyPanel(!can);

		return can && _productCurrentAmount[product] != 0;
	}

	public void showDietIncompatible(CartProduct product)
	{
		if (_dietIncompatiblePanel)
		{
			// The panel is shown only for a product the diet forbids, with the product's name
			// formatted into its translated text.
			_dietIncompatiblePanel.SetActive(product != null && !product.isDietCompatible(_situation));

			if (_dietIncompatiblePanel.activeSelf)
			{
				WRUtil.setTextFormatInTranslation(_dietIncompatibleText, product.getName());
			}
		}

		if (!product.isDietCompatible(_situation))
		{
			// The right character names the product's first diet type as a "Shopping Cart/" term.
			// A product without diet types uses the "No Meat" term.
			if (product._dietTypes.Count > 0)
			{
				saySomething(LocalizationManager.GetTranslationOrTerm("Shopping Cart/" + product._dietTypes[0]), false);
			}
			else
			{
				saySomething(LocalizationManager.GetTranslationOrTerm("Shopping Cart/No Meat"), false);
			}
		}
	}

	public void hideDietIncompatible()
	{
		if (_dietIncompatiblePanel)
		{
			_dietIncompatiblePanel.SetActive(false);
		}
	}

	public void showNotEnoughMoneyPanel(bool show)
	{
		if (_notEnoughMoneyPanel)
		{
			_notEnoughMoneyPanel.SetActive(show);
		}

		// Showing the money panel hides the diet panel, so the two never show together.
		if (show)
			hideDietIncompatible();
	}

	void clearChildren(Transform tr)
	{
		if (tr == null)
			return;

		// Always takes child 0 and detaches it before DestroyImmediate, so childCount falls on
		// every pass.
		while (tr.childCount != 0)
		{
			Transform child = tr.GetChild(0);
			if (child.gameObject)
			{
				child.SetParent(null);
				DestroyImmediate(child.gameObject);
			}
		}
	}

	public override void Update()
	{
		base.Update();

		// Finish and reset buttons are disabled while the opening cutscene runs.
		if (!start_cutscene_running)
		{
			_finishButton.interactable = true;
			_resetButton.interactable = true;
		}
		else
		{
			_finishButton.interactable = false;
			_resetButton.interactable = false;
		}
		// The left character panel is visible while any speech bubble exists or the cutscene runs.
		leftCharacterPanel.SetActive(SpeechBubble_v2.bubbleCount > 0 || start_cutscene_running);
	}

	public override void AbortGame()
	{
		// Reports an empty score list with all pillars at 0. The report is sent only if GameEngine
		// exists.
		var list = new List<KeyValuePair<string, int>>();
		ResourceBundle bundle = new ResourceBundle(list);
		bundle.maxScore = _situation._maxScore;
		bundle.ranks = new int[] { _situation._rank1, _situation._rank2, _situation._rank3 };

		bundle.pillarScores[WRResource.Type.Planet] = 0;
		bundle.pillarScores[WRResource.Type.Manpower] = 0;
		bundle.pillarScores[WRResource.Type.Assets] = 0;

		if (GameEngine.instance)
			GameEngine.instance.missionFinished(bundle);
	}

	public void throwIcon(ShoppingCartElement element)
	{

		// Sends one flying icon to the matching reward icon for each positive stat, in the order
		// health, energy, luxury.
		if (element._product._health > 0)
		{
			Image myIcon = _healthReward.transform.FindDeepChild("Icon").gameObject.GetComponent<Image>();
			throwIconHelper(element.transform, myIcon);
		}

		if (element._product._energy > 0)
		{
			Image myIcon = _energyReward.transform.FindDeepChild("Icon").gameObject.GetComponent<Image>();
			throwIconHelper(element.transform, myIcon);
		}

		if (element._product._luxury > 0)
		{
			Image myIcon = _luxuryReward.transform.FindDeepChild("Icon").gameObject.GetComponent<Image>();
			throwIconHelper(element.transform, myIcon);
		}
	}

	private void throwIconHelper(Transform fromTr, Image toIcon)
	{
		Vector3 from = fromTr.position;
		// Moves the element's position along the main camera's ray onto the throw canvas plane. If
		// the ray misses the plane, the original point is kept. The point is then converted to
		// screen space as the flight's start.
		Plane plane = new Plane(throwIconCanvas.transform.forward, throwIconCanvas.transform.position);
		Ray ray = new Ray(Camera.main.transform.position, from - Camera.main.transform.position);
		float distance = 0f;

		if (plane.Raycast(ray, out distance))
		{
			from = Camera.main.transform.position + distance * (from - Camera.main.transform.position).normalized;
		}

		Vector3 fromScreenPosition = Camera.main.WorldToScreenPoint(from);
		Vector3 to = toIcon.transform.position;
		Sprite sprite = toIcon.sprite;

		// The flying icon copies the target's sprite, has its text cleared and flies to the target
		// icon's position with arguments 0.5 and 1.
		GameObject iconObject = Instantiate(flyingIconPrefab, base.transform.position, base.transform.rotation);
		iconObject.transform.SetParent(throwIconCanvas.transform);
		iconObject.transform.localScale = new Vector3(1f, 1f, 1f);
		iconObject.transform.rotation = throwIconCanvas.transform.rotation;
		iconObject.transform.FindChild("Icon").GetComponent<Image>().sprite = sprite;
		iconObject.transform.FindChild("Text").GetComponent<Text>().text = string.Empty;
		iconObject.GetComponent<FlyingIcon>().onFinishDelegates += () =>
		{
		};
		iconObject.GetComponent<FlyingIcon>().Fly(0.5f, 1f, fromScreenPosition, to);
	}
}
