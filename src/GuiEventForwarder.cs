/*
 * Relays the press state received by OnPress to every handler added through register or
 * PressEvent.
 */
using UnityEngine;
using System;

public class GuiEventForwarder : MonoBehaviour {

    public event Action<bool> PressEvent;

    void Start () {	}
	void Update () {}
    
    public void register(Action<bool> handler)
    {
        PressEvent += handler;
    }

    void OnPress(bool pressed)
    {
        if (PressEvent != null) PressEvent(pressed);
    }
}
