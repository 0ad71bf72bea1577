using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ResourcesTree : MonoBehaviour
{
    public class Transformation
    {
        public Resource[] From;

        public Resource To;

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

    private Dictionary<ResourceType, GameObject> resUIs = new Dictionary<ResourceType, GameObject>();

    private Dictionary<ResourceType, HashSet<ResourceType>> fromResourcesDict = new Dictionary<ResourceType, HashSet<ResourceType>>();

    private Dictionary<ResourceType, HashSet<Transformation>> transformWithResOut = new Dictionary<ResourceType, HashSet<Transformation>>();

    private MessagePanel panel;

    public bool EnableRelaxation;

    public Dictionary<ResourceType, bool> LinesPlaced = new Dictionary<ResourceType, bool>();

    public Dictionary<ResourceType, float> RelaxedY = new Dictionary<ResourceType, float>();

    public float RelaxSpeed = 1f;

    private bool initialised;

    public bool FilterWithTypes;

    public ResourceType[] TypesForFiltering;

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
        panel.onOpen = (Action)Delegate.Combine(panel.onOpen, new Action(HandlePanelOpen));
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
        List<BuildingDefinition> allDefinitions = DefinitionsHelper.GetAllDefinitions<BuildingDefinition>(true);
        allDefinitions.RemoveWhere((BuildingDefinition x) => !x.MatchesExpansions);
        foreach (BuildingDefinition item in allDefinitions)
        {
            item.InitialiseData();
        }
        using (IEnumerator<ResourceType> enumerator = GetAllResTypes().GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ResourceType resType = enumerator.Current;
                GameObject gameObject = resUIPrefab.Clone();
                gameObject.transform.localPosition = Vector3.zero;
                gameObject.gameObject.name = "ResUI_" + resType.name;
                gameObject.GetComponentsInChildren<Image>(true)[1].AssignSprite(resType.sprite);
                gameObject.transform.localPosition = new Vector3(-100f, 100f);
                gameObject.SetActiveFast(false);
                gameObject.transform.AssignParent(resUIPrefab.transform.parent);
                resUIs.Add(resType, gameObject);
                bool flag = false;
                HashSet<ResourceType> hashSet = new HashSet<ResourceType>();
                HashSet<ResourceType> hashSet2 = new HashSet<ResourceType>();
                HashSet<ResourceType> hashSet3 = new HashSet<ResourceType>();
                HashSet<Transformation> hashSet4 = new HashSet<Transformation>();
                foreach (BuildingDefinition item2 in allDefinitions)
                {
                    if (item2.CanProduceResourceType(resType))
                    {
                        if (!item2.HasInputResources_AnyExchange())
                        {
                            flag = true;
                        }
                        foreach (Resource inputsFromAllExchange in item2.GetInputsFromAllExchanges())
                        {
                            if (inputsFromAllExchange.type != resType)
                            {
                                hashSet.Add(inputsFromAllExchange.type);
                            }
                        }
                        foreach (Resource item3 in item2.buildCost)
                        {
                            if (item3.type != resType)
                            {
                                hashSet2.Add(item3.type);
                            }
                        }
                        if (item2.IsProfessional)
                        {
                            foreach (Resource resource in item2.jobDefinition.trainingCost.Resources)
                            {
                                if (resource.type != resType)
                                {
                                    hashSet3.Add(resource.type);
                                }
                            }
                        }
                        List<ResourceExchange> list = new List<ResourceExchange>();
                        list.AddRange(item2.infoExchanges);
                        list.AddRange(item2.resourceExchanges);
                        foreach (ResourceExchange item4 in list)
                        {
                            if (item4.outputResources.All((Resource x) => x.type != resType) || item4.inputResources.Any((Resource x) => !x.type.MatchesExpansions) || item4.outputResources.Any((Resource x) => !x.type.MatchesExpansions))
                            {
                                continue;
                            }
                            foreach (Resource res in item4.outputResources)
                            {
                                bool flag2 = false;
                                Transformation transformation = new Transformation(res, item4.inputResources);
                                foreach (Transformation item5 in hashSet4)
                                {
                                    if (item5.From.Length != transformation.From.Length)
                                    {
                                        continue;
                                    }
                                    bool flag3 = true;
                                    for (int num = 0; num < item5.From.Length; num++)
                                    {
                                        if (item5.From[num].type != transformation.From[num].type)
                                        {
                                            flag3 = false;
                                            break;
                                        }
                                    }
                                    if (flag3)
                                    {
                                        if (item5.To.type == transformation.To.type)
                                        {
                                            flag2 = true;
                                        }
                                    }
                                }
                                if (!flag2)
                                {
                                    hashSet4.Add(transformation);
                                }
                            }
                        }
                    }
                }
                if (flag)
                {
                    hashSet.Clear();
                }
                fromResourcesDict.Add(resType, hashSet);
                transformWithResOut.Add(resType, hashSet4);
            }
        }
        resUIPrefab.SetActive(false);
    }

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
            IEnumerator<Transformation> enumerator2 = transformWithResOut[item].GetEnumerator();
            while (enumerator2.MoveNext())
            {
                Transformation current = enumerator2.Current;
                Resource[] from = current.From;
                foreach (Resource resource in from)
                {
                    if (!resUIs[resource.type].gameObject.activeSelf || !resUIs[item].gameObject.activeSelf)
                    {
                        continue;
                    }
                    UIDottedLine uIDottedLine = UnityEngine.Object.Instantiate(LinePrefab);
                    uIDottedLine.transform.AssignParent(resUIs[item].transform.parent);
                    uIDottedLine.testTr1 = resUIs[resource.type].GetComponent<RectTransform>();
                    uIDottedLine.testTr2 = resUIs[item].GetComponent<RectTransform>();
                    uIDottedLine.OnEnable();
                    uIDottedLine.transform.SetAsFirstSibling();
                }
            }
        }
    }

    private void UpdateValues()
    {
        List<ResourceType> list = GetAllResTypes().ToList();
        Dictionary<ResourceType, HashSet<Transformation>> dictionary = new Dictionary<ResourceType, HashSet<Transformation>>();
        foreach (KeyValuePair<ResourceType, HashSet<Transformation>> item in transformWithResOut)
        {
            dictionary.Add(item.Key, item.Value);
        }
        Dictionary<ResourceType, bool> positions = new Dictionary<ResourceType, bool>();
        for (int i = 0; i < 6; i++)
        {
            List<ResourceType> sinkTypes = FilterSinks(list, dictionary);
            List<ResourceType> list2 = new List<ResourceType>();
            list2.AddRange(sinkTypes);
            if (FilterWithTypes)
            {
                list2.RemoveWhere((ResourceType x) => !TypesForFiltering.Contains(x));
            }
            Debug.LogError("SHOWING AT STEP " + i + ": " + list2.ToJoinedString());
            int num = 0;
            for (int j = 0; j < list2.Count; j++)
            {
                ResourceType resourceType = list2[j];
                GameObject gameObject = resUIs[resourceType];
                List<Transformation> list3 = transformWithResOut[resourceType].ToList();
                if (list3.Count > 0)
                {
                    Cat.Debug.LogWarning((object)("Res " + resourceType.name + " generated from: " + list3.ToJoinedString()));
                }
                else
                {
                    Cat.Debug.LogWarning((object)("Res " + resourceType.name + " generated from NOTHING"));
                }
                int count = list3.Count;
                int num2 = 20;
                float num3 = (float)num + (float)num2 / 2f;
                if (!positions.ContainsKey(resourceType))
                {
                    gameObject.gameObject.SetActiveFast(true);
                    if (!RelaxedY.ContainsKey(resourceType))
                    {
                        RelaxedY[resourceType] = 0f - num3;
                    }
                    gameObject.transform.localPosition = new Vector3(i * -100, RelaxedY[resourceType]);
                    positions[resourceType] = true;
                    num += num2;
                }
                for (int k = 0; k < list3.Count; k++)
                {
                    Transformation transformation = list3[k];
                    float num6 = num3 + (float)num2 * ((float)(-count) / 2f + 0.5f + (float)k);
                    for (int l = 0; l < transformation.From.Length; l++)
                    {
                        Resource resource = transformation.From[l];
                        GameObject gameObject2 = resUIs[resource.type];
                        gameObject2.gameObject.SetActiveFast(true);
                        positions[resource.type] = true;
                        float num7 = 0f - (num6 + (float)(l * 20));
                        gameObject2.transform.localPosition = new Vector3(gameObject.transform.localPosition.x - 50f, num7);
                        if (!RelaxedY.ContainsKey(resource.type))
                        {
                            RelaxedY[resource.type] = gameObject2.transform.localPosition.y;
                        }
                    }
                }
            }
            if (EnableRelaxation)
            {
                for (int m = 0; m < list2.Count; m++)
                {
                    ResourceType res = list2[m];
                    List<Transformation> list4 = transformWithResOut[res].ToList();
                    float num8 = 0f;
                    int num9 = 0;
                    for (int n = 0; n < list4.Count; n++)
                    {
                        Transformation transformation2 = list4[n];
                        for (int num10 = 0; num10 < transformation2.From.Length; num10++)
                        {
                            Resource key = transformation2.From[num10];
                            GameObject gameObject3 = resUIs[key.type];
                            num8 += gameObject3.transform.localPosition.y;
                            num9++;
                        }
                    }
                    if (num9 > 0)
                    {
                        float num11 = num8 / (float)num9 - RelaxedY[res];
                        RelaxedY[res] += Time.deltaTime * Mathf.Sign(num11) * (num11 * num11) * RelaxSpeed;
                    }
                }
            }
            list.RemoveWhere((ResourceType x) => sinkTypes.Contains(x));
            dictionary.RemoveWhere((KeyValuePair<ResourceType, HashSet<Transformation>> x) => sinkTypes.Contains(x.Key));
        }
    }

    private List<ResourceType> FilterSinks(List<ResourceType> fromList, Dictionary<ResourceType, HashSet<Transformation>> tmpTranforms)
    {
        List<ResourceType> list = new List<ResourceType>();
        foreach (ResourceType from in fromList)
        {
            bool flag = false;
            foreach (HashSet<Transformation> value in tmpTranforms.Values)
            {
                foreach (Transformation item in value)
                {
                    if (item.HasInFrom(from))
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    break;
                }
            }
            if (!flag)
            {
                list.Add(from);
            }
        }
        return list;
    }
}
