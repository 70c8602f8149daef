namespace MireVio.ModelViewer
{
    /// <summary>
    /// Marker for every system the ServiceLocator hands out, whether a child component of the
    /// locator or an external system.
    /// </summary>
    public interface ISystem
    {
    }
}
