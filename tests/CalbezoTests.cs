/*
 * Round-trips CalbezoX-B story files and plays them back. MakeStory builds a three-sheet story in
 * memory, and SavedFile has VStoryLoader save it, together with one resource, after SetVersion30.
 * The loader tests read those bytes back, compare Dump strings of every field and resave the
 * result byte for byte. The player tests give the loaded story and a config to VStoryPlayer and
 * step through texts, a selector and the chosen sheet, checking the status, the history and the
 * recorded answer.
 */
using System.IO;
using System.Linq;
using System.Text;
using Calbezo4a;
using Melvemex;
using Xunit;

/// <summary>CalbezoX-B files read, built and saved by VStoryLoader, and played by VStoryPlayer.</summary>
public class CalbezoTests
{
	/// <summary>Sheet 1: t1, t2 with a choice (L to t3 then sheet 2, R to t4 then sheet 3), t3 and t4 end; sheets 2 and 3 end.</summary>
	private static VStory MakeStory()
	{
		var s = new VStory { GameId = 7, GameName = "Tale", AppName = 3, PlayMax = 5, TextImage = "box.png" };
		s.ViewNames.AddRange(new[] { "Ann", "Bob" });
		var one = new VStory.Sheet { No = 1, NextNo = 2 };
		one.Texts.Add(1, new VStory.Text { No = 1, BackImg = "bg.png", CharImgLeft = "ann.png", Voice = "v.mp3",
			Lines = new[] { "[0]Hi [USER_FIRST_NAME]", "How are you" }, IsFlash = true, Blind = VStory.Text.EffectType.In,
			Scroll = VStory.Text.ScrollType.R2L, FontSize = VStory.Text.Size.Big });
		one.Texts.Add(2, new VStory.Text { No = 2, Lines = new[] { "Pick" } });
		one.Texts.Add(3, new VStory.Text { No = 3, Lines = new[] { "Left" }, IsEnd = true });
		one.Texts.Add(4, new VStory.Text { No = 4, Lines = new[] { "Right" }, IsEnd = true, Mode = VStory.Text.ModeType.FullScreen,
			IsDeviceVibrating = true, IsCharacterVibrating = true, IsTextVibrating = true });
		one.Selector = new VStory.Selector { BeginNo = 2 };
		one.Selector.Choices.Add(new VStory.Choice { Text = "L", NextTextNo = 3, NextSheetNo = 2, Point = 1 });
		one.Selector.Choices.Add(new VStory.Choice { Text = "R", NextTextNo = 4, NextSheetNo = 3, Point = 2 });
		s.Sheets.Add(1, one);
		foreach (int no in new[] { 2, 3 }) {
			var sheet = new VStory.Sheet { No = no };
			sheet.Texts.Add(1, new VStory.Text { No = 1, Lines = new[] { "[1]Sheet " + no }, IsEnd = true });
			s.Sheets.Add(no, sheet);
		}
		return s;
	}

	/// <summary>
	/// Flattens every field of every sheet, choice and text into one string, so that whole stories
	/// compare with a single assertion. Resources are left out and are checked on their own.
	/// </summary>
	private static string Dump(VStory s)
	{
		var sb = new StringBuilder(s.GameId + "/" + s.GameName + "/" + s.TextImage + "/" + s.AppName + "/" + s.PlayMax + "/" + string.Join(",", s.ViewNames));
		foreach (VStory.Sheet sh in s.Sheets.Values) {
			sb.Append("|sheet " + sh.No + ">" + sh.NextNo);
			if (sh.Selector != null)
				sb.Append(" @" + sh.Selector.BeginNo + string.Concat(sh.Selector.Choices.Select(c => " " + c.Text + ">" + c.NextTextNo + "/" + c.NextSheetNo + "p" + c.Point)));
			foreach (VStory.Text t in sh.Texts.Values)
				sb.Append(" [" + string.Join(",", t.No, t.IsEnd, t.Mode, t.Blind, t.Scroll, t.FontSize, t.IsFlash, t.IsDeviceVibrating,
					t.IsCharacterVibrating, t.IsTextVibrating, t.BackImg, t.CharImgLeft, t.CharImgRight, t.AccessoryImg1,
					t.AccessoryImg2, t.Voice, string.Join("+", t.Lines)) + "]");
		}
		return sb.ToString();
	}

	/// <summary>A story file built and saved by VStoryLoader, with the story's one resource.</summary>
	private static byte[] SavedFile()
	{
		string path = Path.Combine(LibData.TempDir(), "story.cxb");
		VStory story = MakeStory();
		// The resource is added only to the saved story, not to MakeStory, which is one reason
		// Dump leaves resources out.
		story.Resources.Add("bg.png", new VStory.Resource { Name = "bg.png", Ext = "png", Data = new byte[] { 1, 2, 3 } });
		var builder = new VStoryLoader();
		// The version must be set before Load or Save; the theory below shows that Load returns
		// null without it.
		builder.SetVersion30();
		Assert.True(builder.Load(story));
		Assert.True(builder.Save(path));
		return File.ReadAllBytes(path);
	}

