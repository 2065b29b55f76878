/*
 * Shows Message through IcePcGame.ShowNotice while the pointer is over this object and clears it
 * on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class IcePcTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string Message;
    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData data) { IcePcGame.ShowNotice(Message); }
    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData data) { IcePcGame.ShowNotice(""); }
}
