using UnityEngine;
using System;

public class GuiEventForwarder : MonoBehaviour {

    public event Action<bool> PressEvent;

    void Start () {	}
	void Update () {}
    
    void OnPress(bool pressed)
    {
        if (PressEvent != null) PressEvent(pressed);
    }
}
