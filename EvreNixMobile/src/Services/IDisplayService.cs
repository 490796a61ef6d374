namespace EvreNix.Mobile.Services
{
    /// <summary>
    /// The screen size in layout units.
    /// </summary>
    public interface IDisplayService
    {
        double Width { get; }

        double Height { get; }
    }
}
