using System.Collections.Generic;

namespace XNAQ3Lib.Q3BSP
{
    /// <summary>
    /// A material from a Quake 3 .shader file: its stages and the effect generated from them.
    /// </summary>
    public class Q3BSPMaterial
    {
        public string shaderName = "";
        public List<Q3BSPMaterialStage> stages = new List<Q3BSPMaterialStage>();
        public byte[] ShaderCode;

        // Set by skyparms; a "-" there leaves the box names empty and the default cloud height.
        public bool IsSky;
        public int SkyHeight = 128;
        public string NearBoxName = "";
        public string FarBoxName = "";
    }
}
