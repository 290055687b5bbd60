using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Content.Pipeline;
using System.IO;
using XNAQ3Lib.Q3BSP;
using Microsoft.Xna.Framework.Graphics;

namespace Q3BSPContentPipelineExtension
{
	/// <summary>
	/// Imports a Quake 3 Shader file and returns a Dictionary of it's contents as
	/// a Dictionary of Q3BSPMaterials.
	/// </summary>
	[ContentImporter(".shader", DisplayName = "XNA Q3 Library Shader Importer")]
	public class ShaderContentImporter : ContentImporter<Dictionary<String, Q3BSPMaterial>>
	{
		/// <summary>
		/// Parses line by line with two flags: decl is set between a material's braces and instage
		/// between a stage's braces. A name line must precede each block, and a second name line
		/// before a block throws.
		/// </summary>
		public override Dictionary<string, Q3BSPMaterial> Import(string filename, ContentImporterContext context)
		{
			// Make Return Value
			Dictionary<String, Q3BSPMaterial> shaders = new Dictionary<String, Q3BSPMaterial>();

			// Start File Reader
			using StreamReader reader = new StreamReader(filename);

			// Start Stream Writer
            using StreamWriter sw = new StreamWriter(filename.Substring(0, filename.LastIndexOf('.')) + ".compiled.txt");

			// Shader Name
			String shaderName = "";

			// Make Shader
			Q3BSPMaterial currentshader = new Q3BSPMaterial();
			// Placeholder only; every stage block replaces it when its opening brace is read.
			Q3BSPMaterialStage currentstage = new Q3BSPMaterialStage();

			// In Declaration?
			bool decl = false, instage = false;

			// Start Stages List
			currentshader.stages = new List<Q3BSPMaterialStage>();

			while (!reader.EndOfStream)
			{
				// Read Next Line
				String line = reader.ReadLine();

				// Remove Comments
				int comment = -1;
                // Cuts at the first "//" on the line, since everything from there on is a comment.
                if ((comment = line.IndexOf("//")) > -1) line = line.Substring(0, comment);

				// Trim Line
				line = line.Trim();

				// Skip if Empty
				if (line == "")
					continue;

				// Skipped Parameters
				if (line.Length > 3 && line.Substring(0, 4) == "qer_")
					continue;
				// These prefix checks apply at every nesting level, so matching lines are dropped
				// before any state handling.
				if (line.Length > 4 && line.Substring(0, 5) == "q3map")
					continue;
				if (line.Length > 10 && line.Substring(0, 11) == "surfaceparm")
					continue;

				if (!decl)
				{
					// Declaration Begin
					if (line.Substring(0, 1) == "{")
					{
						// If No Shader Name, Throw Error
						if (shaderName == "")
							throw new Exception("Error loading .shader: there is a block without a shader name.");

						// Make and Name Shader
						currentshader = new Q3BSPMaterial();
						// The fresh material's stages list is not set here, so adding a stage
						// relies on Q3BSPMaterial creating it.
						currentshader.shaderName = shaderName;
						decl = true;
					}
					// Shader Name
					else
					{
						// A second name line with no block between them means the earlier name had
						// no body.
						if (shaderName != "")
							throw new Exception("Error loading .shader: Shader " + shaderName + " has no information describing it.");

						shaderName = line;
					}
					continue;
				}
				else if (decl && !instage)
				{
					// Stage Opening
					if (line.Substring(0, 1) == "{")
					{
						instage = true;
						currentstage = new Q3BSPMaterialStage();
					}
					// Skyparms
					else if (line.Length > 8 && line.Substring(0, 8) == "skyparms")
					{
						// The substring starts at 8, so "skyparms" followed by a space leaves the
						// three space-separated fields for ProcessSkyparms.
						ProcessSkyparms(line.Substring(8).Trim(), ref currentshader);
					}
					// End of Declaration
					else if (line.Substring(0, 1) == "}")
					{
						// A material with no stages would produce an effect whose pixel shader
						// only returns zero, so it is rejected.
						if (currentshader.stages.Count < 1)
							throw new Exception("Error loading .shader: Shader " + currentshader.shaderName + " has no stages.");

						// Generation also writes the readable copy, so the .compiled.txt file gets
						// one section per material in file order. A compile error stops the whole
						// import.
						currentshader.ShaderCode =
							Effect.CompileEffectFromSource(GenerateEffectFromShader(ref currentshader, sw), null, null, CompilerOptions.None, Microsoft.Xna.Framework.TargetPlatform.Windows)
							.GetEffectCode();

						// A duplicate material name makes Dictionary.Add throw.
						shaders.Add(currentshader.shaderName, currentshader);
						currentshader = null;
						shaderName = "";
						decl = false;
					}
					continue;
				}
				else if (decl && instage)
				{
					// Open map command
					if (line.Length > 2 && line.Substring(0, 3) == "map")
					{
						// Assumes a single separator after "map", so "map textures/a.tga" yields
						// "textures/a.tga". A bare "map" line throws.
						String textureFilename = line.Substring(4);
						if (textureFilename.Substring(0, 1) == "$")
						{
							// The comparison ignores case, so "$LIGHTMAP" also marks a lightmap
							// stage. Any other "$" name only loses the "$".
							if (String.Compare(textureFilename, "$lightmap", true) == 0)
							{
								currentstage.IsLightmapStage = true;
							}

							textureFilename = textureFilename.Substring(1);
						}
						if (textureFilename.LastIndexOf('.') > -1)
						{
							// The extension is stripped so that the content pipeline can resolve
							// the texture by asset name, for example "textures/a.tga" becomes
							// "textures/a".
							textureFilename = textureFilename.Substring(0, textureFilename.LastIndexOf('.'));
						}

						currentstage.TextureFilename = textureFilename;
						continue;
					}
					// tc_mod Command(s)
					else if (line.Length > 4 && line.Substring(0, 5) == "tcMod")
					{
						// Hand Off To Function
						ProcessTcMod(line.Substring(5).Trim(), ref currentstage);

						continue;
					}
					else if (line.Substring(0, 1) == "}")
					{
						// Stages are appended in script order, which decides both the TEXCOORD
						// index and the blend order in the generated effect.
						currentshader.stages.Add(currentstage);
						instage = false;
					}
					continue;
				}
			}

            // Disposing flushes and closes the readable copy. Both files are also closed when an
            // exception leaves early.
            sw.Dispose();

			return shaders;
		}

