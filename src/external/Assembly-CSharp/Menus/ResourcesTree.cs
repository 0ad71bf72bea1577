/*
 * Lays out a diagram of which resources are made from which others. Initialise runs once: it makes
 * a hidden icon for each eligible resource type and scans the expansion-matching building
 * definitions to record, per output type, the distinct input-to-output transformations that
 * produce it. UpdateValues runs on each panel open and on every frame from Update. It peels the
 * graph in up to six layers, each made of the types no remaining transformation uses as input,
 * placing each layer 100 units further left with its inputs 50 units to the left of it. Update
 * then draws dotted lines between the visible icons once per type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ResourcesTree : MonoBehaviour
{
    /// <summary>
    /// One production step: several input resources turning into one output resource.
    /// </summary>
    public class Transformation
    {
        public Resource[] From;

        public Resource To;

        /// <summary>
        /// Compares types only, so input amounts play no part.
        /// </summary>
        public bool HasInFrom(ResourceType rt)
        {
            return From.Any((Resource r) => r.type == rt);
        }

        public bool HasInTo(ResourceType rt)
        {
            return To.type == rt;
        }

        public Transformation(Resource outRes, Resource[] inRess)
        {
            To = outRes;
            From = inRess;
        }

        public override string ToString()
        {
            return string.Format("{0} -> {1}", From.ToJoinedString(), To);
        }
    }

    private ResourcesHandler resourcesHandler;

    public GameObject resUIPrefab;

    public UIDottedLine LinePrefab;

    /// <summary>
    /// Holds one icon per type from GetAllResTypes. UpdateValues and Update index it directly for
    /// every input type of a transformation, so each such type must have an entry here.
    /// </summary>
    private Dictionary<ResourceType, GameObject> resUIs = new Dictionary<ResourceType, GameObject>();

    private Dictionary<ResourceType, HashSet<ResourceType>> fromResourcesDict = new Dictionary<ResourceType, HashSet<ResourceType>>();

    /// <summary>
    /// Maps each output type to its deduplicated transformations. This drives both the layout and
    /// the lines.
    /// </summary>
    private Dictionary<ResourceType, HashSet<Transformation>> transformWithResOut = new Dictionary<ResourceType, HashSet<Transformation>>();

    private MessagePanel panel;

    public bool EnableRelaxation;

    /// <summary>
    /// Marks the types whose lines have been handled, so Update creates the lines for each type at
    /// most once.
    /// </summary>
    public Dictionary<ResourceType, bool> LinesPlaced = new Dictionary<ResourceType, bool>();

    /// <summary>
    /// Keeps each type's Y position across frames. A value is seeded the first time a type is
    /// placed, and afterwards it changes only through relaxation.
    /// </summary>
    public Dictionary<ResourceType, float> RelaxedY = new Dictionary<ResourceType, float>();

    public float RelaxSpeed = 1f;

    private bool initialised;

    /// <summary>
    /// When set, only types listed in TypesForFiltering are placed in each layer. Types filtered
    /// out are still removed from the graph at the end of their layer.
    /// </summary>
    public bool FilterWithTypes;

    public ResourceType[] TypesForFiltering;

    /// <summary>
    /// Unity calls OnEnable before Start, so on the first enable panel is still null; this branch
    /// only reopens the panel on later re-enables.
    /// </summary>
    public void OnEnable()
    {
        if (panel != null)
        {
            panel.OpenMenu(true);
        }
    }

    private void Start()
    {
        panel = GetComponent<MessagePanel>();
        panel.onOpen += HandlePanelOpen;
        // Initialise returns early once it has run, so the second call from HandlePanelOpen does
        // nothing.
        Initialise();
        panel.OpenMenu(true);
    }

    private void HandlePanelOpen()
    {
        Initialise();
        UpdateValues();
    }

    private IEnumerable<ResourceType> GetAllResTypes()
    {
        // Excludes null definitions, action types, elder traits and types outside the active
        // expansions. The same filter decides which icons exist and which types are laid out.
        return from x in DefinitionsHelper.GetAllDefinitions<ResourceType>(GameDefinitionType.ResourceType)
               where !ObjectUtils.IsNull(x) && !x.IsAction && !x.IsElderTrait && x.MatchesExpansions
               select x;
    }

    public void Initialise()
    {
        if (initialised)
        {
            return;
        }
        initialised = true;
        // Only expansion-matching buildings are kept, and their data is initialised before they
        // are asked what they produce.
        List<BuildingDefinition> allDefinitions = DefinitionsHelper.GetAllDefinitions<BuildingDefinition>(true);
        allDefinitions.RemoveWhere((BuildingDefinition x) => !x.MatchesExpansions);
        foreach (BuildingDefinition buildingDefinition in allDefinitions)
        {
            buildingDefinition.InitialiseData();
        }
        using (IEnumerator<ResourceType> enumerator = GetAllResTypes().GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ResourceType resType = enumerator.Current;
                GameObject gameObject = resUIPrefab.Clone();
                gameObject.transform.localPosition = Vector3.zero;
                gameObject.gameObject.name = "ResUI_" + resType.name;
                // Takes the Image at index 1 among the prefab's Images, inactive ones included, so
                // the prefab needs at least two Image components.
                gameObject.GetComponentsInChildren<Image>(true)[1].AssignSprite(resType.sprite);
                // This is only a starting position; UpdateValues moves the icon once the icon is
                // placed.
                gameObject.transform.localPosition = new Vector3(-100f, 100f);
                gameObject.SetActiveFast(false);
                gameObject.transform.AssignParent(resUIPrefab.transform.parent);
                resUIs.Add(resType, gameObject);
                // Set when any producing building needs no inputs at all; in that case the input
                // list is cleared further down.
                bool producedWithoutInputs = false;
                HashSet<ResourceType> fromResources = new HashSet<ResourceType>();
                HashSet<ResourceType> buildCostTypes = new HashSet<ResourceType>();
                HashSet<ResourceType> trainingCostTypes = new HashSet<ResourceType>();
                HashSet<Transformation> transformations = new HashSet<Transformation>();
                foreach (BuildingDefinition buildingDefinition in allDefinitions)
                {
                    if (buildingDefinition.CanProduceResourceType(resType))
                    {
                        if (!buildingDefinition.HasInputResources_AnyExchange())
                        {
                            producedWithoutInputs = true;
                        }
                        // Inputs of the type itself are left out, so self-loops do not count as
                        // sources.
                        foreach (Resource inputsFromAllExchange in buildingDefinition.GetInputsFromAllExchanges())
                        {
                            if (inputsFromAllExchange.type != resType)
                            {
                                fromResources.Add(inputsFromAllExchange.type);
                            }
                        }
                        foreach (Resource cost in buildingDefinition.buildCost)
                        {
                            if (cost.type != resType)
                            {
                                buildCostTypes.Add(cost.type);
                            }
                        }
                        if (buildingDefinition.IsProfessional)
                        {
                            foreach (Resource resource in buildingDefinition.jobDefinition.trainingCost.Resources)
                            {
                                if (resource.type != resType)
                                {
                                    trainingCostTypes.Add(resource.type);
                                }
                            }
                        }
                        // Info exchanges and resource exchanges are treated alike.
                        List<ResourceExchange> exchanges = new List<ResourceExchange>();
                        exchanges.AddRange(buildingDefinition.infoExchanges);
                        exchanges.AddRange(buildingDefinition.resourceExchanges);
                        foreach (ResourceExchange exchange in exchanges)
                        {
                            // An exchange is kept only if one of its outputs is resType and all of
                            // its inputs and outputs match the active expansions.
                            if (exchange.outputResources.All((Resource x) => x.type != resType) || exchange.inputResources.Any((Resource x) => !x.type.MatchesExpansions) || exchange.outputResources.Any((Resource x) => !x.type.MatchesExpansions))
                            {
                                continue;
                            }
                            // Every output of a kept exchange is recorded, so this type's set can
                            // hold transformations whose To is another output of the same
                            // exchange.
                            foreach (Resource res in exchange.outputResources)
                            {
                                bool alreadyKnown = false;
                                Transformation transformation = new Transformation(res, exchange.inputResources);
                                // Transformation has no custom equality, so the HashSet compares
                                // references and duplicates have to be found by hand. A match
                                // needs the same input types in the same order and the same output
                                // type; amounts are ignored. [Wood, Stone]->Plank and [Stone,
                                // Wood]->Plank therefore both stay.
                                foreach (Transformation knownTransformation in transformations)
                                {
                                    if (knownTransformation.From.Length != transformation.From.Length)
                                    {
                                        continue;
                                    }
                                    bool sameFrom = true;
                                    for (int fromIndex = 0; fromIndex < knownTransformation.From.Length; fromIndex++)
                                    {
                                        if (knownTransformation.From[fromIndex].type != transformation.From[fromIndex].type)
                                        {
                                            sameFrom = false;
                                            break;
                                        }
                                    }
                                    if (sameFrom)
                                    {
                                        if (knownTransformation.To.type == transformation.To.type)
                                        {
                                            alreadyKnown = true;
                                        }
                                    }
                                }
                                if (!alreadyKnown)
                                {
                                    transformations.Add(transformation);
                                }
                            }
                        }
                    }
                }
                // A type that some building makes from nothing is treated as having no inputs at
                // all.
                if (producedWithoutInputs)
                {
                    fromResources.Clear();
                }
                fromResourcesDict.Add(resType, fromResources);
                transformWithResOut.Add(resType, transformations);
            }
        }
        resUIPrefab.SetActive(false);
    }

    /// <summary>
    /// Every frame, the layout is recomputed first, so the visibility tests below see this frame's
    /// placement. A type is marked in LinesPlaced even when its lines are skipped because an icon
    /// was hidden, and such skipped lines are never created later.
    /// </summary>
    private void Update()
    {
        UpdateValues();
        foreach (ResourceType item in GetAllResTypes())
        {
            if (LinesPlaced.ContainsKey(item))
            {
                continue;
            }
            LinesPlaced.Add(item, true);
            IEnumerator<Transformation> enumerator = transformWithResOut[item].GetEnumerator();
            while (enumerator.MoveNext())
            {
                Transformation current = enumerator.Current;
                foreach (Resource resource in current.From)
                {
                    if (!resUIs[resource.type].gameObject.activeSelf || !resUIs[item].gameObject.activeSelf)
                    {
                        continue;
                    }
                    UIDottedLine uIDottedLine = UnityEngine.Object.Instantiate(LinePrefab);
                    uIDottedLine.transform.AssignParent(resUIs[item].transform.parent);
                    // testTr1 is the input icon and testTr2 the output icon. OnEnable is called by
                    // hand so that it runs after both endpoints are set.
                    uIDottedLine.testTr1 = resUIs[resource.type].GetComponent<RectTransform>();
                    uIDottedLine.testTr2 = resUIs[item].GetComponent<RectTransform>();
                    uIDottedLine.OnEnable();
                    // As the first sibling, the line is drawn before the icons and so sits behind
                    // them.
                    uIDottedLine.transform.SetAsFirstSibling();
                }
            }
        }
    }

    private void UpdateValues()
    {
        List<ResourceType> resTypes = GetAllResTypes().ToList();
        // Only dictionary entries are removed from this copy. The sets inside are shared with
        // transformWithResOut, so the stored data is left intact.
        Dictionary<ResourceType, HashSet<Transformation>> remainingTransforms = new Dictionary<ResourceType, HashSet<Transformation>>();
        foreach (KeyValuePair<ResourceType, HashSet<Transformation>> item in transformWithResOut)
        {
            remainingTransforms.Add(item.Key, item.Value);
        }
        // Records the types already positioned during this call. A type placed as an input in an
        // earlier layer is not moved again when it later becomes a sink.
        Dictionary<ResourceType, bool> positions = new Dictionary<ResourceType, bool>();
        // Exactly six layers are processed. Types still not reached after that, including any that
        // lie on a production cycle and so never become sinks, are not placed as sinks.
        for (int i = 0; i < 6; i++)
        {
            List<ResourceType> sinkTypes = FilterSinks(resTypes, remainingTransforms);
            List<ResourceType> shownTypes = new List<ResourceType>();
            shownTypes.AddRange(sinkTypes);
            if (FilterWithTypes)
            {
                shownTypes.RemoveWhere((ResourceType x) => !TypesForFiltering.Contains(x));
            }
            Debug.LogError("SHOWING AT STEP " + i + ": " + shownTypes.ToJoinedString());
            // Newly placed sinks stack down their column in rows of 20 units.
            int offsetY = 0;
            for (int j = 0; j < shownTypes.Count; j++)
            {
                ResourceType resourceType = shownTypes[j];
                GameObject resUI = resUIs[resourceType];
                List<Transformation> transformations = transformWithResOut[resourceType].ToList();
                if (transformations.Count > 0)
                {
                    Cat.Debug.LogWarning("Res " + resourceType.name + " generated from: " + transformations.ToJoinedString());
                }
                else
                {
                    Cat.Debug.LogWarning("Res " + resourceType.name + " generated from NOTHING");
                }
                int count = transformations.Count;
                int rowHeight = 20;
                // Example: the first new sink in a layer gets centerY 10 and a seeded RelaxedY of
                // -10; the second gets centerY 30 and RelaxedY -30.
                float centerY = (float)offsetY + (float)rowHeight / 2f;
                if (!positions.ContainsKey(resourceType))
                {
                    resUI.gameObject.SetActiveFast(true);
                    if (!RelaxedY.ContainsKey(resourceType))
                    {
                        RelaxedY[resourceType] = 0f - centerY;
                    }
                    // Layer i sits at x = -100*i. Y comes from RelaxedY, so the relaxed position
                    // carries over from frame to frame.
                    resUI.transform.localPosition = new Vector3(i * -100, RelaxedY[resourceType]);
                    positions[resourceType] = true;
                    offsetY += rowHeight;
                }
                for (int k = 0; k < transformations.Count; k++)
                {
                    Transformation transformation = transformations[k];
                    // Centres the transformations on centerY, 20 units apart. With 3
                    // transformations and centerY 10, they sit at -10, 10 and 30.
                    float transformationY = centerY + (float)rowHeight * ((float)(-count) / 2f + 0.5f + (float)k);
                    for (int l = 0; l < transformation.From.Length; l++)
                    {
                        Resource resource = transformation.From[l];
                        GameObject fromResUI = resUIs[resource.type];
                        fromResUI.gameObject.SetActiveFast(true);
                        positions[resource.type] = true;
                        // Inputs within a transformation are 20 units apart and the value is
                        // negated. For transformationY -10, input 0 goes to y 10 and input 1 to y
                        // -10.
                        float fromY = 0f - (transformationY + (float)(l * 20));
                        // Inputs are repositioned on every pass, so an input shared by several
                        // sinks ends up beside the last one processed.
                        fromResUI.transform.localPosition = new Vector3(resUI.transform.localPosition.x - 50f, fromY);
                        if (!RelaxedY.ContainsKey(resource.type))
                        {
                            RelaxedY[resource.type] = fromResUI.transform.localPosition.y;
                        }
                    }
                }
            }
            // Moves each shown sink's stored Y toward the mean Y of all its inputs. The step is
            // deltaTime*RelaxSpeed*delta*|delta|, which keeps the sign of delta. A gap of 10 at dt
            // 0.02 and speed 1 moves it 2 units. The new value is applied on the next placement.
            if (EnableRelaxation)
            {
                for (int m = 0; m < shownTypes.Count; m++)
                {
                    ResourceType res = shownTypes[m];
                    List<Transformation> transformations = transformWithResOut[res].ToList();
                    float sumY = 0f;
                    int fromCount = 0;
                    for (int n = 0; n < transformations.Count; n++)
                    {
                        Transformation transformation = transformations[n];
                        for (int fromIndex = 0; fromIndex < transformation.From.Length; fromIndex++)
                        {
                            Resource key = transformation.From[fromIndex];
                            GameObject fromResUI = resUIs[key.type];
                            sumY += fromResUI.transform.localPosition.y;
                            fromCount++;
                        }
                    }
                    // Sinks with no inputs have nothing to average, so they do not move.
                    if (fromCount > 0)
                    {
                        float deltaY = sumY / (float)fromCount - RelaxedY[res];
                        RelaxedY[res] += Time.deltaTime * Mathf.Sign(deltaY) * (deltaY * deltaY) * RelaxSpeed;
                    }
                }
            }
            // Removes the whole sink list, not just the filtered one, so types used only by these
            // sinks become sinks in the next layer.
            resTypes.RemoveWhere((ResourceType x) => sinkTypes.Contains(x));
            remainingTransforms.RemoveWhere((KeyValuePair<ResourceType, HashSet<Transformation>> x) => sinkTypes.Contains(x.Key));
        }
    }

    /// <summary>
    /// Returns, in the order of fromList, the types that no remaining transformation uses as input.
    /// For example, if only Plank uses Wood, Wood appears here only after Plank's transformations
    /// have been removed.
    /// </summary>
    private List<ResourceType> FilterSinks(List<ResourceType> fromList, Dictionary<ResourceType, HashSet<Transformation>> tmpTranforms)
    {
        List<ResourceType> sinkTypes = new List<ResourceType>();
        foreach (ResourceType from in fromList)
        {
            bool usedAsInput = false;
            foreach (HashSet<Transformation> value in tmpTranforms.Values)
            {
                foreach (Transformation item in value)
                {
                    if (item.HasInFrom(from))
                    {
                        usedAsInput = true;
                        break;
                    }
                }
                if (usedAsInput)
                {
                    break;
                }
            }
            if (!usedAsInput)
            {
                sinkTypes.Add(from);
            }
        }
        return sinkTypes;
    }
}
