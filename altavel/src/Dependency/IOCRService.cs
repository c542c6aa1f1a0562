/*
 * Reads text from an SKBitmap asynchronously and returns it as a string.
 */
using SkiaSharp;
using System.Threading.Tasks;

namespace altavel.Dependency
{
    public interface IOCRService
    {
        Task<string> ReadPhoto(SKBitmap image);
    }
}
