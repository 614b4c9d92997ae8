/*
 * Steps an integer shown in a Text label up or down by one and clamps it to the range
 * MinValue–MaxValue, using the label text itself as the stored value.
 */
using UnityEngine;
using UnityEngine.UI;

public class DataBumper : MonoBehaviour
{
    public Text DataValue;
    private int iDataValue;

    public int MaxValue;
    public int MinValue;

    public Image Background;
    public Color ValidColor;
    public Color InvalidColor;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void IncreaseValue()
    {
        iDataValue = int.Parse(DataValue.text);
        iDataValue++;
        // The format puts a plus sign on positive numbers and no sign on zero, so 3 gives "+3";
        // int.Parse accepts the leading plus on the next read.
        DataValue.text = iDataValue.ToString("+#;-#;0");
        Validate();
    }

    public void DecreaseValue()
    {
        iDataValue = int.Parse(DataValue.text);
        iDataValue--;
        DataValue.text = iDataValue.ToString("+#;-#;0");
        Validate();
    }

    /// <summary>
    /// Throws if the label is not an integer; a value past a bound becomes that bound, so with
    /// MaxValue 10, "+11" becomes "+10".
    /// </summary>
    public void Validate()
    {
        iDataValue = int.Parse(DataValue.text);

        if (iDataValue > MaxValue)
        {
            iDataValue = MaxValue;
            DataValue.text = iDataValue.ToString("+#;-#;0");
            return;
        }

        if (iDataValue < MinValue)
        {
            iDataValue = MinValue;
            DataValue.text = iDataValue.ToString("+#;-#;0");
        }
    }
}
