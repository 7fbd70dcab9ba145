/*
 * Checks the splash and menu buttons by sending them OnMouseEnter, OnMouseExit and OnMouseUp
 * directly and by pressing keys through EngineHost. The assertions cover material colour and
 * texture, the loaded level, PlayerPrefs, AudioListener, played clips and the JavaScript passed to
 * the host. Button builds a shape with a BoxCollider and the button component. Each test sets
 * textures and clips, then runs one frame so the button's start-up runs before any interaction.
 */
using UnityEngine;
using Xunit;

public class SplashTests
{
	/// <summary>
	/// Assertions compare these by reference with Assert.Same, so what matters is which object each
	/// one is, not its contents.
	/// </summary>
	static readonly Texture Up = new Texture2D(64, 32), Over = new Texture2D(64, 32), Muted = new Texture2D(32, 32);
	static readonly AudioClip Hover = new AudioClip(), Beep = new AudioClip();

	static T Button<T>(Transform parent = null) where T : MonoBehaviour
	{
		GameObject go = ArenaLevel.Shape(typeof(T).Name, parent, Vector3.zero);
		go.AddComponent(typeof(BoxCollider));
		return (T)go.AddComponent(typeof(T));
	}

	static splash_btn_FullVersion Sponsor(Texture over)
	{
		splash_btn_FullVersion b = Button<splash_btn_FullVersion>();
		b.btnTexture = Up;
		b.btnTextureOV = over;
		b.soundhover = Hover;
		b.beep = Beep;
		// This frame runs the button's start-up, which can disable its collider or remove the
		// button depending on the level and Game.sponsor.
		EngineHost.Frame(Support.Dt);
		return b;
	}

	/// <summary>
	/// The handler is called by name, as for mouse events, without any raycast or collider hit.
	/// </summary>
	static void Send(Component c, string message) => c.gameObject.SendMessage(message);
	static Material Mat(Component c) => c.renderer.material;

	static void Key(KeyCode key)
	{
		EngineHost.Press(key);
		EngineHost.Frame(Support.Dt);
		EngineHost.Release(key);
		EngineHost.Frame(Support.Dt);
	}

	[Fact]
	public void NewGameResetsProgressSlidesAndLoadsTheFirstTrackOnceReady()
	{
		Support.Reset();
		// Values other than 1, so the reset by New Game can be seen.
		PlayerPrefs.SetInt("unlockLevel", 4);
		PlayerPrefs.SetInt("trackNum", 3);
		GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
		cam.AddComponent(typeof(Camera));
		Preload preload = (Preload)cam.AddComponent(typeof(Preload));
		preload.progText = ArenaLevel.Text("progText", cam.transform);
		preload.progText.gameObject.active = false;
		// Preload stays disabled so the click's effects can be checked before any load; once
		// enabled, it loads within three frames.
		preload.enabled = false;
		GameObject loading = ArenaLevel.Node("LoadingImg", cam.transform, new Vector3(-0.2f, 0, 0));
		GameObject menu = new GameObject("Menu");
		splash_btn_NewGame btn = Button<splash_btn_NewGame>(menu.transform);
		btn.btnTexture = Up;
		btn.beep = Beep;
		EngineHost.Frame(Support.Dt);

		Send(btn, "OnMouseUp");
		// Ten frames let the slide complete: the loading image moves from x -0.2 to 0, the menu
		// moves right past 0.5, and level 0 stays loaded.
		EngineHost.Run(10, Support.Dt);
		Assert.Equal(1, PlayerPrefs.GetInt("unlockLevel"));
		Assert.Equal(1, PlayerPrefs.GetInt("trackNum"));
		Assert.Equal(0, loading.transform.localPosition.x);
		Assert.True(menu.transform.localPosition.x > 0.5f);
		Assert.True(preload.progText.gameObject.active);
		Assert.Equal(0, Application.loadedLevel);

		preload.enabled = true;
		EngineHost.Run(3, Support.Dt);
		Assert.Equal("Loading 100%", preload.progText.text);
		Assert.Equal(Game.offsetLevelNum, Application.loadedLevel);
	}

	[Fact]
	public void SponsorLinkTintsOnHoverAndOpensTheEscapedSiteInTheTopWindow()
	{
		Support.Reset();
		Application.LoadLevel("MainMenu");
		Game.sponsor = "a'b\\c";
		splash_btn_FullVersion btn = Sponsor(null);
		Assert.True(btn.collider.enabled);
		Assert.Equal(new Color(0.6f, 0.6f, 0.6f), Mat(btn).color);

		Send(btn, "OnMouseEnter");
		Assert.Equal(new Color(0.9f, 0.9f, 0.9f), Mat(btn).color);
		Send(btn, "OnMouseExit");
		Assert.Equal(new Color(0.6f, 0.6f, 0.6f), Mat(btn).color);
		Send(btn, "OnMouseUp");
		Assert.Equal(new[] { "window.open('http://a\\'b\\\\c', '_top');" }, EngineHost.ExternalEvals);
		// The hover clip plays on enter and the beep on click, in that order.
		Assert.Equal(new[] { Hover, Beep }, btn.audio.played);
	}