	// VStoryLoader
	[Fact]
	public void A_built_story_saves_and_reads_back_and_resaves_byte_for_byte()
	{
		byte[] file = SavedFile();

		var reader = new VStoryLoader();
		reader.SetVersion30();
		VStory story = reader.Load(file);

		Assert.NotNull(story);
		// A fresh MakeStory is the expected value, so any field the format drops or changes shows
		// up as a difference in the string.
		Assert.Equal(Dump(MakeStory()), Dump(story));
		VStory.Resource res = Assert.Single(story.Resources.Values);
		Assert.Equal(("bg.png", "png"), (res.Name, res.Ext));
		Assert.Equal(new byte[] { 1, 2, 3 }, res.Data);

		string again = Path.Combine(LibData.TempDir(), "again.cxb");
		Assert.True(reader.Save(again));
		// Saving the loaded story again must reproduce the same bytes, which proves that reading
		// keeps everything the writer needs.
		Assert.Equal(file, File.ReadAllBytes(again));
	}

	[Theory]
	[InlineData(false, 0)]
	[InlineData(true, 2)]
	public void Load_gives_null_without_a_version_or_for_a_cut_file(bool setVersion, int cut)
	{
		byte[] file = SavedFile();
		var reader = new VStoryLoader();
		if (setVersion) reader.SetVersion30();
		// With cut 0 and no version, the whole file is rejected. With the version set and the last
		// 2 bytes cut off, the truncated file is rejected.
		Assert.Null(reader.Load(file.Take(file.Length - cut).ToArray()));
	}

	// VStoryPlayer
	[Fact]
	public void VStoryPlayer_plays_texts_a_choice_and_the_chosen_next_sheet()
	{
		var config = new GameConfig(true);
		config.UserFirstName = "Kim";
		var p = new VStoryPlayer();
		// The config supplies the first name that replaces [USER_FIRST_NAME] in the text lines.
		p.LoadConfig(config);
		var reader = new VStoryLoader();
		reader.SetVersion30();
		p.LoadStory(reader.Load(SavedFile()));
		Assert.Equal(VStoryPlayer.PlayerStatus.Loaded, p.Status);

		Assert.True(p.SelectSheet(1));
		Assert.Equal(VStoryPlayer.PlayerStatus.Playing, p.Status);
		// The [0] prefix puts ViewNames[0] on its own line as the speaker, and the placeholder
		// takes the config's first name; the second line has no prefix and is unchanged.
		Assert.Equal(new[] { "Ann\nHi Kim", "How are you" }, ((VStory.Text)p.CurrentBand).Lines);
		Assert.IsType<VStory.Text>(p.Next());
		Assert.Equal(2, p.TextNo);
		// Text 2 is the selector's BeginNo, so Next moves to the selector after it and keeps
		// returning the selector until a choice is made.
		Assert.IsType<VStory.Selector>(p.Next());
		Assert.IsType<VStory.Selector>(p.Next());

		// Choice index 1 leads to text 4, whose Mode is FullScreen; that choice's NextSheetNo 3 is
		// remembered for when the sheet ends.
		Assert.True(p.SwitchChoice(1));
		Assert.Equal(4, p.TextNo);
		Assert.True(p.IsFullScreenMode());
		p.Next();
		// Text 4 is an end, and the chosen sheet 3 replaces sheet 1's NextNo of 2.
		Assert.Equal((3, 1), (p.SheetNo, p.TextNo));
		Assert.Null(p.Next());
		Assert.Equal(VStoryPlayer.PlayerStatus.Finished, p.Status);

		// Each shown text is recorded once as its joined lines; the selector itself adds no entry.
		Assert.Equal(new[] { "Ann\nHi Kim\nHow are you", "Pick", "Right", "Bob\nSheet 3" }, p.History);
		Assert.Equal("2", p.Choiced["1"]);
	}

	[Theory]
	[InlineData(false, 3, VStoryPlayer.PlayerStatus.Error)]
	[InlineData(true, 2, VStoryPlayer.PlayerStatus.Finished)]
	public void VStoryPlayer_stops_at_a_gap_in_text_numbers_or_a_missing_next_sheet(bool end, int secondNo, VStoryPlayer.PlayerStatus status)
	{
		// With end false and the second text numbered 3, the player looks for text 2, finds none
		// and stops with Error. With end true, the sheet ends and NextNo 5 does not exist, so the
		// player stops with Finished. Either way SheetNo resets to 0.
		var story = new VStory();
		var sheet = new VStory.Sheet { No = 1, NextNo = 5 };
		sheet.Texts.Add(1, new VStory.Text { No = 1, Lines = new[] { "a" }, IsEnd = end });
		sheet.Texts.Add(secondNo, new VStory.Text { No = secondNo, Lines = new[] { "b" } });
		story.Sheets.Add(1, sheet);
		var p = new VStoryPlayer();
		p.LoadConfig(new GameConfig(true));
		p.LoadStory(story);
		Assert.True(p.SelectSheet(1));

		Assert.Null(p.Next());
		Assert.Equal(status, p.Status);
		Assert.Equal(0, p.SheetNo);
		Assert.False(p.IsPlaying());
	}
}
