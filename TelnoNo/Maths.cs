/// <summary>
/// Empty class holding nothing but a parameterless constructor that does nothing.
/// </summary>
public class Maths
{
    public Maths()
    {

    }
}
