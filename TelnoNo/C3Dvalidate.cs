/// <summary>
/// Empty class with only a parameterless constructor and no members.
/// </summary>
public class C3Dvalidate
{
    public C3Dvalidate()
    {

    }
}
