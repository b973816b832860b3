// Stand-in for the game's menu and HUD classes, and for the components that mark players, enemies
// and the colour picker. Private fields that the game's scenes fill in are filled in by whoever
// builds the scene.
#pragma warning disable CS0169, CS0649
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuLogoHalloweenOverlay : MonoBehaviour
{
    // The game's own overlay set-up is not stood in.
    private void Awake()
    {
    }
}

public class MenuSelectionBox : MonoBehaviour
{
    private static Color colorIdleDefault = new Color(1f, 0.55f, 0f);
    private static Color colorMovingDefault = new Color(1f, 0.7f, 0.2f);

    private Color flashColor = Color.white;
    private RawImage rawImage;

    private void Awake()
    {
        rawImage = GetComponentInChildren<RawImage>();
    }

    /// <summary>Tints the box in the idle colour.</summary>
    private void Update()
    {
        if (rawImage != null) rawImage.color = colorIdleDefault;
    }
}

public class MenuButton : MonoBehaviour
{
    public Color colorNormal;
    public Color colorHover;
    public Color colorClick;

    private TextMeshProUGUI buttonText;
}

public class SemiColor
{
    public Color color;
}

public class MenuButtonColor : MonoBehaviour
{
    private MenuButton menuButton;
    private SemiColor color;

    private void Start()
    {
    }
}

public class HealthUI : MonoBehaviour
{
    private TextMeshProUGUI Text;
    private TextMeshProUGUI textMaxHealth;

    private void Update()
    {
    }
}

public class EnergyUI : MonoBehaviour
{
    private TextMeshProUGUI Text;
    private TextMeshProUGUI textEnergyMax;

    private void Update()
    {
    }
}

public class MenuPageMain : MonoBehaviour { }
public class MenuPageColor : MonoBehaviour { }
public class MenuColorSelected : MonoBehaviour { }
public class MenuElementCosmeticButton : MonoBehaviour { }
public class PlayerAvatar : MonoBehaviour { }
public class PlayerAvatarVisuals : MonoBehaviour { }
public class Enemy : MonoBehaviour { }
public class EnemyParent : MonoBehaviour { }
