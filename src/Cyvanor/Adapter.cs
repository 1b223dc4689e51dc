/*
 * Converts a scenario XML document into a VStory4 story: one Sheet per scenario element, one
 * ArticleBlock per text element inside it, and units such as images, sounds, camera effects,
 * particles, text lines and an optional choice selector added to each block. LoadXml(XmlDocument)
 * drives the walk and calls the Generate methods in a fixed order, so each block's units are
 * appended in that order. The Parse helpers read single values by upper-cased XPath and map
 * missing or unreadable values to null, 0 or an empty list instead of throwing. The only state
 * kept between calls is the Story property, which is replaced each time LoadXml(XmlDocument) runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Cyvanor
{
    public class Adapter
    {
        /// <summary>
        /// Set at the start of each LoadXml(XmlDocument) call, before any scenario is read, so
        /// after a failed load it holds only the sheets added before the exception. It is null
        /// until the first load.
        /// </summary>
        public VStory4 Story { get; private set; }

        /// <summary>
        /// Errors from reading or parsing the file are thrown here, outside the try in
        /// LoadXml(XmlDocument), so they reach the caller instead of making this method return
        /// false.
        /// </summary>
        public bool LoadXmlByPath(string path)
        {
            var doc = new XmlDocument();
            // Clearing XmlResolver stops the document from loading external DTDs or entities that
            // the XML refers to.
            doc.XmlResolver = null;
            doc.Load(path);
            return LoadXml(doc);
        }

        /// <summary>
        /// Encodes the string as UTF-8 and parses it from a MemoryStream with the same resolver
        /// setting as the path overload. As with that overload, a parse error reaches the caller
        /// rather than returning false.
        /// </summary>
        public bool LoadXml(string xml)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(stream);
                return LoadXml(doc);
            }
        }

        /// <summary>
        /// Returns true once every scenario has been converted, or false after logging the message
        /// of the first exception. Element names in the document must be upper case, because every
        /// XPath is upper-cased before it is evaluated, so "//scenario" matches only SCENARIO
        /// elements.
        /// </summary>
        public bool LoadXml(XmlDocument document)
        {
            try
            {
                this.Story = GenerateStory(document);

                // Scenarios are matched at any depth, not only under GAME, and are processed in
                // document order.
                foreach (var scenarioNode in SelectNodes(document, "//scenario"))
                {
                    // The selector is built from the scenario element itself, not from a text, so
                    // each sheet has at most one selector. It is placed in every block whose label
                    // equals its BeginLabel.
                    Sheet sheet = GenerateStartSheet(scenarioNode);
                    ArticleSelector selector = GenerateSelector(sheet, scenarioNode);

                    // Texts are read from TEXTS/TEXT under the scenario in document order, and
                    // each one becomes one block of the sheet.
                    foreach (var textNode in SelectNodes(scenarioNode, "texts/text"))
                    {
                        // Units are appended in call order, so a block holds in sequence: images,
                        // sounds, movie, opening camera units, particles, text pieces, the
                        // selector piece and then the closing ".after" and ".end" pieces. The
                        // second GenerateCameraEffect call must stay after the texts and the
                        // selector so that the closing effects and the end jump come last.
                        var block = GenerateBlockStart(sheet, textNode);
                        GenerateImage(block, textNode, true);
                        GenerateSound(block, textNode);
                        GenerateMovie(block, textNode);
                        GenerateCameraEffect(block, textNode, true);
                        GenerateParticles(block, textNode);
                        GenerateTexts(block, textNode, true);

                        // generate SELECTOR implicitly
                        if (selector != null && selector.BeginLabel == block.Label)
                        {
                            // Example: with select_begin_no 3, BeginLabel is "t3", so the text
                            // with text_no 3 gets a piece labelled "t3.selector". If two texts in
                            // the scenario share text_no 3, both blocks receive the same selector
                            // object.
                            var piece = new ArticlePiece { Label = block.Label + ".selector" };
                            piece.UnitsAdd(selector);
                            block.UnitsAdd(piece);
                        }

                        GenerateCameraEffect(block, textNode, false);
                    }

                    // The sheet is added only after all its texts are converted, so an exception
                    // in the middle of a scenario leaves that sheet out of the story.
                    this.Story.AddSheet(sheet);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the conversion ends the whole load. Sheets that were added
                // before it stay in Story.
                Melvemex.Log.Singleton().Error = "Adapter.LoadXml(): " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Title and Id come from the first GAME_NAME and APP_NAME under the root GAME element and
        /// are null if absent. SpeakerNames gets every VIEW_NAME in document order, or an empty
        /// list if there are none.
        /// </summary>
        private VStory4 GenerateStory(XmlDocument document)
        {
            return new VStory4
            {
                Title = ParseString(document, "/game/game_name"),
                Id = ParseString(document, "/game/app_name"),
                SpeakerNames = ParseStrings(document, "/game/view_name"),
            };
        }

        /// <summary>
        /// A missing or non-numeric SCENARIO_NO or NEXT_NO becomes 0 through ParseInt.
        /// </summary>
        private Sheet GenerateStartSheet(XmlNode node)
        {
            return new Sheet
            {
                Number = ParseInt(node, "scenario_no"),
                NextNumber = ParseInt(node, "next_no"),
            };
        }

        /// <summary>
        /// The label is "t" plus TEXT_NO, so text_no 12 gives "t12" and a missing number gives
        /// "t0". Selector targets and the ".l0", ".after" and similar piece labels are all derived
        /// from this label, and duplicates within a sheet are not checked.
        /// </summary>
        private ArticleBlock GenerateBlockStart(Sheet sheet, XmlNode node)
        {
            int number = ParseInt(node, "text_no");
            var block = new ArticleBlock { Label = "t" + number };
            sheet.UnitsAdd(block);
            return block;
        }

        /// <summary>
        /// Returns null when SELECT_BEGIN_NO is missing, non-numeric or 0. Otherwise it reads up to
        /// eight choices, letters a to h, and skips any letter whose SELECT_x text is missing or
        /// empty, so a selector can also end up with no choices.
        /// </summary>
        private ArticleSelector GenerateSelector(Sheet sheet, XmlNode node)
        {
            string[] letters = new string[] { "a", "b", "c", "d", "e", "f", "g", "h" };

            int begin_no = ParseInt(node, "select_begin_no");
            if (begin_no == 0) {
                return null;
            }

            var selector = new ArticleSelector();
            selector.BeginLabel = "t" + begin_no;

            for (int i = 0; i < letters.Length; ++i)
            {
                string t = letters[i];

                // For letter b the elements read are SELECT_B, SELECT_B_POINT, SELECT_B_ID,
                // SELECT_B_NO and SELECT_B_NEXT_ID, and each number defaults to 0 when missing.
                var choice = new ArticleChoice();
                choice.Text = ParseString(node, "select_" + t);
                if (string.IsNullOrEmpty(choice.Text))
                {
                    continue;
                }

                choice.Point = ParseInt(node, "select_" + t + "_point");
                choice.ToSheet = ParseInt(node, "select_" + t + "_id");

                // A target number of 0, or a missing element, jumps to the label "start". Any
                // other number n targets the block label "t" + n, which matches the labels made by
                // GenerateBlockStart.
                int to_no = ParseInt(node, "select_" + t + "_no");
                choice.ToLabel = (to_no == 0 ? "start" : "t" + to_no);
                choice.ToNextSheet = ParseInt(node, "select_" + t + "_next_id");
                selector.UnitsAdd(choice);
            }

            return selector;
        }

        /// <summary>
        /// Builds one act for each of the six image depths, lets the swap, scroll and shake
        /// settings replace them, and then adds one ArticleImage per image named in the text, each
        /// carrying the act of its depth. The defaults are ActFix values at full scale, and the
        /// character depths set only HeightScale and an anchor.
        /// </summary>
        private void GenerateImage(
            ArticleBlock block, XmlNode node, bool enableEffect)
        {
            // Every depth key must be present, because the lookups below index this dictionary
            // directly.
            var acts = new Dictionary<FarType, ActFix> {
                { FarType.BACKGROUND, new ActFix {
                    Far = FarType.BACKGROUND, HeightScale = 1.0f, WidthScale = 1.0f } },
                { FarType.BACK, new ActFix {
                    Far = FarType.BACK, HeightScale = 1.0f, WidthScale = 1.0f } },
                { FarType.BASE_L, new ActFix {
                    Far = FarType.BASE_L, Origin = AnchorType.LEFT, HeightScale = 1.0f } },
                { FarType.BASE_C, new ActFix {
                    Far = FarType.BASE_C, Origin = AnchorType.CENTER, HeightScale = 1.0f } },
                { FarType.BASE_R, new ActFix {
                    Far = FarType.BASE_R, Origin = AnchorType.RIGHT, HeightScale = 1.0f } },
                { FarType.FRONT, new ActFix {
                    Far = FarType.FRONT, HeightScale = 1.0f, WidthScale = 1.0f } },
            };

            // IMG SWAP
            string changeClass = ParseString(node, "text_change_class");
            // Together with the inner null check, a swap is built only when TEXT_CHANGE_CLASS is
            // present and enableEffect is true. When effects are off, the class is ignored and no
            // extra image is added.
            if (changeClass == null || enableEffect)
            {
                if (changeClass != null)
                {
                    // A missing TEXT_CHANGE_IMG leaves SubName null, and the ArticleImage added at
                    // the end of this branch then has a null name.
                    string changeImage = ParseString(node, "text_change_img");
                    string changeSpeed = ParseString(node, "text_change_speed");

                    // BLINK_FAST
                    int mainFrame = 5, subFrame = 5;
                    // The frame counts stay at 5 and 5 when TEXT_CHANGE_SPEED is missing or
                    // unrecognised. The BLINK values use equal main and sub frames, while the
                    // FLASH values hold the main image longer; for example, FLASH_MIDDLE gives 75
                    // main and 22 sub frames.
                    if (changeSpeed == "BLINK_FAST")
                    {
                        mainFrame = 5; subFrame = 5;
                    }
                    else if (changeSpeed == "BLINK_MIDDLE")
                    {
                        mainFrame = 15; subFrame = 15;
                    }
                    else if (changeSpeed == "BLINK_SLOW")
                    {
                        mainFrame = 60; subFrame = 60;
                    }
                    // FLASH_FAST
                    else if (changeSpeed == "FLASH_FAST")
                    {
                        mainFrame = 45; subFrame = 5;
                    }
                    else if (changeSpeed == "FLASH_MIDDLE")
                    {
                        mainFrame = 75; subFrame = 22;
                    }
                    else if (changeSpeed == "FLASH_SLOW")
                    {
                        mainFrame = 150; subFrame = 60;
                    }

                    // Only the depth named by the class is replaced. An unrecognised class changes
                    // no act but still adds the ArticleImage below.
                    if (changeClass == "BG_IMG")
                    {
                        acts[FarType.BACKGROUND] = new ActSwap
                        {
                            Far = FarType.BACKGROUND,
                            SubName = changeImage,
                            MainFrame = mainFrame,
                            SubFrame = subFrame,
                            HeightScale = 1.0f,
                            WidthScale = 1.0f,
                        };
                    }
                    else if (changeClass == "ACCESSORY1")
                    {
                        acts[FarType.BACK] = new ActSwap
                        {
                            Far = FarType.BACK,
                            SubName = changeImage,
                            MainFrame = mainFrame,
                            SubFrame = subFrame,
                            HeightScale = 1.0f,
                            WidthScale = 1.0f,
                        };
                    }
                    else if (changeClass == "ACCESSORY2")
                    {
                        acts[FarType.FRONT] = new ActSwap
                        {
                            Far = FarType.FRONT,
                            SubName = changeImage,
                            MainFrame = mainFrame,
                            SubFrame = subFrame,
                            HeightScale = 1.0f,
                            WidthScale = 1.0f,
                        };
                    }
                    else if (changeClass == "CHARA_RIGHT")
                    {
                        acts[FarType.BASE_R] = new ActSwap
                        {
                            Far = FarType.BASE_R,
                            Origin = AnchorType.RIGHT,
                            SubName = changeImage,
                            MainFrame = mainFrame,
                            SubFrame = subFrame,
                            HeightScale = 1.0f,
                        };
                    }
                    else if (changeClass == "CHARA_LEFT")
                    {
                        // CHARA_LEFT replaces both BASE_C and BASE_L. The swap therefore reaches a
                        // single character, which is drawn with BASE_C whichever side it was
                        // given, as well as a left character drawn with BASE_L next to a right
                        // one.
                        acts[FarType.BASE_C] = new ActSwap
                        {
                            Far = FarType.BASE_C,
                            Origin = AnchorType.CENTER,
                            SubName = changeImage,
                            MainFrame = mainFrame,
                            SubFrame = subFrame,
                            HeightScale = 1.0f,
                        };
                        acts[FarType.BASE_L] = new ActSwap
                        {
                            Far = FarType.BASE_L,
                            Origin = AnchorType.LEFT,
                            SubName = changeImage,
                            MainFrame = mainFrame,
                            SubFrame = subFrame,
                            HeightScale = 1.0f,
                        };
                    }

                    // image for finalizer process.
                    block.UnitsAdd(new ArticleImage { Name = changeImage });
                }
            }

            // IMG SCROLL
            string scroll = ParseString(node, "text_scroll");
            // A scroll replaces the background act with an ActMove whose scale is doubled along
            // the scroll axis; for example, "L-R" moves from MORE_RIGHT to MORE_LEFT at width
            // scale 2. A value that matches none of the four cases still installs an ActMove, with
            // no anchors or scales assigned here.
            if (scroll != null)
            {
                var act = new ActMove { Far = FarType.BACKGROUND };
                if (scroll == "L-R")
                {
                    act.Origin = AnchorType.MORE_RIGHT;
                    act.Destination = AnchorType.MORE_LEFT;
                    act.HeightScale = 1.0f;
                    act.WidthScale = 2.0f;
                }
                else if (scroll == "R-L")
                {
                    act.Origin = AnchorType.MORE_LEFT;
                    act.Destination = AnchorType.MORE_RIGHT;
                    act.HeightScale = 1.0f;
                    act.WidthScale = 2.0f;
                }
                else if (scroll == "T-B")
                {
                    act.Origin = AnchorType.MORE_BOTTOM;
                    act.Destination = AnchorType.MORE_TOP;
                    act.HeightScale = 2.0f;
                    act.WidthScale = 1.0f;
                }
                if (scroll == "B-T")
                {
                    act.Origin = AnchorType.MORE_TOP;
                    act.Destination = AnchorType.MORE_BOTTOM;
                    act.HeightScale = 2.0f;
                    act.WidthScale = 1.0f;
                }
                acts[FarType.BACKGROUND] = act;
                // With effects off, the move is replaced by a still ActFix that rests at the
                // move's destination with the same scales, so the text shows the end position of
                // the scroll.
                if (!enableEffect)
                {
                    acts[FarType.BACKGROUND] = new ActFix {
                        Origin = act.Destination,
                        HeightScale = act.HeightScale,
                        WidthScale = act.WidthScale
                    };
                }
            }

            // IMG VIVBE
            string charVive = ParseString(node, "text_char_vive");
            // Character shake is dropped entirely when effects are off. When effects are on,
            // TEXT_CHAR_VIVE "YES" replaces all three character depths with horizontal ActShake
            // acts, overriding any CHARA swap set above.
            if (!enableEffect)
            {
                charVive = null;
            }
            if (charVive != null && charVive == "YES")
            {
                acts[FarType.BASE_L] = new ActShake {
                    Far = FarType.BASE_L,
                    Origin = AnchorType.LEFT,
                    HeightScale = 1.0f,
                    Direction = DirectionType.HORIZONTAL
                };
                acts[FarType.BASE_C] = new ActShake {
                    Far = FarType.BASE_C,
                    Origin = AnchorType.CENTER,
                    HeightScale = 1.0f,
                    Direction = DirectionType.HORIZONTAL
                };
                acts[FarType.BASE_R] = new ActShake {
                    Far = FarType.BASE_R,
                    Origin = AnchorType.RIGHT,
                    HeightScale = 1.0f,
                    Direction = DirectionType.HORIZONTAL
                };
            }

            // Each named background or accessory image gets the act for its depth. An absent
            // element is skipped, but an empty one is still added with an empty name, because
            // ParseString returns an empty string for it.
            var mappings = new Dictionary<FarType, string> 
            {
                { FarType.BACKGROUND, "text_backImg" }, // DEPTH3
                { FarType.BACK,       "text_accessory_1" }, // DEPTH2
                { FarType.FRONT,      "text_accessory_2" }, // DEPTH1
            };
            foreach (var mapping in mappings)
            {
                string imageName = ParseString(node, mapping.Value);
                if (imageName == null)
                {
                    continue;
                }

                block.UnitsAdd(MakeArticleImage(imageName, acts[mapping.Key]));
            }

            // char
            string l = ParseString(node, "text_charImgL");
            string r = ParseString(node, "text_charImgR");
            int count = 0;
            if (l != null) {
                count += 1;
            }
            if (r != null) {
                count += 1;
            }
            if (count == 1)
            {
                // Multi images and single depth.
                var charImage = (l != null ? l : r);
                block.UnitsAdd(MakeArticleImage(charImage, acts[FarType.BASE_C]));
            }
            else if (count == 2)
            {
                block.UnitsAdd(MakeArticleImage(l, acts[FarType.BASE_L]));
                block.UnitsAdd(MakeArticleImage(r, acts[FarType.BASE_R]));
            }
        }

        /// <summary>
        /// Attaches the act to a new image. For an ActMove, a file stem ending in "a" or "b" is
        /// renamed to the combined image for the scroll axis: with origin MORE_BOTTOM or MORE_TOP,
        /// "skya.png" becomes "sky+a+b.png"; with origin MORE_LEFT or LEFT, it becomes
        /// "sky-b-a.png"; with origin MORE_RIGHT the name is kept.
        /// </summary>
        private ArticleImage MakeArticleImage(string name, ActFix act)
        {
            if (act is ActMove)
            {
                var actMove = (act as ActMove);

                // XXXa.png is left vertical half.
                // XXXb.png is right vertical half.
                // XXX+a+b.png is top and bottom horizontal halfs.
                string ext = Path.GetExtension(name);
                string newName = Path.GetFileNameWithoutExtension(name);
                if (newName.EndsWith("a") || newName.EndsWith("b"))
                {
                    string newName2 = newName.Substring(0, newName.Length - 1);
                    if (actMove.Origin == AnchorType.MORE_BOTTOM ||
                        actMove.Origin == AnchorType.MORE_TOP)
                    {
                        name = newName2 + "+a+b" + ext;
                    }
                    if (actMove.Origin == AnchorType.MORE_LEFT ||
                        actMove.Origin == AnchorType.LEFT)
                    {
                        name = newName2 + "-b-a" + ext;
                    }
                }
            }

            var image = new ArticleImage { Name = name };
            image.UnitsAdd(act);
            return image;
        }

        /// <summary>
        /// Adds up to two sounds. TEXT_VOICE goes on the back channel, with a fade-in or fade-out
        /// effect when TEXT_VOICE_CHANGE_MODE is "IN" or "OUT" and no effect for any other mode.
        /// TEXT_SE goes on the front channel with no effect.
        /// </summary>
        private void GenerateSound(ArticleBlock block, XmlNode node)
        {
            string voice = ParseString(node, "text_voice");
            if (voice != null)
            {
                string changeMode = ParseString(node, "text_voice_change_mode");
                var sound = new ArticleSound { Name = voice };
                sound.UnitsAdd(new ActFar { Far = TinyFarType.BACK });
                if (changeMode == "IN")
                {
                    sound.UnitsAdd(new ActEffect { Sound = SoundEffectType.FADE_IN });
                }
                else if (changeMode == "OUT")
                {
                    sound.UnitsAdd(new ActEffect { Sound = SoundEffectType.FADE_OUT });
                }
                block.UnitsAdd(sound);
            }

            string se = ParseString(node, "text_SE");
            if (se != null)
            {
                var sound = new ArticleSound { Name = se };
                sound.UnitsAdd(new ActFar { Far = TinyFarType.FRONT });
                block.UnitsAdd(sound);
            }
        }

        /// <summary>
        /// Adds an ArticleMovie when TEXT_MOVIE is present. An empty element still adds one, with
        /// an empty name.
        /// </summary>
        private void GenerateMovie(ArticleBlock block, XmlNode node)
        {
            string name = ParseString(node, "text_movie");
            if (name != null)
            {
                var movie = new ArticleMovie { Name = name };
                block.UnitsAdd(movie);
            }
        }

        /// <summary>
        /// Called twice per text. With isFirst true it runs before the particles and texts and adds
        /// opening units; with isFirst false it runs after the texts and the selector and adds
        /// closing units. TEXT_BLIND is read in both calls, so one value picks either an opening
        /// effect ("IN", "FADE_IN") or a closing one ("OUT", "FADE_OUT"), not both.
        /// </summary>
        private void GenerateCameraEffect(ArticleBlock block, XmlNode node, bool isFirst)
        {
            string blind = ParseString(node, "text_blind");

            if (isFirst)
            {
                // IN
                if (blind != null)
                {
                    var cam = new ArticleCamera();
                    if (blind == "IN")
                    {
                        cam.UnitsAdd(new ActEffect { Image = ImageEffectType.SHUTTER_IN });
                    }
                    else if (blind == "FADE_IN")
                    {
                        cam.UnitsAdd(new ActEffect { Image = ImageEffectType.FADE_IN });
                    }
                    // A blind value that names a closing effect leaves this camera empty, so no
                    // opening piece is added.
                    if (cam.Units.Count > 0)
                    {
                        var piece = new ArticlePiece();
                        piece.UnitsAdd(cam);
                        block.UnitsAdd(piece);
                    }
                }

                // SPECIAL EFFECT
                var cam2 = new ArticleCamera();
                // All special effects share one camera, which is added to the block directly
                // rather than inside a piece. FLASH and VIBRATION can both appear, plus at most
                // one of SEPIA, GRAY, NOISE or TWIRL chosen by TEXT_EFFECT; any other TEXT_EFFECT
                // value adds nothing.
                string flash = ParseString(node, "text_flash");
                if (flash == "YES")
                {
                    cam2.UnitsAdd(new ActEffect { Image = ImageEffectType.FLASH });
                }
                string deviceVive = ParseString(node, "text_device_vive");
                if (deviceVive == "YES")
                {
                    cam2.UnitsAdd(new ActEffect { Device = DeviceEffectType.VIBRATION });
                }
                string effect = ParseString(node, "text_effect");
                if (effect == "SEPIA")
                {
                    cam2.UnitsAdd(new ActEffect { Image = ImageEffectType.SEPIA });
                }
                else if (effect == "MONO")
                {
                    cam2.UnitsAdd(new ActEffect { Image = ImageEffectType.GRAY });
                }
                else if (effect == "NOISE")
                {
                    cam2.UnitsAdd(new ActEffect { Image = ImageEffectType.NOISE });
                }
                else if (effect == "WRAP")
                {
                    cam2.UnitsAdd(new ActEffect { Image = ImageEffectType.TWIRL });
                }

                if (cam2.Units.Count > 0)
                {
                    block.UnitsAdd(cam2);
                }
            }
            else
            {
                // OUT
                var afterPiece = new ArticlePiece { Label = block.Label + ".after" };
                // The ".after" piece is added only when the blind value is exactly "OUT" or
                // "FADE_OUT".
                if (blind != null)
                {
                    var cam = new ArticleCamera();
                    if (blind == "OUT")
                    {
                        cam.UnitsAdd(new ActEffect { Image = ImageEffectType.SHUTTER_OUT });
                    }
                    else if (blind == "FADE_OUT")
                    {
                        cam.UnitsAdd(new ActEffect { Image = ImageEffectType.FADE_OUT });
                    }
                    if (cam.Units.Count > 0)
                    {
                        afterPiece.UnitsAdd(cam);
                    }
                }
                if (afterPiece.Units.Count > 0)
                {
                    block.UnitsAdd(afterPiece);
                }
                var endPiece = new ArticlePiece { Label = block.Label + ".end" };

                // END
                string end = ParseString(node, "text_end");
                // Only the exact value "YES" adds the END jump, as the last unit of the block.
                if (end == "YES")
                {
                    endPiece.UnitsAdd(new ActJump { Switch = SwitchType.END });
                }

                if (endPiece.Units.Count > 0)
                {
                    block.UnitsAdd(endPiece);
                }
            }
        }

        /// <summary>
        /// Splits TEXT_TEXT into numbered line pieces "&lt;label&gt;.l0", "&lt;label&gt;.l1" and so
        /// on, each holding one ArticleText. TEXT_MODE "FULL" instead adds a single empty
        /// "&lt;label&gt;.full" piece and returns before size, shake or text are read. The big and
        /// shake effects are attached to every line, and only when enableEffect is true.
        /// </summary>
        private void GenerateTexts(ArticleBlock block, XmlNode node, bool enableEffect)
        {
            string mode = ParseString(node, "text_mode");
            if (mode == "FULL")
            {
                var piece = new ArticlePiece { Label = block.Label + ".full" };
                block.UnitsAdd(piece);
                return;
            }

            // Only the exact values "BIG" and "YES" turn these flags on, and case matters.
            bool big = false;
            string size = ParseString(node, "text_size");
            if (size == "BIG")
            {
                big = true;
            }

            bool vive = false;
            string strVive = ParseString(node, "text_str_vive");
            if (strVive == "YES")
            {
                vive = true;
            }

            string textText = ParseString(node, "text_text");
            // A node without text_text gives no text pieces. Empty pieces are dropped, so
            // "A[NEXT][NEXT]B" gives two lines, l0 and l1.
            var lines = (textText ?? string.Empty).Split(new string[] { "[NEXT]" }, StringSplitOptions.RemoveEmptyEntries);

            // The counter advances only for lines kept after splitting, so the labels stay
            // consecutive from l0.
            int i = 0;
            foreach (var line in lines)
            {
                var piece = new ArticlePiece { Label = block.Label + ".l" + i };

                var text = MakeArticleText(line);
                if (enableEffect)
                {
                    if (big)
                    {
                        text.UnitsAdd(new ActEffect { Text = TextEffectType.BIG });
                    }
                    if (vive)
                    {
                        text.UnitsAdd(new ActEffect { Text = TextEffectType.VIBRATION });
                    }
                }

                piece.UnitsAdd(text);

                block.UnitsAdd(piece);
                ++i;
            }
        }

        /// <summary>
        /// Splits a leading speaker tag from the message after trimming the line. The tag keeps its
        /// brackets and the rest is not trimmed again, so "[2] Hello" gives Speaker "[2]" and
        /// Message " Hello". Without a tag at the very start, as in "Hi [2]", the whole trimmed
        /// line becomes the message and Speaker is not set.
        /// </summary>
        private ArticleText MakeArticleText(string line)
        {
            // pick-ing speaker such as as "[2]".
            line = line.Trim();
            var reg = new Regex("^\\[\\d+\\]");
            Match match = reg.Match(line);
            if (!match.Success)
            {
                return new ArticleText { Message = line };
            }
            return new ArticleText
            {
                Speaker = match.Value,
                Message = line.Substring(match.Value.Length)
            };
        }

        /// <summary>
        /// Adds up to five particle images, in the order drop, smoke, rain, fire, spark, each only
        /// when its image element is present and not empty. Drop and smoke read TEXT_DOWN_* and
        /// TEXT_UP_* elements. Rain, fire and spark each read four numbered TEXT_EFFECT_nn
        /// elements, taken as image, layer, volume and speed.
        /// </summary>
        private void GenerateParticles(ArticleBlock block, XmlNode node)
        {
            var p1 = MakeLayerParticles(node, ParticleType.DROP, "down");
            if (p1 != null)
            {
                block.UnitsAdd(p1);
            }

            var p2 = MakeLayerParticles(node, ParticleType.SMOKE, "up");
            if (p2 != null)
            {
                block.UnitsAdd(p2);
            }

            var p3 = MakeLayerParticles(node, ParticleType.RAIN, "text_effect_01", "text_effect_02", "text_effect_03", "text_effect_04");
            if (p3 != null)
            {
                block.UnitsAdd(p3);
            }

            var p4 = MakeLayerParticles(node, ParticleType.FIRE, "text_effect_05", "text_effect_06", "text_effect_07", "text_effect_08");
            if (p4 != null)
            {
                block.UnitsAdd(p4);
            }
            var p5 = MakeLayerParticles(node, ParticleType.SPARK, "text_effect_09", "text_effect_10", "text_effect_11", "text_effect_12");
            if (p5 != null)
            {
                block.UnitsAdd(p5);
            }
        }

        /// <summary>
        /// Expands a tag into the four element names; for example, "down" gives TEXT_DOWN_IMG,
        /// TEXT_DOWN_LAYER, TEXT_DOWN_VOLUME and TEXT_DOWN_SPEED after upper-casing.
        /// </summary>
        private ArticleImage MakeLayerParticles(
            XmlNode node, ParticleType pt, string tag)
        {
            return MakeLayerParticles(node, pt, "text_" + tag + "_img",
                "text_" + tag + "_layer", "text_" + tag + "_volume", "text_" + tag + "_speed");
        }

        /// <summary>
        /// Returns null when there is no image name. Otherwise it builds one ActParticles: layer
        /// "FRONT" or "BACK" sets the channel and any other value leaves it unset; volume "MUCH" or
        /// "LITTLE" picks that enum value and anything else picks Normal; speed works the same way,
        /// divided by 100. Size comes from the constant for the type.
        /// </summary>
        private ArticleImage MakeLayerParticles(
            XmlNode node, ParticleType pt, string tagImg, string tagLayer, string tagVolume, string tagSpeed)
        {
            var image = new ArticleImage();

            string img = ParseString(node, tagImg);
            if (string.IsNullOrEmpty(img))
            {
                return null;
            }
            image.Name = img;

            var particle = new ActParticles { Type = pt };

            string layer = ParseString(node, tagLayer);
            if (layer == "FRONT")
            {
                particle.Far = TinyFarType.FRONT;
            }
            else if (layer == "BACK")
            {
                particle.Far = TinyFarType.BACK;
            }

            //変数
            string volume = ParseString(node, tagVolume);
            string speed = ParseString(node, tagSpeed);
            // Volume is the enum value itself, so DROP with MUCH gives 40. Speed is the enum value
            // over 100, so DROP with FAST gives 300 / 100 = 3.0 and a missing speed gives 100 /
            // 100 = 1.0.
            if (pt == ParticleType.DROP)
            {
                if (volume == "MUCH")
                {
                    particle.Volume = (float)DropVolume.Much;
                }
                else if (volume == "LITTLE")
                {
                    particle.Volume = (float)DropVolume.Little;
                }
                else
                {
                    particle.Volume = (float)DropVolume.Normal;
                }
                if (speed == "FAST")
                {
                    particle.Speed = (float)DropSpeed.Fast / 100.0f;
                }
                else if (speed == "SLOW")
                {
                    particle.Speed = (float)DropSpeed.Slow / 100.0f;
                }
                else
                {
                    particle.Speed = (float)DropSpeed.Normal / 100.0f;
                }
                particle.Size = DropSize;
            }
            else if (pt == ParticleType.SMOKE)
            {
                // Smoke, fire and spark negate the speed, while drop and rain keep it positive.
                // For example, SMOKE with SLOW gives -1 / 100 = -0.01, and FIRE with no speed
                // gives -10 / 100 = -0.1.
                if (volume == "MUCH")
                {
                    particle.Volume = (float)SmokeVolume.Much;
                }
                else if (volume == "LITTLE")
                {
                    particle.Volume = (float)SmokeVolume.Little;
                }
                else
                {
                    particle.Volume = (float)SmokeVolume.Normal;
                }
                if (speed == "FAST")
                {
                    particle.Speed = -(float)SmokeSpeed.Fast / 100.0f;
                }
                else if (speed == "SLOW")
                {
                    particle.Speed = -(float)SmokeSpeed.Slow / 100.0f;
                }
                else
                {
                    particle.Speed = -(float)SmokeSpeed.Normal / 100.0f;
                }
                particle.Size = SmokeSize;
            }
            else if (pt == ParticleType.RAIN)
            {
                if (volume == "MUCH")
                {
                    particle.Volume = (float)RainVolume.Much;
                }
                else if (volume == "LITTLE")
                {
                    particle.Volume = (float)RainVolume.Little;
                }
                else
                {
                    particle.Volume = (float)RainVolume.Normal;
                }
                if (speed == "FAST")
                {
                    particle.Speed = (float)RainSpeed.Fast / 100.0f;
                }
                else if (speed == "SLOW")
                {
                    particle.Speed = (float)RainSpeed.Slow / 100.0f;
                }
                else
                {
                    particle.Speed = (float)RainSpeed.Normal / 100.0f;
                }
                particle.Size = RainSize;
            }
            else if (pt == ParticleType.FIRE)
            {
                if (volume == "MUCH")
                {
                    particle.Volume = (float)FireVolume.Much;
                }
                else if (volume == "LITTLE")
                {
                    particle.Volume = (float)FireVolume.Little;
                }
                else
                {
                    particle.Volume = (float)FireVolume.Normal;
                }
                if (speed == "FAST")
                {
                    particle.Speed = -(float)FireSpeed.Fast / 100.0f;
                }
                else if (speed == "SLOW")
                {
                    particle.Speed = -(float)FireSpeed.Slow / 100.0f;
                }
                else
                {
                    particle.Speed = -(float)FireSpeed.Normal / 100.0f;
                }
                particle.Size = FireSize;
            }
            else if (pt == ParticleType.SPARK)
            {
                if (volume == "MUCH")
                {
                    particle.Volume = (float)SparkVolume.Much;
                }
                else if (volume == "LITTLE")
                {
                    particle.Volume = (float)SparkVolume.Little;
                }
                else
                {
                    particle.Volume = (float)SparkVolume.Normal;
                }
                if (speed == "FAST")
                {
                    particle.Speed = -(float)SparkSpeed.Fast / 100.0f;
                }
                else if (speed == "SLOW")
                {
                    particle.Speed = -(float)SparkSpeed.Slow / 100.0f;
                }
                else
                {
                    particle.Speed = -(float)SparkSpeed.Normal / 100.0f;
                }
                particle.Size = SparkSize;
            }

            // A type other than the five handled above gets only the layer setting.
            image.UnitsAdd(particle);

            return image;
        }

        /// <summary>
        /// Evaluates the upper-cased XPath relative to node and copies the matches into a list. An
        /// XPath error is logged and yields an empty list, so callers loop over nothing rather than
        /// fail.
        /// </summary>
        private List<XmlNode> SelectNodes(XmlNode node, string xpath)
        {
            var result = new List<XmlNode>();
            try
            {
                xpath = xpath.ToUpper();
                foreach (XmlNode n in node.SelectNodes(xpath))
                {
                    result.Add(n);
                }
            }
            catch (Exception ex)
            {
                Melvemex.Log.Singleton().Error = "Adapter.SelectNodes(): " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Parses the first match's InnerText as an int, so "12" gives 12. A missing element or any
        /// parse failure, such as "", "abc" or a value beyond int range, gives 0, which is why
        /// callers treat 0 as not set.
        /// </summary>
        private int ParseInt(XmlNode node, string xpath)
        {
            try
            {
                xpath = xpath.ToUpper();
                var nodeList = node.SelectNodes(xpath);
                if (nodeList.Count == 0)
                {
                    return 0;
                }
                return int.Parse(nodeList[0].InnerText);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the first match's InnerText, or null when nothing matches or the XPath fails. An
        /// element that exists but is empty returns an empty string, which callers that check only
        /// for null treat as present.
        /// </summary>
        private string ParseString(XmlNode node, string xpath)
        {
            try
            {
                xpath = xpath.ToUpper();
                var nodeList = node.SelectNodes(xpath);
                if (nodeList.Count == 0)
                {
                    return null;
                }
                return nodeList[0].InnerText;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Collects the InnerText of every match in document order. On an error it returns whatever
        /// was gathered up to that point.
        /// </summary>
        private List<string> ParseStrings(XmlNode node, string xpath)
        {
            var result = new List<string>();
            try
            {
                xpath = xpath.ToUpper();
                foreach (XmlNode n in node.SelectNodes(xpath))
                {
                    result.Add(n.InnerText);
                }
                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Assigned to ActParticles.Size for each particle type in MakeLayerParticles.
        /// </summary>
        private const float SmokeSize = 15f;
        private const float DropSize = 1.00f;
        private const float RainSize = 5.00f;
        private const float FireSize = 50.00f;
        private const float SparkSize = 0.50f;

        /// <summary>
        /// Speed levels for every particle type are stored as hundredths and divided by 100 when
        /// used, so Slow 10 becomes 0.1. The volume enums are used as their plain values.
        /// </summary>
        private enum DropSpeed
        {
            Slow = 10,
            Normal = 100,
            Fast = 300
        }
        private enum DropVolume
        {
            Little = 5,
            Normal = 20,
            Much = 40
        }
        /// <summary>
        /// Fire, smoke and spark speeds become negative when applied, so Fire Fast 30 gives -0.3.
        /// </summary>
        private enum FireSpeed
        {
            Slow = 1,
            Normal = 10,
            Fast = 30
        }
        private enum FireVolume
        {
            Little = 20,
            Normal = 30,
            Much = 40
        }
        private enum RainSpeed
        {
            Slow = 100,
            Normal = 200,
            Fast = 300
        }
        private enum RainVolume
        {
            Little = 30,
            Normal = 40,
            Much = 80
        }
        private enum SmokeSpeed
        {
            Slow = 1,
            Normal = 5,
            Fast = 10
        }
        private enum SmokeVolume
        {
            Little = 6,
            Normal = 10,
            Much = 13
        }
        /// <summary>
        /// Spark Fast 100 becomes -1.0 when applied.
        /// </summary>
        private enum SparkSpeed
        {
            Slow = 10,
            Normal = 30,
            Fast = 100
        }
        /// <summary>
        /// Spark volumes are applied unchanged, so Much gives 120 particles' worth of volume
        /// against 30 for Normal.
        /// </summary>
        private enum SparkVolume
        {
            Little = 28,
            Normal = 30,
            Much = 120
        }
    }
}
