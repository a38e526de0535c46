/*
 * Builds a language picker with a back button and one button per code returned by
 * Language.GetLanguages, each showing its native name in a matching font. Pressing a language
 * switches Language, stores both fonts on Main, notifies Main and returns to the main menu at
 * once. The back button, and the back event while the page is on stage, also return to the main
 * menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguagePage : MenuPage
{
    /// <summary>
    /// Maps a language code's text to the native name shown on its button. For a code with no
    /// entry, TryGetValue sets the name to null and the loop skips that code.
    /// </summary>
    private Dictionary<string, string> languages = new Dictionary<string, string>();

    public LanguagePage() : base()
    {
        // When the screen is wider than the splash background, the back button moves inward by
        // half the difference; for example, a 1280 screen with a 1024 background gives 128.
        float buttonx = 0.0f;
        if (Futile.screen.width > Main.Instance.Splashbg.width)
        {
            buttonx = (Futile.screen.width - Main.Instance.Splashbg.width) / 2;
        }

        languages.Add(LanguageCode.EN.ToString(), "English");
        languages.Add(LanguageCode.FR.ToString(), "Français");
        languages.Add(LanguageCode.DE.ToString(), "Deutsch");
        languages.Add(LanguageCode.NL.ToString(), "Nederlands");
        languages.Add(LanguageCode.ES.ToString(), "Español");
        languages.Add(LanguageCode.PT.ToString(), "Português");
        languages.Add(LanguageCode.IT.ToString(), "Italiano");
        languages.Add(LanguageCode.RU.ToString(), "Русский");
        languages.Add(LanguageCode.JA.ToString(), "日本の");

        StdButton button = new StdButton(Language.Get("Back"));
        button.SignalRelease += delegate(FButton b) {
            OnBtnBack();
        };

        button.SetPosition(buttonx + button.GetWidth() / 2.0f, Futile.screen.height - button.GetHeight() / 2.0f);

        AddChild(button);
        focuslist.Add(button);

        int index = 0;
        // Buttons fill columns of five from the top, each 1/6 of the screen height lower than the
        // last. The first column sits a fifth of the screen width left of centre, and each later
        // column a fifth further right, scaled by SpriteScale.
        int currentx = (int)(-(Futile.screen.width / 5.0f));

        foreach(string code in Language.GetLanguages())
        {
            // Per-iteration locals, so each release handler captures its own code and fonts.
            string curlang = code;

            string language = code;
            languages.TryGetValue(code, out language);

            string font = "BangersFW";
            string alternatefont = "VAGRoundedBT";
            // Russian, Japanese and both Chinese codes use one font for main and alternate text;
            // every other language keeps the defaults.
            if (code == LanguageCode.RU.ToString())
            {
                font = "Arial Narrow";
                alternatefont = "Arial Narrow";
            }
            else if (code == LanguageCode.JA.ToString() || code == LanguageCode.ZH.ToString() || code == LanguageCode.ZH_TW.ToString())
            {
                font = "tetsubingothic";
                alternatefont = "tetsubingothic";
            }

            if(language == null)
            {
                continue;
            }

            StdButton langButton = new StdButton(language, "btnNormal.png", "btnClicked.png", font, new Color(0.96862745f, 0.79607844f, 0.5176471f), 32);
            
            langButton.SignalRelease += delegate(FButton b) {
                Language.SwitchLanguage(curlang);
                Main.Instance.MainFont = font;
                Main.Instance.AlternateFont = alternatefont;
                Main.Instance.LanguageChanged();
                Main.Instance.GoToPage(Main.Instance.Mainmenupage, PageTransitionType.Immediate);
            };

            langButton.SetPosition(Futile.screen.halfWidth + currentx * Main.Instance.SpriteScale, Futile.screen.height - (index + 1) * (Futile.screen.height / 6.0f));

            AddChild(langButton);
            index++;

            // After the fifth button in a column, index resets and the next button starts a new
            // column at the top.
            if (index == 5)
            {
                currentx += (int)(Futile.screen.width / 5.0f);
                index = 0;
            }
            // Focus order is the back button first, then the languages in the order they were
            // placed.
            focuslist.Add(langButton);
        
        }
        
    }

    void OnBtnBack()
    {
        Main.Instance.GoToPage(Main.Instance.Mainmenupage, PageTransitionType.Immediate);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The back event is attached only while the page is on stage, and it is removed before the
        // base teardown runs.
        EventManager.Instance.OnBack += OnBtnBack;
    }

    public override void HandleRemovedFromStage()
    {
        EventManager.Instance.OnBack -= OnBtnBack;
        base.HandleRemovedFromStage();
    }
}
