/*
 * Drives Cyvanor.Player through stories that LibData converts from XML. Start gives the player a
 * ready config with a first name and loads the story, after which the player is already Playing at
 * the first text. The tests step with Next, Back and SelectChoice and read the current text,
 * images, sounds, selector, answers and history. Back walks only over recorded pieces, so
 * replaying them must neither run a jump again nor record it again.
 */
using System.Linq;
using Cyvanor;
using Melvemex;
using Xunit;

/// <summary>Cyvanor.Player plays a converted story: next, back, choices, jumps, history.</summary>
public class PlayerTests
{
	private static Player Start(VStory4 story)
	{
		var config = new GameConfig(true);
		config.UserFirstName = "Kim";
		var player = new Player();
		player.SetConfig(config);
		Assert.True(player.Load(story));
		return player;
	}

	/// <summary>
	/// An empty speaker shows as a leading "|", and no current text gives null.
	/// </summary>
	private static string Text(Player p) { return p.CurrentText == null ? null : p.CurrentText.Speaker + "|" + p.CurrentText.Message; }

	[Fact]
	public void Player_plays_through_a_choice_and_its_next_sheet_to_the_end()
	{
		Player p = Start(LibData.Convert(LibData.PlayXml));

		Assert.Equal(Player.StatusType.Playing, p.Status);
		Assert.Equal("Ann|Hello", Text(p));
		Assert.Equal("bg1.png", p.CurrentImages[(int)FarType.BACKGROUND].Name);
		Assert.Equal("ann.png", p.CurrentImages[(int)FarType.BASE_C].Name);
		Assert.Equal("v1.mp3", p.BgmMainSound.Name);

		Assert.True(p.Next());
		Assert.Equal("|Second line", Text(p));
		Assert.True(p.Next());
		Assert.Equal("Bob|Choose, Kim", Text(p));
		Assert.Equal("se.mp3", p.BgmSubSound.Name);
		Assert.Null(p.BgmMainSound);
		Assert.True(p.Next());
		Assert.Equal(new[] { "Go on", "Skip" }, p.CurrentSelector.Units.Cast<ArticleChoice>().Select(c => c.Text));
		// While a selector waits, Next and Back both refuse to move.
		Assert.False(p.Next());
		Assert.False(p.Back());

		p.SelectChoice(1);
		Assert.Null(p.CurrentSelector);
		Assert.Equal("|Path B", Text(p));
		Assert.Equal("2", p.Choiced["1"]);
		// The choice's next sheet (3) replaces sheet 1's default next sheet (2) at the end jump.
		Assert.True(p.Next());
		Assert.Equal("|Sheet three", Text(p));
		Assert.StartsWith("3.t1.l0", p.CurrentPointerString);
		Assert.True(p.Next());
		Assert.Equal(Player.StatusType.Finished, p.Status);
		Assert.False(p.Next());

		// Each entry is the speaker, a newline and the message, so an empty speaker leaves a
		// leading newline; platform newlines are normalised before comparing.
		Assert.Equal(new[] { "Ann\nHello", "\nSecond line", "Bob\nChoose, Kim", "\nPath B", "\nSheet three" },
			p.History.Select(h => h.Replace(System.Environment.NewLine, "\n")));
	}

