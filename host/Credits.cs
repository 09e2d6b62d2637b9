// The ending credit prefab (UIManager.endingCredit): logo, scrolling staff list, ending pictures, and the buttons
// to fast-forward it or finish it early. Button arguments are bound to fields, as NGUI keeps them in a prefab.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Each tween starts disabled, so it runs only once something enables it; the finished
	/// component is handed to ui.endingCredit at the end.
	/// </summary>
	static void BuildCredits(UIManager ui)
	{
		EndingCredit credit = Build.Prefab("EndingCredit").AddComponent<EndingCredit>();
		Transform root = credit.transform;
		credit.BG = root.gameObject.AddComponent<UISprite>();
		credit.BG.color = Color.black;
		credit.logoFont = Build.Obj("Logo", root).AddComponent<UISprite>();
		credit.logoAlpha = credit.logoFont.gameObject.AddComponent<TweenAlpha>();
		credit.logoAlpha.from = 0f;
		credit.logoAlpha.duration = 2f;
		credit.logoAlpha.enabled = false;
		// The logo fades in from transparent over 2 seconds and then calls NGUI_ReturnInput with
		// no argument.
		Bind(credit.logoAlpha.onFinished, credit, "NGUI_ReturnInput");

		credit.staffs = Build.Obj("Staffs", root);
		credit.creditScroll = credit.staffs.AddComponent<TweenPosition>();
		// The staff list scrolls up to y 3000 over 45 seconds; because ignoreTimeScale is off,
		// Time.timeScale changes its pace. When it finishes, it calls NGUI_FinishCredit with the
		// value of nguiFalseBool.
		credit.creditScroll.to = new Vector3(0f, 3000f, 0f);
		credit.creditScroll.duration = 45f;
		credit.creditScroll.ignoreTimeScale = false;
		credit.creditScroll.enabled = false;
		Bind(credit.creditScroll.onFinished, credit, "NGUI_FinishCredit", "nguiFalseBool");
		credit.staffs.AddComponent<UILabel>().gameObject.AddComponent<UILocalize>().key = "EndingCredit_Staffs";
		credit.lastMessage = Build.Obj("LastMessage", root).AddComponent<UILabel>();
		credit.lastMessage.gameObject.AddComponent<UILocalize>().key = "EndingCredit_LastMessage";

		credit.picture = Build.Obj("Picture", root).AddComponent<UISprite>();
		credit.pictureAlpha = credit.picture.gameObject.AddComponent<TweenAlpha>();
		credit.pictureAlpha.from = 0f;
		credit.pictureAlpha.enabled = false;
		credit.pictureTime = 4f;

		credit.buttonContainer = Build.Obj("Buttons", root);
		GameObject fastForward = Build.Obj("FastForwardButton", credit.buttonContainer.transform);
		credit.fastForwardLabel = fastForward.AddComponent<UILabel>();
		Bind(fastForward.AddComponent<UIButton>().onClick, credit, "NGUI_ToggleFastForward", "nguiFalseBool");
		GameObject finish = Build.Obj("FinishCreditButton", credit.buttonContainer.transform);
		finish.AddComponent<UILabel>().gameObject.AddComponent<UILocalize>().key = "Skip";
		// Skip calls the same NGUI_FinishCredit as the scroll's end, but passes the component's
		// enabled member instead of nguiFalseBool.
		Bind(finish.AddComponent<UIButton>().onClick, credit, "NGUI_FinishCredit", "enabled");
		ui.endingCredit = credit;
	}

	/// <summary>A delegate to target.method, its one argument (if any) read from that member of the target.</summary>
	static void Bind(System.Collections.Generic.List<EventDelegate> list, MonoBehaviour target, string method, string argument = null)
	{
		// parameters[0] is the method's first parameter; with obj and field set, NGUI reads its
		// value from that member of target each time the delegate fires, so the argument needs no
		// stored value.
		var d = new EventDelegate(target, method);
		if (argument != null)
		{
			d.parameters[0].obj = target;
			d.parameters[0].field = argument;
		}
		list.Add(d);
	}
}
