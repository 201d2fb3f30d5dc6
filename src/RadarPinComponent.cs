using UnityEngine;

namespace WeldaVia.Under_The_Radar;

/// Shows a minimap pin for its object while the local player is within the radius.
internal class RadarPinComponent : MonoBehaviour
{
    private bool pinText;
    private string pinName = "";
    private float radius;
    private float iconSize;
    private Sprite? icon;
    private Minimap.PinData? pin;

    internal void Create(bool pinText, string name, float radius, float iconSize, Sprite icon)
    {
        this.pinText = pinText;
        pinName = name;
        this.radius = radius;
        this.iconSize = iconSize;
        this.icon = icon;
    }

    private void Update()
    {
        var player = Player.m_localPlayer;
        var minimap = Minimap.instance;
        if (!player || !minimap) return;

        if (Vector3.Distance(player.transform.position, transform.position) > radius)
        {
            RemovePin();
            return;
        }

        if (pin == null)
        {
            pin = minimap.AddPin(transform.position, Minimap.PinType.None, pinText ? pinName : "", false, false);
            pin.m_icon = icon;
            pin.m_iconSize = iconSize;
        }
        // Critters move, so the pin follows its object.
        pin.m_pos = transform.position;
    }

    private void OnDestroy() => RemovePin();

    private void RemovePin()
    {
        if (pin == null) return;
        if (Minimap.instance) Minimap.instance.RemovePin(pin);
        pin = null;
    }
}
