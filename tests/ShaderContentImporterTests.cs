/*
 * Tests ShaderContentImporter by writing shader text to a temporary file and importing it. The
 * sample gives a wall material with a lightmap stage and texture modifiers, and a sky material.
 * The tests check the parsed fields, the generated effect source, the compiled listing written
 * beside the input, parsing under a culture that uses decimal commas, and the error messages for
 * malformed files. Decoding ShaderCode as UTF-8 works because Effect.CompileEffectFromSource in
 * this project returns the source's UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Q3BSPContentPipelineExtension;
using XNAQ3Lib.Q3BSP;
using Xunit;

public class ShaderContentImporterTests
{
    /// <summary>
    /// The first line is a comment that holds a shader name, which must not become a material. "map
    /// $lightmap" should give the file name "lightmap", and ".tga" and a trailing comment should be
    /// dropped from a map. "skyparms env/space - -" sets only the far box, leaving the near box
    /// empty and the height at its default.
    /// </summary>
    public const string Sample = @"// textures/old // replaced below
textures/base/wall
{
	qer_editorimage textures/base/wall.tga
	q3map_lightimage textures/base/wall.tga
	surfaceparm nomarks
	{
		map $lightmap
	}
	{
		map textures/x.tga // the wall
		tcMod scale 2.5 3
		tcMod rotate 90
		tcMod scroll 0.5 0
	}
}
textures/skies/space
{
	skyparms env/space - -
	{
		map textures/skies/stars.tga
	}
}
";

    /// <summary>
    /// Writes the text to FILE.shader in a new folder and imports it; FILE.compiled.txt lands beside it.
    /// </summary>
    public static Dictionary<string, Q3BSPMaterial> Import(string text, out string folder)
    {
        // Each call gets a fresh folder, so every test can use the same FILE.shader name.
        folder = Directory.CreateTempSubdirectory().FullName;
        string filename = Path.Combine(folder, "FILE.shader");
        File.WriteAllText(filename, text);
        return new ShaderContentImporter().Import(filename, new ContentImporterContext());
    }

    [Fact]
    public void ImportsMaterialsStagesAndEffects()
    {
        Dictionary<string, Q3BSPMaterial> shaders = Import(Sample, out string folder);

        Assert.Equal(new[] { "textures/base/wall", "textures/skies/space" }, shaders.Keys);
        Q3BSPMaterial wall = shaders["textures/base/wall"];
        Assert.False(wall.IsSky);
        Assert.Equal(2, wall.stages.Count);
        Assert.Equal("lightmap", wall.stages[0].TextureFilename);
        Assert.True(wall.stages[0].IsLightmapStage);
        Assert.Equal(new Vector2(1, 1), wall.stages[0].Scale);
        Assert.Equal("textures/x", wall.stages[1].TextureFilename);
        Assert.False(wall.stages[1].IsLightmapStage);
        Assert.Equal(new Vector2(2.5f, 3), wall.stages[1].Scale);
        // "tcMod rotate 90" is stored in radians: 90 * π / 180 = π/2 ≈ 1.5708, compared to five
        // decimal places.
        Assert.Equal(Math.PI / 2, wall.stages[1].Rotation, 5);

        Q3BSPMaterial sky = shaders["textures/skies/space"];
        Assert.True(sky.IsSky);
        Assert.Equal("env/space", sky.FarBoxName);
        Assert.Equal("", sky.NearBoxName);
        Assert.Equal(128, sky.SkyHeight);
        Assert.Equal("textures/skies/stars", Assert.Single(sky.stages).TextureFilename);

        string wallCode = Encoding.UTF8.GetString(wall.ShaderCode);
        // The lightmap is stage 0 by order, so InitializeEffectNames gives it the stage0 names; it
        // is sampled into its own variable, while the textured stage 1 is added to finalColor.
        Assert.Contains("float4 lightmap = tex2D(stage0Sampler, input.stage0.uv);", wallCode);
        Assert.Contains("finalColor += tex2D(stage1Sampler, input.stage1.uv);", wallCode);
        string skyCode = Encoding.UTF8.GetString(sky.ShaderCode);
        Assert.Contains("S.z = 0.5 * (S.z + 0.707);", skyCode);
        Assert.DoesNotContain("lightmap", skyCode);

        string compiled = File.ReadAllText(Path.Combine(folder, "FILE.compiled.txt"));
        int wallAt = compiled.IndexOf("Shader: textures/base/wall");
        int skyAt = compiled.IndexOf("Shader: textures/skies/space");
        Assert.True(wallAt == 0 && skyAt > wallAt, compiled);
        // Substring's second argument is a length, so with wallAt asserted to be 0 this covers
        // exactly the wall's section before the sky's.
        Assert.Contains("sampler stage1Sampler = sampler_state", compiled.Substring(wallAt, skyAt));
    }

    [Fact]
    public void ImportsDecimalPointsUnderACommaCulture()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes 2.5 as "2,5", so this checks that the importer reads "2.5" and writes
        // effect constants with a point whatever the thread culture. The finally block restores
        // the culture for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Dictionary<string, Q3BSPMaterial> shaders = Import(Sample, out _);
            Assert.Equal(new Vector2(2.5f, 3), shaders["textures/base/wall"].stages[1].Scale);
            Assert.Contains("S.z = 0.5 * (S.z + 0.707);", Encoding.UTF8.GetString(shaders["textures/skies/space"].ShaderCode));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData("{\n}\n", "there is a block without a shader name.")]
    [InlineData("a\nb\n{\n}\n", "Shader a has no information describing it.")]
    [InlineData("a\n{\n}\n", "Shader a has no stages.")]
    public void RejectsMalformedFiles(string text, string message)
    {
        // Assert.Throws matches the exact type, so the importer must throw Exception itself, not a
        // subclass. EndsWith allows a prefix before the message.
        Exception e = Assert.Throws<Exception>(() => Import(text, out _));
        Assert.EndsWith(message, e.Message);
    }
}
