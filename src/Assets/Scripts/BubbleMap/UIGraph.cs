/*
 * Draws a bar chart by cloning a template bar once per value under the template's parent, then
 * hiding the template. Each UpdateGraph call rebuilds every bar, sets its height to the value
 * times yResolution, and fills in an optional icon, x label and y label. The optional arrays are
 * read at the same index as the values, so any that are passed need at least as many entries.
 */
using TMPro;
using UnityEngine;

public class UIGraph : MonoBehaviour
{
    public TextMeshProUGUI titleUI;

    public Sprite sprite1;

    public bool testIt = false;
    /// <summary>
    /// When testIt is set, shows ten random whole values from 1 to 9 (the integer Random.Range
    /// excludes 10), with an icon on roughly 30% of the bars.
    /// </summary>
    void Start()
    {
        if (testIt)
        {
            var count = 10;

            var values = new float[count];
            string[] labelX = new string[count];
            string[] labelY = new string[count];
            Sprite[] xIcon = new Sprite[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = Random.Range(1, 10);
                labelX[i] = values[i].ToString("0");
                labelY[i] = "";
                xIcon[i] = Random.value > 0.7f ? sprite1 : null;
            }
            
            
            string title = "Pips Alive";
            UpdateGraph(values, labelX, labelY, xIcon, title);
        }
    }

    public class GraphDataPoint
    {
        public string label;
        public float value;
    }

    public float yResolution = 1;

    public UIGraphBar barPrefab;
    UIGraphBar[] bars;

    /// <summary>
    /// Destroys the bars from any earlier call and then makes nValues fresh clones of barPrefab, so
    /// the bar count always matches the latest data.
    /// </summary>
    void CreateBars(int nValues)
    {
        if (bars != null)
            foreach (var item in bars)
            {
                Destroy(item.gameObject);
            }

        bars = new UIGraphBar[nValues];
        for (int i = 0; i < nValues; i++)
        {
            var newBar = Instantiate(barPrefab.gameObject);
            bars[i] = newBar.GetComponent<UIGraphBar>();
            newBar.transform.SetParent(barPrefab.transform.parent);
            // Scale is reset after reparenting so each clone keeps its normal size inside the
            // layout.
            newBar.transform.localScale = Vector3.one;
            newBar.SetActive(true);
        }
        // The template is hidden so it is not drawn as an extra bar.
        barPrefab.gameObject.SetActive(false);

    }

    public void UpdateGraph(float[] _values, string[] _xLabels = null, string[] _yLabels = null, Sprite[] _xIcons = null, string title = "")
    {

        CreateBars(_values.Length);

        var count = _values.Length;
        for (int i = 0; i < count; i++)
        {
            var v = _values[i];
            // For example, a value of 4 with yResolution 25 gives a bar 100 units tall.
            bars[i].SetValue(v * yResolution);
            // A null array clears that part of the bar instead of leaving text or an icon from the
            // template.
            if (_xIcons != null)
                bars[i].SetIconX(_xIcons[i]);
            else
                bars[i].SetIconX(null);

            if (_xLabels != null)
                bars[i].SetLabelX(_xLabels[i]);
            else
                bars[i].SetLabelX("");

            if (_yLabels != null)
                bars[i].SetLabelY(_yLabels[i]);
            else
                bars[i].SetLabelY("");
        }
        titleUI.text = title;
    }
}
