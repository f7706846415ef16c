/// <summary>How a camera shake moves: Impact swings once and dies out, Continous trembles at random for its time.</summary>
public enum EShakeCameraType
{
    Impact,
    Continous
}
