/*
 * Runs an import, write and read-back cycle for one .shader file named on the command line.
 * ShaderContentImporter turns the file into a dictionary of materials. The dictionary's values are
 * written as one list to a .content file beside the input. That file is then reopened and read
 * back, and each material and its stages are printed. The exit code is 2 for wrong arguments, 1
 * for a failed import and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using XNAQ3Lib.Q3BSP;

namespace Q3BSPContentPipelineExtension.Example
{
    /// <summary>
    /// Does the content pipeline's part for one .shader file: imports it, writes its materials into
    /// FILE.content beside it, and reads them back from there as a game would.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument is accepted, so none or several print the usage line and return
            // 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- FILE.shader");
                return 2;
            }

            // An import that throws is reported as the host reports a build error.
            Dictionary<string, Q3BSPMaterial> materials;
            try
            {
                materials = new ShaderContentImporter().Import(args[0], new ContentImporterContext());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            // Path.ChangeExtension replaces only the last extension, so maps/sky.shader becomes
            // maps/sky.content, and File.Create overwrites any file already there.
            string contentFilename = Path.ChangeExtension(args[0], ".content");
            using (ContentWriter output = new ContentWriter(File.Create(contentFilename)))
            {
                // Only the values are written, so the dictionary keys are dropped and the reader
                // asks for the same List<Q3BSPMaterial> type.
                output.WriteObject(new List<Q3BSPMaterial>(materials.Values));
            }

            using (ContentReader input = new ContentReader(File.OpenRead(contentFilename)))
            {
                foreach (Q3BSPMaterial material in input.ReadObject<List<Q3BSPMaterial>>())
                {
                    Console.WriteLine("{0}: IsSky {1}, FarBoxName \"{2}\", NearBoxName \"{3}\", effect code {4} bytes",
                        material.shaderName, material.IsSky, material.FarBoxName, material.NearBoxName, material.ShaderCode.Length);
                    // Stages print in list order, indented under their material.
                    foreach (Q3BSPMaterialStage stage in material.stages)
                        Console.WriteLine("  {0}: IsLightmapStage {1}, Scale ({2}, {3}), Scroll ({4}, {5}), Rotation {6}",
                            stage.TextureFilename, stage.IsLightmapStage, stage.Scale.X, stage.Scale.Y,
                            stage.Scroll.X, stage.Scroll.Y, stage.Rotation);
                }
            }
            return 0;
        }
    }
}
