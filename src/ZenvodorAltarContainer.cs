/*
 * A container that replaces the base handler for the open response. When opening is granted, the
 * inventory screen and the altar panel both show for the parent altar; otherwise the local player
 * sees the in-use message.
 */
using UnityEngine;

public class ZenvodorAltarContainer : Container, Hoverable, Interactable {
    private ZenvodorAltar _parent;

    protected void Awake() {
        base.Awake();
        
        _parent = GetComponentInParent<ZenvodorAltar>();

        if (m_nview) {
            // Removes the handler that base Awake registered under the same name before adding
            // this one.
            m_nview.Unregister("OpenRespons");
            m_nview.Register<bool>("OpenRespons", RPC_OpenRespons);
        }
    }

    public void RPC_OpenRespons(long uid, bool granted) {
        if (!Player.m_localPlayer)
            return;

        if (granted) {
            InventoryGui.instance.Show(this, 1);
            ZenvodorAltarPanel.Instance.Show(_parent);
        } else {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_inuse", 0, null);
        }
    }
}
