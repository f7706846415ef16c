using UnityEngine;

/// <summary>The camera's sky lighting, driven by its day cycle.</summary>
public class SunAndMoon : MonoBehaviour
{
    public DayCycle dayCycle;
}