	[Fact]
	public void Back_replays_text_and_images_only_and_refuses_the_start_and_a_choice()
	{
		VStory4 story = LibData.Convert(LibData.PlayXml);
		Player p = Start(story);
		Assert.False(p.Back());
		p.Next();
		p.Next();

		Assert.True(p.Back());
		Assert.Equal("|Second line", Text(p));
		// After Back the player asks for the display to be redrawn.
		Assert.True(p.NeedToClean);
		ArticleImage bg = p.CurrentImages[(int)FarType.BACKGROUND];
		Assert.Equal("bg1.png", bg.Name);
		// Back restores a copy of the image, not the story's own object.
		Assert.NotSame(story.Sheets[1].Units[0].Units[0], bg);
		// Sounds are not replayed on Back, though stepping forward again plays them.
		Assert.Null(p.BgmMainSound);
		Assert.True(p.Back());
		Assert.Equal("Ann|Hello", Text(p));
		Assert.False(p.Back());

		// Forward again over recorded pieces, then past the choice, the end jump and into sheet 2.
		Assert.True(p.Next());
		Assert.Equal("v1.mp3", p.BgmMainSound.Name);
		p.Next();
		p.Next();
		p.SelectChoice(0);
		Assert.Equal("|Path A", Text(p));
		// Back refuses to cross a choice once it has been made.
		Assert.False(p.Back());
		p.Next();
		Assert.Equal("|Sheet two", Text(p));
		// The second "/" field of the pointer is kept here to prove later that the replayed jump
		// adds no record.
		string count = p.CurrentPointerString.Split('/')[1];

		// Replaying the recorded end-jump piece must not jump (and record) again.
		Assert.True(p.Back());
		// The end-jump piece carries no text, so stepping back onto it leaves CurrentText null.
		Assert.Null(p.CurrentText);
		Assert.True(p.Back());
		Assert.Equal("|Path A", Text(p));
		Assert.True(p.Next());
		Assert.Null(p.CurrentText);
		Assert.True(p.Next());
		Assert.Equal("|Sheet two", Text(p));
		Assert.Equal(count, p.CurrentPointerString.Split('/')[1]);
	}

	[Theory]
	[InlineData(9, "t3", 0, Player.StatusType.Finished)]
	[InlineData(0, "t99", 0, Player.StatusType.Playing)]
	[InlineData(0, "t3", 5, Player.StatusType.Error)]
	public void A_choice_to_nowhere_stops_the_story(int toSheet, string toLabel, int index, Player.StatusType status)
	{
		// Sheet 9 does not exist, so the story Finishes. Label t99 does not exist, so the status
		// stays Playing but nothing can move. Index 5 is out of range, so the status becomes
		// Error. In every case the selector is dropped.
		VStory4 story = LibData.Convert(LibData.PlayXml);
		Player p = Start(story);
		p.Next();
		p.Next();
		p.Next();
		var choice = (ArticleChoice)p.CurrentSelector.Units[0];
		choice.ToSheet = toSheet;
		choice.ToLabel = toLabel;

		p.SelectChoice(index);

		Assert.Equal(status, p.Status);
		Assert.Null(p.CurrentSelector);
		Assert.False(p.Next());
		Assert.False(p.Back());
	}

	[Fact]
	public void A_choice_that_lands_on_another_selector_waits_for_that_choice()
	{
		// Sheet 1's only choice leads to sheet 2, whose selector begins at text 1, so landing
		// there must show sheet 2's selector at once, with the background that text 1 sets.
		Player p = Start(LibData.Convert(@"<GAME><SCENARIO><SCENARIO_NO>1</SCENARIO_NO><SELECT_BEGIN_NO>1</SELECT_BEGIN_NO>
 <SELECT_A>Ask again</SELECT_A><SELECT_A_ID>2</SELECT_A_ID><SELECT_A_NO>1</SELECT_A_NO>
 <TEXTS><TEXT><TEXT_NO>1</TEXT_NO><TEXT_TEXT>First question</TEXT_TEXT></TEXT></TEXTS></SCENARIO>
<SCENARIO><SCENARIO_NO>2</SCENARIO_NO><SELECT_BEGIN_NO>1</SELECT_BEGIN_NO>
 <SELECT_A>Yes</SELECT_A><SELECT_A_NO>2</SELECT_A_NO><SELECT_B>No</SELECT_B><SELECT_B_NO>2</SELECT_B_NO>
 <TEXTS><TEXT><TEXT_NO>1</TEXT_NO><TEXT_BACKIMG>bg2.png</TEXT_BACKIMG></TEXT><TEXT><TEXT_NO>2</TEXT_NO><TEXT_TEXT>Done</TEXT_TEXT></TEXT></TEXTS></SCENARIO></GAME>"));
		// The first question is the last text before sheet 1's selector, so this Next reaches the
		// selector.
		Assert.True(p.Next());

		p.SelectChoice(0);

		Assert.Equal(new[] { "Yes", "No" }, p.CurrentSelector.Units.Cast<ArticleChoice>().Select(c => c.Text));
		Assert.Equal("bg2.png", p.CurrentImages[(int)FarType.BACKGROUND].Name);
		Assert.False(p.Next());
		p.SelectChoice(1);
		Assert.Equal("|Done", Text(p));
	}
}
