/*
 * Checks the plugin's colour, rich-text, light-fixture, emission and music-loading rules by
 * calling its static members directly, brought in by the static using of the plugin class. Each
 * test builds its inputs with the GameTest helpers (Add, Text, Enter, EngineLoop.Run, Call,
 * WaitFor, Root) and asserts on what comes back. The lamp test depends on order: the lamp is added
 * after entering the scene and before the loop runs.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static VioletSpace21Deluxe.VioletSpace21DeluxePlugin;

namespace VioletSpace21Deluxe.Tests
{
    /// <summary>The colour, text and light rules that the jobs rest on.</summary>
    public class RuleTests : GameTest
    {
        [Theory]
        [InlineData("#FF8000", "4A03A6FF")]
        [InlineData("#FFA500", "4A03A6FF")]
        [InlineData("#FF0000", "430E8AFF")]
        [InlineData("#FF0033", "430E8AFF")]
        [InlineData("#00FF00", "5F15BFFF")]
        [InlineData("#008000", "5F15BFFF")]
        [InlineData("#FF800080", "4A03A680")]
        public void WarmAndGreenColoursBecomeTheirViolets(string original, string expected)
        {
            // The parse result is ignored because every input is valid hex; in the eight-digit
            // case the last pair is alpha, and the expected value keeps 80 there, so alpha passes
            // through unchanged.
            ColorUtility.TryParseHtmlString(original, out Color color);
            Assert.True(TryTransformColor(color, out Color result));
            Assert.Equal(expected, ColorUtility.ToHtmlStringRGBA(result));
        }

        [Theory]
        [InlineData("#FFFFFF")]
        [InlineData("#808080")]
        [InlineData("#000000")]
        [InlineData("#200000")]
        [InlineData("#0000FF")]
        [InlineData("#FFFF00")]
        [InlineData("#4A03A6")]
        [InlineData("#430E8A")]
        [InlineData("#5F15BF")]
        public void OtherColoursAndTheVioletsThemselvesAreLeftAlone(string original)
        {
            ColorUtility.TryParseHtmlString(original, out Color color);
            Assert.False(TryTransformColor(color, out Color result));
            // When the transform declines, the out value still equals the input.
            Assert.Equal(color, result);
        }

        /// <summary>
        /// Named colours become lowercase six-digit hex, while hex values become uppercase
        /// eight-digit RGBA; spaces and quotes around the value are dropped. Colours outside the
        /// rule and the three-digit form stay exactly as written.
        /// </summary>
        [Theory]
        [InlineData("<color=orange>a</color>", "<color=#4a03a6>a</color>")]
        [InlineData("<color = \"Red\">a", "<color=#430e8a>a")]
        [InlineData("<color='green'>a", "<color=#5f15bf>a")]
        [InlineData("<color=#ff8000>a", "<color=#4A03A6FF>a")]
        [InlineData("<color=\"#00FF0080\">a", "<color=#5F15BF80>a")]
        [InlineData("<color=#f80>a <color=blue>b <color=#0000ff>c", "<color=#f80>a <color=blue>b <color=#0000ff>c")]
        [InlineData("plain", "plain")]
        public void RichTextColourTagsAreRewrittenAndOthersKeptExactly(string text, string expected)
        {
            Assert.Equal(expected, TransformRichTextTags(text));
        }

        [Fact]
        public void FixturesAreKnownByComponentOrNameAndPlayersAndEnemiesAreLeftOut()
        {
            // A lamp name, or a PropLight on a parent, marks a fixture; a plain fill light does
            // not, and an Enemy parent or a parent named Hand_Rail excludes the light even when it
            // is named Lamp.
            Assert.True(IsKeyLightFixture(Add<Light>("Desk Lamp").gameObject));
            Assert.True(IsKeyLightFixture(Add<Light>("Glow", Add<PropLight>("Fixture")).gameObject));
            Assert.False(IsKeyLightFixture(Add<Light>("Fill Light").gameObject));
            Assert.False(IsKeyLightFixture(Add<Light>("Lamp", Add<Enemy>("Creature")).gameObject));
            Assert.False(IsKeyLightFixture(Add<Light>("Lamp", new GameObject("Hand_Rail").transform).gameObject));
        }

        [Fact]
        public void ALampIsRecolouredOncePerScene()
        {
            Enter(Ordinary);
            var lamp = Add<Light>("Bulb");
            EngineLoop.Run(0.6f);
            Assert.Equal(ColorPurpleLight, lamp.color);

            // Resetting the colour and running the loop again shows a lamp is recoloured only once
            // per scene, and loading another scene recolours it again straight away.
            lamp.color = Color.white;
            EngineLoop.Run(0.6f);
            Assert.Equal(Color.white, lamp.color);
            SceneManager.LoadScene("Level - Manor");
            Assert.Equal(ColorPurpleLight, lamp.color);
        }

        [Fact]
        public void TextUnderAColourSwatchByNameKeepsItsColour()
        {
            // A red label would normally be transformed, but its ColorSwatch parent keeps it
            // unchanged.
            var swatch = Text("Label", new GameObject("ColorSwatch 3").transform, "Red", new Color(1f, 0f, 0f));
            EngineLoop.Run(0.2f);
            Assert.Equal(new Color(1f, 0f, 0f), swatch.color);
        }

        [Fact]
        public void AnEmissionMapRaisesTheLampGlow()
        {
            var material = new Material("_EmissionColor", "_EmissionMap");
            material.SetTexture("_EmissionMap", new Texture2D(2, 2, TextureFormat.RGBA32, false));
            // Because the emission map is set, the glow is three times ColorPurpleGlow.
            ApplyLampEmissionMaterial(material);
            Assert.Equal(ColorPurpleGlow * 3f, material.GetColor("_EmissionColor"));
        }

        [Fact]
        public void ABrokenMusicFileLoadsNoClip()
        {
            string broken = Path.Combine(Root, "broken.ogg");
            File.WriteAllText(broken, "not audio");
            AudioClip loaded = null;
            // The private loader is reached by name through Call. Its coroutine first yields an
            // AsyncOperation, then ends once that finishes, leaving the clip null for a file that
            // is not audio.
            var routine = (IEnumerator)Call("LoadAudioClipWebRequest", broken, new Action<AudioClip>(clip => loaded = clip));
            Assert.True(routine.MoveNext());
            WaitFor(() => ((AsyncOperation)routine.Current).isDone);
            Assert.False(routine.MoveNext());
            Assert.Null(loaded);
        }
    }
}