		/// <summary>
		/// Generates HLSL Effect Source from a Shader.
		/// </summary>
		/// <param name="shader">Shader to Generate Effect From.</param>
		/// <returns>HLSL Effect Source of the shader</returns>
		private String GenerateEffectFromShader(ref Q3BSPMaterial shader, StreamWriter sw)
		{
			// One builder is reused for every section and is cleared after each is copied out.
			StringBuilder ts = new StringBuilder();

            sw.WriteLine("Shader: " + shader.shaderName);

            int stagenum = 0;

			int currenttexcoord = 0;
            // Each string holds one effect section. They are concatenated in declaration order so
            // every name is declared before it is used.
            String externs = "", samplers = "", stage_input = "", vsi = "", vso = "", vsp = "", psp = "", technique = "";

			// Generic Externs
			ts.AppendLine("// Generic Externs");
			ts.AppendLine("uniform float4x4 worldViewProj;");
			externs += ts.ToString();
			ts.Remove(0, ts.ToString().Length);

			foreach (Q3BSPMaterialStage stage in shader.stages)
			{
				// Set some strings
				stage.InitializeEffectNames(stagenum);

				// Externs
				ts.AppendLine("// " + stage.stageName + "'s externs");
				ts.AppendLine("uniform texture " + stage.textureName + ";");
				ts.AppendLine("uniform float3x2 " + stage.tcModName + ";");
				externs += ts.ToString();
				ts.Remove(0, ts.ToString().Length);

				// Samplers
				ts.AppendLine("sampler " + stage.samplerName + " = sampler_state");
				ts.AppendLine("{");
				ts.AppendLine("	Texture = <" + stage.textureName + ">;");
				ts.AppendLine("	minfilter = LINEAR;");
				ts.AppendLine("	magfilter = LINEAR;");
				ts.AppendLine("	mipfilter = NONE;");
				ts.AppendLine("	AddressU = Wrap;");
				ts.AppendLine("	AddressV = Wrap;");
				ts.AppendLine("};");
				samplers += ts.ToString();
				ts.Remove(0, ts.ToString().Length);

				// Input Structures
				ts.AppendLine("struct " + stage.inputName);
				ts.AppendLine("{");
				// Each stage gets its own interpolator, TEXCOORD0, TEXCOORD1 and so on, so the
				// stage count is bounded by the interpolators that vs_1_1 and ps_1_1 provide.
				ts.AppendLine("	float2 uv : TEXCOORD" + currenttexcoord + ";");
				ts.AppendLine("};");
				stage_input += ts.ToString();
				ts.Remove(0, ts.ToString().Length);

				// Iterate Texcoord index
				currenttexcoord++;
				stagenum++;
			}

			// Vertex Shader Input Structure
			ts.AppendLine("struct VertexShaderInput");
			ts.AppendLine("{");
			// Sky geometry supplies only a position, so sky texture coordinates are derived from
			// it in the vertex shader.
			if (shader.IsSky)
			{
				ts.AppendLine("	float4 position : POSITION0;");
			}
			else
			{
				ts.AppendLine("	float4 position : POSITION0;");
				ts.AppendLine("	float3 normal : NORMAL0;");
				ts.AppendLine("	float2 texcoords : TEXCOORD0;");
				ts.AppendLine("	float2 lightmapcoords : TEXCOORD1;");
				ts.AppendLine("	float4 diffuse : COLOR0;");
			}
			ts.AppendLine("};");
			vsi = ts.ToString();
			ts.Remove(0, ts.ToString().Length);

			// Vertex Shader Output Structure
			ts.AppendLine("struct VertexShaderOutput");
			ts.AppendLine("{");
			ts.AppendLine("	float4 position : POSITION0;");
			foreach (Q3BSPMaterialStage stage in shader.stages)
			{
				ts.AppendLine("	" + stage.inputName + " " + stage.stageName + ";");
			}
			ts.AppendLine("};");
			vso = ts.ToString();
			ts.Remove(0, ts.ToString().Length);

			// Vertex Shader Program
			ts.AppendLine("VertexShaderOutput VertexShaderProgram(VertexShaderInput input)");
			ts.AppendLine("{");
			ts.AppendLine("	VertexShaderOutput output;");
			ts.AppendLine("	output.position = mul(input.position, worldViewProj);");
            // Assign Textcoords
            if (shader.IsSky)
            {
                // A sky height of 512 gives 2.0. The floats are written with the invariant culture,
                // since HLSL needs a decimal point.
                float height = shader.SkyHeight / 256.0f;
                float radius = 0.707f;

				// The y and z components are swapped, since the direction's z carries the height
				// that is scaled on the next line.
				ts.AppendLine("	float3 S = normalize(float3(input.position.x, input.position.z, input.position.y));");
				ts.AppendLine("	S.z = " + height.ToString(System.Globalization.CultureInfo.InvariantCulture) + " * (S.z + " + radius.ToString(System.Globalization.CultureInfo.InvariantCulture) + ");");
				ts.AppendLine("	S = normalize(S);");
				ts.AppendLine();

				foreach (Q3BSPMaterialStage stage in shader.stages)
				{
					// Each stage's 3x2 tcMod matrix transforms the homogeneous coordinate (u, v,
					// 1) into the final uv.
					ts.AppendLine("	output." + stage.stageName + ".uv = mul(float3(-S.x, -S.y, 1.0), " + stage.tcModName + ");");
				}
            }
            else
            {
                foreach (Q3BSPMaterialStage stage in shader.stages)
                {
                    if (stage.IsLightmapStage)
                    {
                        ts.AppendLine("	output." + stage.stageName + ".uv = mul(float3(input.lightmapcoords, 1.0), " + stage.tcModName + ");");
                    }
                    else
                    {
                        ts.AppendLine("	output." + stage.stageName + ".uv = mul(float3(input.texcoords, 1.0), " + stage.tcModName + ");");
                    }
                }
            }
			ts.AppendLine();
			ts.AppendLine("	return output;");
			ts.AppendLine("};");
			vsp = ts.ToString();
			ts.Remove(0, ts.ToString().Length);

			// Pixel Shader Program
			ts.AppendLine("float4 PixelShaderProgram(VertexShaderOutput input) : COLOR0");
			ts.AppendLine("{");
			ts.AppendLine("	float4 finalColor = (float4)0;");
			foreach (Q3BSPMaterialStage stage in shader.stages)
			{
                if (stage.IsLightmapStage)
                {
					ts.AppendLine("	float4 lightmap = tex2D(" + stage.samplerName + ", input." + stage.stageName + ".uv);");
                    // This uses finalColor as accumulated from the earlier stages, so moving the
                    // lightmap stage changes the result.
                    ts.AppendLine("	finalColor = finalColor*lightmap - finalColor * (1 - finalColor.a);");
                }
                else
                {
					// Non-lightmap stages are added together, so overlapping opaque stages can go
					// above 1.
					ts.AppendLine("	finalColor += tex2D(" + stage.samplerName + ", input." + stage.stageName + ".uv);");
                }
			}
			ts.AppendLine();
			ts.AppendLine("	return finalColor;");
			ts.AppendLine("}");
			psp = ts.ToString();
			ts.Remove(0, ts.ToString().Length);

			// Technique
			ts.AppendLine("technique Technique1");
			ts.AppendLine("{");
			ts.AppendLine("	pass Pass1");
			ts.AppendLine("	{");
			// Version 1.1 profiles limit instructions and texture stages, so materials with many
			// stages may fail to compile.
			ts.AppendLine("		VertexShader = compile vs_1_1 VertexShaderProgram();");
			ts.AppendLine("		PixelShader = compile ps_1_1 PixelShaderProgram();");
			ts.AppendLine("	}");
			ts.AppendLine("}");
			technique = ts.ToString();
			ts.Remove(0, ts.ToString().Length);

			sw.Write(externs); sw.WriteLine();
			sw.Write(samplers); sw.WriteLine();
			sw.Write(stage_input); sw.WriteLine();
			sw.Write(vsi); sw.WriteLine();
			sw.Write(vso); sw.WriteLine();
			sw.Write(vsp); sw.WriteLine();
			sw.Write(psp); sw.WriteLine();
			sw.Write(technique); sw.WriteLine();
			sw.Flush();

			return externs + samplers + stage_input + vsi + vso + vsp + psp + technique;
		}

