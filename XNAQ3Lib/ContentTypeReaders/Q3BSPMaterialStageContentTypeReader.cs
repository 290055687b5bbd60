/*
 * Rebuilds one Q3BSPMaterialStage from a content stream: texture file name, scale and scroll as
 * two floats each, rotation, the lightmap flag, then the five effect names, read in the exact
 * order the writer stores them.
 */
using Microsoft.Xna.Framework.Content;

namespace XNAQ3Lib.Q3BSP.ContentTypeReaders
{
    /// <summary>
    /// Reads a stage in the order that Q3BSPMaterialStageContentTypeWriter writes it.
    /// </summary>
    public class Q3BSPMaterialStageContentTypeReader : ContentTypeReader<Q3BSPMaterialStage>
    {
        protected override Q3BSPMaterialStage Read(ContentReader input, Q3BSPMaterialStage existingInstance)
        {
            Q3BSPMaterialStage stage = new Q3BSPMaterialStage();
            stage.TextureFilename = input.ReadString();
            stage.Scale = input.ReadVector2();
            stage.Scroll = input.ReadVector2();
            stage.Rotation = input.ReadSingle();
            stage.IsLightmapStage = input.ReadBoolean();
            // The names are read as stored rather than rebuilt with InitializeEffectNames, so they
            // keep the stage number given at import.
            stage.stageName = input.ReadString();
            stage.samplerName = input.ReadString();
            stage.textureName = input.ReadString();
            stage.tcModName = input.ReadString();
            stage.inputName = input.ReadString();
            return stage;
        }
    }
}
