// Stand-in for the game's lights, lasers, menu truck and environment. Private fields that the
// game's scenes fill in are filled in by whoever builds the scene, as the engine's loader would.
#pragma warning disable CS0169, CS0649
using System.Collections.Generic;
using UnityEngine;

public class LightManager : MonoBehaviour
{
    public static LightManager instance;

    private List<PropLight> propLights = new List<PropLight>();
    private List<PropLightEmission> propEmissions = new List<PropLightEmission>();

    private void Awake()
    {
        instance = this;
    }

    public void Register(PropLight propLight) => propLights.Add(propLight);

    public void Register(PropLightEmission propEmission) => propEmissions.Add(propEmission);
}

public class PropLight : MonoBehaviour
{
    private Light lightComponent;

    private void Start()
    {
        LightManager.instance?.Register(this);
    }
}

public class PropLightEmission : MonoBehaviour
{
    private Material material;

    private void Awake()
    {
        material = GetComponent<Renderer>()?.material;
        LightManager.instance?.Register(this);
    }
}

public class SemiLaser : MonoBehaviour
{
    public Light laserSpotLight;

    private Light hitLight;
    private List<Light> pointLights;
    private List<LineRenderer> lineRenderers;

    // The laser's aim and beam are the game's own and not stood in.
    private void Start()
    {
    }

    private void Update()
    {
    }
}

public class TruckHalloweenLighting : MonoBehaviour
{
    [System.Serializable]
    public class LightColor
    {
        public Color color;

        public Light light;
    }

    public List<LightColor> lightColors = new List<LightColor>();

    public Color emissionColor;
    public Color wetColor;
    public Color fogColor;
    public Color ambientColor;

    private void Start()
    {
        LightColorsSet();
    }

    /// <summary>Lights each entry's light in the entry's own colour.</summary>
    public void LightColorsSet()
    {
        foreach (LightColor entry in lightColors)
        {
            if (entry.light != null) entry.light.color = entry.color;
        }
    }
}

public class TruckMenuAnimated : MonoBehaviour
{
}

public class EnvironmentDirector : MonoBehaviour
{
    public Color ambientLight;
    public Color fogColor;

    /// <summary>Writes the level's own ambient light and fog every frame.</summary>
    private void Update()
    {
        RenderSettings.ambientLight = ambientLight;
        RenderSettings.fogColor = fogColor;
    }
}
