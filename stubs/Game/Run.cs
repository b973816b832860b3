// Stand-in for the game's run and music classes: levels, the level change and the music that a
// level sets up. A level change only raises the scene events; no level content is built.
using UnityEngine;
using UnityEngine.SceneManagement;

public class ConstantMusicAsset
{
    public AudioClip clip;

    public float volume = 1f;
}

/// <summary>A level of the game; its name is the name of its scene.</summary>
public class Level : Object
{
    public ConstantMusicAsset ConstantMusicPreset;
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;

    public Level levelMainMenu;
    public Level levelLobbyMenu;
    public Level levelCurrent;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>Makes the level current, loads its scene and starts its music.</summary>
    public void ChangeLevel(Level level)
    {
        levelCurrent = level;
        SceneManager.LoadScene(level.name);
        if (ConstantMusic.instance != null)
        {
            ConstantMusic.instance.Setup();
        }
    }
}

public static class SemiFunc
{
    public static bool IsMainMenu() => IsCurrent(RunManager.instance?.levelMainMenu);

    public static bool RunIsLobbyMenu() => IsCurrent(RunManager.instance?.levelLobbyMenu);

    private static bool IsCurrent(Level level) => level != null && RunManager.instance.levelCurrent == level;
}

public class ConstantMusic : MonoBehaviour
{
    public static ConstantMusic instance;

    private AudioClip clip;
    private float volume;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>Plays the current level's music on this object's AudioSource.</summary>
    public void Setup()
    {
        ConstantMusicAsset preset = RunManager.instance.levelCurrent.ConstantMusicPreset;
        clip = preset.clip;
        volume = preset.volume;
        AudioSource source = GetComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.Play();
    }
}