		/// <summary>
		/// Loads Parameters from a 'tcMod' line.
		/// </summary>
		/// <param name="line">
		/// Trimmed line containing everything after the 'tcMod' string.
		/// </param>
		/// <param name="currentstage">
		/// Current Stage being processed by the loader. Preferably a ref
		/// to the shader's 'currentstage' field. This is the stage we'll
		/// save the parameters to later.
		/// </param>
		private void ProcessTcMod(String line, ref Q3BSPMaterialStage currentstage)
		{
			String[] split;
			// 'Scale X Y'
			if (line.Length > 4 && line.Substring(0, 5) == "scale")
			{
				split = line.Split(' ');

				// Expects exactly one space between fields, for example "scale 2 2". Parsing
				// follows the invariant culture, as scripts use a decimal point.
				currentstage.Scale = new Microsoft.Xna.Framework.Vector2(float.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(split[2], System.Globalization.CultureInfo.InvariantCulture));
			}
			// 'Scroll' - Not Supported
			else if (line.Length > 5 && line.Substring(0, 6) == "scroll")
			{
				// The numeric arguments are ignored, so every scroll stores (1, 1).
				currentstage.Scroll = new Microsoft.Xna.Framework.Vector2(1.0f, 1.0f);
			}
			// 'Rotate Degrees'
			else if (line.Length > 5 && line.Substring(0, 6) == "rotate")
			{
				split = line.Split(' ');

				// Script angles are in degrees and the stage stores radians.
				currentstage.Rotation = Microsoft.Xna.Framework.MathHelper.ToRadians(float.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Processes a skyparms trimmed line into a shader's replacement skyparms.
		/// </summary>
		/// <param name="line">Trimmed line containing everything after skyparms.</param>
		/// <param name="shader">Shader to apply data to.</param>
		private void ProcessSkyparms(String line, ref Q3BSPMaterial shader)
		{
			shader.IsSky = true;

			// Needs three single-space-separated fields, for example "env/sky 512 -". Fewer fields
			// throw, and "-" leaves the matching value unset.
			String[] split = line.Split(' ');

			if (split[0] != "-")
			{
				shader.FarBoxName = split[0];
			}
			if (split[1] != "-")
			{
				// Becomes the height factor in the generated sky shader after division by 256.
				shader.SkyHeight = int.Parse(split[1]);
			}
			if (split[2] != "-")
			{
				shader.NearBoxName = split[2];
			}
		}
	}
}
