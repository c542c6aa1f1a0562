/*
 * Plays an audio file chosen by its file name, through a platform implementation.
 */
namespace altavel.Services.Interfaces
{
    public interface IAudio
    {
        void PlayAudioFile(string fileName);
    }
}
