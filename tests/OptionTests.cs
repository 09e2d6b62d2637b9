/*
 * Works the title screen's option window by clicks and checks what reaches the sound manager,
 * localization, player prefs and the dialog's typewriter. OpenOptions starts the title, optionally
 * with a data folder, and opens a sub menu. ChooseLanguage switches to the gameplay sub menu to
 * pick a language. Applied settings are expected to last across a restart that uses the same
 * folder, while closing without applying restores the earlier values.
 */
using UnityEngine;
using Xunit;

public class OptionTests
{
	static SoundManager Sound => SoundManager.Instance;

	/// <summary>The title's option window, at one of its sub menus.</summary>
	static void OpenOptions(string subMenu, string data = null)
	{
		TestGame.StartTitle(data);
		TestGame.Click("OptionButton");
		TestGame.Click(subMenu);
	}

	static void ChooseLanguage(string language)
	{
		TestGame.Click("Sub_GamePlay");
		TestGame.Click("languageList");
		TestGame.Click(language);
	}

	[Fact]
	public void AppliedVolumeAndLanguageStayAfterARestart()
	{
		// A new data folder is passed to both title starts, so the second start reads only what
		// the first one applied.
		string data = TestGame.NewDataFolder();
		OpenOptions("Sub_Sound", data);
		// One click on the slider sets the sound volume to 0.5, which the next line checks.
		TestGame.Click("soundSlider");
		Assert.Equal(0.5f, Sound.sounds[0].volume);
		ChooseLanguage("German");
		Assert.Contains("ApplyButton: Übernehmen", GameHost.Show());
		TestGame.Click("ApplyButton");
		TestGame.Click("CloseMenuButton");
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("volume_sound"));
		Assert.Equal("German", PlayerPrefs.GetString("Language"));

		OpenOptions("Sub_GamePlay", data);
		Assert.Equal("German", Localization.language);
		Assert.Equal(0.5f, Sound.sounds[0].volume);
		Assert.Contains("Caption: Sprache", GameHost.Show());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheFirstOpeningReadsNormalSpeedsAndASoundApplyKeepsThem()
	{
		OpenOptions("Sub_Sound");
		MainMenu_Options options = Object.FindObjectOfType<MainMenu_Options>();
		// A first opening reads 0.5 on both speed sliders and 1 on vibration. Applying from the
		// sound menu must still save the battle speed and leave the dialog typing at 60 characters
		// per second.
		Assert.Equal(0.5f, options.battleSpeedSlider.value);
		Assert.Equal(0.5f, options.dialogSpeedSlider.value);
		Assert.Equal(1f, options.joypadVibSlider.value);
		TestGame.Click("soundSlider");
		TestGame.Click("ApplyButton");
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("battleSpeed"));
		Assert.Equal(60, UIManager.Instance.dialog.talkLabel.GetComponent<TypewriterEffect>().charsPerSecond);
	}

	[Fact]
	public void DefaultsComeBackAndAClosedWindowCancelsWhatWasNotApplied()
	{
		OpenOptions("Sub_Sound");
		Assert.True(Screen.fullScreen);
		TestGame.Click("soundSlider");
		TestGame.Click("DefaultSound");
		Assert.Equal(1f, Sound.sounds[0].volume);
		Assert.Equal(1f, Object.FindObjectOfType<MainMenu_Options>().soundSlider.value);

		TestGame.Click("musicSlider");
		ChooseLanguage("Korean");
		Assert.Equal(0.5f, Sound.music.volume);
		// Closing without applying must restore the music volume to 1, keep English and write no
		// music key.
		TestGame.Click("CloseMenuButton");
		Assert.Equal(1f, Sound.music.volume);
		Assert.Equal("English", Localization.language);
		Assert.False(PlayerPrefs.HasKey("volume_music"));
	}

	[Fact]
	public void ASceneChangePlaysThatScenesMusic()
	{
		TestGame.StartTitle();
		GameManager.Instance.CreateHero(GameManager.Instance.heroDB[0], 1, 0, "Aria");
		GameManager.Instance.ChangeScene("Town", false, false);
		GameHost.Wait(3f);
		Assert.Equal("Town", Sound.music.clip.name);
		Assert.True(Sound.music.isPlaying);
	}
}
