/*
 * Loads shopping-cart product and situation definitions from one JSON resource and serves them by
 * id to the minigame. The resource is an array of row objects read twice: rows with an ID become
 * CartProduct entries, then the same rows are read column-wise, where each extra key of a header
 * row is a situation id and the rows above and below that header give per-situation product
 * amounts and attributes. Situations refer to products by id, so products must load first, which
 * Awake ensures. The holder is a scene singleton that also instantiates product prefabs from
 * Resources.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// One product row: its id, display texts, diet tags, price, pillar scores and prefab path.
/// </summary>
public class CartProduct
{
    public enum AmountType
    {
        kg,
        liter,

        INVALID
    }
    public enum ProductType
    {
        Health,
        Luxury,
        Environment,
        Energy,

        INVALID,
    }
    /// <summary>
    /// Key under which the holder stores the product; a later row with the same ID replaces an
    /// earlier one.
    /// </summary>
    public int _id = -1;
    public string _object;
    public string _name;
    public List<string> _tooltips = new List<string>();
    public List<string> _dietTypes = new List<string>();
    public float _price;
    public int _luxury, _energy, _health, _environment;
    public string _prefabName;

    public CartProduct(JsonData jso)
    {
        WRUtil.TryGetInt(jso, "ID", ref _id);
        WRUtil.TryGetString(jso, "Object", ref _object);
        WRUtil.TryGetString(jso, "Product Name", ref _name);
        {
            // Reads Tooltip1, Tooltip2 and so on in order and stops at the first key that can't be
            // read, so a missing Tooltip2 also drops Tooltip3 and later.
            int toolTipIndex = 1;
            string currTooltip = string.Empty;
            while (WRUtil.TryGetString(jso, "Tooltip" + toolTipIndex++, ref currTooltip))
            {
                _tooltips.Add(currTooltip);
            }
        }
        WRUtil.TryGetStringArray(jso, "Diet Type", ref _dietTypes, ",");
        WRUtil.TryGetFloat(jso, "Price", ref _price);
        WRUtil.TryGetInt(jso, "Luxury", ref _luxury);
        WRUtil.TryGetInt(jso, "Energy", ref _energy);
        WRUtil.TryGetInt(jso, "Health", ref _health);
        WRUtil.TryGetInt(jso, "Environment", ref _environment);
        WRUtil.TryGetString(jso, "Prefab", ref _prefabName);

    }
    /// <summary>
    /// The product's diet tags list the diets it conflicts with: it is incompatible as soon as one
    /// of the situation's character diets appears among them, compared as exact strings. Example:
    /// character diets [Vegan] and product tags [Vegan, Vegetarian] give false; a null situation or
    /// an empty list on either side gives true.
    /// </summary>
    public bool isDietCompatible(CartSituation situation)
    {
        if(situation == null || situation._characterDiets.Count == 0 || _dietTypes.Count == 0)
        {
            return true;
        }
        foreach(string diet in situation._characterDiets)
        {
            if(_dietTypes.Contains(diet))
            {
                return false;
            }
        }
        return true;
    }
    public string getName()
    {
        return _name;
    }
}
/// <summary>
/// Settings of one playable situation, filled column by column in
/// ShoppingCartHolder.loadAllSituations; the initializers are the values kept when an attribute row
/// is absent.
/// </summary>
public class CartSituation
{
    public string _name;
    public string _short_description;
    public int _difficulty = 1;
    public string _briefing_description = "Uninited Shopping Description";
    public string start_title = "Not found!";
    public string _escalationSize;
    public List<string> _didYouKnowTags = new List<string>();
    public string _characterRace;
    public List<string> _characterGender = new List<string>();
    public List<string> _characterAge = new List<string>();
    public List<string> _characterDiets = new List<string>();
    public string _regionTag = "America";
    public List<WRResource.Type> _pillarCategories = new List<WRResource.Type>();
    public int _availableMoney;
    /// <summary>
    /// Products offered in the situation, each with the amount read from that product's row in the
    /// situation's Available Products column.
    /// </summary>
    public Dictionary<CartProduct, int> _availableProducts = new Dictionary<CartProduct, int>();
    public int _needLuxury, _needEnergy, _needHealth;
    public float _rewardMultiplier;
    public int _baseScore;
    public int _maxScore;
    public int _scoreMultiplier;
    public int _rank1, _rank2, _rank3;
    public List<string> _rewardNames = new List<string>();
    public bool isDietCompatible(CartProduct product)
    {
        // A null product counts as compatible.
        return product == null || product.isDietCompatible(this);
    }
    public int start_cutscene_dialog_index = -1;
    public int start_cutscene_chapter_index = -1;
}
public class ShoppingCartHolder : MonoBehaviour
{
    /// <summary>
    /// Cleared in OnDestroy only by the holder it points to, so destroying a duplicate leaves it
    /// intact.
    /// </summary>
    public static ShoppingCartHolder instance = null;
    Dictionary<int, CartProduct> _allProducts = new Dictionary<int, CartProduct>();
    Dictionary<string, CartSituation> _allSituations = new Dictionary<string, CartSituation>();
    public Dictionary<string, CartSituation> Situations
    {
        get
        {
            return _allSituations;
        }
    }
	void OnDestroy()
	{
		if(ShoppingCartHolder.instance == this) 
			ShoppingCartHolder.instance = null;
	}
    void Awake()
    {
        // The first holder to wake becomes the instance; a second one logs an error and destroys
        // its own GameObject immediately.
        if (ShoppingCartHolder.instance == null)
        {
            ShoppingCartHolder.instance = this;
        }
        else
        {
            Debug.LogErrorFormat("Destroying second ShoppingCartHolder {0}", name);
            DestroyImmediate(gameObject);
        }
        // Products load before situations because situation parsing resolves product ids through
        // getProduct.
        loadAllCartProducts("Config/Shopping_cart");
        loadAllSituations("Config/Shopping_cart");
    }
    /// <summary>
    /// Rebuilds the product table from a JSON array of row objects; rows without an ID key are
    /// skipped and a repeated ID overwrites the earlier product. Exceptions are caught and logged
    /// with the row reached; one thrown after the Clear leaves only the products parsed so far.
    /// </summary>
    public void loadAllCartProducts(string fileName)
    {
        int row = 0;
        try
        {
            TextAsset openText = Resources.Load<TextAsset>(fileName);
            JsonData[] productsJsonArray = JsonMapper.ToObject<JsonData[]>(openText.text);
            _allProducts.Clear();
            for (; row < productsJsonArray.Length; ++row)
            {
                if(productsJsonArray[row].Keys.Contains("ID"))
                {
                    CartProduct addProduct = new CartProduct(productsJsonArray[row]);
                    _allProducts[addProduct._id] = (addProduct);
                }
            }
        }
        catch
        {
            Debug.LogErrorFormat("Cannot parse {0} at row {1}!", fileName, row);
        }
    }
    /// <summary>
    /// Parses the same sheet column-wise: every situation is a key of the header row, and all rows
    /// are scanned once per situation, so the work grows with situations times rows.
    /// </summary>
    public void loadAllSituations(string fileName)
    {
        int row = 0;
        try
        {
            TextAsset openText = Resources.Load<TextAsset>(fileName);
            JsonData[] situationsJsonArray = JsonMapper.ToObject<JsonData[]>(openText.text);
            _allSituations.Clear();

            List<string> situationIds = new List<string>();
            int headerIndex = 0;
            string tempStr = null;
            // The header row is the first whose Product Name value is Name; its keys other than
            // Product Name are the situation ids. Without such a row no ids are found and no
            // situation is added.
            for (; row < situationsJsonArray.Length; ++row)
            {
                if(WRUtil.TryGetString(situationsJsonArray[row],"Product Name",ref tempStr) && tempStr == "Name")
                {
                    situationIds.AddRange(situationsJsonArray[row].Keys);
                    situationIds.Remove("Product Name");
                    headerIndex = row;
                    break;
                }
            }
            foreach (string situationId in situationIds)
            {
                CartSituation currSituation = new CartSituation();
                // Rows above the header are product rows; rows from the header on are attribute
                // rows whose Product Name cell names the field and whose situation column holds
                // the value.
                for (row = 0; row < situationsJsonArray.Length; ++row)
                {
                    if (row < headerIndex)
                    {
                        int productID = -1;
                        if (!WRUtil.TryGetInt(situationsJsonArray[row], "ID", ref productID))
                        {
                            continue;
                        }
                        // Rows whose ID matches no loaded product are ignored.
                        CartProduct targetProduct = getProduct(productID);
                        if (targetProduct == null)
                        {
                            continue;
                        }
                        int amount = -1;
                        // Amounts sit in columns named "<id>:Available Products", e.g.
                        // "S1:Available Products" for situation S1; a product row lacking that
                        // column is not offered in that situation.
                        if (WRUtil.TryGetInt(situationsJsonArray[row], string.Format("{0}:Available Products", situationId), ref amount))
                        {
                            currSituation._availableProducts[targetProduct] = amount;
                        }
                    }
                    else
                    {
                        string currProductName = string.Empty;
                        WRUtil.TryGetString(situationsJsonArray[row], "Product Name", ref currProductName);
                        switch (currProductName)
                        {
                            // The header row itself lands here, since its Product Name is Name, so
                            // the situation's name is the header's value in its column.
                            case "Name":
                                WRUtil.TryGetString(situationsJsonArray[row], situationId, ref currSituation._name);
                                break;
                            case "Start Cutscene Chapter Index":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation.start_cutscene_chapter_index);
                                break;
                            case "Start Cutscene Dialog Index":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation.start_cutscene_dialog_index);
                                break;
                            case "Short Description":
                                WRUtil.TryGetString(situationsJsonArray[row], situationId, ref currSituation._short_description);
                                break;
                            case "Difficulty":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._difficulty);
                                break;
                            case "Briefing Description":
                                WRUtil.TryGetString(situationsJsonArray[row], situationId, ref currSituation._briefing_description);
                                break;
                            case "Start Title":
                                WRUtil.TryGetString(situationsJsonArray[row], situationId, ref currSituation.start_title);
                                break;
                            case "Escalation Size":
                                WRUtil.TryGetString(situationsJsonArray[row], situationId, ref currSituation._escalationSize);
                                break;
                            case "Did You Know Tags":
                                WRUtil.TryGetStringArray(situationsJsonArray[row], situationId, ref currSituation._didYouKnowTags, ",");
                                break;
                            case "Character Race":
                                WRUtil.TryGetString(situationsJsonArray[row], situationId, ref currSituation._characterRace);
                                break;
                            case "Character Gender":
                                WRUtil.TryGetStringArray(situationsJsonArray[row], situationId, ref currSituation._characterGender, ",");
                                break;
                            case "Character Age":
                                WRUtil.TryGetStringArray(situationsJsonArray[row], situationId, ref currSituation._characterAge, ",");
                                break;
                            case "Character Diet":
                                WRUtil.TryGetStringArray(situationsJsonArray[row], situationId, ref currSituation._characterDiets, ",");
                                break;
                            case "Region Tag":
                                WRUtil.TryGetString(situationsJsonArray[row], situationId, ref currSituation._regionTag);
                                break;
                            case "Pillar Category":
                                List<string> categoryStrings = new List<string>();
                                if (WRUtil.TryGetStringArray(situationsJsonArray[row], situationId, ref categoryStrings, ","))
                                {
                                    foreach (string currCategoryStr in categoryStrings)
                                    {
                                        bool found = false;
                                        // Matches the text against the WRResource.Type names below
                                        // INVALID, case-sensitively; unknown names are logged and
                                        // skipped instead of failing the load.
                                        for (int i = 0; i != (int)WRResource.Type.INVALID; ++i)
                                        {
                                            if (((WRResource.Type)i).ToString() == currCategoryStr)
                                            {
                                                currSituation._pillarCategories.Add((WRResource.Type)i);
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            Debug.LogWarningFormat("PillarCategory {0} for situation {1} not found!", currCategoryStr, situationId);
                                        }
                                    }
                                }
                                break;
                            case "Available Money":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._availableMoney);
                                break;
                            case "Need Luxury":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._needLuxury);
                                break;
                            case "Need Energy":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._needEnergy);
                                break;
                            case "Need Health":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._needHealth);
                                break;
                            case "RewardMultiplier":
                                WRUtil.TryGetFloat(situationsJsonArray[row], situationId, ref currSituation._rewardMultiplier);
                                break;
                            case "BaseScore":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._baseScore);
                                break;
                            case "ScoreMultiplier":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._scoreMultiplier);
                                break;
                            case "Rank1":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._rank1);
                                break;
                            case "Rank2":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._rank2);
                                break;
                            case "Rank3":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._rank3);
                                break;
                            case "Max Score":
                                WRUtil.TryGetInt(situationsJsonArray[row], situationId, ref currSituation._maxScore);
                                break;
                            case "Reward Names":
                                WRUtil.TryGetStringArray(situationsJsonArray[row], situationId, ref currSituation._rewardNames, ",");
                                break;
                        }
                    }
                }
                // Columns that produced no name are not registered.
                if (!string.IsNullOrEmpty(currSituation._name))
                {
                    _allSituations[situationId] = currSituation;
                }
            }
        }
        catch
        {
            // The reported row is where the header search or the current column's row scan
            // stopped.
            Debug.LogErrorFormat("Cannot parse {0} at row {1}!", fileName, row);
        }
    }
    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public CartProduct getProduct(int id)
    {
        if (!_allProducts.ContainsKey(id))
        {
            return null;
        }
        return _allProducts[id];
    }
    /// <summary>
    /// Null for a null, empty or unknown id.
    /// </summary>
    public CartSituation getCartSituation(string situationId)
    {
        if (string.IsNullOrEmpty(situationId))
        {
            return null;
        }
        if (!_allSituations.ContainsKey(situationId))
        {
            return null;
        }
        return _allSituations[situationId];
    }
    /// <summary>
    /// Returns null when the product is null or has no prefab path.
    /// </summary>
    public GameObject spawnProductGraphic(CartProduct product, Transform parent)
    {
        if (product == null)
        {
            return null;
        }
        return spawnProductGraphic(product._prefabName, parent);
    }
    /// <summary>
    /// Loads the prefab from a Resources path and instantiates a new copy on each call; returns
    /// null for an empty path or a missing resource.
    /// </summary>
    public GameObject spawnProductGraphic(string prefabName, Transform parent)
    {
        if (string.IsNullOrEmpty(prefabName))
        {
            return null;
        }
        GameObject prefabObjRes = Resources.Load<GameObject>(prefabName);
		if (prefabObjRes == null)
		{
			return null;
		}
        GameObject prefabObj = Instantiate(prefabObjRes);
        if (parent)
        {
            // worldPositionStays false keeps the prefab's local position, rotation and scale
            // relative to the new parent.
            prefabObj.transform.SetParent(parent, false);
        }
        return prefabObj;
    }
}
