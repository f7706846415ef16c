/// <summary>
/// The plain content of a common tooltip: a title and a text.
/// </summary>
public class SimpleTooltipObject
{
    public string title;
    public string description;

    public SimpleTooltipObject(string title, string description)
    {
        this.title = title;
        this.description = description;
    }
}
