/*
 * Serializes a Q3BSPMaterial in a fixed order: shader name, stage list, compiled effect code, sky
 * flag, then near and far box names. The reader returned by GetRuntimeReader must read them back
 * in exactly this order.
 */
using XNAQ3Lib.Q3BSP;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Q3BSPContentPipelineExtension
{
    [ContentTypeWriter]
    public class Q3BSPMaterialContentTypeWriter : ContentTypeWriter<Q3BSPMaterial>
    {
        protected override void Write(Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler.ContentWriter output, Q3BSPMaterial value)
        {
            output.Write(value.shaderName);
            // WriteObject passes the stage list to the registered writers, so each stage goes
            // through the stage writer.
            output.WriteObject(value.stages);
            output.WriteObject(value.ShaderCode);
            output.Write(value.IsSky);
            output.Write(value.NearBoxName);
            output.Write(value.FarBoxName);
        }

        public override string GetRuntimeReader(Microsoft.Xna.Framework.TargetPlatform targetPlatform)
        {
            return typeof(XNAQ3Lib.Q3BSP.ContentTypeReaders.Q3BSPMaterialContentTypeReader).AssemblyQualifiedName;
        }
    }
}
