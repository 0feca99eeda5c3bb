/*
 * Chest inside an altar that swaps the base container's open-response RPC for its own handler.
 * When access is granted, it opens the inventory together with the altar panel for the parent
 * altar; otherwise it shows the in-use message.
 */
using HarmonyLib;
using UnityEngine;


public class SkyheimAltarContainer: Container, Hoverable, Interactable {
    SkyheimAltar _parent;
    protected new void Awake()
    {
        base.Awake();
        
        _parent = GetComponentInParent<SkyheimAltar>();
        if (m_nview) {
            m_nview.Unregister("OpenRespons");
            m_nview.Register<bool>("OpenRespons", RPC_OpenRespons);
        }
    }

    public void RPC_OpenRespons(long uid, bool granted)
    {
        if (!Player.m_localPlayer) {
            return;
        }
        if (granted) {
            InventoryGui.instance.Show(this);
            SkyheimAltarPanel.Instance.Show(_parent);
        } else {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_inuse", 0, null);
        }
    }
}
