using System;

namespace GaldeTro.Platform;

public interface ISoundPlayer : IDisposable
{
    void Load(string filePath);
    void Play();
}
