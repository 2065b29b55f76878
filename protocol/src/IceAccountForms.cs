/*
 * Turns the start panel's existing login, register and password-reset panels into email-based
 * account forms and sends what they submit through IcePcAccountStore's asynchronous bridge. Start
 * waits one frame, finds the three panels and wraps every existing click handler so it does
 * nothing while a request is running. It then lays out fields and buttons, and either refreshes a
 * remembered session or opens the login form. Every submission goes through Run, which starts the
 * Request coroutine; Request polls the bridge once per frame and routes the reply by its action.
 * The challenge id and email from a send-code reply are stored for Finish, and the shared busy
 * flag allows only one request at a time.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public sealed class IceAccountForms : MonoBehaviour
{
    Transform login, register, reset;
    /// <summary>
    /// Each holds the challenge id from the last successful send-code reply for its form; empty
    /// means no code was requested yet, and Finish refuses to submit in that case.
    /// </summary>
    string registerChallenge = "", resetChallenge = "";
    /// <summary>
    /// Stored trimmed when the code request succeeds; Finish compares them case-insensitively with
    /// the trimmed field, so editing the email after requesting a code makes Finish ask for a new
    /// code.
    /// </summary>
    string registerEmail = "", resetEmail = "";
    UIInput code;
    /// <summary>
    /// Set from the start of Request until the bridge stops reporting the reply as pending, or
    /// until the begin call fails; while set, Run and every click handler installed by this class
    /// ignore input.
    /// </summary>
    bool busy;

    public static void Attach()
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets; the scene.IsValid check
        // keeps only scene objects, and the GetComponent check means repeated calls add at most
        // one component to each panel.
        foreach (var behaviour in Resources.FindObjectsOfTypeAll<LuaUIBehaviour>())
            if (behaviour.name == "StartPanel" && behaviour.gameObject.scene.IsValid() &&
                    behaviour.GetComponent<IceAccountForms>() == null)
                behaviour.gameObject.AddComponent<IceAccountForms>();
    }

    static string T(string key, string fallback)
    {
        return IceLocalization.Get("security", key, fallback);
    }

    /// <summary>
    /// Ignores a null transform or one without a UILabel, so RefreshText can pass children that may
    /// not exist. Clearing the anchor lets the fixed width and height stick, ShrinkContent shrinks
    /// the text to fit up to two lines, and ProcessText applies the change at once.
    /// </summary>
    static void Label(Transform t, string text, int width = 128, int height = 36, int size = 19)
    {
        if (t == null)
            return;
        var l = t.GetComponent<UILabel>();
        if (l == null)
            return;
        l.SetDefaultLanguage(false);
        l.SetAnchor(null);
        l.trueTypeFont = IceLocalization.UiFont;
        l.text = text;
        l.maxLineCount = 2;
        l.fontSize = size;
        l.overflowMethod = UILabel.Overflow.ShrinkContent;
        l.width = width;
        l.height = height;
        l.ProcessText();
    }

    /// <summary>
    /// Resizes the background and collider (collider height 48) and centres a one-line label with
    /// 12 px of padding on each side (width minus 24). It assumes a child named "Label" exists and
    /// throws if it is missing.
    /// </summary>
    void Button(Transform t, string text, Action click, int width = 220)
    {
        var background = t.GetComponent<UISprite>();
        if (background != null)
        {
            background.SetAnchor(null);
            background.width = width;
        }
        var label = t.Find("Label");
        var l = label.GetComponent<UILabel>();
        l.pivot = UIWidget.Pivot.Center;
        l.alignment = NGUIText.Alignment.Center;
        label.localPosition = Vector3.zero;
        Label(label, text, width - 24, 36, 19);
        l.maxLineCount = 1;
        l.ProcessText();
        var c = t.GetComponent<BoxCollider>();
        if (c != null)
            c.size = new Vector3(width, 48, 1);
        // Replaces any earlier handler, including the busy wrapper added in Start, so the new
        // handler checks busy itself.
        UIEventListener.Get(t.gameObject).onClick = _ => { if (!busy) click(); };
    }

    /// <summary>
    /// Reconfigures an existing input child rather than creating one: the box is left-pivoted at x
    /// -92, the title sits right-aligned 16 px to its left, and the value text starts 14 px inside.
    /// It throws if the named child or its components are missing.
    /// </summary>
    UIInput Field(Transform form, string name, float y, string title, bool secret = false, int width = 320)
    {
        var t = form.Find(name);
        t.localScale = Vector3.one;
        var sprite = t.GetComponent<UISprite>();
        sprite.SetAnchor(null);
        sprite.pivot = UIWidget.Pivot.Left;
        sprite.width = width;
        sprite.height = 48;
        t.localPosition = new Vector3(-92, y, 0);
        var input = t.GetComponent<UIInput>();
        // An empty savedAs stops the input from restoring or saving its value between sessions.
        input.savedAs = "";
        // 128 characters for password fields and 254 for others; callers that need a shorter limit
        // set it after this call.
        input.characterLimit = secret ? 128 : 254;
        input.validation = UIInput.Validation.None;
        input.inputType = secret ? UIInput.InputType.Password : UIInput.InputType.Standard;
        input.defaultText = "";
        input.value = "";

        var tt = t.Find("title");
        tt.GetComponent<UILabel>().pivot = UIWidget.Pivot.Right;
        tt.GetComponent<UILabel>().alignment = NGUIText.Alignment.Right;
        Label(tt, title, 148, 38, 18);
        tt.localPosition = new Vector3(-16, 0, 0);
        var value = t.Find("Label");
        value.GetComponent<UILabel>().pivot = UIWidget.Pivot.Left;
        value.GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;
        Label(value, "", width - 28, 36, 19);
        value.localPosition = new Vector3(14, 0, 0);
        input.label = value.GetComponent<UILabel>();
        input.label.maxLineCount = 1;
        var c = t.GetComponent<BoxCollider>();
        if (c != null)
        {
            // The sprite is left-pivoted, so the collider is shifted by half the width to cover
            // it; for width 320 the centre is at 160 and the collider spans 0 to 320.
            c.center = new Vector3(width / 2f, 0, 0);
            c.size = new Vector3(width, 48, 1);
        }
        return input;
    }

    /// <summary>
    /// Places the backboard, heading and close buttons at fixed local coordinates. Close buttons
    /// are matched by name suffix anywhere in the form, including inactive children.
    /// </summary>
    void Form(Transform form, string title)
    {
        form.localPosition = new Vector3(0, 72, 0);
        form.localScale = Vector3.one;
        var panel = form.Find("baseboard");
        panel.localScale = Vector3.one;
        panel.localPosition = new Vector3(0, 220, 0);
        panel.GetComponent<UISprite>().width = 640;
        panel.GetComponent<UISprite>().height = 390;
        var heading = form.Find("title");
        heading.localPosition = new Vector3(0, 420, 0);
        Label(heading.Find("Label"), title, 500, 42, 27);
        foreach (var close in form.GetComponentsInChildren<Transform>(true).Where(x => x.name.EndsWith("close_btn")))
            close.localPosition = new Vector3(275, 420, 0);
    }

    IEnumerator Start()
    {
        yield return null;
        login = transform.Find("Anchor_bottom/login_panel");
        register = transform.Find("Anchor_bottom/register_panel");
        reset = transform.Find("Anchor_bottom/mod_panel");
        // If any panel is missing, nothing is laid out; RefreshText then also stays idle because
        // create_account never gets created.
        if (login == null || register == null || reset == null) yield break;

        // Only non-null handlers are wrapped, each capturing its own previous delegate; buttons
        // configured below get their handler from Button, which does its own busy check.
        foreach (var listener in GetComponentsInChildren<UIEventListener>(true))
        {
            var original = listener.onClick;
            if (original != null)
                listener.onClick = source => { if (!busy) original(source); };
        }

        Form(login, T("login", "Sign in"));
        Field(login, "username", 300, T("identifier", "Email / Account"), false, 320);
        Field(login, "password", 230, T("password", "Password"), true, 320);
        var signIn = login.Find("login_btn");
        signIn.localPosition = new Vector3(0, 142, 0);
        Button(signIn, T("login", "Sign in"), () =>
            Run(new Body { action = "login", identifier = Value(login, "username"), password = Value(login, "password") }));

        // Cloned from the sign-in button so it shares its look; Button then gives it its own size,
        // label and click action.
        var forgot = Instantiate(signIn.gameObject, login).transform;
        forgot.name = "forgot_password";
        forgot.localPosition = new Vector3(132, 65, 0);
        Button(forgot, T("reset", "Reset password"), () => Open(reset));

        var newAccount = Instantiate(signIn.gameObject, login).transform;
        newAccount.name = "create_account";
        newAccount.localPosition = new Vector3(-132, 65, 0);
        Button(newAccount, T("register", "Create account"), () => Open(register));

        Form(register, T("register", "Create account"));
        Field(register, "username", 316, T("email", "Email"));
        Field(register, "password", 252, T("password", "Password"), true);
        Field(register, "repassword", 188, T("repeat", "Repeat"), true);
        // Cloned from the username field, which is already laid out; Field then reconfigures the
        // copy at width 170 for the code.
        Instantiate(register.Find("username").gameObject, register).name = "verification";
        code = Field(register, "verification", 124, T("code", "Code"), false, 170);
        // Set after Field because Field resets characterLimit and validation; the result is a
        // numeric code of at most six characters.
        code.characterLimit = 6;
        code.validation = UIInput.Validation.Integer;
        var sendRegister = register.Find("Anchor/quick_reg_btn");
        // Moved out of its Anchor child with worldPositionStays false, so the local position below
        // is relative to the form; RefreshText looks it up at this new path.
        sendRegister.SetParent(register, false);
        sendRegister.localPosition = new Vector3(166, 124, 0);
        Button(sendRegister, T("send", "Send code"),
            () => Run(new Body { action = "request_register", email = Value(register, "username") }), 140);
        var finishRegister = register.Find("register_btn");
        finishRegister.localPosition = new Vector3(0, 65, 0);
        Button(finishRegister, T("register", "Create account"), () => Finish(true));

        Form(reset, T("reset", "Reset password"));
        Field(reset, "username", 316, T("email", "Email"));
        // The reset form reuses its old-password field as the code input; it gets the
        // six-character limit but not integer validation.
        Field(reset, "oldpassword", 252, T("code", "Code"), false, 170).characterLimit = 6;
        Field(reset, "newpassword", 188, T("newPassword", "New password"), true);
        Field(reset, "repassword", 124, T("repeat", "Repeat"), true);
        // Copies the already configured register send button, then Button replaces its label and
        // action.
        var sendReset = Instantiate(sendRegister.gameObject, reset).transform;
        sendReset.name = "send_reset_code";
        sendReset.localPosition = new Vector3(166, 252, 0);
        Button(sendReset, T("send", "Send code"),
            () => Run(new Body { action = "request_reset", email = Value(reset, "username") }), 140);
        var finishReset = reset.Find("mod_btn");
        finishReset.localPosition = new Vector3(0, 65, 0);
        Button(finishReset, T("reset", "Reset password"), () => Finish(false));

        Button(transform.Find("acc_panel/acc_regist_btn"), IceLocalization.Get("ui", "StartMenu_Register", "Sign up"), () => Open(register), 150);
        Button(transform.Find("acc_panel/acc_mod_btn"), IceLocalization.Get("ui", "StartMenu_Password", "Password"), () => Open(reset), 150);
        foreach (var form in new[] { register, reset })
        {
            // Copies the heading label and places it at y 370, below the heading at 420, to show
            // the password length rule.
            var guidance = Instantiate(form.Find("title/Label").gameObject, form).transform;
            guidance.name = "password_guidance";
            guidance.localPosition = new Vector3(0, 370, 0);
            Label(guidance, T("passwordHint", "New passwords: 10–128 characters"), 520, 30, 16);
        }

        // Waits up to 12 seconds of real time for IcePcSecurity.Ready but continues either way. A
        // remembered session is refreshed only when the status reply parses and reports both ready
        // and remembered; in every other case the login form opens.
        float deadline = Time.realtimeSinceStartup + 12;
        while (!IcePcSecurity.Ready && Time.realtimeSinceStartup < deadline)
            yield return null;
        var ready = JsonUtility.FromJson<Status>(IcePcAccountStore.Execute("security_status", "{}"));
        if (ready != null && ready.ready && ready.remembered)
            Run(new Body { action = "refresh" });
        else
            Open(login);
    }

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps exactly one handler while enabled.
        // A call made before Start has finished returns early inside RefreshText.
        IceLocalization.Changed += RefreshText;
        RefreshText();
    }

    void OnDisable()
    {
        IceLocalization.Changed -= RefreshText;
    }

    void RefreshText()
    {
        // create_account only exists once Start has finished the layout, so it marks that all
        // lookups below are valid.
        if (login == null || login.Find("create_account") == null)
            return;
        foreach (var form in new[] { login, register, reset })
        {
            // The key doubles as the fallback text, so a missing translation shows the raw key.
            string prefix = form == login ? "login" : form == register ? "register" : "reset";
            Label(form.Find("title/Label"), T(prefix, prefix), 500, 42, 27);
            // Each form has only some of these fields, for example verification only in register;
            // absent ones are skipped.
            foreach (var pair in new[] { ("username", form == login ? "identifier" : "email"), ("password", "password"),
                    ("oldpassword", "code"), ("newpassword", "newPassword"), ("repassword", "repeat"),
                    ("verification", "code") })
            {
                var field = form.Find(pair.Item1);
                if (field != null) Label(field.Find("title"), T(pair.Item2, pair.Item2), 148, 38, 18);
            }
            Label(form.Find("password_guidance"), T("passwordHint", "New passwords: 10–128 characters"), 520, 30, 16);
        }
        foreach (var pair in new[] { ("Anchor_bottom/login_panel/login_btn", "login"),
                ("Anchor_bottom/login_panel/forgot_password", "reset"),
                ("Anchor_bottom/login_panel/create_account", "register"),
                ("Anchor_bottom/register_panel/register_btn", "register"),
                ("Anchor_bottom/mod_panel/mod_btn", "reset"),
                ("Anchor_bottom/register_panel/quick_reg_btn", "send"),
                ("Anchor_bottom/mod_panel/send_reset_code", "send") })
        {
            var button = transform.Find(pair.Item1);
            if (button != null)
                Label(button.Find("Label"), T(pair.Item2, pair.Item2), button.GetComponent<UISprite>().width - 24, 36, 19);
        }
        foreach (var row in new[] { ("acc_panel/acc_regist_btn", "StartMenu_Register", "Sign up"),
                ("acc_panel/acc_mod_btn", "StartMenu_Password", "Password") })
        {
            var button = transform.Find(row.Item1);
            if (button == null)
                continue;
            var label = button.Find("Label");
            // 126 is the 150 px width given to these buttons in Start minus 24.
            Label(label, IceLocalization.Get("ui", row.Item2, row.Item3), 126, 36, 19);
            var l = label.GetComponent<UILabel>();
            l.maxLineCount = 1;
            l.ProcessText();
        }
    }

    string Value(Transform form, string name)
    {
        // Throws if the child or its UIInput is missing.
        return form.Find(name).GetComponent<UIInput>().value;
    }

    void Open(Transform form)
    {
        // Runs the start panel's CloseUI through Util before activating the chosen form; other
        // forms are not deactivated here.
        Util.CallMethod("StartPanel", "CloseUI");
        form.gameObject.SetActive(true);
    }

    /// <summary>
    /// Checks in order: the two passwords match, the length is 10 to 128 UTF-16 characters, and a
    /// code was requested for this same email. A 9-character password gets the hint, and a password
    /// with a typo in the repeat gets the mismatch notice even if it is also too short.
    /// </summary>
    void Finish(bool creating)
    {
        Transform form = creating ? register : reset;
        string email = Value(form, "username").Trim();
        string password = Value(form, creating ? "password" : "newpassword");
        if (password != Value(form, "repassword"))
        {
            Notice(T("mismatch", "Passwords do not match."));
            return;
        }
        if (password.Length < 10 || password.Length > 128)
        {
            Notice(T("passwordHint", "New passwords: 10–128 characters"));
            return;
        }
        string challenge = creating ? registerChallenge : resetChallenge;
        string expectedEmail = creating ? registerEmail : resetEmail;
        if (string.IsNullOrEmpty(challenge) ||
                !string.Equals(email, expectedEmail, StringComparison.OrdinalIgnoreCase))
        {
            Notice(T("requestCode", "Request a code for this email first."));
            return;
        }
        Run(new Body
        {
            action = creating ? "finish_register" : "finish_reset",
            email = email, password = password, code = Value(form, creating ? "verification" : "oldpassword"),
            challengeId = challenge
        });
    }

    void Notice(string value)
    {
        Util.CallMethod("PcAccount", "SecurityNotice", value);
    }

    void Run(Body body)
    {
        // Drops the call while a request is running, so double clicks do not start a second
        // coroutine.
        if (busy) return;
        StartCoroutine(Request(body));
    }

    IEnumerator Request(Body body)
    {
        busy = true;
        // The bridge takes a Bridge object serialized to JSON, with the Body serialized again into
        // payload as a string; the reply is parsed as a Result carrying an id for polling.
        var start = JsonUtility.FromJson<Result>(IcePcAccountStore.Execute("async_begin", JsonUtility.ToJson(new Bridge
        {
            operation = "account", payload = JsonUtility.ToJson(body)
        })));
        if (start == null || !start.ok)
        {
            busy = false;
            Notice(start == null ? T("retry", "Please try again.") : start.message);
            yield break;
        }
        int id = start.id;
        Result result;
        // Polls once per frame with no time limit; a reply that fails to parse counts as pending
        // and is polled again.
        do
        {
            yield return null;
            result = JsonUtility.FromJson<Result>(IcePcAccountStore.Execute("async_take", JsonUtility.ToJson(new Bridge { id = id })));
        } while (result == null || result.pending);
        busy = false;
        // A stale reply is dropped without a notice or any state change.
        if (result.stale)
            yield break;
        string response = result.response;
        // The bridge reply wraps the service response as a JSON string, which is parsed a second
        // time here.
        var done = JsonUtility.FromJson<Result>(response);
        if (done == null)
        {
            Notice(T("retry", "Please try again."));
            yield break;
        }
        if (!done.ok)
        {
            // A failed refresh of a remembered session falls back to the login form.
            if (body.action == "refresh")
                Open(login);
            Notice(done.message);
            yield break;
        }
        if (body.action == "request_register")
        {
            registerChallenge = done.challengeId;
            // Stored trimmed so it compares equal to the trimmed field in Finish.
            registerEmail = body.email.Trim();
            Notice(done.message);
        }
        else if (body.action == "request_reset")
        {
            resetChallenge = done.challengeId;
            resetEmail = body.email.Trim();
            Notice(done.message);
        }
        else if (body.action == "finish_reset")
        {
            Open(login);
            Notice(done.message);
        }
        else
        {
            foreach (var input in GetComponentsInChildren<UIInput>(true))
                if (input.inputType == UIInput.InputType.Password)
                    input.value = "";
            Util.CallMethod("PcAccount", "AcceptSecurityReply", response);
        }
    }

    /// <summary>
    /// Serialized with JsonUtility as the account payload; each action fills only the fields it
    /// uses.
    /// </summary>
    [Serializable] sealed class Body
    {
        public string action;
        public string identifier;
        public string email;
        public string password;
        public string code;
        public string challengeId;
    }

    /// <summary>
    /// Used for both bridge calls: operation and payload to begin, only id to poll.
    /// </summary>
    [Serializable] sealed class Bridge
    {
        public string operation;
        public string payload;
        public int id;
    }

    /// <summary>
    /// Parses the begin reply, every poll reply and the inner service response; each use reads only
    /// some of these fields.
    /// </summary>
    [Serializable] sealed class Result
    {
        public bool ok, pending, stale;
        public int id;
        public int code;
        public string response;
        public string message;
        public string challengeId;
    }

    [Serializable] sealed class Status
    {
        public bool ready;
        public bool remembered;
    }
}
