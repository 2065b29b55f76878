/*
 * Drives the game's real UI through each chosen locale, screenshots every visited page, records
 * text-layout evidence and writes a JSON report, then quits with exit code 0 or 1. Install adds
 * the component only when the smoke flag is on the command line. Awake checks the arguments and
 * builds the Run coroutine, which Update steps by hand once per frame, pausing it whenever Capture
 * has queued a delayed screenshot. Check failures throw and end the run at once, while Audit
 * failures are collected and only turn the final result to failed. Finish restores the locale and
 * any chest fixture, writes result.json and quits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Lives on its own persistent GameObject and runs the whole flow from Update instead of
/// StartCoroutine, so a single exception handler and a single timeout cover every step.
/// </summary>
public sealed class IceLocalizationSmoke : MonoBehaviour {
	[System.Serializable]
	sealed class LabelEvidence {
		public string page,path,text,processed,font,bitmapFont;
		public int size,finalSize,width,height;
		public bool clipped;
	}
	[System.Serializable]
	sealed class PriceEvidence {
		public string page,path,text,bitmapFont,dynamicFont,icon;
		public int size,spacingX,symbolStyle,width,height,iconWidth,iconHeight;
		public bool supportEncoding,originalAnchors,completeSymbols;
		public float x,y;
	}
	[System.Serializable]
	sealed class Report {
		public bool passed;
		public string error;
		public string initialLocale,restoredLocale;
		public int checks;
		public int regionId,width,height;
		public string[] screenshots;
		public string[] locales;
		public string[] layoutErrors;
		public LabelEvidence[] labels;
		public PriceEvidence[] prices;
	}
	/// <summary>
	/// directory comes from the command line and must be absolute; originalLocale is read in Awake
	/// and set back in Finish.
	/// </summary>
	string directory,account,originalLocale;
	readonly List<string> screenshots=new List<string>();
	/// <summary>
	/// Grows across all locales and pages for the whole run; CaptureNow selects the current page's
	/// rows by the "locale/page" key.
	/// </summary>
	readonly List<LabelEvidence> evidence=new List<LabelEvidence>();
	readonly List<PriceEvidence> prices=new List<PriceEvidence>();
	readonly List<string> layoutErrors=new List<string>();
	/// <summary>
	/// Counts both passed Checks and passed Audits; failed Audits are not counted here.
	/// </summary>
	int checks;
	/// <summary>
	/// Account region read right after login; every locale later asserts it is unchanged.
	/// </summary>
	int region;
	/// <summary>
	/// Defaults also used when the width argument is missing, unparsable or below 960.
	/// </summary>
	int viewportWidth=1280;
	int viewportHeight=800;
	/// <summary>
	/// Set first thing in Finish so Update stops stepping the flow.
	/// </summary>
	bool done;
	/// <summary>
	/// True between the Lua fixture's Save and Restore, so Finish can restore the player's chest
	/// fields even when an exception ends the run mid-fixture.
	/// </summary>
	bool chestFixtureActive;
	/// <summary>
	/// Nested coroutines are flattened into this one by the repeated for(var
	/// wait=...;wait.MoveNext();) yield return wait.Current loops, so Update sees a single
	/// enumerator.
	/// </summary>
	IEnumerator flow;
	/// <summary>
	/// Real time when Awake ran; Update fails the run 900 seconds after it.
	/// </summary>
	float started;
	string[] locales;
	/// <summary>
	/// Null when no page filter was given; when set, Capture ignores every page name not in it,
	/// which also skips that page's audits.
	/// </summary>
	HashSet<string> requestedPages;
	/// <summary>
	/// True only for a non-empty filter whose names are all lobby, firstcharge, item-detail, shop
	/// or shop-*. Example: "shop,shop-heroes" gives true, "shop,party" gives false, and a trailing
	/// comma adds an empty name that also makes it false. When true, the login screens are skipped
	/// and each locale runs only ShopPages.
	/// </summary>
	bool ShopOnly{
		get{
			return requestedPages!=null && requestedPages.Count>0 && requestedPages.All(p=>p=="lobby" || p=="firstcharge" || p=="item-detail" || p=="shop" || p.StartsWith("shop-",System.StringComparison.Ordinal));
		}
	}

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void Install(){
		if(System.Array.IndexOf(System.Environment.GetCommandLineArgs(),"--ice-locale-smoke")<0)return;
		var o=new GameObject("LocalizationSmoke");
		DontDestroyOnLoad(o);
		o.AddComponent<IceLocalizationSmoke>();
	}

	/// <summary>
	/// Returns the token after the named flag, or an empty string when the flag is absent or is the
	/// last argument. Example: args ending "--ice-locale-width","1600" give "1600".
	/// </summary>
	static string Arg(string name){
		var a=System.Environment.GetCommandLineArgs();
		var i=System.Array.IndexOf(a,name);
		return i<0 || i+1>=a.Length?"":a[i+1];
	}

	/// <summary>
	/// Reads and validates the arguments, then prepares the flow; nothing runs yet, because Run
	/// only starts on the first Update.
	/// </summary>
	void Awake(){
		account=Arg("--ice-locale-account");
		directory=Arg("--ice-locale-report-dir");
		System.Uri service;
		// Gate: the fixed account name, an absolute report directory and an absolute loopback
		// service URL are all required. Any failure disables the component and quits with code 1
		// without writing result.json, since Finish is never reached.
		if(account!="qalocale001" || !Path.IsPathRooted(directory)
				|| !System.Uri.TryCreate(IcePcAccountStore.CurrentServiceUrl,System.UriKind.Absolute,out service)
				|| !service.IsLoopback){
			enabled=false;
			Debug.LogError("ICE_LOCALE_QA requires qalocale001, absolute report path and loopback service");
			Application.Quit(1);
			return;
		}
		// TryParse writes 0 on failure, so a missing or bad value becomes 0 and the bounds below
		// replace it. Example: "800" for width is under 960, so width becomes 1280.
		int.TryParse(Arg("--ice-locale-width"),out viewportWidth);
		int.TryParse(Arg("--ice-locale-height"),out viewportHeight);
		if(viewportWidth<960)viewportWidth=1280;
		if(viewportHeight<600)viewportHeight=800;
		var selected=Arg("--ice-locale-languages");
		// With no language list given, every supported locale is used. A single unknown code fails
		// the run at startup with exit code 1, before anything is created.
		locales=string.IsNullOrEmpty(selected)?IceLocalization.Supported:selected.Split(',');
		if(locales.Any(v=>!IceLocalization.Supported.Contains(v))){enabled=false;Debug.LogError("ICE_LOCALE_QA Unsupported QA locale");Application.Quit(1);return;}
		var pages=Arg("--ice-locale-pages");
		// Split keeps empty entries, so "shop,,lobby" adds an empty page name that never matches a
		// capture.
		if(!string.IsNullOrEmpty(pages))requestedPages=new HashSet<string>(pages.Split(','));
		// Created before any capture so screenshots and result.json have somewhere to go;
		// runInBackground keeps Update ticking when the window loses focus.
		Directory.CreateDirectory(directory);
		originalLocale=IceLocalization.Locale;
		started=Time.realtimeSinceStartup;
		Application.runInBackground=true;
		// Only creates the enumerator; the first MoveNext happens in Update.
		flow=Run();
	}

	/// <summary>
	/// Hard assertion: a false value throws with the label as message, Update catches it and Finish
	/// records it as the run's error.
	/// </summary>
	void Check(bool value,string label){
		if(!value)throw new System.Exception(label);
		checks++;
		Debug.Log("ICE_LOCALE_CHECK "+label);
	}

	/// <summary>
	/// Soft assertion: a false value is stored and logged but the flow continues; any stored
	/// failure makes Finish report failure.
	/// </summary>
	void Audit(bool value,string label){
		if(value){checks++;return;}
		layoutErrors.Add(label);
		Debug.LogError("ICE_LOCALE_LAYOUT_ERROR "+label);
	}

	/// <summary>
	/// Each frame does at most one of three things: wait out a pending capture's delay, take that
	/// capture, or advance the flow one step. Because the flow is not advanced while a capture is
	/// pending, the UI stays on the captured page until the screenshot is taken.
	/// </summary>
	void Update(){
		if(done || flow==null)return;
		try{
			// The 900-second limit covers every wait in the flow, including the unbounded loops on
			// login, lobby and extraction readiness.
			if(Time.realtimeSinceStartup-started>900)throw new System.Exception("Native locale QA timed out");
			if(pendingCapture!=null){
				if(Time.realtimeSinceStartup<captureAfter)return;
				var captured=pendingCapture;
				// Cleared before CaptureNow so a capture that throws is not retried on the next
				// frame.
				pendingCapture=null;
				CaptureNow(captured);
				return;
			}
			// Run completing normally is the only path to a passing result.
			if(!flow.MoveNext())Finish(true,"");
		}catch(System.Exception e){
			Finish(false,e.ToString());
		}
	}

	/// <summary>
	/// Order matters: done is set first so Update does nothing more, the chest fixture is restored
	/// before the locale, and the locale is restored before the report so restoredLocale shows the
	/// value actually in effect.
	/// </summary>
	void Finish(bool passed,string error){
		done=true;
		if(chestFixtureActive){
			Util.CallMethod("IceLocaleChestFixture","Restore");
			chestFixtureActive=false;
		}
		// A run that finished without exception still fails when any Audit failed.
		passed=passed && layoutErrors.Count==0;
		IceLocalization.SetLocale(originalLocale,true);
		File.WriteAllText(Path.Combine(directory,"result.json"),JsonUtility.ToJson(new Report{
			passed=passed,error=error,initialLocale=originalLocale,restoredLocale=IceLocalization.Locale,
			checks=checks,regionId=region,width=viewportWidth,height=viewportHeight,locales=locales,
			screenshots=screenshots.ToArray(),layoutErrors=layoutErrors.ToArray(),labels=evidence.ToArray(),prices=prices.ToArray()},true));
		Application.Quit(passed?0:1);
	}

	/// <summary>
	/// GameObject.Find only returns active objects, so a hidden button, a missing one or a
	/// non-interactable one all give false; callers wrap the result in Check to turn that into a
	/// failure.
	/// </summary>
	bool Click(string name){
		var o=GameObject.Find(name);
		var b=o==null?null:o.GetComponent<UnityEngine.UI.Button>();
		if(b==null || !b.interactable)return false;
		b.onClick.Invoke();
		return true;
	}

	/// <summary>
	/// Resolves a slash-separated path below the UI root; returns null when any segment is missing.
	/// </summary>
	Transform Original(string name){
		return AppFacade._instance.ResourceManager.UIRoot.Find(name);
	}

	/// <summary>
	/// True only when the transform exists and is active in the hierarchy, so a panel loaded but
	/// hidden counts as not visible.
	/// </summary>
	bool Visible(string name){
		var t=Original(name);
		return t!=null && t.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Matches by node name anywhere under the panel, including inactive nodes; with active true
	/// only active ones qualify. When several nodes share a name, the first in
	/// GetComponentsInChildren order wins.
	/// </summary>
	Transform Child(string panel,string name,bool active=true){
		var root=Original(panel);
		return root==null?null:root.GetComponentsInChildren<Transform>(true)
			.FirstOrDefault(t=>t.name==name && (!active || t.gameObject.activeInHierarchy));
	}

	/// <summary>
	/// Looks up the target even if inactive and sends it to the panel's Lua Click handler rather
	/// than raising a UI event. The Check throws before target.gameObject is read, so a missing
	/// control fails with its panel/name.
	/// </summary>
	void OriginalClick(string panel,string name){
		var target=Child(panel,name,false);
		Check(target!=null,"Original control exists: "+panel+"/"+name);
		Util.CallMethod(panel,"Click",target.gameObject);
	}

	/// <summary>
	/// Polls the predicate once per frame until it holds, throwing after timeout seconds (12 by
	/// default), then waits a further 0.25 s of real time. With ()=&gt;true it is simply a 0.25 s
	/// pause.
	/// </summary>
	IEnumerator Ready(System.Func<bool> predicate,string description,float timeout=12){
		var until=Time.realtimeSinceStartup+timeout;
		while(!predicate()){
			if(Time.realtimeSinceStartup>until)throw new System.Exception("Data not ready: "+description);
			yield return null;
		}
		var settle=Time.realtimeSinceStartup+0.25f;
		while(Time.realtimeSinceStartup<settle)yield return null;
	}

	/// <summary>
	/// Only a first return value that is the boolean true counts as ready; null, empty or
	/// non-boolean results count as not ready and keep Ready polling.
	/// </summary>
	bool LuaReady(string panel,string method){
		var result=Util.CallMethod(panel,method);
		return result!=null && result.Length>0 && result[0] is bool && (bool)result[0];
	}

	IEnumerator RankReady(){
		for(var wait=Ready(()=>LuaReady("RankPanel","PcRowsReady"),"populated ranked rows");wait.MoveNext();)yield return wait.Current;
	}

	/// <summary>
	/// Scrolls a real NGUI scroll view to its far vertical end and captures it. InvalidateBounds
	/// comes before the shouldMoveVertically test so the current content size decides whether
	/// scrolling applies; content that fits is captured unscrolled. SetDragAmount is called with
	/// false and then true as its last argument.
	/// </summary>
	IEnumerator Bottom(string path,string page){
		var root=Original(path);
		var scroll=root==null?null:root.GetComponent<UIScrollView>();
		Check(scroll!=null,"Real scroll view exists: "+path);
		scroll.StopMovement();
		scroll.InvalidateBounds();
		if(scroll.shouldMoveVertically){
			scroll.SetDragAmount(0,1,false);scroll.SetDragAmount(0,1,true);
		}
		// One frame lets the new drag position apply before the capture is queued; the trailing
		// yield lets Update take the capture before the caller continues.
		yield return null;
		Capture(page);
		yield return null;
	}

	/// <summary>
	/// Reads a private instance field by name through reflection; a null object gives null, while
	/// an unknown field name throws.
	/// </summary>
	static object Field(object v,string n){
		return v==null?null:v.GetType().GetField(n,System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(v);
	}

	/// <summary>
	/// Removes NGUI colour tags like [ff0000] or [ff0000cc], the [-] closing tag and all
	/// whitespace, so comparisons ignore colouring and wrapping. Example: "[ff0000]12 345[-]"
	/// becomes "12345"; null becomes "".
	/// </summary>
	static string Plain(string text){
		return System.Text.RegularExpressions.Regex.Replace(text??"","\\[[0-9a-fA-F]{6,8}\\]|\\[-\\]|\\s","");
	}

	/// <summary>
	/// Builds the full path from the scene root, e.g. "UI Root/ShopPanel/shop_view/card/price"; the
	/// audits match on fragments of this string.
	/// </summary>
	static string PathOf(Transform t){
		var path=t.name;
		while(t.parent!=null){t=t.parent;path=t.name+"/"+path;}
		return path;
	}

	/// <summary>
	/// Real-time moment after which Update may take the pending capture.
	/// </summary>
	float captureAfter;
	/// <summary>
	/// At most one capture can be pending; null means none.
	/// </summary>
	string pendingCapture;

	/// <summary>
	/// Filtered-out pages return silently, which also skips their audits. A second request while
	/// one is pending throws, and each capture waits 0.4 s of real time before being taken.
	/// </summary>
	void Capture(string page){
		if(requestedPages!=null && !requestedPages.Contains(page))return;
		if(pendingCapture!=null)throw new System.Exception("Overlapping captures");
		pendingCapture=page;
		captureAfter=Time.realtimeSinceStartup+0.4f;
	}

	/// <summary>
	/// Takes the screenshot and evidence for one page and runs every audit that applies to its
	/// name. The viewport Check runs first, so a wrong window size fails the run before anything is
	/// saved for the page.
	/// </summary>
	void CaptureNow(string page){
		Check(Screen.width==viewportWidth && Screen.height==viewportHeight,"Actual viewport matches requested size: "+page);
		// Fails only when TopPanel and BackPanel are both visible at the same time.
		Audit(!Visible("TopPanel") || !Visible("BackPanel"),"Original header routes do not overlap: "+IceLocalization.Locale+"/"+page);
		IceLayoutEvidence.Capture(directory,page);
		// File name is "locale-page.png"; a page captured twice in one locale writes the same file
		// again.
		var name=IceLocalization.Locale+"-"+page+".png";
		ScreenCapture.CaptureScreenshot(Path.Combine(directory,name));
		screenshots.Add(name);
		foreach(var v in FindObjectsByType<UILabel>(FindObjectsSortMode.None).Where(v=>v.gameObject.activeInHierarchy && !string.IsNullOrEmpty(v.text))){
			// Forces processedText to reflect the current text, font and size, so clipped compares
			// against the current locale's layout.
			v.ProcessText();
			evidence.Add(new LabelEvidence{
				page=IceLocalization.Locale+"/"+page,path=PathOf(v.transform),text=v.text,processed=v.processedText,
				font=v.trueTypeFont==null?"":v.trueTypeFont.name,bitmapFont=v.bitmapFont==null?null:v.bitmapFont.name,
				size=v.fontSize,finalSize=v.finalFontSize,
				width=v.width,height=v.height,clipped=Plain(v.processedText)!=Plain(v.text)});
		}
		// uGUI Text has no processed string, so a TextGenerator is filled with the element's own
		// settings and rect. finalSize divides the best-fit size by pixelsPerUnit, and clipped is
		// true when fewer characters are visible than the text has without tags and whitespace.
		foreach(var t in FindObjectsByType<UnityEngine.UI.Text>(FindObjectsSortMode.None).Where(v=>v.gameObject.activeInHierarchy && !string.IsNullOrEmpty(v.text))){
			var settings=t.GetGenerationSettings(t.rectTransform.rect.size);
			var generator=new TextGenerator();
			generator.Populate(t.text,settings);
			evidence.Add(new LabelEvidence{
				page=IceLocalization.Locale+"/"+page,path=PathOf(t.transform),text=t.text,processed="",
				font=t.font==null?"":t.font.name,size=t.fontSize,finalSize=Mathf.RoundToInt(generator.fontSizeUsedForBestFit/t.pixelsPerUnit),
				width=(int)t.rectTransform.rect.width,height=(int)t.rectTransform.rect.height,
				clipped=generator.characterCountVisible<Plain(t.text).Length});
		}
		// Holds every row with this locale/page key, so a page name captured twice in one locale
		// also includes the earlier capture's rows.
		var labels=evidence.Where(v=>v.page==IceLocalization.Locale+"/"+page).ToArray();
		// Price audits apply to pages whose names start with "shop" while ShopPanel is visible,
		// for each active label named price under shop_view.
		if(page.StartsWith("shop",System.StringComparison.Ordinal) && Visible("ShopPanel")){
			foreach(var price in Original("ShopPanel/shop_view").GetComponentsInChildren<UILabel>().Where(v=>v.name=="price" && v.gameObject.activeInHierarchy)){
				// Each price is paired with its sibling price_icon; cards whose parent name starts
				// with "recharge" have their own expected font, anchors and icon size.
				var icon=price.transform.parent.Find("price_icon").GetComponent<UISprite>();
				var recharge=price.transform.parent.name.StartsWith("recharge",System.StringComparison.Ordinal);
				Audit(!recharge || (price.bitmapFont!=null && price.bitmapFont.name=="ShopFontGold"),
					"Dollar price keeps original gold bitmap font: "+IceLocalization.Locale+"/"+page);
				// True only when the price has a bitmap font and MatchSymbol finds a symbol at
				// every character index; an empty text passes All trivially.
				var allBitmap=price.bitmapFont!=null && price.text.Select((c,i)=>price.bitmapFont.MatchSymbol(price.text,i,price.text.Length)!=null).All(v=>v);
				// Requires the icon anchored on all four sides to the price label with these
				// offsets. Example: a recharge card needs left -22, right 2, bottom -13 and top -1
				// with top relative 1; other cards need -33, 3, -14 and 6.
				var originalGeometry=icon.leftAnchor.target==price.transform && icon.rightAnchor.target==price.transform
					&& icon.bottomAnchor.target==price.transform && icon.topAnchor.target==price.transform
					&& icon.leftAnchor.relative==0 && icon.rightAnchor.relative==0
					&& icon.bottomAnchor.relative==0 && icon.topAnchor.relative==1
					&& icon.leftAnchor.absolute==(recharge?-22:-33) && icon.rightAnchor.absolute==(recharge?2:3)
					&& icon.bottomAnchor.absolute==(recharge?-13:-14) && icon.topAnchor.absolute==(recharge?-1:6);
				Audit(price.bitmapFont!=null && price.bitmapFont.name.StartsWith("ShopFont",System.StringComparison.Ordinal)
					&& price.trueTypeFont==null && allBitmap && price.supportEncoding
					&& price.symbolStyle==NGUIText.SymbolStyle.Normal,"Shop price renders original atlas digits: "+IceLocalization.Locale+"/"+page);
				// Spacing -3/0, size 16, free resizing and an unchanged amount after processing;
				// Plain lets colour tags and spaces differ.
				Audit(price.spacingX==-3 && price.spacingY==0 && price.fontSize==16
					&& price.overflowMethod==UILabel.Overflow.ResizeFreely
					&& Plain(price.processedText)==Plain(price.text),"Shop price retains original sizing and complete amount: "+IceLocalization.Locale+"/"+page);
				// The label must sit at local position (13, -66) within 0.01 on each axis, as well
				// as keeping the anchor offsets above.
				Audit(originalGeometry && Mathf.Abs(price.transform.localPosition.x-13)<0.01f
					&& Mathf.Abs(price.transform.localPosition.y+66)<0.01f,
					"Shop price and currency retain original compact anchors: "+IceLocalization.Locale+"/"+page);
				// Recharge icons must be 24 by 28; all others 36 by 36.
				Audit(icon.width==(recharge?24:36) && icon.height==(recharge?28:36),
					"Shop currency icon retains original proportions: "+IceLocalization.Locale+"/"+page);
				prices.Add(new PriceEvidence{page=IceLocalization.Locale+"/"+page,path=PathOf(price.transform),text=price.text,
					bitmapFont=price.bitmapFont==null?null:price.bitmapFont.name,
					dynamicFont=price.trueTypeFont==null?null:price.trueTypeFont.name,icon=icon.spriteName,
					size=price.fontSize,spacingX=price.spacingX,symbolStyle=(int)price.symbolStyle,
					width=price.width,height=price.height,iconWidth=icon.width,iconHeight=icon.height,
					supportEncoding=price.supportEncoding,originalAnchors=originalGeometry,completeSymbols=allBitmap,
					x=price.transform.localPosition.x,y=price.transform.localPosition.y});
			}
			// Card titles are the shop_view labels whose path ends in "/name"; each must be
			// unclipped and rendered at size 14 or more.
			foreach(var title in labels.Where(v=>v.path.Contains("/ShopPanel/shop_view/") && v.path.EndsWith("/name",System.StringComparison.Ordinal))){
				Audit(!title.clipped && title.finalSize>=14,
					"Shop card title remains complete and readable: "+IceLocalization.Locale+"/"+page);
			}
		}
		// Applies to every "rank-help-*" capture; help_lb must be active and at least one
		// unclipped, non-empty help label row must exist.
		if(page.StartsWith("rank-help-",System.StringComparison.Ordinal)){
			var help=Original("RankPanel/right_anchor/rank_title_area/help/help_lb");
			Audit(help!=null && help.gameObject.activeInHierarchy,
				"Leaderboard help remains visibly open during its capture: "+IceLocalization.Locale+"/"+page);
			Audit(labels.Any(v=>v.path.EndsWith("/help/help_lb",System.StringComparison.Ordinal)
				&& !string.IsNullOrEmpty(v.text) && !v.clipped),
				"Complete leaderboard explanation is rendered: "+IceLocalization.Locale+"/"+page);
		}
		// Passes when the content fits the viewport within 1 unit or the view is at the top, where
		// verticalNormalizedPosition is 1 in a uGUI ScrollRect.
		if(page=="durability-rules"){
			var scroll=GameObject.Find("DurabilityScroll").GetComponent<UnityEngine.UI.ScrollRect>();
			Audit(scroll.content.rect.height<=scroll.viewport.rect.height+1
				|| scroll.verticalNormalizedPosition>=0.99f,
				"Newly opened durability rules begin at the top: "+IceLocalization.Locale);
		}
		if(page=="party"){
			// The title row must equal exactly what IceLocalization.T returns for the key in the
			// current locale.
			Audit(labels.Any(v=>v.path.Contains("IceParty_Interface/") && v.text==IceLocalization.T("好友小队")),
				"Party title uses the current locale: "+IceLocalization.Locale);
		}
		// Only active integer-number fields with non-empty text are checked; each needs at least
		// as many visible characters as its text length, so "999999" needs 6.
		foreach(var input in FindObjectsByType<UnityEngine.UI.InputField>(FindObjectsSortMode.None).Where(
			v=>v.gameObject.activeInHierarchy && v.contentType==UnityEngine.UI.InputField.ContentType.IntegerNumber && !string.IsNullOrEmpty(v.text))){
			var text=input.textComponent;
			var generator=new TextGenerator();
			generator.Populate(input.text,text.GetGenerationSettings(text.rectTransform.rect.size));
			Audit(generator.characterCountVisible>=input.text.Length,
				"Numeric input renders its complete value: "+IceLocalization.Locale+"/"+page+" "+input.name);
		}
		// Balance labels are the "<gold|jewel|snow>_pro/num" nodes under TopPanel or BackPanel;
		// every digit must survive processing.
		foreach(var value in labels.Where(v=>
			(v.path.Contains("/TopPanel/") || v.path.Contains("/BackPanel/"))
			&& System.Text.RegularExpressions.Regex.IsMatch(v.path,"/(gold|jewel|snow)_pro/num$")))
			Audit(Plain(value.text)==Plain(value.processed),
				"Account balance renders every digit: "+IceLocalization.Locale+"/"+page+" "+value.path);
		// The header nickname must be the account name unchanged; when it was clipped, the
		// processed text must show "..." or a single ellipsis character.
		foreach(var value in labels.Where(v=>
			(v.path.Contains("/TopPanel/") || v.path.Contains("/BackPanel/"))
			&& v.path.EndsWith("/account_info/user_name",System.StringComparison.Ordinal))){
			Audit(value.text==self.player.name,"Account nickname source is preserved");
			if(value.clipped)Audit(value.processed.Contains("...") || value.processed.Contains("…"),
				"Truncated nickname has a visible ellipsis");
		}
		// Backpack captures are compared against the inventory bridge's server snapshot: each
		// visible "pc_item_<uid>" row must map to a live uid and show its catalog icon.
		// ToDictionary throws on a duplicate uid or id, and an item id missing from the catalog
		// throws on lookup; both end the run.
		if(page.StartsWith("backpack-",System.StringComparison.Ordinal)){
			var bridge=UnityEngine.Object.FindFirstObjectByType<IceInventoryBridge>();
			var snapshot=bridge==null?null:bridge.Snapshot;
			Check(snapshot!=null,"Backpack uses actual inventory response");
			// Inventory and buffer items share one uid lookup; a null array is treated as empty.
			var live=(snapshot.inventory??new IceExtractionGame.Item[0])
				.Concat(snapshot.buffer??new IceExtractionGame.Item[0]).ToDictionary(v=>v.uid);
			var catalog=(snapshot.catalog??new IceExtractionGame.Definition[0]).ToDictionary(v=>v.id);
			var grid=Original("ItemPanel").GetComponentsInChildren<Transform>()
				.Where(t=>t.name.StartsWith("pc_item_",System.StringComparison.Ordinal) && t.name!="pc_item_caption" && t.gameObject.activeInHierarchy);
			foreach(var row in grid){
				var uid=row.name.Substring("pc_item_".Length);
				IceExtractionGame.Item item;
				Check(live.TryGetValue(uid,out item),"Backpack row keeps server UID");
				// The icon sprite is named after the item's source list and uid, "inventory:<uid>"
				// or "buffer:<uid>".
				var icon=row.GetComponentsInChildren<UISprite>().FirstOrDefault(v=>v.name=="inventory:"+uid || v.name=="buffer:"+uid);
				Check(icon!=null && icon.spriteName==catalog[item.id].icon,"Backpack icon matches actual item after category changes: "+item.id);
				var caption=row.Find("pc_item_caption").GetComponent<UILabel>();
				// Caption must keep its 94 by 34 size and render at 14 or larger.
				Audit(caption.width==94 && caption.height==34 && caption.finalFontSize>=14,
					"Backpack caption remains readable inside its item column");
			}
		}
		// The audits from here run on every captured page.
		Audit(!labels.Any(v=>v.text.Contains("{nn}")),"Encoded linebreak tokens are resolved: "+IceLocalization.Locale+"/"+page);
		// Flags text that looks like a raw key, e.g. "ShopPanel_12" or "ui:shop_title".
		Audit(!labels.Any(v=>System.Text.RegularExpressions.Regex.IsMatch(v.text,"\\b[A-Za-z]+Panel_[0-9]+\\b|\\b(?:ui|code|script|server):[A-Za-z0-9_]+")),
			"No internal localization keys are rendered: "+IceLocalization.Locale+"/"+page);
		Audit(!labels.Any(v=>v.text.Contains("Partial byte sequence") || v.text.Contains("Parameter name: string")),
			"No Unicode conversion exception is rendered: "+IceLocalization.Locale+"/"+page);
		// Weekly gold labels under rank_panel/add_panel must render the whole caption and amount.
		foreach(var battle in labels.Where(v=>v.path.EndsWith("/rank_panel/add_panel/battle_gold")))
			Audit(Plain(battle.text)==Plain(battle.processed),
				"Weekly gold caption and amount remain visible: "+IceLocalization.Locale+"/"+page);
		// Clipping is tolerated elsewhere but not in these bounded chat, login, achievement and
		// preparation areas.
		Audit(!labels.Any(v=>v.clipped && (v.path.Contains("HallPanel/Anchor_bottom_left/chat_panel/")
			|| v.path.Contains("StartPanel/Anchor_bottom/Label")
			|| v.path.Contains("NewAchievePanel/anchor_left/")
			|| v.path.Contains("ExtractionPrep/Carry/Label"))),
			"Bounded navigation and critical descriptions are complete: "+IceLocalization.Locale+"/"+page);
		// The achievement back label may be at most 220 wide and card name labels at most 132.
		Audit(!labels.Any(v=>(v.path.Contains("NewAchievePanel/anchor_left/back_btn/label") && v.width>220)
			|| (v.path.Contains("NewAchievePanel/anchor_right/achieves_panel/")
				&& v.path.EndsWith("/bottom_bg/name",System.StringComparison.Ordinal) && v.width>132)),
			"Achievement text stays inside its assigned card and button width: "+IceLocalization.Locale+"/"+page);
	}

	/// <summary>
	/// Shows ChestPanel in locked and ready states without opening anything. The Lua chunk defines
	/// a global table with Save, Show and Restore, which the later Util.CallMethod calls reach by
	/// name. Save keeps the player's chest slot and time, Show overwrites them and opens the panel,
	/// and Restore writes them back; the flag lets Finish restore them if the run fails in between.
	/// </summary>
	IEnumerator ChestDisplayFixtures(){
		using(AppFacade._instance.LuaManager.GetLuaTable(@"IceLocaleChestFixture = {}
local savedSlot, savedTime
function IceLocaleChestFixture.Save()
 savedSlot, savedTime = self.player.box_open_slot, self.player.box_open_time
end
function IceLocaleChestFixture.Show(ready)
 self.player.box_open_slot = ready and 1 or 0
 self.player.box_open_time = '0'
 GUIRoot.ShowGUI('ChestPanel',{0,1})
end
function IceLocaleChestFixture.Restore()
 self.player.box_open_slot, self.player.box_open_time = savedSlot, savedTime
end","IceLocaleChestFixture")){
		}
		Util.CallMethod("IceLocaleChestFixture","Save");
		chestFixtureActive=true;
		// Pass 0 uses slot 0 and expects lock_btn; pass 1 uses slot 1 and expects open_btn. Each
		// button is only looked up, never clicked.
		for(int i=0;i<2;i++){
			Util.CallMethod("IceLocaleChestFixture","Show",i==1);
			for(var wait=Ready(()=>Visible("ChestPanel"),"display-only chest state");wait.MoveNext();)yield return wait.Current;
			var action=Child("ChestPanel",i==0?"lock_btn":"open_btn");
			Check(action!=null,"Expected original chest action is visible without invoking it");
			Capture(i==0?"display-fixture-chest-locked":"display-fixture-chest-ready");
			yield return null;
			// Closing before the next pass lets Ready wait for the panel to appear again rather
			// than pass at once.
			Util.CallMethod("ChestPanel","ClosePanel");
			yield return null;
		}
		Util.CallMethod("IceLocaleChestFixture","Restore");
		chestFixtureActive=false;
	}

	/// <summary>
	/// Opens reward, hero-unlock and level-up panels with fixed Lua arguments through a global
	/// display table, captures each, then closes them. Fixed 1.4 s waits give the reward and hero
	/// animations time to play before capturing.
	/// </summary>
	IEnumerator RewardDisplayFixtures(){
		using(AppFacade._instance.LuaManager.GetLuaTable(@"IceLocaleDisplayFixture = {}
function IceLocaleDisplayFixture.Show(kind)
 if kind == 'gain' then
  GUIRoot.ShowGUI('GainPanel',{{{type=2,value1=30010002,value2=123},{type=2,value1=10013003,value2=123},{type=1,value1=3,value2=999999},{type=2,value1=30010003,value2=123}}})
 elseif kind == 'role' then GUIRoot.ShowGUI('RoleGetPanel',{{{template_id=3003}},{'HallPanel','TopPanel'},{}})
 elseif kind == 'level' then GUIRoot.ShowGUI('LevelUpPanel',{99,100}) end
end","IceLocaleDisplayFixture")){
		}
		Util.CallMethod("IceLocaleDisplayFixture","Show","gain");
		for(var wait=Time.realtimeSinceStartup+1.4f;Time.realtimeSinceStartup<wait;)yield return null;
		Capture("display-fixture-rewards");
		yield return null;
		// Clicking the GainPanel background moves it on to its next screen for the second capture.
		OriginalClick("GainPanel","bg");
		for(var wait=Time.realtimeSinceStartup+1.4f;Time.realtimeSinceStartup<wait;)yield return null;
		Capture("display-fixture-rewards-next");
		yield return null;
		Util.CallMethod("GainPanel","ClosePanel");
		Util.CallMethod("AchieveAnimation","SetDelayStatus",false);
		yield return null;
		// HallPanel is hidden first so the hero capture can be audited as a full page with neither
		// HallPanel nor TopPanel visible.
		Util.CallMethod("GUIRoot","HideGUI","HallPanel");
		yield return null;
		Util.CallMethod("IceLocaleDisplayFixture","Show","role");
		for(var wait=Time.realtimeSinceStartup+1.4f;Time.realtimeSinceStartup<wait;)yield return null;
		Audit(!Visible("HallPanel") && !Visible("TopPanel"),
			"Hero display fixture follows the original full-page route: "+IceLocalization.Locale+" hall="+Visible("HallPanel")+" top="+Visible("TopPanel"));
		Capture("display-fixture-hero-unlock");
		yield return null;
		// Closes the hero-unlock panel before the level-up panel is shown.
		Util.CallMethod("RoleGetPanel","HechengOK");
		yield return null;
		Util.CallMethod("IceLocaleDisplayFixture","Show","level");
		yield return null;
		Capture("display-fixture-level-up");
		yield return null;
		Util.CallMethod("GUIRoot","HideGUI","LevelUpPanel");
		yield return null;
	}

	/// <summary>
	/// Two phases. First, unless ShopOnly, each locale's login screen and account forms are
	/// captured. Then the account logs in once and, for each locale, the lobby identity checks run,
	/// followed by either ShopPages or the full tour from the exit dialog through AdditionalPages.
	/// </summary>
	IEnumerator Run(){
		// The shell stays in Login only while the original StartPanel is up; without it (no Lua/NGUI
		// content) it goes on to the lobby at once, so the run waits for Lua and the login check names what is missing.
		while(AppFacade._instance==null || AppFacade._instance.LuaManager==null)yield return null;
		// Hiding and showing StartPanel rebuilds it in the new locale; ApplyDisplay sets the
		// window to the requested viewport so CaptureNow's size Check can pass.
		foreach(var locale in ShopOnly?new string[0]:locales){
			IceLocalization.SetLocale(locale,true);
			Util.CallMethod("GUIRoot","HideGUI","StartPanel");
			Util.CallMethod("GUIRoot","ShowGUI","StartPanel");
			IcePcWindow.ApplyDisplay(false,Screen.currentResolution.width,
				Screen.currentResolution.height,viewportWidth,viewportHeight);
			for(var wait=Time.realtimeSinceStartup+0.45f;Time.realtimeSinceStartup<wait;)yield return null;
			Check(Visible("StartPanel"),"Original login is visible in "+locale);
			Capture("login");
			yield return null;
			OriginalClick("StartPanel","set_btn");
			yield return null;
			Capture("account-menu");
			yield return null;
			// Three parallel arrays: index form opens a form, captures it and closes it with the
			// matching button.
			var accountOpen=new []{"acc_login_btn","acc_regist_btn","acc_mod_btn"};
			var accountClose=new []{"log_close_btn","rg_close_btn","mod_close_btn"};
			var accountPages=new []{"account-login","account-register","account-password"};
			for(var form=0;form<accountOpen.Length;form++){
				OriginalClick("StartPanel",accountOpen[form]);
				yield return null;
				Capture(accountPages[form]);
				yield return null;
				OriginalClick("StartPanel",accountClose[form]);
				yield return null;
			}
		}
		// Login always starts from a freshly shown StartPanel in "en", whichever locales were
		// selected.
		IceLocalization.SetLocale("en",true);
		Util.CallMethod("GUIRoot","HideGUI","StartPanel");
		Util.CallMethod("GUIRoot","ShowGUI","StartPanel");
		yield return null;
		var result=Util.CallMethod("OfflineBootstrap","ExtractionSmokeLogin",account,"Test123");
		Check(result!=null && result.Length>0 && (bool)result[0],"Real isolated account login started");
		while(IcePcGame.Mode!=IcePcGame.PcMode.Lobby || self.player==null)yield return null;
		// Region, name and signature are read once here and every locale must leave them
		// unchanged.
		region=self.player.region_id;
		var name=self.player.name;
		var signature=self.player.infomation;
		foreach(var locale in locales){
			IceLocalization.SetLocale(locale,true);
			IcePcWindow.ApplyDisplay(false,Screen.currentResolution.width,
				Screen.currentResolution.height,viewportWidth,viewportHeight);
			// 0.8 s lets the lobby rebuild after the locale change before SignPanel is dismissed
			// and checked.
			for(var wait=Time.realtimeSinceStartup+0.8f;Time.realtimeSinceStartup<wait;)yield return null;
			if(Visible("SignPanel"))Util.CallMethod("SignPanel","ClosePanel");
			yield return null;
			Check(IceLocalization.Locale==locale,"Actual locale selected: "+locale);
			Check(self.player.region_id==region,"UI language leaves account region unchanged");
			Check(self.player.name==name && self.player.infomation==signature,"User nickname and signature remain unchanged");
			Check(Visible("HallPanel"),"Original lobby recreated for locale");
			Capture("lobby");
			yield return null;
			if(ShopOnly){
				for(var wait=ShopPages(true);wait.MoveNext();)yield return wait.Current;
			}else{
			// The confirm callback throws, so any path that confirmed exit would end the run as
			// failed; the dialog must be left through KeepPlaying.
			IceExitConfirmation.Show(()=>{throw new System.Exception("QA must never confirm application exit");});
			yield return null;
			Capture("exit-confirmation");
			yield return null;
			Check(Click("KeepPlaying"),"Exit dialog cancels through actual button");
			yield return null;
			IcePcGame.OpenComputerSettings();
			yield return null;
			var header=GameObject.Find("SettingsHeader").GetComponent<UnityEngine.UI.Text>();
			Check(header.text==IceLocalization.T("电脑设置"),"Actual settings header follows locale");
			Capture("settings");
			yield return null;
			IceLanguageSettings.Open();
			yield return null;
			Check(IceLanguageSettings.Visible,"Language and region panel opens");
			Capture("languages");
			yield return null;
			var languageTexts=FindObjectsByType<UnityEngine.UI.Text>(FindObjectsSortMode.None)
				.Where(v=>v.gameObject.activeInHierarchy).Select(v=>v.text).ToArray();
			// Every native language name must appear among the active uGUI texts while the
			// language panel is open.
			Check(IceLocalization.NativeNames.All(v=>languageTexts.Contains(v)),"Language choices retain their native names");
			IceLanguageSettings.Close();
			IcePcGame.CloseLanguageParent();
			yield return null;
			Util.CallMethod("GUIRoot","HideGUI","SetPanel");
			IceExtractionGame.Instance.Open();
			while(IceExtractionGame.Instance.Busy || GameObject.Find("ClosePrep")==null)yield return null;
			// A null raid shows that opening the preparation view did not start a match.
			Check(IceExtractionGame.Instance.data.raid==null,"Viewing inventory does not start a battle");
			Capture("inventory");
			yield return null;
			Check(Click("ClosePrep"),"Inventory closes through real button");
			yield return null;
			// Original achievement route: Hall chat panel -> achievements.
			Util.CallMethod("HallPanel","Click",Original("HallPanel/Anchor_bottom_left/chat_panel/achiv_btn").gameObject);
			for(var wait=Time.realtimeSinceStartup+0.5f;Time.realtimeSinceStartup<wait;)yield return null;
			Check(Visible("NewAchievePanel"),"Original achievements panel opens");
			Capture("achievements");
			yield return null;
			// Open the first original achievement detail and return to its list.
			var achieve=Original("NewAchievePanel").GetComponentsInChildren<Transform>()
				.FirstOrDefault(v=>v.name=="achieve_icon" && v.gameObject.activeInHierarchy);
			Check(achieve!=null,"An actual achievement row is visible");
			Util.CallMethod("NewAchievePanel","OnClick",achieve.gameObject);
			yield return null;
			Capture("achievement-detail");
			yield return null;
			// Only an active back_main_btn counts, so the Check shows the detail view actually
			// opened.
			var detailBack=Child("NewAchievePanel","back_main_btn",true);
			Check(detailBack!=null,"Original achievement detail closes");
			Util.CallMethod("NewAchievePanel","OnClick",detailBack.gameObject);
			yield return null;
			Util.CallMethod("NewAchievePanel","OnClick",Original("NewAchievePanel/anchor_left/back_btn").gameObject);
			yield return null;
			Capture("achievement-rewards");
			yield return null;
			Util.CallMethod("NewAchievePanel","Back");
			yield return null;
			// Daily sign-in is the original preview route; cancel without claiming.
			Util.CallMethod("GUIRoot","ShowGUI","SignPanel");
			for(var wait=Time.realtimeSinceStartup+0.35f;Time.realtimeSinceStartup<wait;)yield return null;
			Check(Visible("SignPanel"),"Original sign-in preview opens without claiming");
			Capture("sign-in");
			yield return null;
			Util.CallMethod("SignPanel","ClosePanel");
			yield return null;
			// Original shopping is display-only and exits through its back button.
			Util.CallMethod("HallPanel","Click",Original("HallPanel/Anchor_bottom_right/right_bottom_panel/shop_btn").gameObject);
			for(var wait=Time.realtimeSinceStartup+0.5f;Time.realtimeSinceStartup<wait;)yield return null;
			Check(Visible("ShopPanel"),"Original shop opens without purchasing");
			Capture("shop");
			yield return null;
			Util.CallMethod("ShopPanel","Back");
			yield return null;
			for(var wait=AdditionalPages();wait.MoveNext();)yield return wait.Current;
			}
		}
	}

	/// <summary>
	/// Opens a lobby route through HallPanel's Lua Click, waits up to 12 s for the panel and 0.35 s
	/// to settle, then applies the panel-specific readiness wait before capturing page.
	/// </summary>
	IEnumerator OpenHallPage(string path,string panel,string page){
		var target=Original("HallPanel/"+path);
		Check(target!=null,"Real lobby route exists: "+path);
		Util.CallMethod("HallPanel","Click",target.gameObject);
		var deadline=Time.realtimeSinceStartup+12;
		while(!Visible(panel)){
			if(Time.realtimeSinceStartup>deadline)throw new System.Exception("Panel did not open: "+panel);
			yield return null;
		}
		{
		var settle=Time.realtimeSinceStartup+0.35f;
		while(Time.realtimeSinceStartup<settle)yield return null;
		}
		if(panel=="ShopPanel"){
			// The shop is ready when every sprite with an all-digit name is valid and fully
			// opaque; with no such sprites All is true at once. A further 1 s follows.
			for(var wait=Ready(()=>Original("ShopPanel/shop_view").GetComponentsInChildren<UISprite>()
				.Where(v=>System.Text.RegularExpressions.Regex.IsMatch(v.name,"^\\d+$"))
				.All(v=>v.isValid && v.finalAlpha>0.99f),"shop product sprites");wait.MoveNext();)yield return wait.Current;
			{
			var settle=Time.realtimeSinceStartup+1.0f;
			while(Time.realtimeSinceStartup<settle)yield return null;
			}
		}
		if(panel=="RankPanel"){
			for(var wait=RankReady();wait.MoveNext();)yield return wait.Current;
		}
		if(panel=="SharePanel"){
			// Share is ready once the URL label has non-empty text.
			for(var wait=Ready(()=>{
				var url=Original("SharePanel/main_panel/url");
				return url!=null && !string.IsNullOrEmpty(url.GetComponent<UILabel>().text);
			},"share URL");wait.MoveNext();)yield return wait.Current;
		}
		if(panel=="ItemPanel"){
			// The backpack is ready once the bridge exists, is idle and holds a snapshot, which
			// the backpack audits in CaptureNow rely on.
			for(var wait=Ready(()=>{
				var bridge=UnityEngine.Object.FindFirstObjectByType<IceInventoryBridge>();
				return bridge!=null && !bridge.Busy && bridge.Snapshot!=null;
			},"account inventory");wait.MoveNext();)yield return wait.Current;
		}
		Capture(page);
		yield return null;
	}

	/// <summary>
	/// Shop tour used when ShopOnly; the first-purchase offer is captured only when
	/// includeFirstCharge is true.
	/// </summary>
	IEnumerator ShopPages(bool includeFirstCharge){
		if(includeFirstCharge){
			OriginalClick("HallPanel","first_btn");
			for(var wait=Ready(()=>Visible("HallPanel/first_panel"),"original first-purchase offer");wait.MoveNext();)yield return wait.Current;
			Capture("firstcharge");
			yield return null;
			OriginalClick("HallPanel","first_close_btn");
			yield return null;
		}
		for(var wait=OpenHallPage("Anchor_bottom_right/right_bottom_panel/shop_btn","ShopPanel","shop-items");wait.MoveNext();)yield return wait.Current;
		// OpenHallPage already captured "shop-items"; this captures the same screen again as
		// "shop".
		Capture("shop");
		yield return null;
		// The first active node with an all-digit name and a UI event listener is taken as the
		// product to open.
		var product=Original("ShopPanel/shop_view").GetComponentsInChildren<Transform>()
			.FirstOrDefault(t=>System.Text.RegularExpressions.Regex.IsMatch(t.name,"^\\d+$") && t.GetComponent<UIEventListener>()!=null && t.gameObject.activeInHierarchy);
		Check(product!=null,"Actual purchasable item has a UI route");
		Util.CallMethod("ShopPanel","BuyItem",product.gameObject);
		for(var wait=Ready(()=>Visible("BuyPanel"),"quantity purchase dialog");wait.MoveNext();)yield return wait.Current;
		Capture("shop-buy-one");
		yield return null;
		// Ten add-ten clicks raise the quantity before the "-max" capture.
		for(int i=0;i<10;i++)OriginalClick("BuyPanel","add_ten_btn");
		yield return null;
		Capture("shop-buy-max");
		yield return null;
		OriginalClick("BuyPanel","icon");
		for(var wait=Ready(()=>Visible("DetailPanel"),"actual item detail");wait.MoveNext();)yield return wait.Current;
		Capture("item-detail");
		yield return null;
		Util.CallMethod("DetailPanel","Close");
		yield return null;
		Util.CallMethod("BuyPanel","ClosePanel");
		yield return null;
		// Indexes 2 to 5 pick the tab names; slots 0 and 1 are unused. Example: i=5 captures
		// "shop-recharge".
		for(int i=2;i<=5;i++){
			Util.CallMethod("ShopPanel","SelectPage",i);
			yield return null;
			Capture("shop-"+new []{"","","heroes","effects","draw","recharge"}[i]);
			yield return null;
		}
		Util.CallMethod("ShopPanel","Back");
		yield return null;
	}

	/// <summary>
	/// Tours heroes, tasks, leaderboards, another player's and the own profile, chests, share,
	/// shop, the extraction preparation tabs, then SocialPages; each section returns to the lobby
	/// before the next opens.
	/// </summary>
	IEnumerator AdditionalPages(){
		for(var wait=OpenHallPage("Anchor_bottom_left/chat_panel/role_btn","RolePanel","heroes");wait.MoveNext();)yield return wait.Current;
		// The hero card is found by the selected role's number as its node name and must carry an
		// event listener.
		var hero=Original("RolePanel").GetComponentsInChildren<Transform>()
			.FirstOrDefault(v=>v.gameObject.activeInHierarchy
				&& v.name==IcePcGame.SelectedRole.ToString()
				&& v.GetComponent<UIEventListener>()!=null);
		Check(hero!=null,"Real owned hero card is present");
		Util.CallMethod("RolePanel","OperateRole",hero.gameObject);
		yield return null;
		Capture("hero-upgrade");
		yield return null;
		Util.CallMethod("RolePanel","CheckDetail");
		yield return null;
		Capture("hero-details");
		yield return null;
		Util.CallMethod("RolePanel","CloseDetail");
		Util.CallMethod("RolePanel","ShowAcquisitionGuide");
		yield return null;
		Capture("hero-acquisition-guide");
		yield return null;
		// The acquisition guide's description scroll is captured at its bottom before SelectPanel
		// is dismissed.
		for(var wait=Bottom("SelectPanel/description_scroll","hero-acquisition-guide-bottom");wait.MoveNext();)yield return wait.Current;
		Util.CallMethod("SelectPanel","DoubleSelectNo");
		yield return null;
		// Back is called twice to leave the upgrade view and then RolePanel.
		Util.CallMethod("RolePanel","Back");
		yield return null;
		Util.CallMethod("RolePanel","Back");
		yield return null;

		for(var wait=OpenHallPage("Anchor_bottom_left/chat_panel/dress_btn","LevelTask","tasks");wait.MoveNext();)yield return wait.Current;
		Util.CallMethod("LevelTask","OpenDailyTaskPage");
		yield return null;
		Capture("tasks-daily");
		yield return null;
		Util.CallMethod("LevelTask","OpenLevelTaskPage");
		yield return null;
		Capture("tasks-progress");
		yield return null;
		Util.CallMethod("LevelTask","Back");
		yield return null;

		for(var wait=OpenHallPage("Anchor_bottom_left/chat_panel/rank_btn","RankPanel","ranks-trophies");wait.MoveNext();)yield return wait.Current;
		// Help toggles the explanation, so it is called once to open and once to close around each
		// capture.
		Util.CallMethod("RankPanel","Help");
		yield return null;
		Capture("rank-help-trophies");
		yield return null;
		Util.CallMethod("RankPanel","Help");
		yield return null;
		// Parallel arrays: rankIds[i] selects a view and rankPages[i] names its capture.
		var rankIds=new []{"cj_btn","hs_btn","js_btn","lp_btn"};
		var rankPages=new []{"achievements","score","kills","streak"};
		for(int i=0;i<rankIds.Length;i++){
			Util.CallMethod("RankPanel","EnableRankView",rankIds[i]);
			for(var wait=RankReady();wait.MoveNext();)yield return wait.Current;
			Capture("ranks-"+rankPages[i]);
			yield return null;
			Util.CallMethod("RankPanel","Help");
			yield return null;
			Capture("rank-help-"+rankPages[i]);
			yield return null;
			Util.CallMethod("RankPanel","Help");
			yield return null;
		}
		// Picks a row that is not the own player, has a name of at least six digits, and carries
		// both a sprite and an event listener.
		var rankRow=Original("RankPanel/right_anchor/rank_content").GetComponentsInChildren<Transform>()
			.FirstOrDefault(t=>t.name!=self.player.guid.ToString() && System.Text.RegularExpressions.Regex.IsMatch(t.name,"^\\d{6,}$") && t.GetComponent<UISprite>()!=null && t.GetComponent<UIEventListener>()!=null);
		Check(rankRow!=null,"Rank has another real profile avatar");
		Util.CallMethod("RankPanel","OpenZonePanel",rankRow.gameObject);
		for(var wait=Ready(()=>Visible("ZonePanel"),"other player's profile");wait.MoveNext();)yield return wait.Current;
		// ZonePanel pages 0, 1 and 2 map to home, achievements and history.
		for(int page=0;page<3;page++){
			Util.CallMethod("ZonePanel","SelectPage",page);
			yield return null;
			Capture("other-profile-"+new []{"home","achievements","history"}[page]);
			yield return null;
		}
		for(var wait=Bottom("ZonePanel/history_panel/record_view","other-profile-history-bottom");wait.MoveNext();)yield return wait.Current;
		Util.CallMethod("ZonePanel","Back");
		yield return null;
		Util.CallMethod("RankPanel","Back");
		yield return null;

		// The own profile opens from TopPanel; it has its own 12-second wait instead of
		// OpenHallPage.
		Util.CallMethod("TopPanel","OpenUserZonePanel");
		var deadline=Time.realtimeSinceStartup+12;
		while(!Visible("ZonePanel")){
			if(Time.realtimeSinceStartup>deadline)throw new System.Exception("Own profile not loaded");
			yield return null;
		}
		for(int page=0;page<3;page++){
			Util.CallMethod("ZonePanel","SelectPage",page);
			yield return null;
			Capture("profile-"+new []{"home","achievements","history"}[page]);
			yield return null;
		}
		for(var wait=Bottom("ZonePanel/history_panel/record_view","profile-history-bottom");wait.MoveNext();)yield return wait.Current;
		// Returns to page 0 before opening the name and edit dialogs; each is cancelled right
		// after its capture.
		Util.CallMethod("ZonePanel","SelectPage",0);
		Util.CallMethod("ZonePanel","OpenNamePanel");
		yield return null;
		Capture("profile-name");
		yield return null;
		Util.CallMethod("ZonePanel","CancelAlterName");
		Util.CallMethod("ZonePanel","OpenEditPage");
		yield return null;
		Capture("profile-edit");
		yield return null;
		Util.CallMethod("ZonePanel","CancelAlterData");
		OriginalClick("ZonePanel","alter_avatar_btn");
		for(var wait=Ready(()=>Visible("AvatarPanel"),"avatar panel");wait.MoveNext();)yield return wait.Current;
		for(int page=0;page<2;page++){
			Util.CallMethod("AvatarPanel","SelectPage",page);
			yield return null;
			Capture(page==0?"avatars":"avatar-frames");
			yield return null;
		}
		Util.CallMethod("AvatarPanel","Back");
		yield return null;
		Util.CallMethod("ZonePanel","Back");
		yield return null;

		for(var wait=OpenHallPage("Anchor_top_right/top_right_panel/chest_btn","ChestShowPanel","chests");wait.MoveNext();)yield return wait.Current;
		// Slots are looked up by the node names "1" to "4"; each opens ChestPanel, is captured and
		// closed.
		for(int i=1;i<=4;i++){
			var slot=Child("ChestShowPanel",i.ToString());
			Check(slot!=null,"Real chest slot exists "+i);
			Util.CallMethod("ChestShowPanel","OpenChest",slot.gameObject);
			for(var wait=Ready(()=>Visible("ChestPanel"),"chest detail "+i);wait.MoveNext();)yield return wait.Current;
			Capture("chest-slot-"+i);
			yield return null;
			Util.CallMethod("ChestPanel","ClosePanel");
			yield return null;
		}
		// Runs while ChestShowPanel is still open, before Back leaves it.
		for(var wait=ChestDisplayFixtures();wait.MoveNext();)yield return wait.Current;
		Util.CallMethod("ChestShowPanel","Back");
		yield return null;

		for(var wait=OpenHallPage("Anchor_top_right/top_right_panel/share_btn","SharePanel","share");wait.MoveNext();)yield return wait.Current;
		Util.CallMethod("SharePanel","ClosePanel");
		yield return null;

		for(var wait=OpenHallPage("Anchor_bottom_right/right_bottom_panel/shop_btn","ShopPanel","shop-items");wait.MoveNext();)yield return wait.Current;
		var shopProduct=Original("ShopPanel/shop_view").GetComponentsInChildren<Transform>()
			.FirstOrDefault(t=>System.Text.RegularExpressions.Regex.IsMatch(t.name,"^\\d+$") && t.GetComponent<UIEventListener>()!=null && t.gameObject.activeInHierarchy);
		Check(shopProduct!=null,"Actual purchasable item has a UI route");
		Util.CallMethod("ShopPanel","BuyItem",shopProduct.gameObject);
		for(var wait=Ready(()=>Visible("BuyPanel"),"quantity purchase dialog");wait.MoveNext();)yield return wait.Current;
		Capture("shop-buy-one");
		yield return null;
		for(int i=0;i<10;i++)OriginalClick("BuyPanel","add_ten_btn");
		yield return null;
		Capture("shop-buy-max");
		yield return null;
		OriginalClick("BuyPanel","icon");
		for(var wait=Ready(()=>Visible("DetailPanel"),"actual item detail");wait.MoveNext();)yield return wait.Current;
		Capture("item-detail");
		yield return null;
		Util.CallMethod("DetailPanel","Close");
		yield return null;
		Util.CallMethod("BuyPanel","ClosePanel");
		yield return null;

		for(int i=2;i<=5;i++){
			Util.CallMethod("ShopPanel","SelectPage",i);
			yield return null;
			Capture("shop-"+new []{"","","heroes","effects","draw","recharge"}[i]);
			yield return null;
		}
		Util.CallMethod("ShopPanel","Back");
		yield return null;

		IceExtractionGame.Instance.Open();
		while(IceExtractionGame.Instance.Busy || GameObject.Find("ClosePrep")==null)yield return null;
		// Tabs Page1 to Page4 map to shop, craft, achievements and history captures.
		for(int i=1;i<=4;i++){
			Check(Click("Page"+i),"Real preparation tab opens "+i);
			yield return null;
			Capture("extraction-"+new []{"","shop","craft","achievements","history"}[i]);
			yield return null;
		}
		// Page2 is reopened because the durability help button is reached from that tab.
		Check(Click("Page2"),"Open warehouse rules route");
		yield return null;
		Check(Click("DurabilityHelp"),"Durability rules open");
		yield return null;
		Capture("durability-rules");
		yield return null;
		var range=FindObjectsByType<UnityEngine.UI.ScrollRect>(FindObjectsSortMode.None)
			.FirstOrDefault(v=>v.name=="DurabilityScroll" && v.gameObject.activeInHierarchy);
		Check(range!=null,"Complete durability rules have a real scroll viewport");
		// In a uGUI ScrollRect, 0 is the bottom, so this shows the end of the rules for the next
		// capture.
		range.verticalNormalizedPosition=0;
		yield return null;
		Capture("durability-rules-bottom");
		yield return null;
		Check(Click("CloseDurabilityRules"),"Durability rules close");
		yield return null;
		Check(Click("ClosePrep"),"Expanded preparation closes");
		yield return null;
		for(var wait=SocialPages();wait.MoveNext();)yield return wait.Current;
	}

	/// <summary>
	/// Tours backpack, chat, friends, mail, market, support, party, mode previews, original
	/// settings, lobby modals, cup rules and the reward fixtures; any dialog opened here is
	/// cancelled or closed without confirming.
	/// </summary>
	IEnumerator SocialPages(){
		for(var wait=OpenHallPage("Anchor_bottom_left/chat_panel/item_btn","ItemPanel","backpack-all");wait.MoveNext();)yield return wait.Current;
		for(var wait=Bottom("ItemPanel/Anchor_right/pack_panel/item_view","backpack-bottom");wait.MoveNext();)yield return wait.Current;
		// This node name must exist in the backpack as an owned item row; the sale and use dialogs
		// are opened for it.
		var nativeGift=Child("ItemPanel","30010001");
		Check(nativeGift!=null,"Actual owned native contract pack exists");
		Util.CallMethod("ItemPanel","SelectItem",nativeGift.gameObject);
		yield return null;
		Capture("backpack-native-gift");
		yield return null;
		Util.CallMethod("ItemPanel","Sell");
		for(var wait=Ready(()=>Visible("SellPanel"),"native item sale dialog");wait.MoveNext();)yield return wait.Current;
		// Twenty add-ten clicks raise the quantity before the "-max" capture; the dialog is then
		// closed, so nothing is sold or used.
		for(int i=0;i<20;i++)OriginalClick("SellPanel","add_ten_btn");
		Capture("item-sell-max");
		yield return null;
		Util.CallMethod("SellPanel","ClosePanel");
		yield return null;
		Util.CallMethod("ItemPanel","Use");
		for(var wait=Ready(()=>Visible("UsePanel"),"native item use dialog");wait.MoveNext();)yield return wait.Current;
		for(int i=0;i<20;i++)OriginalClick("UsePanel","add_ten_btn");
		Capture("item-use-max");
		yield return null;
		Util.CallMethod("UsePanel","ClosePanel");
		yield return null;
		// Categories 1 to 4 name the captures; the gear category also captures its description
		// scroll at the bottom.
		for(int i=1;i<=4;i++){
			Util.CallMethod("ItemPanel","PcSelectCategory",i);
			yield return null;
			Capture("backpack-"+new []{"","gear","supplies","materials","overflow"}[i]);
			yield return null;
			if(i==1){
				for(var wait=Bottom("ItemPanel/Anchor_top_right/infor_panel/item_description_scroll","backpack-gear-description-bottom");wait.MoveNext();)yield return wait.Current;
			}
		}
		// Pages 2 to 4 name the captures; slots 0 and 1 are unused.
		for(int i=2;i<=4;i++){
			Util.CallMethod("ItemPanel","SelectPage",i);
			yield return null;
			Capture("backpack-"+new []{"","","snowballs","snowcannons","effects"}[i]);
			yield return null;
		}
		Util.CallMethod("ItemPanel","Back");
		yield return null;

		for(var wait=OpenHallPage("Anchor_bottom_left/chat_panel/chat_btn","ChatPanel","chat-global");wait.MoveNext();)yield return wait.Current;
		foreach(var tab in new []{"channel","sys"}){
			OriginalClick("ChatPanel",tab+"_btn");
			// 0.4 s lets the tab switch before each capture.
			var until=Time.realtimeSinceStartup+0.4f;
			while(Time.realtimeSinceStartup<until)yield return null;
			Capture("chat-"+tab);
			yield return null;
		}
		OriginalClick("ChatPanel","close_btn");
		yield return null;

		for(var wait=OpenHallPage("Anchor_left/left_panel/friend_btn","FriendPanel","friends");wait.MoveNext();)yield return wait.Current;
		var friend=Original("FriendPanel/social_view").GetComponentsInChildren<Transform>()
			.FirstOrDefault(t=>System.Text.RegularExpressions.Regex.IsMatch(t.name,"^\\d+$") && t.Find("name")!=null && t.gameObject.activeInHierarchy);
		Check(friend!=null,"Real fixture friend row exists");
		Util.CallMethod("FriendPanel","ChoseSocial",friend.gameObject);
		// Waits for this exact message text, so any change to the text keeps Ready polling until
		// its 12-second timeout.
		for(var wait=Ready(()=>Original("FriendPanel/chat_panel/chat_view").GetComponentsInChildren<UILabel>()
			.Any(v=>v.gameObject.activeInHierarchy && v.text=="QA long chat: Ready for another snowy adventure? 雪原で会おう！"),
			"full unmodified Unicode private message");wait.MoveNext();)yield return wait.Current;
		Capture("friend-chat");
		yield return null;
		Util.CallMethod("FriendPanel","OpenZonePanel",friend.gameObject);
		for(var wait=Ready(()=>Visible("MessagePanel"),"friend summary notification");wait.MoveNext();)yield return wait.Current;
		Capture("friend-summary-message");
		yield return null;
		Util.CallMethod("GUIRoot","HideGUI","MessagePanel");
		yield return null;
		OriginalClick("FriendPanel","friend_del");
		for(var wait=Ready(()=>Visible("SelectPanel"),"friend removal confirmation");wait.MoveNext();)yield return wait.Current;
		Capture("friend-remove-confirm");
		yield return null;
		Util.CallMethod("SelectPanel","DoubleSelectNo");
		yield return null;
		OriginalClick("FriendPanel","search_btn");
		yield return null;
		Capture("friend-search");
		yield return null;
		// Writes the search term straight into the input, then starts the search and waits until
		// the result view has children.
		Original("FriendPanel/search_panel/search_input").GetComponent<UIInput>().value="SilverSnowflakeVoyager";
		OriginalClick("FriendPanel","search_begin");
		for(var wait=Ready(()=>Original("FriendPanel/search_panel/search_view").childCount>0,"populated friend search");wait.MoveNext();)yield return wait.Current;
		Capture("friend-search-results");
		yield return null;
		Util.CallMethod("FriendPanel","ClosePanel");
		yield return null;
		OriginalClick("FriendPanel","apply_btn");
		// The apply panel must be active and list at least one request.
		for(var wait=Ready(()=>Original("FriendPanel/apply_panel").gameObject.activeInHierarchy && Original("FriendPanel/apply_panel/apply_view").childCount>0,"friend requests");wait.MoveNext();)yield return wait.Current;
		Capture("friend-requests");
		yield return null;
		Util.CallMethod("FriendPanel","ClosePanel");
		yield return null;
		Util.CallMethod("FriendPanel","SelectPage",1);
		{
		var delay=Time.realtimeSinceStartup+0.4f;
		while(Time.realtimeSinceStartup<delay)yield return null;
		}
		Capture("friends-blocked");
		yield return null;
		Util.CallMethod("FriendPanel","Back");
		yield return null;

		for(var wait=OpenHallPage("Anchor_left/left_panel/mail_btn","MailPanel","mail");wait.MoveNext();)yield return wait.Current;
		var mail=Original("MailPanel").GetComponentsInChildren<Transform>()
			.FirstOrDefault(t=>t.GetComponent<UIEventListener>()!=null && t.Find("title")!=null && t.Find("time")!=null && t.gameObject.activeInHierarchy);
		Check(mail!=null,"Actual fixture mail row exists");
		Util.CallMethod("MailPanel","SelectMail",mail.gameObject);
		{
		var delay=Time.realtimeSinceStartup+0.4f;
		while(Time.realtimeSinceStartup<delay)yield return null;
		}
		Capture("mail-detail");
		yield return null;
		for(var wait=Bottom("MailPanel/detail_panel/mail_body_scroll","mail-detail-bottom");wait.MoveNext();)yield return wait.Current;
		Util.CallMethod("MailPanel","Back");
		yield return null;

		var trade=UnityEngine.Object.FindFirstObjectByType<IceTradePanel>();
		Check(trade!=null,"Real trade controller exists");
		trade.Open();
		// Trade is ready when its private state field is set and its task field is null, read
		// through reflection.
		for(var wait=Ready(()=>Field(trade,"state")!=null && Field(trade,"task")==null,"trade state");wait.MoveNext();)yield return wait.Current;
		for(int i=0;i<4;i++){
			Check(Click("MarketTab"+i),"Real trade tab "+i);
			yield return null;
			Capture("market-"+new []{"buy","sell","friends","history"}[i]);
			yield return null;
		}
		Check(Click("CloseMarket"),"Market closes");
		yield return null;

		var support=UnityEngine.Object.FindFirstObjectByType<IceSupportPanel>();
		Check(support!=null,"Real support controller exists");
		support.Open(false);
		for(var wait=Ready(()=>IceSupportPanel.CurrentState!=null && GameObject.Find("CloseSupport")!=null,"support state");wait.MoveNext();)yield return wait.Current;
		Capture("support-feedback");
		yield return null;
		Check(Click("SupportEmail"),"Support email tab");
		yield return null;
		Capture("support-email");
		yield return null;
		Check(Click("CloseSupport"),"Support closes");
		yield return null;

		IcePartyClient.Instance.Open();
		for(var wait=Ready(()=>GameObject.Find("CloseParty")!=null,"party state");wait.MoveNext();)yield return wait.Current;
		Capture("party");
		yield return null;
		Check(Click("CloseParty"),"Party closes");
		yield return null;

		// Each mode preview must select exactly the requested mode and show the server's mode name
		// as translated by IceLocalization.T. First throws when the config has no entry for the
		// mode, ending the run.
		foreach(var mode in new []{"extraction","solo","classic","team"}){
			IceMatchmaking.Instance.Open(mode);
			for(var wait=Ready(()=>GameObject.Find("MatchClose")!=null && !IceMatchmaking.Instance.Busy,"mode state "+mode);wait.MoveNext();)yield return wait.Current;
			Check(IceMatchmaking.Instance.SelectedMode==mode,"Requested mode preview is exact: "+mode);
			var expectedMode=IceLocalization.T(IceMatchmaking.Instance.Data.config.modes.First(v=>v.id==mode).name);
			Check(GameObject.Find("ModeSelector").GetComponentsInChildren<UnityEngine.UI.Text>().Any(v=>v.text==expectedMode),
				"Server mode name is localized for "+IceLocalization.Locale);
			Capture("mode-"+mode);
			yield return null;
			Check(Click("MatchClose"),"Mode preview closes "+mode);
			yield return null;
		}

		for(var wait=OpenHallPage("Anchor_left/left_panel/set_btn","SetPanel","original-settings");wait.MoveNext();)yield return wait.Current;
		foreach(var tab in new []{"mus","quality","code"}){
			OriginalClick("SetPanel",tab+"_btn");
			// Ready with ()=>true is a fixed 0.25 s pause for the tab animation.
			for(var wait=Ready(()=>true,"settings animation");wait.MoveNext();)yield return wait.Current;
			Capture("settings-"+tab);
			yield return null;
			OriginalClick("SetPanel","close_btn");
			yield return null;
		}
		Util.CallMethod("SetPanel","CloseSetPanel");
		yield return null;

		// Lua method names are built from the tab, e.g. OpenVipPanel and HideVipPanel, and the
		// capture is "lobby-vip".
		foreach(var tab in new []{"Vip","First","Item","Mode"}){
			Util.CallMethod("HallPanel","Open"+tab+"Panel");
			for(var wait=Ready(()=>true,"original lobby modal");wait.MoveNext();)yield return wait.Current;
			Capture("lobby-"+tab.ToLowerInvariant());
			yield return null;
			Util.CallMethod("HallPanel","Hide"+tab+"Panel");
			yield return null;
		}
		OriginalClick("TopPanel","cup_btn");
		for(var wait=Ready(()=>Visible("CupPanel"),"rank rules");wait.MoveNext();)yield return wait.Current;
		Capture("cup-current");
		yield return null;
		// Each SwitchPage(true) call moves one page further, captured as "cup-previous-1" and then
		// "cup-previous-2".
		for(int i=1;i<=2;i++){
			Util.CallMethod("CupPanel","SwitchPage",true);
			for(var wait=Ready(()=>true,"rank page animation");wait.MoveNext();)yield return wait.Current;
			Capture("cup-previous-"+i);
			yield return null;
		}
		OriginalClick("CupPanel","close_btn");
		yield return null;
		// Reward fixtures run last, after the cup panel is closed, so their full-page route starts
		// from the lobby.
		for(var wait=RewardDisplayFixtures();wait.MoveNext();)yield return wait.Current;
	}
}
