/*
 * Rebuilds a Q3BSPMaterial from a content stream: the shader name, stage list, effect code, sky
 * flag and two sky box names, read in exactly the order the writer stores them, since one field
 * out of order shifts every later one.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace XNAQ3Lib.Q3BSP.ContentTypeReaders
{
    /// <summary>
    /// Reads a material in the order that Q3BSPMaterialContentTypeWriter writes it.
    /// </summary>
    public class Q3BSPMaterialContentTypeReader : ContentTypeReader<Q3BSPMaterial>
    {
        protected override Q3BSPMaterial Read(ContentReader input, Q3BSPMaterial existingInstance)
        {
            // SkyHeight is not read, so it keeps its initial 128.
            Q3BSPMaterial material = new Q3BSPMaterial();
            material.shaderName = input.ReadString();
            material.stages = input.ReadObject<List<Q3BSPMaterialStage>>();
            material.ShaderCode = input.ReadObject<byte[]>();
            material.IsSky = input.ReadBoolean();
            material.NearBoxName = input.ReadString();
            material.FarBoxName = input.ReadString();
            return material;
        }
    }
}
