/*
 * Writes one material stage as ten values in a fixed order: the texture filename, scale, scroll,
 * rotation and lightmap flag, then the five effect names. The matching stage reader must read them
 * in this same order.
 */
using XNAQ3Lib.Q3BSP;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Q3BSPContentPipelineExtension
{
    [ContentTypeWriter]
    public class Q3BSPMaterialStageContentTypeWriter : ContentTypeWriter<Q3BSPMaterialStage>
    {
        protected override void Write(Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler.ContentWriter output, Q3BSPMaterialStage value)
        {
            output.Write(value.TextureFilename);
            output.Write(value.Scale);
            output.Write(value.Scroll);
            output.Write(value.Rotation);
            output.Write(value.IsLightmapStage);
            // These names are set by InitializeEffectNames while the effect source is generated,
            // so they match the parameter names in the compiled code.
            output.Write(value.stageName);
            output.Write(value.samplerName);
            output.Write(value.textureName);
            output.Write(value.tcModName);
            output.Write(value.inputName);
        }

        public override string GetRuntimeReader(Microsoft.Xna.Framework.TargetPlatform targetPlatform)
        {
            return typeof(XNAQ3Lib.Q3BSP.ContentTypeReaders.Q3BSPMaterialStageContentTypeReader).AssemblyQualifiedName;
        }
    }
}