	[Theory]
	[InlineData("Splash", null, true, true)]
	[InlineData("Splash", "site", false, true)]
	[InlineData("Forest", "site", true, true)]
	[InlineData("City", "site", true, false)]
	public void SponsorLinkIsOffOnTheSplashAndGonePastTheFirstTrack(string level, string sponsor, bool clickable, bool kept)
	{
		// On Splash the link stays but is clickable only without a sponsor; on Forest it stays
		// clickable; on City the button is destroyed, which a Unity object's bool conversion
		// reports as false.
		Support.Reset();
		Application.LoadLevel(level);
		Game.sponsor = sponsor;
		splash_btn_FullVersion btn = Sponsor(null);
		Assert.Equal(kept, (bool)btn);
		if (kept) Assert.Equal(clickable, btn.collider.enabled);
	}

	[Fact]
	public void SponsorLinkIgnoresTheMouseDuringARaceAndShowsItsOverTextureAfter()
	{
		// During a race, hover and click change no texture, run no JavaScript and play no sound;
		// once mode is finish, hover swaps in the over texture.
		Game g = Support.OfflineRace();
		Assert.Equal("race", g.mode);
		splash_btn_FullVersion btn = Sponsor(Over);

		Send(btn, "OnMouseEnter");
		Send(btn, "OnMouseUp");
		Assert.Same(Up, Mat(btn).mainTexture);
		Assert.Empty(EngineHost.ExternalEvals);
		Assert.Empty(btn.audio.played);

		g.mode = "finish";
		Send(btn, "OnMouseEnter");
		Assert.Same(Over, Mat(btn).mainTexture);
		Send(btn, "OnMouseExit");
		Assert.Same(Up, Mat(btn).mainTexture);
	}

	[Fact]
	public void BackLoadsTheSceneBelow()
	{
		Support.Reset();
		Application.LoadLevel("MainMenu");
		splash_btn_back btn = Button<splash_btn_back>();
		btn.btnTexture = Up;
		btn.beep = Beep;
		EngineHost.Frame(Support.Dt);

		Send(btn, "OnMouseUp");
		Assert.Equal(0, Application.loadedLevel);
		Assert.Equal("Splash", Application.loadedLevelName);
	}

	[Fact]
	public void MuteButtonAndMKeyToggleSoundAndIconAndANewButtonShowsTheMute()
	{
		// A mute button with Up as its normal icon and Muted as its toggled one, after its
		// start-up frame.
		splash_btn_mute MuteButton()
		{
			splash_btn_mute b = Button<splash_btn_mute>();
			b.btnTexture = Up;
			b.btnTexture2 = Muted;
			b.beep = Beep;
			EngineHost.Frame(Support.Dt);
			return b;
		}
		Support.Reset();
		splash_btn_mute btn = MuteButton();
		Assert.Same(Up, Mat(btn).mainTexture);

		// A click and the M key toggle the same state: paused with volume 0 and the Muted icon, or
		// unpaused with volume 1 and the Up icon.
		Send(btn, "OnMouseUp");
		Assert.True(AudioListener.pause);
		Assert.Equal(0, AudioListener.volume);
		Assert.Same(Muted, Mat(btn).mainTexture);
		Key(KeyCode.M);
		Assert.False(AudioListener.pause);
		Assert.Equal(1, AudioListener.volume);
		Assert.Same(Up, Mat(btn).mainTexture);
		Key(KeyCode.M);
		Assert.True(AudioListener.pause);

		// The muted state survives a level load, so a new button starts with the Muted icon and
		// its click unmutes.
		Application.LoadLevel("MainMenu");
		splash_btn_mute next = MuteButton();
		Assert.Same(Muted, Mat(next).mainTexture);
		Send(next, "OnMouseUp");
		Assert.False(AudioListener.pause);
		Assert.Same(Up, Mat(next).mainTexture);
	}

	[Fact]
	public void MKeyInALevelMutesFirstThenUnmutes()
	{
		Support.Arena();
		Key(KeyCode.M);
		Assert.True(AudioListener.pause);
		Assert.Equal(0, AudioListener.volume);
		Key(KeyCode.M);
		Assert.False(AudioListener.pause);
		Assert.Equal(1, AudioListener.volume);
	}
}
