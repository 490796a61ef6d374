using System.IO;

namespace EvreNix.Mobile.Services
{
    /// <summary>
    /// Hands an image to the platform's share sheet.
    /// </summary>
    public interface ISocialSharingService
    {
        void Share(Stream image, string name);
    }
}
