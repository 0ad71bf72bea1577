/*
 * Keeps a TextMeshProUGUI label's font, size and text in line with the global configuration, and
 * plays a character-by-character reveal animation with inline effect tags. SetFont picks a font
 * from the configured FontChoice and the language, and caches the label's first font and size so
 * later calls can restore them. OnEnable and RefreshFont both go through SetFont. The Text setter
 * stores the string and passes it to UIUtils.FitText or Apply. AnimateText either strips the tags
 * and shows the text at once, or starts AnimateTextCO. CompleteText sets the shared
 * isVisibilityCompleted flag, which the coroutine checks to reveal everything at once.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Sits next to a TextMeshProUGUI. Reset fills textUI from the same GameObject when it has no
/// value, and every other member assumes textUI is set.
/// </summary>
public class TextUI : MonoBehaviour {
    
    /// <summary>
    /// The label every method reads and writes; nothing here checks it for null outside Reset.
    /// </summary>
    public TextMeshProUGUI textUI;
    public bool smallText;
    /// <summary>
    /// Only takes effect while the static ALLOW_AUTO_FIT_TEXT is also true; both are checked by the
    /// Text setter and by Update.
    /// </summary>
    public bool AutoFitText;
    /// <summary>
    /// When set, the 12-point minimum that SetFont applies under ForceMinFontSize is skipped for
    /// this label.
    /// </summary>
    public bool IgnoreSpecialFontSizing;
    /// <summary>
    /// Makes Update log an error each time it has to re-fit the text.
    /// </summary>
    public bool verbose;
    /// <summary>
    /// After the font has been chosen, forces fontSizeMin to 20; for Chinese Default it also turns
    /// auto sizing back on.
    /// </summary>
    public bool FIX_FOR_START_PLAY;
    /// <summary>
    /// In Chinese mode, stops labels whose cached font name contains "numbers" or "pixeltype" from
    /// keeping that font.
    /// </summary>
    public bool IGNORE_KEEP_DEFAULT_FONT;

    /// <summary>
    /// Captured together with defaultFont on the first SetFont call and never updated afterwards.
    /// </summary>
    private float originalFontSize;
    /// <summary>
    /// Null means nothing has been cached yet. Once set, it keeps the label's first font, so
    /// switching back to Default restores it even after Accessible or OpenDyslexic has replaced
    /// textUI.font.
    /// </summary>
    private TMP_FontAsset defaultFont;
    /// <summary>
    /// The last string given to Text. This can differ from textUI.text once FitText or
    /// Regex.Unescape has changed what is shown.
    /// </summary>
    private string assignedText;
    /// <summary>
    /// Filled lazily by SetKey from a component on the same GameObject.
    /// </summary>
    private Ref<Cat.Localization.uGUILocalization> uguiLoc;
    /// <summary>
    /// Set by CompleteText, or by the coroutine once every character is shown. The reveal loop
    /// reads it on each step to jump to the end.
    /// </summary>
    private bool isVisibilityCompleted;
    /// <summary>
    /// Handle of the running AnimateTextCO, so a new AnimateText call can stop it before starting
    /// another.
    /// </summary>
    private Coroutine animTextCO;
    /// <summary>
    /// Stored by AnimateText and read by the coroutine to decide whether to apply the ElderNarrator
    /// drop-cap layout.
    /// </summary>
    private TextBoxType textBoxType;
    private float[] timings;
    /// <summary>
    /// Global switch: when false, the Text setter always uses Apply and Update returns at once for
    /// every instance.
    /// </summary>
    public static bool ALLOW_AUTO_FIT_TEXT;

    /// <summary>
    /// Called through Trigger once per animation, after the mesh is ready and the label is back in
    /// place.
    /// </summary>
    public System.Action onTextReady;
    
    
    /// <summary>
    /// Runs SetFont again with whatever font choice the configuration holds now.
    /// </summary>
    public void RefreshFont()
    {
        SetFont(OConfig.Instance.font);
    }
    
    public void SetFont(FontChoice choice)
    {
        // Caches only on the first call. Without this guard, a later call would store a
        // substituted font as the default and the original could not be restored.
        if (defaultFont == null)
        {
            defaultFont = textUI.font;
            originalFontSize = textUI.fontSize;
        }

        // Without ForceMinFontSize, the size goes back to the cached original on every call, so
        // earlier pinning or the 12-point clamp do not build up across calls.
        if (!OConfig.Instance.ForceMinFontSize)
        {
            textUI.fontSize = originalFontSize;
        }

        // The language branches below are tested in order: Chinese, Japanese, English, Polish,
        // then everything else. The first match wins.
        bool en = OConfig.Instance.LanguageID == LanguageID.English;
        bool china = OConfig.Instance.IsChinese;
        bool japanese = OConfig.Instance.IsJapanese;
        bool polish = OConfig.Instance.LanguageID == LanguageID.Polish;

        switch (choice) {
            case FontChoice.Default:
                if (china) {
                    if (!IGNORE_KEEP_DEFAULT_FONT) {
                        // Labels that use a font named with "numbers" or "pixeltype" keep it in
                        // Chinese mode. Every other label gets the Chinese pixel-art font.
                        if (defaultFont.name.ToLower().Contains("numbers") || defaultFont.name.ToLower().Contains("pixeltype")) {
                            textUI.font = defaultFont;
                        }
                        else {
                            textUI.font = SpritesHandler.Instance.PixelartFont_Chinese;
                        }
                    }
                    else {
                        textUI.font = SpritesHandler.Instance.PixelartFont_Chinese;
                    }
                    
                    // Pins the size to the auto-size maximum and turns auto sizing off; for
                    // example, fontSizeMax 36 leaves a fixed size of 36.
                    if (textUI.enableAutoSizing) {
                        textUI.fontSize = textUI.fontSizeMax;
                        textUI.enableAutoSizing = false;
                    }

                    // Turns auto sizing back on after the pinning above, with a floor of 20.
                    if (FIX_FOR_START_PLAY) {
                        textUI.fontSizeMin = 20;
                        textUI.enableAutoSizing = true;
                    }
                }
                else if (japanese)
                {
                    textUI.font = SpritesHandler.Instance.PixelartFont_Japanese;
                    if (textUI.enableAutoSizing) {
                        textUI.fontSize = textUI.fontSizeMax;
                        textUI.enableAutoSizing = false;
                    }
                }
                else if (en)
                {
                    textUI.font = defaultFont;
                    if (textUI.enableAutoSizing) {
                        textUI.fontSize = textUI.fontSizeMax;
                        textUI.enableAutoSizing = false;
                    }
                }
                else if (polish)
                {
                    // Polish keeps the cached font, except that the three font names tested below
                    // are replaced by UnicodePixelFont.
                    textUI.font = defaultFont;
                    if (defaultFont.name.ToLower().Contains("fredt"))
                    {
                        textUI.font = SpritesHandler.Instance.UnicodePixelFont;
                    }
                    else if (defaultFont.name.ToLower().Contains("vinque"))
                    {
                        textUI.font = SpritesHandler.Instance.UnicodePixelFont;
                    }
                    else if (defaultFont.name.ToLower().Contains("alagard"))
                    {
                        textUI.font = SpritesHandler.Instance.UnicodePixelFont;
                    }

                    if (textUI.enableAutoSizing)
                    {
                        textUI.fontSize = textUI.fontSizeMax;
                        textUI.enableAutoSizing = false;
                    }
                }
                else
                {
                    // For other languages, only a font whose name contains "alagard" is replaced
                    // by UnicodePixelFont.
                    textUI.font = defaultFont;
                    if (defaultFont.name.ToLower().Contains("alagard"))
                    {
                        textUI.font = SpritesHandler.Instance.UnicodePixelFont;
                    }
                    if (textUI.enableAutoSizing) {
                        textUI.fontSize = textUI.fontSizeMax;
                        textUI.enableAutoSizing = false;
                    }
                }
                break;
            case FontChoice.Accessible:
                // Same name check as in the Default case. In Chinese mode, "numbers" and
                // "pixeltype" labels get the plain AccessibleFont instead of the Chinese one.
                if (china)
                {
                    if (!IGNORE_KEEP_DEFAULT_FONT) {
                        if (defaultFont.name.ToLower().Contains("numbers") || defaultFont.name.ToLower().Contains("pixeltype")) {
                            textUI.font = SpritesHandler.Instance.AccessibleFont;
                        }
                        else {
                            textUI.font = SpritesHandler.Instance.AccessibleFont_Chinese;
                        }
                    }
                    else {
                        textUI.font = SpritesHandler.Instance.AccessibleFont_Chinese;
                    }
                    
                }
                else if (japanese) {
                    textUI.font = SpritesHandler.Instance.AccessibleFont_Japanese;
                }
                else if (polish) {
                    textUI.font = SpritesHandler.Instance.AccessibleFont_UNICODE;
                }
                else {
                    
                    textUI.font = SpritesHandler.Instance.AccessibleFont;
                }

                // After this block auto sizing is off in every case, so the range setup below
                // always runs for Accessible.
                if (textUI.enableAutoSizing) {
                    textUI.fontSize = textUI.fontSizeMax;
                    textUI.enableAutoSizing = false;
                }

                // Rebuilds the mesh with the new font before fontSize is read to set the auto-size
                // range.
                textUI.ForceMeshUpdate();

                // Auto-sizes within six points below the current size; for example, fontSize 30
                // gives max 30 and min 24.
                if (!textUI.enableAutoSizing) {
                    textUI.fontSizeMax = textUI.fontSize;
                    textUI.fontSizeMin = textUI.fontSize - 6;
                    textUI.enableAutoSizing = true;
                }
                
                if (FIX_FOR_START_PLAY) {
                    textUI.fontSizeMin = 20;
                }
                break;
            case FontChoice.OpenDyslexic:
                // Unlike Accessible, this does not pin the size first. A label that is already
                // auto-sizing keeps its existing range.
                textUI.font = SpritesHandler.Instance.OpenDyslexic;
                textUI.ForceMeshUpdate();
                if (!textUI.enableAutoSizing) {
                    textUI.fontSizeMax = textUI.fontSize;
                    textUI.fontSizeMin = textUI.fontSize - 6;
                    textUI.enableAutoSizing = true;
                }
                
                if (FIX_FOR_START_PLAY) {
                    textUI.fontSizeMin = 20;
                }
                break;
            default:
                // Reached only for a FontChoice value outside the three cases. OnEnable catches
                // this and logs it as a warning.
                throw new ArgumentOutOfRangeException(nameof(choice), choice, null);
        }

        // Final clamp when ForceMinFontSize is on. For example, fontSize 10 becomes 12 with min
        // 12, and max is raised to 12 only if it was lower.
        if (OConfig.Instance.ForceMinFontSize && !IgnoreSpecialFontSizing && textUI.fontSize < 12) {
            textUI.fontSize = 12;
            textUI.fontSizeMin = 12;
            textUI.fontSizeMax = Mathf.Max(textUI.fontSizeMax, 12);
        }
    }


    /// <summary>
    /// Unity calls this when the component is added or reset in the editor. It links textUI to the
    /// label on the same GameObject.
    /// </summary>
    public void Reset() {
        if (textUI == null) {
            textUI = GetComponent<TextMeshProUGUI>();
        }
    }

    public void OnEnable() {
        // Runs on every enable so the label picks up font changes made while it was disabled.
        // Exceptions are logged rather than thrown out of OnEnable.
        try {
            SetFont(OConfig.Instance.font);
        } catch (Exception e) {
            Debug.LogWarning(e);
        }
    }

    public string Text {
        // Returns the requested string, not what is on screen.
        get {
            return assignedText;
        }
        set {
            assignedText = value;
            // When fitting is enabled, FitText writes the label. It is called a second time when
            // the first pass leaves the label showing "..".
            if (ALLOW_AUTO_FIT_TEXT && AutoFitText) {
                UIUtils.FitText(this, assignedText);
                if (textUI.text == "..") {
                    UIUtils.FitText(this, assignedText);
                }
            }
            else {
                Apply(assignedText);
            }
        }
    }

    public void Apply(string s) {
        // Null or empty input clears the label.
        if (s.IsNullOrEmpty()) {
            textUI.text = string.Empty;
        }
        else {
            var final = s;
            try {
                // Turns escape sequences into real characters; for example, the two characters
                // backslash and n become a newline. If the text has an escape that Regex.Unescape
                // rejects, the error is logged and the raw string is shown instead.
                final = Regex.Unescape(s);
            } catch (Exception ex) {
                Debug.LogError(ex);
            }
            // Skips the assignment when nothing would change.
            if (!textUI.text.Equals(final)) {
                textUI.text = final;
                textUI.text = final;
            }
        }
    }

    public void Update() {
        // Runs each frame only when both the global and the per-label fit switches are on.
        if (!ALLOW_AUTO_FIT_TEXT) return;
        
        if (!AutoFitText) return;

        // Re-fits whenever the displayed text no longer matches the requested string, for example
        // after other code has written textUI.text directly.
        if (assignedText.Exists() && textUI.text != assignedText) {
            if (verbose) {
                Debug.LogError("Re-assigning text '" + assignedText + "' to text UI " + name, this);
            }
            UIUtils.FitText(this, assignedText);
        }
    }

    public Color color {
        get { return textUI.color; }
        set { textUI.color = value; }
    }

    /// <summary>
    /// Toggles only the label component, not the GameObject, so coroutines on this component keep
    /// running while the text is hidden.
    /// </summary>
    public void Show() {
        if (!textUI.enabled) {
            textUI.enabled = true;
        }
    }

    public void Hide() {
        if (textUI.enabled) {
            textUI.enabled = false;
        }
    }

    public void ForceMeshUpdate()
    {
        textUI.ForceMeshUpdate();
    }

    /// <summary>
    /// Gets the localization component on first use. It returns early when the key has not changed,
    /// so Trigger runs only on a real change.
    /// </summary>
    public void SetKey(string key) {
        if (uguiLoc.isNull) {
            uguiLoc.Set(GetComponent<Cat.Localization.uGUILocalization>());
        }

        if (uguiLoc.reference.key.Equals(key)) return;
        uguiLoc.reference.key = key;
        uguiLoc.reference.Trigger();
    }

    /// <summary>
    /// Characters per second for the reveal, read again on every access. Used as 1 /
    /// (completionSpeed * delayTime) in the reveal loop.
    /// </summary>
    private static float completionSpeed => OConfig.Instance.ActualTextSpeed;

    /// <summary>
    /// Waited once before the reveal, and only when InstantText is on.
    /// </summary>
    private static float startDelay => GConfig.I.AnimatedTextStartDelay;

    /// <summary>
    /// The running coroutine sees this on its next step and sets the reveal count to the full
    /// character count.
    /// </summary>
    public void CompleteText() {
        isVisibilityCompleted = true;
    }

    public bool IsCompleted() {
        return isVisibilityCompleted;
    }

    /// <summary>
    /// Same as the overload below, using white as the base colour.
    /// </summary>
    public void AnimateText(string newTxt, TextBoxType textBoxType = TextBoxType.InGameCharacter) {
        AnimateText(newTxt, Color.white, textBoxType);
    }

    public void AnimateText(string newTxt, Color baseLightColor, TextBoxType textBoxType = TextBoxType.InGameCharacter) {
        this.textBoxType = textBoxType;
        // Asian languages, and Polish with a non-Default font, are not animated. The listed tag
        // strings are removed literally and the text is shown at once.
        if (OConfig.Instance.IsAsianLanguage || (OConfig.Instance.IsPolish && OConfig.Instance.font != FontChoice.Default)) {
            textUI.color = baseLightColor;
            newTxt = newTxt.Replace("[b]", "");
            newTxt = newTxt.Replace("[t]", "");
            newTxt = newTxt.Replace("[h]", "");
            newTxt = newTxt.Replace("[w]", "");
            newTxt = newTxt.Replace("[g]", "");
            newTxt = newTxt.Replace("[r]", "");
            newTxt = newTxt.Replace("[]", "");
            Apply(newTxt);
            return;
        }
        
        // Stops every coroutine on this component, including any earlier AnimateTextCO.
        StopAllCoroutines();
        
        
        if (string.IsNullOrEmpty(newTxt)) {
            Apply(newTxt);
            return;
        }
        
        // Unity cannot start a coroutine on an inactive GameObject, so inactive labels show the
        // text at once instead.
        if (gameObject.activeInHierarchy) {
            Apply(string.Empty);
            // Releases the earlier handle before a new one is stored in the same field.
            if (animTextCO != null) {
                StopCoroutine(animTextCO);
                animTextCO = null;
            }
            animTextCO = StartCoroutine(AnimateTextCO(newTxt, baseLightColor));
        }
        else {
            textUI.color = baseLightColor;
            // Removes tags of up to one character between brackets; for example, "[r]Hi[]" becomes
            // "Hi".
            Apply(Regex.Replace(newTxt, @"\[.?\]", ""));
        }
    }

    private IEnumerator AnimateTextCO(string newTxt, Color baseLightColor) {
        isVisibilityCompleted = false;
        // Stays true unless a motion tag (r, g, w, h or t) is found. Colour-only tags 0 to 3 leave
        // it true, so the loop can end after completion.
        var stopOnCompletion = true;
        Color startColor = baseLightColor;
        textUI.color = baseLightColor;
        // The label is moved 1000 units right and taken out of layout while its mesh is built, so
        // the half-built text stays off-screen. Both are restored once TextIsReady passes.
        var startPos = transform.localPosition;

        var le = this.GetOrAddComponent<LayoutElement>();
        le.ignoreLayout = true;
        
        transform.localPosition = Vector3.right * 1000;

        TMP_TextInfo textInfo = textUI.textInfo;
        string text = newTxt;
        
        Apply(string.Empty);

        
        // In the tutorial scene, three keywords are wrapped in colour tags: Threat gets [1],
        // Danger gets [0] and Defense gets [3].
        if (Config.IN_TUTORIAL_SCENE)
        {
            text = text.Replace("Threat", "[1]Threat[]");    
            text = text.Replace("Danger", "[0]Danger[]");    
            text = text.Replace("Defense", "[3]Defense[]");
        }

        // Removes the tags and records the ranges they cover. "[x]" removes three characters and
        // marks the start; "[]" removes two and marks the end as the character before it. For
        // example, "a[r]bc[]d" becomes "abcd" with an 'r' word covering indices 1 to 2. Indices
        // refer to the string with tags removed.
        var words = new List<WordInfo>();
        var currentWord = new WordInfo();
        for (int i = 0; i < text.Length; i++) {
            if (text[i] != '[') continue;
            if (text[i + 1] == ']') {
                currentWord.endCharIndex = i - 1;
                text = text.Remove(i, 2);
                i--;
                words.Add(currentWord);
                // A fresh WordInfo starts after each closing tag. An opening tag with no closing
                // "[]" is never added to words.
                currentWord = new WordInfo();
                continue;
            }
            currentWord.effect = text[i+1];
            text = text.Remove(i, 3);
            currentWord.startCharIndex = i;
            i--;
        }

        var invisible = new Color(1, 1, 1, 0);
        if (textBoxType == TextBoxType.ElderNarrator && OConfig.Instance.font == FontChoice.Default && !OConfig.Instance.IsAsianLanguage)
        {
            // Narrator drop cap: the first character gets its own colour, font and size, and the
            // rest is raised by 0.7em with a fixed line height.
            string firstLetter = string.Format("<color=#ac3232><font=\"FREDT___32\"><size=32>{0}</size></voffset></font></color>", text[0]);
            string rest = "<voffset=0.7em><line-height=15>" + text.Substring(1, text.Length - 1)+"</voffset></line-height>";
            string newText = firstLetter + rest;
            text = newText;
        }
        
        Apply(text);
        
        // Rebuilds the mesh so textInfo holds character and vertex data for the text just applied.
        textUI.ForceMeshUpdate();
        textUI.color = Color.white;

        // Picks the material from the second character (index 1), and the base colours below come
        // only from that material's mesh.
        int materialIndex = textInfo.characterInfo[1].materialReferenceIndex;
        var baseColor = new Color32((byte)(baseLightColor.r * 255), (byte) (baseLightColor.g * 255), (byte) (baseLightColor.b * 255), (byte) (255));
        baseColor = new Color32(baseColor.r, baseColor.g, baseColor.b, (byte) 255);
        // Copies that mesh's vertex colours with alpha forced to 255. These are the resting
        // colours for each vertex, indexed by vertexIndex; effect tags overwrite them later.
        var baseColors = textInfo.meshInfo[materialIndex].colors32.Clone() as Color32[];
        for (int i = 0; i < baseColors.Length; i++) {
            baseColors[i] = new Color32(baseColors[i].r, baseColors[i].g, baseColors[i].b, 255);
        }

        // Per-character effect offsets, indexed by character. The wait loop re-applies them
        // between reveal steps.
        Vector2[] deltas = new Vector2[baseColors.Length];
        // Compares the byte-rounded, fully opaque colour with the original. Color.white gives
        // true; a colour with partial alpha gives false, and the effects then pick the second
        // colour of each pair.
        bool baseIsLight = baseColor == baseLightColor;
        if (!OConfig.Instance.IsAsianLanguage)
        {
            // Non-Asian text is hidden as a whole while the layout settles.
            textUI.color = invisible;
        }

        // Polls at the end of each frame until TextAnimationUtils.TextIsReady accepts the text
        // info.
        while (!TextAnimationUtils.TextIsReady(textUI.textInfo)) {
            yield return new WaitForEndOfFrame();
            
        }
        
        transform.localPosition = startPos;
        le.ignoreLayout = false;
        // Waits one frame after moving the label back before firing onTextReady.
        yield return null;
        
        onTextReady.Trigger();
        
        textUI.color = startColor;

        // Captures the characters TextMeshPro actually laid out, so punctuation pauses follow what
        // is rendered.
        char[] chars = new char[textUI.textInfo.characterCount];
        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = textUI.textInfo.characterInfo[i].character;
        }
        
        Vector3[] startVertexPositions = null, v0pos = null;
        // Fills both arrays by reference. The offsets set below are measured from
        // startVertexPositions, and v0pos[0] is the reference for posShift.
        TextAnimationUtils.GetStartVertexPositions(textUI.textInfo, ref startVertexPositions, ref v0pos);

        float[] timings = new float[chars.Length];
        
        Vector3 v0pos_start = v0pos[0];
        int nextCharIndex = 0;

        bool AUTO_SCROLL_OVERFLOW = true;
        int overflow = 0;

        if (AUTO_SCROLL_OVERFLOW) {
            // Removes leading characters one at a time until nothing is cut off, capped at the
            // text length. For example, 120 characters that fit after removing 20 leave overflow
            // at 20. The full text is then applied again.
            while (textUI.isTextTruncated && (overflow < text.Length)) {
                Apply(text.Remove(0, ++overflow));
                textUI.ForceMeshUpdate();
            }
            Apply(text);
            textUI.ForceMeshUpdate();
        }
        
        // Every character starts invisible, and the reveal loop below makes them visible one by
        // one.
        for (int i = 0; i < chars.Length; i++) {
            TextAnimationUtils.SetCharColor(textUI, textInfo, i, invisible);
        }
        TextAnimationUtils.ApplyCharColor(textUI);
        
        if (OConfig.Instance.InstantText) {
            yield return new WaitForSeconds(startDelay);
        }

        float completionDelay = 0;
        int maxCharIndex = 0;

        // Reads the string back from the label so the reveal and scroll code use exactly what was
        // applied.
        text = textUI.text;
        
        // Each pass reveals one or more characters, runs the effects, then waits out the time
        // those characters were given.
        while (true) {
            if (textBoxType != TextBoxType.ElderNarrator) {
                // The extra true argument is passed only for character 0 of non-narrator text.
                TextAnimationUtils.SetCharColor(textUI, textInfo, 0, baseColors[0], true);
            }
            Vector3 Qv0pos_now = textInfo.meshInfo[textInfo.characterInfo[0].materialReferenceIndex].vertices[0];
            // How far character 0's first vertex has moved from where it was measured. The 'r'
            // effect adds this to its offsets.
            Vector3 posShift = Qv0pos_now - v0pos_start;

            float secs = 0;

            // Adds character delays until they cover at least one frame. For example, at speed 200
            // with letters (0.005 s each) and a 0.016 s frame, four characters appear in one pass.
            while (secs < Time.deltaTime) {
                // The pause depends on the next character to be revealed, clamped so an index past
                // the end uses the last character.
                char c = chars[Mathf.Clamp(nextCharIndex, 0, chars.Length - 1)];
                float delayTime;
                // Commas and apostrophes are checked before other punctuation. A larger factor
                // means a shorter pause; for example, a factor of 0.25 at speed 40 gives
                // 1/(40*0.25) = 0.1 s.
                if (c == ',' || c == '\'') {
                    delayTime = GConfig.I.CommaCharSpeed;
                }
                else if (char.IsPunctuation(c)) {
                    delayTime = GConfig.I.PunctuationCharSpeed;
                }
                else if (char.IsSeparator(c)) {
                    delayTime = GConfig.I.SeparatorCharSpeed;
                }
                else if (char.IsLetterOrDigit(c)) {
                    delayTime = 1f;
                }
                else {
                    delayTime = 1f;
                }
                
                
                secs += 1f / (completionSpeed * delayTime);
                maxCharIndex++;
                int max = textInfo.characterCount;
                maxCharIndex = Mathf.Min(max, maxCharIndex);
                // After CompleteText, the next pass reveals everything at once.
                if (isVisibilityCompleted) {
                    maxCharIndex = max;
                }
                nextCharIndex = maxCharIndex;
                // Once every character is shown, the flag is set so the completion timer below can
                // start.
                if (maxCharIndex >= max) {
                    isVisibilityCompleted = true;
                    maxCharIndex = max;
                }
            }

            if (AUTO_SCROLL_OVERFLOW) {
                // After the reveal passes the visible area, shows a sliding window of the text
                // that still fits. For example, 120 characters with overflow 20 fit 100; at
                // maxCharIndex 110 the shown text is Substring(10, 100).
                int insideRectCount = text.Length - overflow;
                if (overflow > 0 && maxCharIndex >= insideRectCount) {
                    int offset = maxCharIndex - insideRectCount;
                    Apply(text.Substring(offset, insideRectCount));
                    textUI.ForceMeshUpdate();
                }
            }

            // Revealed characters flash Mandy for 0.1 s, then Twine until 0.2 s, then their base
            // colour. They rise into place as Lerp(-10, 0, t*10) cast to int; at t = 0.05 that is
            // -5, and from t = 0.1 on it is 0. Character 0 is not handled here.
            for (int i = 0; i < maxCharIndex; i++) {// index === offset
                int vertexIndex = textInfo.characterInfo[i].vertexIndex;
                TextAnimationUtils.SetCharColor(textUI, textInfo, i, baseColors[vertexIndex]);
                if (i > 0 && i < timings.Length) {
                    timings[i] += Time.deltaTime;
                    if (timings[i] < .1f) {
                        TextAnimationUtils.SetCharColor(textUI, textInfo, i, ColorHelper.Mandy);
                    }
                    else if (timings[i] < .2f) {
                        TextAnimationUtils.SetCharColor(textUI, textInfo, i, ColorHelper.Twine);
                    }
                    else {
                        TextAnimationUtils.SetCharColor(textUI, textInfo, i, baseColors[vertexIndex]);
                    }
                    
                    float xOffset = 0;
                    float yOffset = (int)Mathf.Lerp(-10, 0, timings[i] * 10);
                    
                    TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, i, xOffset, yOffset);
                }
            }

            // Everything past the reveal point is kept invisible.
            for (int i = maxCharIndex; i < text.Length; i++) { // index === offset
                TextAnimationUtils.SetCharColor(textUI, textInfo, i, invisible);
            }

            // Narrator layout: the drop cap stays Mandy, and characters whose lineNumber is 1 move
            // right by the drop cap's width, so they line up beside the large first letter.
            if (textBoxType == TextBoxType.ElderNarrator && OConfig.Instance.font == FontChoice.Default && !OConfig.Instance.IsAsianLanguage) {
                TextAnimationUtils.SetCharColor(textUI, textInfo, 0, ColorHelper.Mandy, true);
                for (int i = 1; i < text.Length; i++) {
                    bool line1 = textInfo.characterInfo[i].lineNumber == 1;
                    Vector3 localPos = textInfo.characterInfo[0].vertex_BR.position - textInfo.characterInfo[0].vertex_BL.position;
                    if (line1) {
                        TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, i, localPos.x, 0);
                    }
                }
            }

            // Effects reach only characters already revealed. The motion tags write their colour
            // into baseColors, so the fade ends on that colour, and store their offsets in deltas
            // for the wait loop.
            for (int i = 0; i < words.Count; i++) {
                WordInfo word = words[i];
                switch (word.effect) {
                    case 'r':
                        stopOnCompletion = false;
                        for (int j = word.startCharIndex; j <= word.endCharIndex; j++) {
                            if (j > maxCharIndex)
                                break;
                            float j1 = 2.0f;
                            float qq = 10;
                            float xO = posShift.x;
                            // Sine bob of about 2 units, phase-shifted by PI/4 per character, plus
                            // posShift. The colour cycles through seven steps at five steps per
                            // second; for example, j = 2 at Time.time 1.0 gives (2+5)%7 = 0, which
                            // is Plum on a light base.
                            float yO = posShift.y + j1 * (-.5f + Mathf.Sin((qq * Time.time) + j * Mathf.PI / 4f));
                            TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, j, xO, yO);
                            Color color = Color.white;
                            float fx = 5;
                            int i1 = (j + (int)(Time.time * fx)) % 7;
                            switch (i1) {
                                case 6:
                                    color = baseIsLight ? ColorHelper.Mandy : ColorHelper.Mandy;
                                    break;
                                case 5:
                                    color = baseIsLight ? ColorHelper.TahitiGold : ColorHelper.Rope;
                                    break;
                                case 4:
                                    color = baseIsLight ? ColorHelper.GoldenFizz : ColorHelper.ElfGreen;
                                    break;
                                case 3:
                                    color = baseIsLight ? ColorHelper.Atlantis : ColorHelper.Dell;
                                    break;
                                case 2:
                                    color = baseIsLight ? ColorHelper.RoyalBlue : ColorHelper.DeepKoamaru;
                                    break;
                                case 1:
                                    color = baseIsLight ? ColorHelper.Clairvoyant : ColorHelper.Clairvoyant;
                                    break;
                                case 0:
                                    color = baseIsLight ? ColorHelper.Plum : ColorHelper.Mandy;
                                    break;
                            }
                            TextAnimationUtils.SetCharColor(textUI, textInfo, j, color);


                            int vertexIndex = textInfo.characterInfo[j].vertexIndex;
                            baseColors[vertexIndex] = color;


                            deltas[j] = new Vector2(xO, yO);
                        }
                                             
                        break;
                    case 'g':
                        stopOnCompletion = false;
                        for (int u = word.startCharIndex; u <= word.endCharIndex; u++) {
                            if (u > maxCharIndex)
                                break;
                            float f1 = 2.0f;
                            float qf = 10;
                            // Moves each character around a small circle, using cos for x and sin
                            // for y with the same phase. The colour index is scrambled by *123 %17
                            // %7, so neighbouring characters flicker in different greys.
                            float fgx = f1 * (-.5f + Mathf.Cos((qf * Time.time) + u * Mathf.PI / 4f));
                            float fgy = f1 * (-.5f + Mathf.Sin((qf * Time.time) + u * Mathf.PI / 4f));
                            
                            TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, u, fgx, fgy);
                            float fx = 5 + 2.5f * Mathf.Sin(Time.deltaTime);
                            Color color = Color.white;
                            int i1 = (u + (int)(Time.time * fx)) * 123 % 17 % 7;
                            switch (i1) {
                                case 6:
                                         color = baseIsLight ? ColorHelper.White : ColorHelper.Black;
                                         break;
                                     case 5:
                                         color = baseIsLight ? ColorHelper.Heather : ColorHelper.SmokeyAsh;
                                         break;
                                     case 4:
                                         color = baseIsLight ? ColorHelper.Topaz : ColorHelper.Topaz;
                                         break;
                                     case 3:
                                         color = baseIsLight ? ColorHelper.Black : ColorHelper.White;
                                         break;
                                     case 2:
                                         color = baseIsLight ? ColorHelper.Heather : ColorHelper.SmokeyAsh;
                                         break;
                                     case 1:
                                         color = baseIsLight ? ColorHelper.White : ColorHelper.Black;
                                         break;
                                     case 0:
                                         color = baseIsLight ? ColorHelper.DimGray : ColorHelper.DimGray;
                                         break;
                            }
                            TextAnimationUtils.SetCharColor(textUI, textInfo, u, color);

                            int vertexIndex = textInfo.characterInfo[u].vertexIndex;
                            baseColors[vertexIndex] = color;


                            deltas[u] = new Vector2(fgx, fgy);
                        }
                                             
                        break;
                    case 'w':
                        stopOnCompletion = false;
                        for (int q = word.startCharIndex; q <= word.endCharIndex; q++) {
                            if (q > maxCharIndex)
                                break;
                            float aa = 2.0f;
                            float o = 10;
                            float xO = 0;
                            // Vertical-only wave with the same phase step as 'r', cycling through
                            // the blue pair colours.
                            float yO = aa * (-.5f + Mathf.Sin((o * Time.time) + q * Mathf.PI / 4f));
                            TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, q, xO, yO);
                            float fx = 5;
                            Color color = Color.white;
                            int i1 = (q + (int)(Time.time * fx)) % 7;
                            switch (i1) {
                                case 6:
                                    color = baseIsLight ? ColorHelper.Cornflower : ColorHelper.Cornflower;
                                    break;
                                case 5:
                                    color = baseIsLight ? ColorHelper.Viking : ColorHelper.DeepKoamaru;
                                    break;
                                case 4:
                                    color = baseIsLight ? ColorHelper.LightSteelBlue : ColorHelper.VeniceBlue;
                                    break;
                                case 3:
                                    color = baseIsLight ? ColorHelper.Viking : ColorHelper.DeepKoamaru;
                                    break;
                                case 2:
                                    color = baseIsLight ? ColorHelper.Cornflower : ColorHelper.Cornflower;
                                    break;
                                case 1:
                                    color = baseIsLight ? ColorHelper.Viking : ColorHelper.DeepKoamaru;
                                    break;
                                case 0:
                                    color = baseIsLight ? ColorHelper.LightSteelBlue : ColorHelper.VeniceBlue;
                                    break;
                            }
                            TextAnimationUtils.SetCharColor(textUI, textInfo, q, color);


                            int vertexIndex = textInfo.characterInfo[q].vertexIndex;
                            baseColors[vertexIndex] = color;


                            deltas[q] = new Vector2(xO, yO);
                        }
                                             
                        break;
                    case 'h':
                        stopOnCompletion = false;
                        for (int u = word.startCharIndex; u <= word.endCharIndex; u++) {
                            if (u > maxCharIndex)
                                break;
                            float k1 = 1.0f;
                            float l = 10;
                            float xO = 0;
                            // Every character in the range bounces together: 2*|sin - 0.5| spans 0
                            // to 3 units, with one fixed highlight colour.
                            float yO = k1 * 2f * Mathf.Abs(-.5f + Mathf.Sin(l * Time.time));
                            TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, u, xO, yO);
                            Color color = baseIsLight ? ColorHelper.GoldenFizz : ColorHelper.RoyalBlue;
                            TextAnimationUtils.SetCharColor(textUI, textInfo, u, color);
                        

                            int vertexIndex = textInfo.characterInfo[u].vertexIndex;
                            baseColors[vertexIndex] = color;
                        

                            deltas[u] = new Vector2(xO, yO);
                        }
                                             
                        break;
                    case 't':
                        stopOnCompletion = false;
                        for (int q = word.startCharIndex; q <= word.endCharIndex; q++) {
                            if (q > maxCharIndex)
                                break;
                            float p1 = 1.0f;
                            float n2 = 10;
                            // The hashed index sets each character's phase, giving a 1-unit shake
                            // around a circle, in Mandy.
                            int i1 = (q + (int)(Time.time * n2)) * 123 % 17;
                            float xO = p1 * (-.5f + Mathf.Cos((n2 * Time.time) + i1 * Mathf.PI / 4f));
                            float yO = p1 * (-.5f + Mathf.Sin((n2 * Time.time) + i1 * Mathf.PI / 4f));
                            TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, q, xO, yO);
                            Color color = baseIsLight ? ColorHelper.Mandy : ColorHelper.Mandy;
                            TextAnimationUtils.SetCharColor(textUI, textInfo, q, color);


                            int vertexIndex = textInfo.characterInfo[q].vertexIndex;
                            baseColors[vertexIndex] = color;


                            deltas[q] = new Vector2(xO, yO);
                        }
                        break;
                    // Tags 0 to 3 only recolour the revealed part of their range. They set no
                    // offsets, do not write to baseColors and leave stopOnCompletion unchanged.
                    case '0':
                        for (int q = word.startCharIndex; q <= word.endCharIndex; q++) {
                            if (q > maxCharIndex)
                                break;
                            TextAnimationUtils.SetCharColor(textUI, textInfo, q, ColorHelper.Plum);
                        }

                        break;
                    case '1':
                        for (int q = word.startCharIndex; q <= word.endCharIndex; q++) {
                            if (q > maxCharIndex)
                                break;
                            TextAnimationUtils.SetCharColor(textUI, textInfo, q, ColorHelper.GoldenFizz);
                        }

                        break;
                    case '2':
                        for (int q = word.startCharIndex; q <= word.endCharIndex; q++) {
                            if (q > maxCharIndex)
                                break;
                            TextAnimationUtils.SetCharColor(textUI, textInfo, q, ColorHelper.Atlantis);
                        }

                        break;
                    case '3':
                        for (int q = word.startCharIndex; q <= word.endCharIndex; q++) {
                            if (q > maxCharIndex)
                                break;
                            TextAnimationUtils.SetCharColor(textUI, textInfo, q, ColorHelper.Viking);
                        }

                        break;
                }
            }
            
            // Pushes this pass's colours and vertex positions to the mesh in one update.
            TextAnimationUtils.ApplyCharColor(textUI);
            TextAnimationUtils.ApplyVertexPositions(textUI);

            // Spends the time given to this pass's characters redrawing every frame. The fade and
            // rise keep advancing, while effect offsets stay at the values saved in deltas.
            float wait = secs;

            while (wait > 0) {
                var secondchar = textInfo.characterInfo[0].vertex_BR.position - textInfo.characterInfo[0].vertex_BL.position;
                wait -= Time.deltaTime;
                for (int i = 0; i < maxCharIndex; i++) { // index === offset
                    int vertexIndex = textInfo.characterInfo[i].vertexIndex;
                    if (i > 0 && i < timings.Length) {
                        timings[i] += Time.deltaTime;
                        if (timings[i] < .1f) {
                            TextAnimationUtils.SetCharColor(textUI, textInfo, i, ColorHelper.Mandy);
                        }
                        else if (timings[i] < .2f) {
                            TextAnimationUtils.SetCharColor(textUI, textInfo, i, ColorHelper.Twine);
                        }
                        else {
                            TextAnimationUtils.SetCharColor(textUI, textInfo, i, baseColors[vertexIndex]);
                        }
                        
                        float xOffset = 0 + deltas[i].x;
                        float yOffset = deltas[i].y + (int)Mathf.Lerp(-10, 0, timings[i] * 10);
                        
                        TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, i, xOffset, yOffset);
                    }

                    if (textBoxType == TextBoxType.ElderNarrator && OConfig.Instance.font == FontChoice.Default && !OConfig.Instance.IsAsianLanguage && textInfo.characterInfo[i].lineNumber == 1) {
                        TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, i, secondchar.x, 0);
                    }
                }
                TextAnimationUtils.ApplyCharColor(textUI);
                TextAnimationUtils.ApplyVertexPositions(textUI);
                yield return null;
            }

            // With no motion tags, the loop ends once completionDelay, which grows by one
            // deltaTime per pass, exceeds 0.5 s after everything is shown. Any motion tag keeps
            // the coroutine running until StopAllCoroutines or a new AnimateText call stops it.
            if (isVisibilityCompleted && stopOnCompletion) {
                completionDelay += Time.deltaTime;
                if (completionDelay > .5f) {
                    break;
                }
            }
        }
    }
}
