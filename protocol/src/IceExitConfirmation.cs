/*
 * Shows one modal exit-confirmation overlay, built entirely in code, that survives scene loads and
 * draws above lower-ordered canvases. Show creates the overlay and Build lays out the card and its
 * two buttons. While the overlay lives, CaptureInput turns off input on every UICamera each frame
 * and remembers each camera's original flags. Close runs from either button or from Escape: it
 * restores those flags, destroys the overlay and calls the stored action only when the player
 * chooses exit. Other code can read Visible and BlocksEscape to know the dialog, or the Escape
 * press that closed it, has taken the key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class IceExitConfirmation : MonoBehaviour {
    /// <summary>
    /// Holds the frame in which Escape closed the dialog; -1 matches no frame.
    /// </summary>
    static IceExitConfirmation instance; static int consumedEscapeFrame = -1;
    readonly Dictionary<UICamera, bool[]> cameras = new Dictionary<UICamera, bool[]>(); Action confirmed;
    public static bool Visible { get { return instance != null; } }
    /// <summary>
    /// Stays true for the rest of the closing frame, e.g. Escape on frame 500 makes this true until
    /// frameCount reaches 501.
    /// </summary>
    public static bool BlocksEscape { get { return Visible || consumedEscapeFrame == Time.frameCount; } }
    public static void Show(Action action) {
        // A second Show while visible is ignored, and its action is dropped.
        if (instance != null) return;
        GameObject overlay=new GameObject("IceExitConfirmation",typeof(RectTransform),typeof(Canvas),typeof(CanvasScaler),typeof(GraphicRaycaster));
        DontDestroyOnLoad(overlay); instance=overlay.AddComponent<IceExitConfirmation>(); instance.confirmed=action; instance.Build();
    }
    void Build() {
        Canvas canvas=GetComponent<Canvas>(); canvas.renderMode=RenderMode.ScreenSpaceOverlay; canvas.sortingOrder=32000;
        CanvasScaler scaler=GetComponent<CanvasScaler>(); scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution=new Vector2(1280,800); scaler.matchWidthOrHeight=.5f;
        // Without an EventSystem the buttons would get no clicks, so one is created and kept
        // across loads.
        if (EventSystem.current==null) DontDestroyOnLoad(new GameObject("IceExitEvents",typeof(EventSystem),typeof(StandaloneInputModule)));
        // Stretches over the whole canvas, dimming the screen, and its Image catches clicks aimed
        // at UI beneath.
        RectTransform back=Box("Backdrop",transform,0,0,1280,800,new Color(.015f,.04f,.085f,.82f)); back.anchorMin=Vector2.zero; back.anchorMax=Vector2.one; back.offsetMin=back.offsetMax=Vector2.zero;
        // The border is 4 units larger than the card in each dimension, leaving a 2-unit frame
        // around it.
        RectTransform border=Box("FrostBorder",transform,0,0,648,326,new Color(.22f,.65f,.78f));
        RectTransform card=Box("Card",border,0,0,644,322,new Color(.027f,.085f,.145f));
        Box("Accent",card,-244,159,96,3,new Color(.49f,.94f,1f)); Box("AccentEnd",card,244,-159,96,3,new Color(.49f,.94f,1f));
        Texture2D icon=Resources.Load<Texture2D>("IcePcDesktop/app-icon");
        if (icon!=null) { RawImage image=Rect("GameEmblem",card,-261,110,46,46).gameObject.AddComponent<RawImage>(); image.texture=icon; image.raycastTarget=false; }
        Label("Brand",card,"ICE CLASH",-130,109,194,28,17,new Color(.56f,.83f,.9f),TextAnchor.MiddleLeft);
        Label("Title",card,IceLocalization.T("Exit game?"),0,44,564,52,34,new Color(.88f,.97f,1f),TextAnchor.MiddleLeft);
        Label("Body",card,IceLocalization.T("Your progress is saved to your account."),0,-17,564,64,20,new Color(.64f,.78f,.86f),TextAnchor.UpperLeft);
        UnityEngine.UI.Button keep=Button("KeepPlaying",card,IceLocalization.T("Keep playing"),-146,-105,272,53,false,()=>Close(false));
        Button("ExitGame",card,IceLocalization.T("Exit game"),146,-105,272,53,true,()=>Close(true));
        // Focus starts on Keep playing, so a Submit press stays in the game.
        EventSystem.current.SetSelectedGameObject(keep.gameObject); CaptureInput();
    }
    /// <summary>
    /// Recording the frame lets BlocksEscape report this same press as used after the instance is
    /// gone.
    /// </summary>
    void Update() { if (Input.GetKeyDown(KeyCode.Escape)) { consumedEscapeFrame=Time.frameCount; Close(false); } }
    /// <summary>
    /// Repeated every frame so UICameras that appear after Show are switched off too.
    /// </summary>
    void LateUpdate() { CaptureInput(); }
    /// <summary>
    /// Flags are stored only on a camera's first capture; later passes see false and must not
    /// overwrite them.
    /// </summary>
    void CaptureInput() { foreach (UICamera camera in FindObjectsByType<UICamera>(FindObjectsSortMode.None)) { if (!cameras.ContainsKey(camera)) cameras[camera]=new bool[]{camera.useMouse,camera.useTouch,camera.useKeyboard,camera.useController}; camera.useMouse=camera.useTouch=camera.useKeyboard=camera.useController=false; } }
    /// <summary>
    /// The action is taken and the instance cleared before calling it, so the action may Show
    /// again; SetActive hides the overlay at once, before Destroy takes effect.
    /// </summary>
    void Close(bool exit) { Action action=confirmed; confirmed=null; gameObject.SetActive(false); RestoreInput(); instance=null; Destroy(gameObject); if(exit && action!=null) action(); }
    void RestoreInput() { foreach (KeyValuePair<UICamera,bool[]> item in cameras) if(item.Key!=null){item.Key.useMouse=item.Value[0];item.Key.useTouch=item.Value[1];item.Key.useKeyboard=item.Value[2];item.Key.useController=item.Value[3];} cameras.Clear(); }
    /// <summary>
    /// Covers destruction that skips Close; after Close the dictionary is already empty, so nothing
    /// is restored twice.
    /// </summary>
    void OnDestroy() { RestoreInput(); if(instance==this) instance=null; }
    static RectTransform Rect(string name, Transform parent, float x, float y, float width, float height) { GameObject g=new GameObject(name,typeof(RectTransform)); g.transform.SetParent(parent,false); RectTransform r=g.GetComponent<RectTransform>(); r.pivot=r.anchorMin=r.anchorMax=new Vector2(.5f,.5f); r.anchoredPosition=new Vector2(x,y); r.sizeDelta=new Vector2(width,height); return r; }
    static RectTransform Box(string name, Transform parent, float x,float y,float width,float height,Color color){RectTransform r=Rect(name,parent,x,y,width,height);r.gameObject.AddComponent<Image>().color=color;return r;}
    /// <summary>
    /// Best fit shrinks text by at most 3 points, e.g. the size-34 title ranges from 31 to 34.
    /// </summary>
    static void Label(string name,Transform parent,string value,float x,float y,float width,float height,int size,Color color,TextAnchor alignment){Text t=Rect(name,parent,x,y,width,height).gameObject.AddComponent<Text>();t.text=value;t.font=IceLocalization.UiFont;t.fontSize=size;t.color=color;t.alignment=alignment;t.raycastTarget=false;t.supportRichText=false;t.resizeTextForBestFit=true;t.resizeTextMinSize=size-3;t.resizeTextMaxSize=size;t.horizontalOverflow=HorizontalWrapMode.Wrap;t.verticalOverflow=VerticalWrapMode.Truncate;}
    /// <summary>
    /// The label is inset 11 units left and right and 4 units top and bottom inside the button.
    /// </summary>
    static UnityEngine.UI.Button Button(string name,Transform parent,string title,float x,float y,float width,float height,bool primary,UnityEngine.Events.UnityAction action){RectTransform rect=Box(name,parent,x,y,width,height,primary?new Color(.35f,.86f,.93f):new Color(.075f,.2f,.28f));UnityEngine.UI.Button button=rect.gameObject.AddComponent<UnityEngine.UI.Button>();button.targetGraphic=rect.GetComponent<UnityEngine.UI.Image>();button.onClick.AddListener(action);Label(name+"Label",rect,title,0,0,width-22,height-8,21,primary?new Color(.015f,.065f,.1f):new Color(.8f,.93f,1f),TextAnchor.MiddleCenter);return button;}
}
