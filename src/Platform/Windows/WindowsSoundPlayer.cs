/*
 * Wraps one SoundPlayer. Load disposes any previous player and loads the new file before
 * returning; Play does nothing before any Load or after Dispose.
 */
using System.Media;

namespace GaldeTro.Platform.Windows;

public class WindowsSoundPlayer : ISoundPlayer
{
    private SoundPlayer? _player;

    public void Load(string filePath)
    {
        _player?.Dispose();
        _player = new SoundPlayer(filePath);
        _player.Load();
    }

    public void Play()
    {
        _player?.Play();
    }

    public void Dispose()
    {
        _player?.Dispose();
        _player = null;
    }
}
