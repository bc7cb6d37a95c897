/// <summary>
/// Names the four reflection kinds; None is the default value.
/// </summary>
public enum ReflectionType
{
    None,
    Mirror,
    FlatReflection,
    CubemapReflection
}
